/*
 * Plain data naming a form to insert under a parent record.
 */
namespace API
{
	public class SysalinFormInsert
	{
		public string parentUuid;
		public string formTypeUuid;
		public string formUuid;
		public string title;
		public string formType;
	}
}
