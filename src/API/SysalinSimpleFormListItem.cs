/*
 * Plain data for one form entry in a list.
 */
namespace API
{
	public class SysalinSimpleFormListItem
	{
		public string uuid;
		public string title;
		public string subtitle;
	}
}
