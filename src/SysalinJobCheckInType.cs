/*
 * Holds one job check-in entry as display strings. The constructor takes start and end times
 * before the date, unlike the field order, and stores status in currentStatus.
 */
using UnityEngine;

public class SysalinJobCheckInType
{
    public string label;
    public string value;
    public string date;
    public string startTime;
    public string endTime;
    public string totalTime;
    public string currentStatus;
    public string color;

    public SysalinJobCheckInType(string label, string value, string startTime, string endTime, string date, string totalTime, string status, string color)
    {
        this.label = label;
        this.value = value;
        this.startTime = startTime;
        this.endTime = endTime;
        this.date = date;
        this.totalTime = totalTime;
        this.currentStatus = status;
        this.color = color;
    }
}
