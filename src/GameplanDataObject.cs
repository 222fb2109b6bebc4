/*
 * Holds one metric's heading, experience level, and current and target values for year total, day,
 * week and month.
 */
using System;

[Serializable]
public class GameplanDataObject
{
    public string headingData;
    public string experienceData;
    public float totalCurrent;
    public float totalMaximum;
    public float perDayCurrent;
    public float perDayMaximum;
    public float perWeekCurrent;
    public float perWeekMaximum;
    public float perMonthCurrent;
    public float perMonthMaximum;
}
