/*
 * Tests strings against regular expressions, with a preset URL pattern.
 */
using System.Text.RegularExpressions;

public class Utility
{
	public static bool CheckIsUrlFormat(string strValue)
	{
		// Unanchored, so any string containing a dotted word such as a.b matches.
		return CheckIsFormat(@"(http://)?([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?", strValue);
	}
	public static bool CheckIsFormat(string strRegex, string strValue)
	{
		// Null or whitespace-only input returns false without building a regex.
		if (strValue == null || strValue.Trim() == string.Empty) return false;
		var re = new Regex(strRegex);
		return re.IsMatch(strValue);
	}

}
