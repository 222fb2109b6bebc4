/*
 * Parses one form page from JSON, building its fields in the order given by the order array.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace API
{
	public class SysalinSimpleFormPage
	{
		public string id;
		public string name;
		public List<SysalinSimpleForm> forms;

		public static SysalinSimpleFormPage Parse(JSONNode page)
		{
			var temp = new SysalinSimpleFormPage()
			{
				id = page["id"],
				name = page["name"],
				forms = new List<SysalinSimpleForm>()
			};
			// Ids in order without an entry in elements are skipped.
			foreach (JSONNode key in page["order"].AsArray.Values)
			{
				if(page["elements"].HasKey(key.Value))
					temp.forms.Add(SysalinSimpleForm.Parse(page["elements"][key.Value]));
			}

			return temp;
		}
	}
}
