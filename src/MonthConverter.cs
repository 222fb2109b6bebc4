/*
 * Turns a three-letter English month abbreviation into its month number as an unpadded string:
 * "Sep" gives "9" and "Dec" gives "12".
 */
using System.Collections.Generic;

public class MonthConverter
{
    private static readonly Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
    
    static MonthConverter()
    {
        keyValuePairs["Jan"] = "1";
        keyValuePairs["Feb"] = "2";
        keyValuePairs["Mar"] = "3";
        keyValuePairs["Apr"] = "4";
        keyValuePairs["May"] = "5";
        keyValuePairs["Jun"] = "6";
        keyValuePairs["Jul"] = "7";
        keyValuePairs["Aug"] = "8";
        keyValuePairs["Sep"] = "9";
        keyValuePairs["Oct"] = "10";
        keyValuePairs["Nov"] = "11";
        keyValuePairs["Dec"] = "12";
    }

    public static string GetMonthCount(string month)
    {
        // The dictionary indexer is case-sensitive and throws KeyNotFoundException for any other
        // key, such as "sep" or "September".
        return keyValuePairs[month];
    }
}
