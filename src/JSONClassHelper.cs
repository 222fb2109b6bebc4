/*
 * Data holders read from SimpleJSON. Hour keeps a time of day as an hour and a minute, and can
 * order, compare and format times. Day pairs a date with an Hour and a slot count.
 */
using UnityEngine;
using SimpleJSON;
using System;

[System.Serializable]
public class Hour : IComparable<Hour>
{
    public int hour;
    public int minute;

    public static Hour Parse(JSONNode item)
    {
        Hour output = new Hour();
        output.hour = item["hour"].AsInt;
        output.minute = item["minute"].AsInt;
        return output;
    }

    /// <summary>
    /// Orders by hour, then by minute. 9:30 against 10:05 is already negative from the hours; 10:05
    /// against 10:20 falls through to the minutes.
    /// </summary>
    public int CompareTo(Hour other)
    {
        // Compare the hour components
        int hourComparison = this.hour.CompareTo(other.hour);

        // If the hour components are the same, compare the minute components
        if (hourComparison != 0)
        {
            return hourComparison;
        }
        else
        {
            return this.minute.CompareTo(other.minute);
        }
    }

    public bool IsEqual(Hour newhour)
    {
        return newhour.hour == hour && newhour.minute == minute;
    }

    public string GetParsedTime()
    {
        // Converts to 12-hour display with two-digit minutes: 14:05 gives "2:05 PM", 12:00 gives
        // "12:00 PM" and 9:07 gives "9:07 AM".
        if (hour < 12)
        {
            return $"{hour}:{minute.ToString().PadLeft(2, '0')} AM";
        }
        else if (hour == 12)
        {
            return $"{hour}:{minute.ToString().PadLeft(2, '0')} PM";
        }
        else
        {
            return $"{hour - 12}:{minute.ToString().PadLeft(2, '0')} PM";
        }
    }
}

[System.Serializable]
public class Day
{
    public DateTime date;
    public Hour hour;
    public int slots;
}
