/*
 * Data shapes for the two canvas statistics replies, one list entry per day or per hour, each with
 * a metrics block. The classes are [Serializable] with public fields named like the JSON keys, so
 * a serializer that matches field names can fill them. The per-day and per-hour types share class
 * names, so each static class keeps its set apart. timeInField stays the raw "H:MM" text and is
 * not parsed here.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Reply of canvas_statistics.jsp?cmd=per_day:
/// {"statistics":[{"date":"yyyy-MM-dd","metrics":{"timeInField":"H:MM","doorsKnocked":0,…}}]}.
/// </summary>
public static class CanvasStatisticsPerDay
{
    [Serializable]
    public class RootCanvasStatistics
    {
        /// <summary>
        /// Starts as an empty list, so code reading a fresh instance loops zero times rather than
        /// failing on null.
        /// </summary>
        public List<Statistic> statistics = new List<Statistic>();
    }

    [Serializable]
    public class Statistic
    {
        public string date;
        public Metrics metrics;
    }

    [Serializable]
    public class Metrics
    {
        public string timeInField;
        public int doorsKnocked;
        public int decisionMakers;
        public int appointments;
        public int sits;
        public int sales;
        public int compensation;
        public int looping;
        public int dq;
    }
}

/// <summary>
/// Reply of canvas_statistics.jsp?cmd=per_hour: as per day, with "hour" (0–23) instead of "date".
/// </summary>
public static class CanvasStatisticsPerHour
{
    [Serializable]
    public class RootCanvasStatistics
    {
        public List<Statistic> statistics = new List<Statistic>();
    }

    [Serializable]
    public class Statistic
    {
        public int hour;
        public Metrics metrics;
    }

    /// <summary>
    /// Unlike the per-day metrics, this has no looping or dq fields, so such keys in an hourly
    /// reply have nowhere to go.
    /// </summary>
    [Serializable]
    public class Metrics
    {
        public string timeInField;
        public int doorsKnocked;
        public int decisionMakers;
        public int appointments;
        public int sits;
        public int sales;
        public int compensation;
    }
}
