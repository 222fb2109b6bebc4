/*
 * Describes a form type read from JSON; Parse copies the name, uuid, formUuid, link and type keys
 * as strings.
 */
using SimpleJSON;

namespace API
{
	public class SysalinFormType
	{
		public string name;
		public string uuid;
		public string formUuid;
		public string link;
		public string type;

		public static SysalinFormType Parse(JSONNode data)
		{
			return new SysalinFormType()
			{
				name = data["name"],
				uuid = data["uuid"],
				formUuid = data["formUuid"],
				link = data["link"],
				type = data["type"]
			};
		}

	}
}
