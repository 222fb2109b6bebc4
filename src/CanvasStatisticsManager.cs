/*
 * Fetches canvassing statistics for several reporting periods from a remote API, one per-day and
 * one per-hour request per period, and stores each parsed result in its own field. Requests are
 * chained: each callback parses its response and, only if parsing succeeded, issues the next
 * request, so one failure stops the chain with just a logged warning. Starting from
 * InitialiseCanvasStatisticsData, the chain runs today per-day, today per-hour, week per-day, then
 * month per-day. Month per-day's success sets canvasStatisticsUpdated and starts the goal widgets
 * and graph calculations. Summation helpers total one metric across a list of per-day statistics,
 * and FormatNumber shortens large values for display.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static CanvasStatisticsPerDay;
using static CanvasStatisticsPerHour;

/// <summary>
/// Public per-day fields can be read by other components; the private per-hour and secondary-period
/// fields are written only by the callbacks in this class.
/// </summary>
public class CanvasStatisticsManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no duplicate check, so if several instances exist, the last one to wake
    /// replaces the earlier reference.
    /// </summary>
    public static CanvasStatisticsManager Instance;

    /// <summary>
    /// Period keys sent as the first argument of each statistics request; each Get method pairs one
    /// key with one of the two command strings below.
    /// </summary>
    public const string TODAY = "today";
    public const string YESTERDAY = "Yesterday";
    public const string WEEK = "week";
    public const string LAST_WEEK = "lweek";
    public const string MONTH = "month";
    public const string LAST_MONTH = "lmonth";
    public const string YEAR = "year";
    public const string CUSTOM = "custom";

    /// <summary>
    /// Callbacks receive a command string and compare it only against PER_DAY_COMMAND, so any other
    /// value is handled as per-hour data.
    /// </summary>
    public const string PER_HOUR_COMMAND = "per_hour";
    public const string PER_DAY_COMMAND = "per_day";

    /// <summary>
    /// False from InitialiseCanvasStatisticsData until a month per-day response parses; nothing in
    /// this class sets it back to false except that method.
    /// </summary>
    public bool canvasStatisticsUpdated;
    
    /// <summary>
    /// Its SetOdometerValues coroutine is started once month per-day data is stored, so it must be
    /// assigned before the chain reaches that step.
    /// </summary>
    public Widgets.Goals goals;

    /// <summary>
    /// Each callback assigns the ParseJson result directly, so a failed parse leaves the matching
    /// field null rather than keeping an earlier value.
    /// </summary>
    public CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsTodayPerDay;
    public CanvasStatisticsPerHour.RootCanvasStatistics canvasStatisticsTodayPerHour;

    /// <summary>
    /// Private period fields get no empty default in InitialiseCanvasStatisticsData and stay null
    /// until their own callback runs.
    /// </summary>
    CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsYesterdayPerDay;
    CanvasStatisticsPerHour.RootCanvasStatistics canvasStatisticsYesterdayPerHour;

    public CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsWeekPerDay;
    CanvasStatisticsPerHour.RootCanvasStatistics canvasStatisticsWeekPerHour;

    CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsLastWeekPerDay;
    CanvasStatisticsPerHour.RootCanvasStatistics canvasStatisticsLastWeekPerHour;

    public CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsMonthPerDay;
    CanvasStatisticsPerHour.RootCanvasStatistics canvasStatisticsMonthPerHour;

    CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsLastMonthPerDay;
    CanvasStatisticsPerHour.RootCanvasStatistics canvasStatisticsLastMonthPerHour;

    CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsYearPerDay;
    CanvasStatisticsPerHour.RootCanvasStatistics canvasStatisticsYearPerHour;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Resets the flag and gives the four public period fields empty objects, so they are non-null
    /// while requests are pending, then starts the chain with today per-day.
    /// </summary>
    public void InitialiseCanvasStatisticsData()
    {
        canvasStatisticsUpdated = false;
        canvasStatisticsTodayPerDay = new CanvasStatisticsPerDay.RootCanvasStatistics();
        canvasStatisticsTodayPerHour = new CanvasStatisticsPerHour.RootCanvasStatistics();

        canvasStatisticsWeekPerDay = new CanvasStatisticsPerDay.RootCanvasStatistics();
        canvasStatisticsMonthPerDay = new CanvasStatisticsPerDay.RootCanvasStatistics();

        // Only the first request is issued here; each later one is started from inside the
        // previous callback, so requests run one after another rather than in parallel.
        GetTodayCanvasStatisticsPerDay();
    }

    #region Today 
    public void GetTodayCanvasStatisticsPerDay()
    {
        // TodayDataCallback handles both the per-day and per-hour replies for this period, telling
        // them apart by the command it receives.
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(TODAY, API.SysalinAPI.userUuid, PER_DAY_COMMAND, TodayDataCallback, "", "");
    }

    public void GetTodayCanvasStatisticsPerHour()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(TODAY, API.SysalinAPI.userUuid, PER_HOUR_COMMAND, TodayDataCallback, "", "");
    }

    /// <summary>
    /// Two-stage handler: per-day success requests today's per-hour data, per-hour success moves on
    /// to week per-day; on failure the chain stops with a warning and no retry.
    /// </summary>
    public void TodayDataCallback(string command, string data)
    {
        if (command == PER_DAY_COMMAND)
        {
            // ParseJson returns null for empty, malformed or error-bearing responses, and that
            // null is the only failure signal checked here.
            canvasStatisticsTodayPerDay = ParseJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);
            if (canvasStatisticsTodayPerDay != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetTodayCanvasStatisticsPerHour();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }

        else
        {
            canvasStatisticsTodayPerHour = ParseJson<CanvasStatisticsPerHour.RootCanvasStatistics>(data);
            if (canvasStatisticsTodayPerHour != null)
            {
                Debug.Log("Successfully processed JSON data.");
                // Chains on to week per-day, not to yesterday.
                GetWeekCanvasStatisticsPerDay();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }
    }
    #endregion

    #region Yesterday 
    public void GetYesterdayCanvasStatisticsPerDay()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(YESTERDAY, API.SysalinAPI.userUuid, PER_DAY_COMMAND, YesterdayDataCallback, "", "");
    }

    public void GetYesterdayCanvasStatisticsPerHour()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(YESTERDAY, API.SysalinAPI.userUuid, PER_HOUR_COMMAND, YesterdayDataCallback, "", "");
    }

    /// <summary>
    /// Same pattern as TodayDataCallback; once both yesterday replies parse, control joins the main
    /// chain at week per-day.
    /// </summary>
    public void YesterdayDataCallback(string command, string data)
    {
        if (command == PER_DAY_COMMAND)
        {
            canvasStatisticsYesterdayPerDay = ParseJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);
            if (canvasStatisticsYesterdayPerDay != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetYesterdayCanvasStatisticsPerHour();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }

        else
        {
            canvasStatisticsYesterdayPerHour = ParseJson<CanvasStatisticsPerHour.RootCanvasStatistics>(data);
            if (canvasStatisticsYesterdayPerHour != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetWeekCanvasStatisticsPerDay();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }
    }
    #endregion
    #region Week 
    public void GetWeekCanvasStatisticsPerDay()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(WEEK, API.SysalinAPI.userUuid, PER_DAY_COMMAND, WeekDataCallback, "", "");
    }

    public void GetWeekCanvasStatisticsPerHour()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(WEEK, API.SysalinAPI.userUuid, PER_HOUR_COMMAND, WeekDataCallback, "", "");
    }

    /// <summary>
    /// Per-day success jumps straight to month per-day without requesting week per-hour; the
    /// per-hour branch, when reached through GetWeekCanvasStatisticsPerHour, continues to last
    /// week.
    /// </summary>
    public void WeekDataCallback(string command, string data)
    {
        if (command == PER_DAY_COMMAND)
        {
            canvasStatisticsWeekPerDay = ParseJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);
            if (canvasStatisticsWeekPerDay != null)
            {
                Debug.Log("Successfully processed JSON data.");
                // This is the step taken during the initial chain, so week per-hour and last week
                // data are not fetched along that path.
                GetMonthCanvasStatisticsPerDay();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }

        else
        {
            canvasStatisticsWeekPerHour = ParseJson<CanvasStatisticsPerHour.RootCanvasStatistics>(data);
            if (canvasStatisticsWeekPerHour != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetLastWeekCanvasStatisticsPerDay();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }
    }
    #endregion

    #region Last Week 
    public void GetLastWeekCanvasStatisticsPerDay()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(LAST_WEEK, API.SysalinAPI.userUuid, PER_DAY_COMMAND, LastWeekDataCallback, "", "");
    }

    public void GetLastWeekCanvasStatisticsPerHour()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(LAST_WEEK, API.SysalinAPI.userUuid, PER_HOUR_COMMAND, LastWeekDataCallback, "", "");
    }

    /// <summary>
    /// Last week's handler follows the same two-stage pattern and, once both replies parse, rejoins
    /// at month per-day.
    /// </summary>
    public void LastWeekDataCallback(string command, string data)
    {
        if (command == PER_DAY_COMMAND)
        {
            canvasStatisticsLastWeekPerDay = ParseJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);
            if (canvasStatisticsLastWeekPerDay != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetLastWeekCanvasStatisticsPerHour();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }

        else
        {
            canvasStatisticsLastWeekPerHour = ParseJson<CanvasStatisticsPerHour.RootCanvasStatistics>(data);
            if (canvasStatisticsLastWeekPerHour != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetMonthCanvasStatisticsPerDay();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }
    }
    #endregion

    #region Month 
    public void GetMonthCanvasStatisticsPerDay()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(MONTH, API.SysalinAPI.userUuid, PER_DAY_COMMAND, MonthDataCallback, "", "");
    }

    public void GetMonthCanvasStatisticsPerHour()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(MONTH, API.SysalinAPI.userUuid, PER_HOUR_COMMAND, MonthDataCallback, "", "");
    }

    /// <summary>
    /// Month per-day success ends the initial chain and triggers downstream calculations; the
    /// per-hour branch instead continues into last month and then year.
    /// </summary>
    public void MonthDataCallback(string command, string data)
    {
        if (command == PER_DAY_COMMAND)
        {
            canvasStatisticsMonthPerDay = ParseJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);
            if (canvasStatisticsMonthPerDay != null)
            {
                Debug.Log("Successfully processed JSON data.");
                // Set before the consumers start, so any of them that checks the flag already sees
                // true.
                canvasStatisticsUpdated = true;
                // StartCoroutine runs each coroutine synchronously up to its first yield before
                // returning, so both goal coroutines take their first step before CalculateAllData
                // runs.
                StartCoroutine(goals.SetOdometerValues());
                StartCoroutine(GoalsWidgetManager.Instance.InitializeData());
                // Runs synchronously after both coroutines have started; this branch requests
                // nothing further, so month per-hour data is not fetched from here.
                GraphValuesDerivationManager.Instance.CalculateAllData();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }

        else
        {
            canvasStatisticsMonthPerHour = ParseJson<CanvasStatisticsPerHour.RootCanvasStatistics>(data);
            if (canvasStatisticsMonthPerHour != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetLastMonthCanvasStatisticsPerDay();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }
    }
    #endregion
    #region Last Month 
    public void GetLastMonthCanvasStatisticsPerDay()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(LAST_MONTH, API.SysalinAPI.userUuid, PER_DAY_COMMAND, LastMonthDataCallback, "", "");
    }

    public void GetLastMonthCanvasStatisticsPerHour()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(LAST_MONTH, API.SysalinAPI.userUuid, PER_HOUR_COMMAND, LastMonthDataCallback, "", "");
    }

    /// <summary>
    /// Last month handler: per-day success requests per-hour data, and per-hour success moves on to
    /// year.
    /// </summary>
    public void LastMonthDataCallback(string command, string data)
    {
        if (command == PER_DAY_COMMAND)
        {
            canvasStatisticsLastMonthPerDay = ParseJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);
            if (canvasStatisticsLastMonthPerDay != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetLastMonthCanvasStatisticsPerHour();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }

        else
        {
            canvasStatisticsLastMonthPerHour = ParseJson<CanvasStatisticsPerHour.RootCanvasStatistics>(data);
            if (canvasStatisticsLastMonthPerHour != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetYearCanvasStatisticsPerDay();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }
    }
    #endregion
    #region Year 
    public void GetYearCanvasStatisticsPerDay()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(YEAR, API.SysalinAPI.userUuid, PER_DAY_COMMAND, YearDataCallback, "", "");
    }

    public void GetYearCanvasStatisticsPerHour()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(YEAR, API.SysalinAPI.userUuid, PER_HOUR_COMMAND, YearDataCallback, "", "");
    }

    /// <summary>
    /// Year is the end of every chain: once its per-hour data parses, nothing further is requested.
    /// </summary>
    public void YearDataCallback(string command, string data)
    {
        if (command == PER_DAY_COMMAND)
        {
            canvasStatisticsYearPerDay = ParseJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);
            if (canvasStatisticsYearPerDay != null)
            {
                Debug.Log("Successfully processed JSON data.");
                GetYearCanvasStatisticsPerHour();
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }

        else
        {
            canvasStatisticsYearPerHour = ParseJson<CanvasStatisticsPerHour.RootCanvasStatistics>(data);
            if (canvasStatisticsYearPerHour != null)
            {
                Debug.Log("Successfully processed JSON data.");
            }
            else
            {
                Debug.LogWarning("Failed to parse JSON. Handling gracefully.");
            }
        }
    }
    #endregion

    /// <summary>
    /// Sums hours across the list, rounding each entry to one decimal before adding, so the total
    /// can differ from rounding the exact sum; "2:20" contributes 2.3 rather than 2.333. An empty
    /// list returns 0, and an unparseable time string contributes 0 after ConvertTimeStringToHours
    /// logs an error.
    /// </summary>
    public float ReturnTotalTimeInField(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        float total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += (float)Math.Round(ConvertTimeStringToHours(statistic.metrics.timeInField), 1);
        }

        return total;
    }

    /// <summary>
    /// Plain sum of doorsKnocked over the list, with an empty list yielding 0; the integer total
    /// helpers below use the same loop, each for one metric.
    /// </summary>
    public int ReturnTotalDoorsKnocked(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        int total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += statistic.metrics.doorsKnocked;
        }

        return total;
    }

    public int ReturnTotalDecisionMakers(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        int total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += statistic.metrics.decisionMakers;
        }

        return total;
    }

    public int ReturnTotalLooping(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        int total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += statistic.metrics.looping;
        }

        return total;
    }

    public int ReturnTotalDq(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        int total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += statistic.metrics.dq;
        }

        return total;
    }

    public int ReturnTotalAppointments(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        int total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += statistic.metrics.appointments;
        }

        return total;
    }

    public int ReturnTotalSits(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        int total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += statistic.metrics.sits;
        }

        return total;
    }

    public int ReturnTotalSales(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        int total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += statistic.metrics.sales;
        }

        return total;
    }

    public int ReturnTotalCompensation(List<CanvasStatisticsPerDay.Statistic> statisticsList)
    {
        int total = 0;

        foreach (CanvasStatisticsPerDay.Statistic statistic in statisticsList)
        {
            total += statistic.metrics.compensation;
        }

        return total;
    }

    /// <summary>
    /// Converts "H:M" to fractional hours: "7:30" gives 7 + 30/60 = 7.5. Minutes are not
    /// range-checked, so "1:90" gives 2.5, and a string with seconds such as "7:30:00" splits into
    /// three parts and returns 0.
    /// </summary>
    public float ConvertTimeStringToHours(string timeString)
    {
        // Split the string into hours and minutes
        string[] parts = timeString.Split(':');

        if (parts.Length != 2)
        {
            Debug.LogError("Invalid time format. Expected format: HH:MM");
            return 0f;
        }

        int hours, minutes;
        // Both halves must parse as integers; "7:3a" fails and returns 0 with an error logged,
        // which callers cannot tell apart from a real zero.
        if (int.TryParse(parts[0], out hours) && int.TryParse(parts[1], out minutes))
        {
            // Convert time to a decimal representation
            return hours + (minutes / 60f);
        }
        else
        {
            Debug.LogError("Invalid time values. Ensure hours and minutes are integers.");
            return 0f;
        }
    }

    /// <summary>
    /// Shortens large values with a suffix; metric selects one decimal for T, B and M and disables
    /// the K form. Example: 1,234,567 gives "1M" when metric is false and "1.2M" when true; 15,300
    /// gives "15K" or "15,300".
    /// </summary>
    public string FormatNumber(float number, bool metric)
    {
        // Checks run from largest to smallest, so each value takes the biggest suffix it reaches;
        // negative values skip every branch and fall through to N0.
        if (number >= 1_000_000_000_000) // Trillions
        {
            if (!metric)
                return $"{(number / 1_000_000_000_000f):F0}T";
            else return $"{(number / 1_000_000_000_000f):F1}T";
        }
        if (number >= 1_000_000_000) // Billions
        {
            if (!metric)
                return $"{(number / 1_000_000_000f):F0}B";
            else return $"{(number / 1_000_000_000f):F1}B";
        }
        if (number >= 1_000_000) // Millions
        {
            // F0 rounds rather than truncates, so 9,600,000 with metric false shows "10M".
            if (!metric)
                return $"{(number / 1_000_000f):F0}M";
            else return $"{(number / 1_000_000f):F1}M";
        }
        // Values below 10,000 keep full digits, so 9,600 stays "9,600"; with metric true, even
        // 500,000 prints in full.
        if (number >= 10_000 && !metric) // Thousands (only from 10K upwards to prevent premature shortening)
        {
            return $"{(number / 1_000f):F0}K";
        }
        // N0 rounds to a whole number using the current culture's group separator, so 999.6 shows
        // "1,000".
        return number.ToString("N0"); // Standard formatting
    }

    /// <summary>
    /// Safely parses JSON while handling exceptions and invalid formats.
    /// </summary>
    private T ParseJson<T>(string data) where T : class
    {
        // Every failure path returns null instead of throwing, and callers treat null as the only
        // sign of failure.
        try
        {
            // Check if data is null or empty before parsing
            if (string.IsNullOrWhiteSpace(data))
            {
                Debug.LogError("Received empty JSON response.");
                return null;
            }

            // Validate JSON structure before parsing (check if it starts with '{' or '[')
            string trimmedData = data.Trim();
            // Leading whitespace is trimmed first, so " {..." passes; a response that starts with
            // anything else, such as plain text or markup, is rejected here.
            if (!trimmedData.StartsWith("{") && !trimmedData.StartsWith("["))
            {
                Debug.LogError("Invalid JSON format detected.");
                return null;
            }

            // Check if JSON contains an error field from API
            if (trimmedData.Contains("\"error\"") || trimmedData.Contains("\"Exception\""))
            {
                // The check matches the quoted word anywhere in the text, so a response whose keys
                // or values contain "error" or "Exception" is also rejected.
                Debug.LogError("API returned an error message.");
                return null;
            }

            // Attempt to parse JSON data
            T result = JsonUtility.FromJson<T>(data);

            // Ensure result is not null before returning
            if (result == null)
            {
                Debug.LogError("Parsed JSON object is null. Possible invalid format.");
                return null;
            }

            Debug.Log("JSON parsed successfully.");
            return result;
        }
        catch (ArgumentException e)
        {
            // JsonUtility reports malformed JSON as an ArgumentException, so that case gets its
            // own message; any other exception lands in the general catch below.
            Debug.LogError("JSON parsing failed (Invalid Argument): " + e.Message);
        }
        catch (Exception e)
        {
            Debug.LogError("Unexpected error while parsing JSON: " + e.Message);
        }

        // Reached only after an exception, since every other path returns inside the try.
        return null; // Return null to prevent app crash
    }
}
