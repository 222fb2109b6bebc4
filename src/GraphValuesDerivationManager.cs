/*
 * Turns the per-hour, per-day and per-month statistics held by CanvasStatisticsManager into what
 * the bar graph tiles display. For each of seven metrics it builds three things for the daily,
 * weekly and monthly views: bar values, a six-step vertical axis, and a brief of target, period
 * goal, actual and percentage strings. CalculateAllData runs every builder in a fixed order,
 * stores the results in the public lists and then asks BarGraphsManager to refresh. The monthly
 * builders share state: the week range strings must exist before ReturnMonthlyBarsDataList groups
 * the month's days into weekValueMap, and ReturnMonthlyVerticalDataList reads that map afterwards.
 * Every builder except the horizontal one catches exceptions, logs them and returns whatever it
 * had built so far, often an empty list.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine.UI.Extensions;
using System.Globalization;

/// <summary>
/// MonoBehaviour that holds the derived graph data, reached by other components through the static
/// Instance.
/// </summary>
public class GraphValuesDerivationManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awoken component and is null before any
    /// Awake has run.
    /// </summary>
    public static GraphValuesDerivationManager Instance;

    /// <summary>
    /// Axis tick lists, one object per metric, replaced wholesale on each CalculateAllData; each
    /// holds six values produced by ReturnMinMaxList.
    /// </summary>
    [Header("Vertical Objects")]
    public List<DerivedDataVerticalObject> dailyDerivedDataVerticalObject;
    public List<DerivedDataVerticalObject> weeklyDerivedDataVerticalObject;
    public List<DerivedDataVerticalObject> monthlyDerivedDataVerticalObject;

    /// <summary>
    /// Raw bar heights per metric: nine hourly slots for daily, seven weekday slots for weekly, one
    /// slot per week range for monthly.
    /// </summary>
    [Header("Bars Objects")]
    public List<DerivedDataBarsObject> dailyDerivedDataBarsObject;
    public List<DerivedDataBarsObject> weeklyDerivedDataBarsObject;
    public List<DerivedDataBarsObject> monthlyDerivedDataBarsObject;

    /// <summary>
    /// Five display strings per metric (target, period goal, actual, percentage, suffix), built by
    /// ReturnDerivedDataBriefObject.
    /// </summary>
    [Header("Data Brief Objects")]
    public List<DerivedDataBriefObject> dailyDerivedDataBriefObjects;
    public List<DerivedDataBriefObject> weeklyDerivedDataBriefObjects;
    public List<DerivedDataBriefObject> monthlyDerivedDataBriefObjects;


    /// <summary>
    /// Week range strings of the form start and end date joined by " - ". They also serve as the
    /// keys MapObjectsToWeeks uses to group the month's days, so the strings must be filled before
    /// the monthly bars are built.
    /// </summary>
    [Header("Horizontal Objects")]
    public List<string> monthlyDerivedDataHorizontalList;

    /// <summary>
    /// Within this class it is only ever set to false, at the start of CalculateAllData.
    /// </summary>
    public bool graphDataCalculated = false;

    /// <summary>
    /// Time zone names in the Windows time zone ID style.
    /// </summary>
    private const string EASTERN_STANDARD_TIME = "Eastern Standard Time";
    private const string CENTRAL_STANDARD_TIME = "Central Standard Time";
    private const string MOUNTAIN_STANDARD_TIME = "Mountain Standard Time";
    private const string PACIFIC_STANDARD_TIME = "Pacific Standard Time";

    /// <summary>
    /// Registers the singleton as early as Unity allows, before any Start method reads Instance.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Rebuilds every graph list from the current statistics and then triggers a graph refresh. The
    /// daily and weekly lists are independent of each other, but the three monthly steps must keep
    /// their relative order.
    /// </summary>
    public void CalculateAllData()
    {
        graphDataCalculated = false;
        dailyDerivedDataVerticalObject = ReturnDailyVerticalDataList();
        weeklyDerivedDataVerticalObject = ReturnWeeklyVerticalDataList();

        dailyDerivedDataBarsObject = ReturnDailyBarsDataList();
        weeklyDerivedDataBarsObject = ReturnWeeklyBarsDataList();

        // Must run before ReturnMonthlyBarsDataList, which maps statistics onto these week range
        // strings. This builder has no try/catch, so an exception here leaves CalculateAllData
        // before any later list or the refresh is produced.
        monthlyDerivedDataHorizontalList = ReturnMonthlyHorizontalDataList();
        // Fills the shared weekValueMap field as a side effect; the monthly vertical step on the
        // next line reads that map, so swapping these two lines would size the axis from the
        // previous month's grouping.
        monthlyDerivedDataBarsObject = ReturnMonthlyBarsDataList();
        monthlyDerivedDataVerticalObject = ReturnMonthlyVerticalDataList();

        dailyDerivedDataBriefObjects = ReturnDailyDataBriefObjects();
        weeklyDerivedDataBriefObjects = ReturnWeeklyDataBriefObjects();
        monthlyDerivedDataBriefObjects = ReturnMonthlyDataBriefObjects();

        // Called last so that BarGraphsManager reads the lists only after all of them have been
        // reassigned.
        BarGraphsManager.Instance.RefreshGraphsData();
    }

    // DAILY
    public List<DerivedDataVerticalObject> ReturnDailyVerticalDataList()
    {
        // Builds the daily axis ticks from today's per-hour statistics. It collects one value per
        // hourly entry for each metric, then turns each metric's values into six ticks from zero
        // up to that metric's maximum.
        List<DerivedDataVerticalObject> derivedData = new List<DerivedDataVerticalObject>();

        try
        {
            // A missing manager or hourly object is logged as an error and yields an empty list,
            // so no axis is produced for the daily graph.
            if (CanvasStatisticsManager.Instance == null || CanvasStatisticsManager.Instance.canvasStatisticsTodayPerHour == null)
            {
                Debug.LogError("CanvasStatisticsManager.Instance or canvasStatisticsTodayPerHour is null.");
                return derivedData;
            }

            var statisticsList = CanvasStatisticsManager.Instance.canvasStatisticsTodayPerHour.statistics;
            if (statisticsList == null || statisticsList.Count == 0)
            {
                Debug.LogWarning("No statistics available.");
                return derivedData;
            }

            // One list per metric, keyed by tile type. The output later iterates this map, so its
            // entries appear in the order the keys are listed here.
            Dictionary<BarGraphsManager.GraphTileType, List<float>> valuesMap = new Dictionary<BarGraphsManager.GraphTileType, List<float>>()
            {
                { BarGraphsManager.GraphTileType.TIME_IN_FIELD, new List<float>() },
                { BarGraphsManager.GraphTileType.DOORS_KNOCKED, new List<float>() },
                { BarGraphsManager.GraphTileType.DECISION_MAKERS, new List<float>() },
                { BarGraphsManager.GraphTileType.APPOINTMENTS, new List<float>() },
                { BarGraphsManager.GraphTileType.SITS, new List<float>() },
                { BarGraphsManager.GraphTileType.SALES, new List<float>() },
                { BarGraphsManager.GraphTileType.TOTAL_COMPENSATION, new List<float>() }
            };

            foreach (var statistic in statisticsList)
            {
                try
                {
                    // Entries without metrics are skipped, so they contribute no value to any of
                    // the seven lists and do not affect the maximum.
                    if (statistic?.metrics == null)
                    {
                        Debug.LogWarning("Encountered null metric data, skipping...");
                        continue;
                    }

                    // If GameplanManager has no instance, the null-conditional call yields null
                    // and the time in field falls back to 0 hours for that entry.
                    valuesMap[BarGraphsManager.GraphTileType.TIME_IN_FIELD].Add(
                        GameplanManager.Instance?.ConvertTimeStringToHours(statistic.metrics.timeInField) ?? 0f);
                    valuesMap[BarGraphsManager.GraphTileType.DOORS_KNOCKED].Add(statistic.metrics.doorsKnocked);
                    valuesMap[BarGraphsManager.GraphTileType.DECISION_MAKERS].Add(statistic.metrics.decisionMakers);
                    valuesMap[BarGraphsManager.GraphTileType.APPOINTMENTS].Add(statistic.metrics.appointments);
                    valuesMap[BarGraphsManager.GraphTileType.SITS].Add(statistic.metrics.sits);
                    valuesMap[BarGraphsManager.GraphTileType.SALES].Add(statistic.metrics.sales);
                    valuesMap[BarGraphsManager.GraphTileType.TOTAL_COMPENSATION].Add(statistic.metrics.compensation);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error processing statistic entry: " + ex.Message);
                }
            }

            // Each metric's list becomes one vertical object. An empty list still produces an
            // axis, which GenerateValues turns into 0 to 5.
            foreach (var entry in valuesMap)
            {
                derivedData.Add(ReturnDerivedDataVerticalObject(entry.Key, entry.Value));
            }
        }
        catch (Exception mainException)
        {
            Debug.LogError("Unexpected error in GenerateDerivedDataList: " + mainException.Message);
        }

        return derivedData;
    }

    // WEEKLY
    public List<DerivedDataVerticalObject> ReturnWeeklyVerticalDataList()
    {
        // Same procedure as the daily axis, but driven by the week's per-day statistics. Each day
        // entry contributes one value per metric, and the largest value sets the top tick.
        List<DerivedDataVerticalObject> weeklyData = new List<DerivedDataVerticalObject>();

        try
        {
            if (CanvasStatisticsManager.Instance == null || CanvasStatisticsManager.Instance.canvasStatisticsWeekPerDay == null)
            {
                Debug.LogError("CanvasStatisticsManager.Instance or canvasStatisticsWeekPerDay is null.");
                return weeklyData;
            }

            var statisticsList = CanvasStatisticsManager.Instance.canvasStatisticsWeekPerDay.statistics;
            if (statisticsList == null || statisticsList.Count == 0)
            {
                Debug.LogWarning("No weekly statistics available.");
                return weeklyData;
            }

            Dictionary<BarGraphsManager.GraphTileType, List<float>> valuesMap = new Dictionary<BarGraphsManager.GraphTileType, List<float>>()
            {
                { BarGraphsManager.GraphTileType.TIME_IN_FIELD, new List<float>() },
                { BarGraphsManager.GraphTileType.DOORS_KNOCKED, new List<float>() },
                { BarGraphsManager.GraphTileType.DECISION_MAKERS, new List<float>() },
                { BarGraphsManager.GraphTileType.APPOINTMENTS, new List<float>() },
                { BarGraphsManager.GraphTileType.SITS, new List<float>() },
                { BarGraphsManager.GraphTileType.SALES, new List<float>() },
                { BarGraphsManager.GraphTileType.TOTAL_COMPENSATION, new List<float>() }
            };

            // Null entries and entries without metrics are skipped with a warning; per-entry
            // exceptions are logged and the loop continues.
            foreach (var statistic in statisticsList)
            {
                try
                {
                    if (statistic?.metrics == null)
                    {
                        Debug.LogWarning("Encountered null metric data, skipping...");
                        continue;
                    }

                    valuesMap[BarGraphsManager.GraphTileType.TIME_IN_FIELD].Add(
                        GameplanManager.Instance?.ConvertTimeStringToHours(statistic.metrics.timeInField) ?? 0f);
                    valuesMap[BarGraphsManager.GraphTileType.DOORS_KNOCKED].Add(statistic.metrics.doorsKnocked);
                    valuesMap[BarGraphsManager.GraphTileType.DECISION_MAKERS].Add(statistic.metrics.decisionMakers);
                    valuesMap[BarGraphsManager.GraphTileType.APPOINTMENTS].Add(statistic.metrics.appointments);
                    valuesMap[BarGraphsManager.GraphTileType.SITS].Add(statistic.metrics.sits);
                    valuesMap[BarGraphsManager.GraphTileType.SALES].Add(statistic.metrics.sales);
                    valuesMap[BarGraphsManager.GraphTileType.TOTAL_COMPENSATION].Add(statistic.metrics.compensation);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error processing weekly statistic entry: " + ex.Message);
                }
            }

            foreach (var entry in valuesMap)
            {
                weeklyData.Add(ReturnDerivedDataVerticalObject(entry.Key, entry.Value));
            }
        }
        catch (Exception mainException)
        {
            Debug.LogError("Unexpected error in GenerateWeeklyDerivedDataList: " + mainException.Message);
        }

        return weeklyData;
    }

    // MONTHLY
    Dictionary<string, List<CanvasStatisticsPerDay.Statistic>> weekValueMap = new Dictionary<string, List<CanvasStatisticsPerDay.Statistic>>();
    /// <summary>
    /// Builds the monthly axis ticks from the weekValueMap field, which only
    /// ReturnMonthlyBarsDataList fills. Each week's statistics are summed per metric, so the top
    /// tick matches the tallest weekly bar rather than any single day.
    /// </summary>
    public List<DerivedDataVerticalObject> ReturnMonthlyVerticalDataList()
    {
        List<DerivedDataVerticalObject> monthlyData = new List<DerivedDataVerticalObject>();

        try
        {
            // An empty map, as left by a skipped or failed bars step, yields an empty list without
            // logging.
            if (weekValueMap == null || weekValueMap.Count == 0)
            {
                return monthlyData;
            }

            if (CanvasStatisticsManager.Instance == null)
            {
                return monthlyData;
            }

            Dictionary<BarGraphsManager.GraphTileType, List<float>> valuesMap = new Dictionary<BarGraphsManager.GraphTileType, List<float>>()
            {
                { BarGraphsManager.GraphTileType.TIME_IN_FIELD, new List<float>() },
                { BarGraphsManager.GraphTileType.DOORS_KNOCKED, new List<float>() },
                { BarGraphsManager.GraphTileType.DECISION_MAKERS, new List<float>() },
                { BarGraphsManager.GraphTileType.APPOINTMENTS, new List<float>() },
                { BarGraphsManager.GraphTileType.SITS, new List<float>() },
                { BarGraphsManager.GraphTileType.SALES, new List<float>() },
                { BarGraphsManager.GraphTileType.TOTAL_COMPENSATION, new List<float>() }
            };

            foreach (var entry in weekValueMap)
            {
                try
                {
                    if (entry.Value == null)
                    {
                        Debug.LogWarning($"Skipping null value in weekValueMap for key: {entry.Key}");
                        continue;
                    }

                    // Sums the week's day entries using CanvasStatisticsManager's totals, giving
                    // one value per week range for each metric.
                    valuesMap[BarGraphsManager.GraphTileType.TIME_IN_FIELD].Add(CanvasStatisticsManager.Instance.ReturnTotalTimeInField(entry.Value));
                    valuesMap[BarGraphsManager.GraphTileType.DOORS_KNOCKED].Add(CanvasStatisticsManager.Instance.ReturnTotalDoorsKnocked(entry.Value));
                    valuesMap[BarGraphsManager.GraphTileType.DECISION_MAKERS].Add(CanvasStatisticsManager.Instance.ReturnTotalDecisionMakers(entry.Value));
                    valuesMap[BarGraphsManager.GraphTileType.APPOINTMENTS].Add(CanvasStatisticsManager.Instance.ReturnTotalAppointments(entry.Value));
                    valuesMap[BarGraphsManager.GraphTileType.SITS].Add(CanvasStatisticsManager.Instance.ReturnTotalSits(entry.Value));
                    valuesMap[BarGraphsManager.GraphTileType.SALES].Add(CanvasStatisticsManager.Instance.ReturnTotalSales(entry.Value));
                    valuesMap[BarGraphsManager.GraphTileType.TOTAL_COMPENSATION].Add(CanvasStatisticsManager.Instance.ReturnTotalCompensation(entry.Value));
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error processing weekValueMap entry: {entry.Key}. Exception: {ex.Message}");
                }
            }

            foreach (var entry in valuesMap)
            {
                monthlyData.Add(ReturnDerivedDataVerticalObject(entry.Key, entry.Value));
            }
        }
        catch (Exception mainException)
        {
            Debug.LogError("Unexpected error in GenerateWeeklyDerivedDataFromMap: " + mainException.Message);
        }

        return monthlyData;
    }

    /// <summary>
    /// Builds the daily bar heights for the fixed hours 9 through 17. Each hour that has a
    /// statistic takes that hour's metrics, and every other hour stays at the default
    /// DerivedDataObject. Each metric's list therefore always has nine entries in hour order.
    /// </summary>
    public List<DerivedDataBarsObject> ReturnDailyBarsDataList()
    {
        List<DerivedDataBarsObject> derivedData = new List<DerivedDataBarsObject>();

        try
        {
            if (CanvasStatisticsManager.Instance == null || CanvasStatisticsManager.Instance.canvasStatisticsTodayPerHour == null)
            {
                Debug.LogError("CanvasStatisticsManager.Instance or canvasStatisticsTodayPerHour is null.");
                return derivedData;
            }

            var statisticsList = CanvasStatisticsManager.Instance.canvasStatisticsTodayPerHour.statistics;
            if (statisticsList == null || statisticsList.Count == 0)
            {
                Debug.LogWarning("No statistics available for today.");
                return derivedData;
            }

            // The nine hour slots. For example, statistics only for hours 10 and 14 produce lists
            // whose second and sixth entries carry data, with the rest left at the defaults.
            var hourlyValuesMap = new Dictionary<int, DerivedDataObject>()
            {
                { 9, new DerivedDataObject() },
                { 10, new DerivedDataObject() },
                { 11, new DerivedDataObject() },
                { 12, new DerivedDataObject() },
                { 13, new DerivedDataObject() },
                { 14, new DerivedDataObject() },
                { 15, new DerivedDataObject() },
                { 16, new DerivedDataObject() },
                { 17, new DerivedDataObject() }
            };

            foreach (var statistic in statisticsList)
            {
                // Hours outside 9 to 17, and null entries, are logged and dropped rather than
                // extending the lists.
                if (statistic != null && hourlyValuesMap.ContainsKey(statistic.hour))
                {
                    // A repeated hour overwrites the earlier one, so the last entry wins. Null
                    // metrics throw inside ReturnDerivedDataObjectPerHour; the outer catch then
                    // returns the list empty, because nothing is added until after this loop.
                    hourlyValuesMap[statistic.hour] = ReturnDerivedDataObjectPerHour(statistic.metrics);
                }
                else
                {
                    Debug.LogWarning($"Skipping invalid statistic entry: {statistic?.hour}");
                }
            }

            var timeInFieldList = new List<float>();
            var doorsKnockedList = new List<float>();
            var decisionMakersList = new List<float>();
            var appointmentsList = new List<float>();
            var sitsList = new List<float>();
            var salesList = new List<float>();
            var totalCompensationList = new List<float>();

            // Splits the per-hour objects into one list per metric, keeping the map's hour order
            // from 9 to 17.
            foreach (var data in hourlyValuesMap.Values)
            {
                timeInFieldList.Add(data.timeInField);
                doorsKnockedList.Add(data.doorsKnocked);
                decisionMakersList.Add(data.decisionMakers);
                appointmentsList.Add(data.appointments);
                sitsList.Add(data.sits);
                salesList.Add(data.sales);
                totalCompensationList.Add(data.totalCompensation);
            }

            // Always seven bar objects in this fixed metric order when the method gets this far.
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.TIME_IN_FIELD, timeInFieldList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.DOORS_KNOCKED, doorsKnockedList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.DECISION_MAKERS, decisionMakersList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.APPOINTMENTS, appointmentsList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.SITS, sitsList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.SALES, salesList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.TOTAL_COMPENSATION, totalCompensationList));
        }
        catch (Exception mainException)
        {
            Debug.LogError("Unexpected error in GenerateDerivedDataBarsToday: " + mainException.Message);
        }

        return derivedData;
    }

    /// <summary>
    /// Builds the weekly bar heights as seven weekday slots, Sunday first. Each statistic's date
    /// decides its slot by weekday, and days without data keep the default DerivedDataObject.
    /// </summary>
    public List<DerivedDataBarsObject> ReturnWeeklyBarsDataList()
    {
        List<DerivedDataBarsObject> derivedData = new List<DerivedDataBarsObject>();

        try
        {
            if (CanvasStatisticsManager.Instance == null || CanvasStatisticsManager.Instance.canvasStatisticsWeekPerDay == null)
            {
                Debug.LogError("CanvasStatisticsManager.Instance or canvasStatisticsWeekPerDay is null.");
                return derivedData;
            }

            var statisticsList = CanvasStatisticsManager.Instance.canvasStatisticsWeekPerDay.statistics;
            if (statisticsList == null || statisticsList.Count == 0)
            {
                Debug.LogWarning("No statistics available for the week.");
                return derivedData;
            }

            // Keys match DayOfWeek enum names, which is what GetDayOfWeek returns, so the lookup
            // works without any further mapping.
            var dailyValuesMap = new Dictionary<string, DerivedDataObject>()
            {
                { "Sunday", new DerivedDataObject() },
                { "Monday", new DerivedDataObject() },
                { "Tuesday", new DerivedDataObject() },
                { "Wednesday", new DerivedDataObject() },
                { "Thursday", new DerivedDataObject() },
                { "Friday", new DerivedDataObject() },
                { "Saturday", new DerivedDataObject() }
            };

            foreach (var statistic in statisticsList)
            {
                if (statistic != null)
                {
                    // An unparseable date comes back as "Invalid Date", which matches no key and
                    // is logged below.
                    string dayOfWeek = GetDayOfWeek(statistic.date);
                    if (dailyValuesMap.ContainsKey(dayOfWeek))
                    {
                        // Two statistics falling on the same weekday overwrite each other, so the
                        // last one in the list wins.
                        dailyValuesMap[dayOfWeek] = ReturnDerivedDataObjectPerDay(statistic.metrics);
                    }
                    else
                    {
                        Debug.LogWarning($"Invalid day of week: {dayOfWeek}");
                    }
                }
            }

            var timeInFieldList = new List<float>();
            var doorsKnockedList = new List<float>();
            var decisionMakersList = new List<float>();
            var appointmentsList = new List<float>();
            var sitsList = new List<float>();
            var salesList = new List<float>();
            var totalCompensationList = new List<float>();

            // Flattens the seven slots into one list per metric, keeping the Sunday-to-Saturday
            // order.
            foreach (var data in dailyValuesMap.Values)
            {
                timeInFieldList.Add(data.timeInField);
                doorsKnockedList.Add(data.doorsKnocked);
                decisionMakersList.Add(data.decisionMakers);
                appointmentsList.Add(data.appointments);
                sitsList.Add(data.sits);
                salesList.Add(data.sales);
                totalCompensationList.Add(data.totalCompensation);
            }

            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.TIME_IN_FIELD, timeInFieldList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.DOORS_KNOCKED, doorsKnockedList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.DECISION_MAKERS, decisionMakersList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.APPOINTMENTS, appointmentsList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.SITS, sitsList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.SALES, salesList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.TOTAL_COMPENSATION, totalCompensationList));
        }
        catch (Exception mainException)
        {
            Debug.LogError("Unexpected error in GenerateDerivedDataBarsWeek: " + mainException.Message);
        }

        return derivedData;
    }

    /// <summary>
    /// Builds the monthly bar heights, one per week range. It groups the month's per-day statistics
    /// into the week ranges, stores that grouping in weekValueMap for the vertical builder, and
    /// sums each week per metric.
    /// </summary>
    public List<DerivedDataBarsObject> ReturnMonthlyBarsDataList()
    {
        List<DerivedDataBarsObject> derivedData = new List<DerivedDataBarsObject>();

        try
        {
            if (CanvasStatisticsManager.Instance == null || CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay == null)
            {
                Debug.LogError("CanvasStatisticsManager.Instance or canvasStatisticsMonthPerDay is null.");
                return derivedData;
            }

            var statisticsList = CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics;
            // Returning here happens before weekValueMap is reassigned, so the monthly vertical
            // step then works from the grouping left by an earlier call.
            if (statisticsList == null || statisticsList.Count == 0)
            {
                Debug.LogWarning("No statistics available for the month.");
                return derivedData;
            }


            // Needs monthlyDerivedDataHorizontalList already built. A null range list throws
            // inside MapObjectsToWeeks and lands in the catch below, which also leaves the field
            // unchanged.
            weekValueMap = MapObjectsToWeeks(statisticsList, monthlyDerivedDataHorizontalList);
            if (weekValueMap == null || weekValueMap.Count == 0)
            {
                Debug.LogWarning("Week mapping failed or returned empty data.");
                return derivedData;
            }


            var timeInFieldList = new List<float>();
            var doorsKnockedList = new List<float>();
            var decisionMakersList = new List<float>();
            var appointmentsList = new List<float>();
            var sitsList = new List<float>();
            var salesList = new List<float>();
            var totalCompensationList = new List<float>();

            // MapObjectsToWeeks creates a list for every range, so weeks with no days still get an
            // entry and each metric list has one value per week range. A 30-day month, for
            // example, gives five.
            foreach (var entry in weekValueMap)
            {
                if (entry.Value != null)
                {
                    timeInFieldList.Add(CanvasStatisticsManager.Instance.ReturnTotalTimeInField(entry.Value));
                    doorsKnockedList.Add(CanvasStatisticsManager.Instance.ReturnTotalDoorsKnocked(entry.Value));
                    decisionMakersList.Add(CanvasStatisticsManager.Instance.ReturnTotalDecisionMakers(entry.Value));
                    appointmentsList.Add(CanvasStatisticsManager.Instance.ReturnTotalAppointments(entry.Value));
                    sitsList.Add(CanvasStatisticsManager.Instance.ReturnTotalSits(entry.Value));
                    salesList.Add(CanvasStatisticsManager.Instance.ReturnTotalSales(entry.Value));
                    totalCompensationList.Add(CanvasStatisticsManager.Instance.ReturnTotalCompensation(entry.Value));
                }
                else
                {
                    Debug.LogWarning($"Skipping week {entry.Key} due to null data.");
                }
            }

            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.TIME_IN_FIELD, timeInFieldList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.DOORS_KNOCKED, doorsKnockedList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.DECISION_MAKERS, decisionMakersList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.APPOINTMENTS, appointmentsList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.SITS, sitsList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.SALES, salesList));
            derivedData.Add(ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType.TOTAL_COMPENSATION, totalCompensationList));
        }
        catch (Exception mainException)
        {
            Debug.LogError("Unexpected error in GenerateDerivedDataBarsMonth: " + mainException.Message);
        }

        return derivedData;
    }

    /// <summary>
    /// Adds data to a running total under weekKey, starting the total at 0 the first time that key
    /// is seen.
    /// </summary>
    public void WeekDataAccumulation(Dictionary<string, float> dictionary, string weekKey, float data)
    {
        if (!dictionary.ContainsKey(weekKey))
        {
            dictionary[weekKey] = 0;
        }

        dictionary[weekKey] += data;
    }

    /// <summary>
    /// Builds the daily brief from the first per-day statistic for today, compared against the base
    /// distribution's total and per-day goals. With no statistics the actual values are all 0 but
    /// the seven briefs are still produced.
    /// </summary>
    public List<DerivedDataBriefObject> ReturnDailyDataBriefObjects()
    {
        var dailyDataBriefObjects = new List<DerivedDataBriefObject>();

        try
        {
            // Both guards return an empty list, so the daily brief panel gets nothing rather than
            // zeros when either source is missing.
            if (GamificationAlgorithmManager.Instance?.baseDistribution == null)
            {
                Debug.LogError("GamificationAlgorithmManager or baseDistribution is null.");
                return dailyDataBriefObjects;
            }

            if (CanvasStatisticsManager.Instance?.canvasStatisticsTodayPerDay?.statistics == null)
            {
                Debug.LogError("CanvasStatisticsManager or canvasStatisticsTodayPerDay is null.");
                return dailyDataBriefObjects;
            }

            var dailyStats = CanvasStatisticsManager.Instance.canvasStatisticsTodayPerDay.statistics;
            // Only this empty-list case falls back to zeros; a null first entry or null metrics
            // throws and is caught below.
            bool hasData = dailyStats.Count > 0;

            // Only index 0 is read, so any further entries in today's list are ignored.
            // GameplanManager.Instance is not null-checked here, unlike in the vertical builders.
            float timeInField = hasData ? GameplanManager.Instance.ConvertTimeStringToHours(dailyStats[0].metrics.timeInField) : 0f;
            float doorsKnocked = hasData ? dailyStats[0].metrics.doorsKnocked : 0f;
            float decisionMakers = hasData ? dailyStats[0].metrics.decisionMakers : 0f;
            float appointments = hasData ? dailyStats[0].metrics.appointments : 0f;
            float sits = hasData ? dailyStats[0].metrics.sits : 0f;
            float sales = hasData ? dailyStats[0].metrics.sales : 0f;
            float totalCompensation = hasData ? dailyStats[0].metrics.compensation : 0f;

            // Holds one goal set per metric; the brief uses the total and the field for the
            // current period.
            var baseDist = GamificationAlgorithmManager.Instance.baseDistribution;

            // The argument order is target, then period goal, then actual. The percentage computed
            // later divides actual by the total, not by the per-day goal.
            dailyDataBriefObjects.Add(ReturnDerivedDataBriefObject(BarGraphsManager.GraphTileType.TIME_IN_FIELD, baseDist.timeInFieldHours.total, baseDist.timeInFieldHours.perDay, timeInField, "/Day"));
            dailyDataBriefObjects.Add(ReturnDerivedDataBriefObject(BarGraphsManager.GraphTileType.DOORS_KNOCKED, baseDist.doorsKnocked.total, baseDist.doorsKnocked.perDay, doorsKnocked, "/Day"));
            dailyDataBriefObjects.Add(ReturnDerivedDataBriefObject(BarGraphsManager.GraphTileType.DECISION_MAKERS, baseDist.decisionMakers.total, baseDist.decisionMakers.perDay, decisionMakers, "/Day"));
            dailyDataBriefObjects.Add(ReturnDerivedDataBriefObject(BarGraphsManager.GraphTileType.APPOINTMENTS, baseDist.appointments.total, baseDist.appointments.perDay, appointments, "/Day"));
            dailyDataBriefObjects.Add(ReturnDerivedDataBriefObject(BarGraphsManager.GraphTileType.SITS, baseDist.sits.total, baseDist.sits.perDay, sits, "/Day"));
            dailyDataBriefObjects.Add(ReturnDerivedDataBriefObject(BarGraphsManager.GraphTileType.SALES, baseDist.sales.total, baseDist.sales.perDay, sales, "/Day"));
            dailyDataBriefObjects.Add(ReturnDerivedDataBriefObject(BarGraphsManager.GraphTileType.TOTAL_COMPENSATION, baseDist.totalCompensation.total, baseDist.totalCompensation.perDay, totalCompensation, "/Day"));
        }
        catch (Exception ex)
        {
            Debug.LogError($"Unexpected error in GenerateDerivedDataBrief: {ex.Message}");
        }

        return dailyDataBriefObjects;
    }

    /// <summary>
    /// Builds the weekly brief by summing every per-day statistic of the week per metric and
    /// pairing each sum with the total and per-week goals.
    /// </summary>
    public List<DerivedDataBriefObject> ReturnWeeklyDataBriefObjects()
    {
        var weeklyDataBriefObjects = new List<DerivedDataBriefObject>();

        try
        {
            if (GamificationAlgorithmManager.Instance?.baseDistribution == null)
            {
                Debug.LogError("GamificationAlgorithmManager or baseDistribution is null.");
                return weeklyDataBriefObjects;
            }

            if (CanvasStatisticsManager.Instance?.canvasStatisticsWeekPerDay?.statistics == null)
            {
                Debug.LogError("CanvasStatisticsManager or canvasStatisticsWeekPerDay is null.");
                return weeklyDataBriefObjects;
            }

            var weeklyStats = CanvasStatisticsManager.Instance.canvasStatisticsWeekPerDay.statistics;
            // An empty week still produces seven briefs with actual values of 0, matching the
            // daily behaviour.
            bool hasData = weeklyStats.Count > 0;

            float timeInField = hasData ? CanvasStatisticsManager.Instance.ReturnTotalTimeInField(weeklyStats) : 0f;
            float doorsKnocked = hasData ? CanvasStatisticsManager.Instance.ReturnTotalDoorsKnocked(weeklyStats) : 0f;
            float decisionMakers = hasData ? CanvasStatisticsManager.Instance.ReturnTotalDecisionMakers(weeklyStats) : 0f;
            float appointments = hasData ? CanvasStatisticsManager.Instance.ReturnTotalAppointments(weeklyStats) : 0f;
            float sits = hasData ? CanvasStatisticsManager.Instance.ReturnTotalSits(weeklyStats) : 0f;
            float sales = hasData ? CanvasStatisticsManager.Instance.ReturnTotalSales(weeklyStats) : 0f;
            float totalCompensation = hasData ? CanvasStatisticsManager.Instance.ReturnTotalCompensation(weeklyStats) : 0f;

            var baseDist = GamificationAlgorithmManager.Instance.baseDistribution;

            // Brief arguments in the order tile type, total target, per-week goal, summed actual
            // and the "/Week" suffix.
            weeklyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.TIME_IN_FIELD,
                baseDist.timeInFieldHours.total,
                baseDist.timeInFieldHours.perWeek,
                timeInField, "/Week"));

            weeklyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.DOORS_KNOCKED,
                baseDist.doorsKnocked.total,
                baseDist.doorsKnocked.perWeek,
                doorsKnocked, "/Week"));

            weeklyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.DECISION_MAKERS,
                baseDist.decisionMakers.total,
                baseDist.decisionMakers.perWeek,
                decisionMakers, "/Week"));

            weeklyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.APPOINTMENTS,
                baseDist.appointments.total,
                baseDist.appointments.perWeek,
                appointments, "/Week"));

            weeklyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.SITS,
                baseDist.sits.total,
                baseDist.sits.perWeek,
                sits, "/Week"));

            weeklyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.SALES,
                baseDist.sales.total,
                baseDist.sales.perWeek,
                sales, "/Week"));

            weeklyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.TOTAL_COMPENSATION,
                baseDist.totalCompensation.total,
                baseDist.totalCompensation.perWeek,
                totalCompensation, "/Week"));
        }
        catch (Exception ex)
        {
            Debug.LogError($"Unexpected error in GenerateDerivedDataBriefWeekly: {ex.Message}");
        }

        return weeklyDataBriefObjects;
    }

    /// <summary>
    /// Builds the monthly brief by summing every per-day statistic of the month and pairing each
    /// sum with the total and per-month goals.
    /// </summary>
    public List<DerivedDataBriefObject> ReturnMonthlyDataBriefObjects()
    {
        var monthlyDataBriefObjects = new List<DerivedDataBriefObject>();

        try
        {
            if (GamificationAlgorithmManager.Instance?.baseDistribution == null)
            {
                Debug.LogError("GamificationAlgorithmManager or baseDistribution is null.");
                return monthlyDataBriefObjects;
            }

            if (CanvasStatisticsManager.Instance?.canvasStatisticsMonthPerDay?.statistics == null)
            {
                Debug.LogError("CanvasStatisticsManager or canvasStatisticsMonthPerDay is null.");
                return monthlyDataBriefObjects;
            }

            var monthlyStats = CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics;
            // Unlike the daily and weekly briefs, an empty month yields no briefs at all instead
            // of seven zero briefs.
            if (monthlyStats.Count == 0)
                return monthlyDataBriefObjects;

            // Whole-month sums, independent of the week grouping, so days outside every week range
            // still count here.
            float timeInField = CanvasStatisticsManager.Instance.ReturnTotalTimeInField(monthlyStats);
            float doorsKnocked = CanvasStatisticsManager.Instance.ReturnTotalDoorsKnocked(monthlyStats);
            float decisionMakers = CanvasStatisticsManager.Instance.ReturnTotalDecisionMakers(monthlyStats);
            float appointments = CanvasStatisticsManager.Instance.ReturnTotalAppointments(monthlyStats);
            float sits = CanvasStatisticsManager.Instance.ReturnTotalSits(monthlyStats);
            float sales = CanvasStatisticsManager.Instance.ReturnTotalSales(monthlyStats);
            float totalCompensation = CanvasStatisticsManager.Instance.ReturnTotalCompensation(monthlyStats);

            var baseDist = GamificationAlgorithmManager.Instance.baseDistribution;

            monthlyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.TIME_IN_FIELD,
                baseDist.timeInFieldHours.total,
                baseDist.timeInFieldHours.perMonth,
                timeInField, "/Month"));

            monthlyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.DOORS_KNOCKED,
                baseDist.doorsKnocked.total,
                baseDist.doorsKnocked.perMonth,
                doorsKnocked, "/Month"));

            monthlyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.DECISION_MAKERS,
                baseDist.decisionMakers.total,
                baseDist.decisionMakers.perMonth,
                decisionMakers, "/Month"));

            monthlyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.APPOINTMENTS,
                baseDist.appointments.total,
                baseDist.appointments.perMonth,
                appointments, "/Month"));

            monthlyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.SITS,
                baseDist.sits.total,
                baseDist.sits.perMonth,
                sits, "/Month"));

            monthlyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.SALES,
                baseDist.sales.total,
                baseDist.sales.perMonth,
                sales, "/Month"));

            monthlyDataBriefObjects.Add(ReturnDerivedDataBriefObject(
                BarGraphsManager.GraphTileType.TOTAL_COMPENSATION,
                baseDist.totalCompensation.total,
                baseDist.totalCompensation.perMonth,
                totalCompensation, "/Month"));
        }
        catch (Exception ex)
        {
            Debug.LogError($"Unexpected error in GenerateDerivedDataBriefMonthly: {ex.Message}");
        }

        return monthlyDataBriefObjects;
    }

    /// <summary>
    /// Splits one calendar month into consecutive seven-day ranges starting on the 1st, rather than
    /// calendar weeks. The month is taken from the first monthly statistic's date, or the current
    /// date when there are none. The last range is cut short at the month's end.
    /// </summary>
    public List<string> ReturnMonthlyHorizontalDataList()
    {
        List<string> resultList = new List<string>();

        DateTime date;

        // Reads the monthly statistics without null checks and outside any try/catch, so a missing
        // manager or list throws out to the caller.
        if (CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics.Count > 0)
        {
            // Only the first entry decides the month; a badly formatted date returns an empty
            // list, which later leaves the monthly bars with no week ranges to fill.
            if (!DateTime.TryParseExact(CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics[0].date, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out date))
            {
                Debug.LogError("Invalid date format. Please use 'yyyy-MM-dd'.");
                return new List<string>();
            }
        }
        else
        {
            // With no statistics the ranges describe the month of the device's current date.
            date = DateTime.Now;
        }

        int month = date.Month;
        int year = date.Year;

        // Ranges always begin on the 1st, whatever weekday that is.
        DateTime startOfMonth = new DateTime(year, month, 1);

        // Stops once the next start date rolls into the following month, which also covers
        // December rolling into January.
        while (startOfMonth.Month == month)
        {
            DateTime endOfWeek = startOfMonth.AddDays(6);

            // Clamps the final range to the last day of the month. A 30-day month gives 1–7, 8–14,
            // 15–21, 22–28 and 29–30, which is five ranges; a 28-day month gives exactly four full
            // ranges.
            if (endOfWeek.Month != month)
            {
                endOfWeek = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            }

            // The " - " separator and the date format must match what MapObjectsToWeeks splits and
            // parses.
            string weekRange = startOfMonth.ToString("yyyy-MM-dd") + " - " + endOfWeek.ToString("yyyy-MM-dd");
            resultList.Add(weekRange);

            // The next range starts the day after this one ends, so ranges never overlap or leave
            // gaps.
            startOfMonth = endOfWeek.AddDays(1);
        }

        return resultList;
    }

    /// <summary>
    /// Pairs a metric with its six axis ticks computed from the raw values, not with the raw values
    /// themselves.
    /// </summary>
    public DerivedDataVerticalObject ReturnDerivedDataVerticalObject(BarGraphsManager.GraphTileType graphTileType, List<float> listOfDefaultValues)
    {
        return new DerivedDataVerticalObject()
        {
            graphTileType = graphTileType,
            listOfValues = ReturnMinMaxList(listOfDefaultValues),
        };
    }

    /// <summary>
    /// Pairs a metric with its raw bar values, without scaling or rounding.
    /// </summary>
    public DerivedDataBarsObject ReturnDerivedDataBarsObject(BarGraphsManager.GraphTileType graphTileType, List<float> listOfDefaultValues)
    {
        return new DerivedDataBarsObject()
        {
            graphTileType = graphTileType,
            listOfValues = listOfDefaultValues,
        };
    }

    /// <summary>
    /// Produces the five display strings in a fixed order that readers of listOfDataBriefs depend
    /// on: target, period goal, current value, percentage and the filter suffix.
    /// </summary>
    public DerivedDataBriefObject ReturnDerivedDataBriefObject(BarGraphsManager.GraphTileType graphTileType, float target, float metric, float current, string filter)
    {
        DerivedDataBriefObject derivedDataBriefObject = new DerivedDataBriefObject();

        derivedDataBriefObject.graphTileType = graphTileType;
        derivedDataBriefObject.listOfDataBriefs = new List<string>();

        // target is the overall total goal, formatted by CanvasStatisticsManager.FormatNumber.
        derivedDataBriefObject.listOfDataBriefs.Add(CanvasStatisticsManager.Instance.FormatNumber(target, true));
        // metric is the goal for the current period (per day, week or month).
        derivedDataBriefObject.listOfDataBriefs.Add(CanvasStatisticsManager.Instance.FormatNumber(metric, true));
        // Rounded to one decimal. For example, 12.46 is shown as 12.5.
        derivedDataBriefObject.listOfDataBriefs.Add(CanvasStatisticsManager.Instance.FormatNumber(Mathf.Round(current * 10) / 10f, true));
        // Percentage of the total target, rounded to one decimal. For example, current 37.46
        // against target 200 gives 18.73, which rounds to 18.7 and has "%" appended. A current
        // value of exactly 0 short-circuits to the literal "0%".
        derivedDataBriefObject.listOfDataBriefs.Add(current != 0 ? CanvasStatisticsManager.Instance.FormatNumber(ReturnRoundedNumber((current / target) * 100), true) + "%" : 0 + "%");
        // The suffix such as "/Day" is stored as the last entry rather than appended to any
        // number.
        derivedDataBriefObject.listOfDataBriefs.Add(filter);

        return derivedDataBriefObject;
    }

    /// <summary>
    /// Copies one day's metrics into a DerivedDataObject, converting the time-in-field string to
    /// hours through GameplanManager. This assumes both the metrics and GameplanManager.Instance
    /// are non-null.
    /// </summary>
    DerivedDataObject ReturnDerivedDataObjectPerDay(CanvasStatisticsPerDay.Metrics metrics)
    {
        return new DerivedDataObject()
        {
            timeInField = GameplanManager.Instance.ConvertTimeStringToHours(metrics.timeInField),
            doorsKnocked = metrics.doorsKnocked,
            decisionMakers = metrics.decisionMakers,
            appointments = metrics.appointments,
            sits = metrics.sits,
            sales = metrics.sales,
            totalCompensation = metrics.compensation,
        };
    }
    /// <summary>
    /// Same mapping as the per-day version, but for the hourly metrics type used by the daily bars.
    /// </summary>
    DerivedDataObject ReturnDerivedDataObjectPerHour(CanvasStatisticsPerHour.Metrics metrics)
    {
        return new DerivedDataObject()
        {
            timeInField = GameplanManager.Instance.ConvertTimeStringToHours(metrics.timeInField),
            doorsKnocked = metrics.doorsKnocked,
            decisionMakers = metrics.decisionMakers,
            appointments = metrics.appointments,
            sits = metrics.sits,
            sales = metrics.sales,
            totalCompensation = metrics.compensation,
        };
    }

    #region Functions
    /// <summary>
    /// Rounds to one decimal, as the brief's actual value. For example, 37.46 gives 37.5.
    /// </summary>
    public float ReturnRoundedNumber(float data)
    {
        return Mathf.Round(data * 10) / 10f;
    }

    /// <summary>
    /// Builds a six-tick axis from 0 to the list's maximum. The maximum is ceiled at each step, and
    /// small ranges are replaced with 0 to 5.
    /// </summary>
    public List<float> ReturnMinMaxList(List<float> defaultlist)
    {
        // The axis always starts at zero, even if every value is larger.
        float min = 0;
        float max = FindMaxValue(defaultlist);

        // Generate 6 values between min and max
        List<float> values = GenerateValues(min, max, 6);

        return values;
    }

    /// <summary>
    /// Parses a date in the form year-month-day and returns the weekday's enum name, such as
    /// "Monday".
    /// </summary>
    private string GetDayOfWeek(string date)
    {
        DateTime parsedDate;
        if (!DateTime.TryParseExact(date, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out parsedDate))
        {
            return "Invalid Date"; // Return a default value if parsing fails
        }

        return parsedDate.DayOfWeek.ToString(); // Convert DayOfWeek enum to string
    }

    /// <summary>
    /// Linear scan for the largest value. For a null or empty list it returns float.MinValue, which
    /// GenerateValues turns into the 0–5 fallback axis.
    /// </summary>
    private float FindMaxValue(List<float> values)
    {
        if (values == null || values.Count == 0)
        {
            return float.MinValue; // Return a minimum value if the list is empty
        }

        float max = float.MinValue;

        foreach (float value in values)
        {
            if (value > max)
            {
                max = value;
            }
        }

        return max;
    }

    /// <summary>
    /// Evenly spaces count values from min to max and rounds each up with Mathf.Ceil. For example,
    /// min 0, max 100 and count 6 give an interval of 20 and the ticks 0, 20, 40, 60, 80 and 100.
    /// </summary>
    private List<float> GenerateValues(float min, float max, int count)
    {
        List<float> values = new List<float>();

        // Ensure that the count is at least 2 to avoid division by zero
        if (count < 2)
        {
            Debug.LogError("Count must be at least 2 to generate values.");
            return values;
        }

        // Calculate the interval duration
        float intervalDuration = (max - min) / (count - 1);

        // Generate each value by linearly interpolating between min and max
        for (int i = 0; i < count; i++)
        {
            // Ceil means ticks can repeat for small ranges; the top-tick check below replaces such
            // cases.
            float value = Mathf.Ceil(min + intervalDuration * i);
            values.Add(value);
        }

        // Check if the maximum value is less than or equal to 5
        if (values[values.Count - 1] <= 5)
        {
            // Return a list of floats from 0 to 5
            return new List<float> { 0f, 1f, 2f, 3f, 4f, 5f };
        }

        // Reached only when the top tick exceeds 5; a top tick of 5 or less, including the
        // float.MinValue case from an empty list, returns 0 through 5 instead.
        return values;
    }

    // Function to get the start date of the week
    private DateTime GetWeekStart(DateTime date)
    {
        // Days to step back to the Monday on or before date. Sunday (0) gives (7 + 0 − 1) % 7 = 6,
        // Monday gives 0, and Wednesday gives 2.
        int daysToAdd = (7 + ((int)date.DayOfWeek - 1)) % 7;

        // .Date drops the time of day, so the start is midnight.
        return (date.AddDays(-1 * daysToAdd)).Date;
    }

    // Function to get the end date of the week
    private DateTime GetWeekEnd(DateTime weekStart)
    {
        // Six days after the start, which is the Sunday when the start is a Monday.
        return weekStart.AddDays(6).Date;
    }

    /// <summary>
    /// Parses a date in the form year-month-day, logging and returning DateTime.MinValue when
    /// parsing fails so callers get a value instead of an exception.
    /// </summary>
    private DateTime ConvertStringToDate(string dateString)
    {
        string format = "yyyy-MM-dd";

        DateTime date;
        bool success = DateTime.TryParseExact(dateString, format, null, System.Globalization.DateTimeStyles.None, out date);

        if (success)
        {
            return date;
        }
        else
        {
            Debug.LogError("Invalid date format");
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Groups per-day statistics by the week range whose start and end dates contain them, both
    /// ends inclusive. Every range gets a list even if no day falls in it, and days outside all
    /// ranges are dropped without logging.
    /// </summary>
    private Dictionary<string, List<CanvasStatisticsPerDay.Statistic>> MapObjectsToWeeks(List<CanvasStatisticsPerDay.Statistic> objectList, List<string> weekRanges)
    {
        // Reads weekRanges.Count first, so a null range list throws here before any grouping is
        // done.
        Debug.Log("MapObjectsToWeek is called with : " + weekRanges.Count.ToString());


        // This local map shadows the field of the same name; the caller assigns the result to the
        // field.
        var weekValueMap = new Dictionary<string, List<CanvasStatisticsPerDay.Statistic>>();

        // Initialize the map for each week using weekRanges
        foreach (var weekRange in weekRanges)
        {
            // Pre-creating every key keeps empty weeks in the result, so the monthly bars keep one
            // slot per range.
            weekValueMap[weekRange] = new List<CanvasStatisticsPerDay.Statistic>();
        }

        // Iterate through each object in the list
        foreach (var obj in objectList)
        {
            DateTime date;
            // Unparseable or null dates are logged and skipped; a null statistic throws here
            // instead and is caught by the caller.
            if (!DateTime.TryParseExact(obj.date, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out date))
            {
                Debug.LogError("Invalid date format for " + obj.date + ". Please use 'yyyy-MM-dd'.");
                continue;
            }

            // Determine which week this object's date falls into based on the provided weekRanges
            foreach (var weekRange in weekRanges)
            {
                // The range strings are split and parsed again for each statistic; a malformed
                // range throws FormatException, which the caller's catch handles.
                var dateRange = weekRange.Split(new string[] { " - " }, StringSplitOptions.None);
                DateTime startDate = DateTime.ParseExact(dateRange[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime endDate = DateTime.ParseExact(dateRange[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);

                // Inclusive on both ends, and ranges don't overlap, so a day matches at most one
                // range and the loop stops at the first match.
                if (date >= startDate && date <= endDate)
                {
                    weekValueMap[weekRange].Add(obj);
                    break; // Stop checking once we've found the matching week
                }
            }
        }

        return weekValueMap; // Return the map with all the object entries
    }

    #endregion

}
