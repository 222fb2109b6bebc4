/*
 * Drives the gameplan screen for one selected rep. Once the API is ready it fills the user
 * dropdown and turns the picked date into day, week and month range strings. On each user or date
 * change it hides the panel, shows a loader and asks GamificationIndividualDataManager to load
 * data. CreateListOfGameplanDataObjects then combines that manager's per-day statistics and
 * targets with the year totals from GetYearStatistics into six metric objects in a fixed order,
 * which feed the data tiles and the metrics container. The panel reappears and the loader closes
 * only in UpdateGameplanDataTiles, so the loader stays up until that rebuild runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using API;
using TMPro;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.Networking;

public class GameplanDataManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so with several instances the last one to wake is the one other classes reach.
    /// </summary>
    public static GameplanDataManager Instance;

    /// <summary>
    /// Both builders here fill it in heading order: time, doors, decision makers, appointments,
    /// sits, sales. UpdateGameplanMetricsTiles reads it by index 0 to 5, so that order must stay.
    /// </summary>
    public List<GameplanDataObject> listOfGameplanDataObjects;
    /// <summary>
    /// Tile i shows object i, so there must be no more tiles than the six objects or the loops
    /// index past the end.
    /// </summary>
    public List<GameplanV3DataTileManager> listOfGameplanDataTiles;

    public UiFadeAlpha gameplanPanel;
    public GameObject hasProfilePanel;
    public GameObject noProfilePanel;
    public GameObject noSetterPanel;
    public GameObject financialGoalPanel;

    public Sysalin.UI.Animations.UIModalTweenerController loader;

    [Header("Heading Constants References")]
    public const string TIME_IN_FIELD = "Time in field (hours)";
    public const string DOORS_KNOCKED = "Doors Knocked";
    public const string DECISION_MAKERS = "Decision Makers";
    public const string APPOINTMENTS = "Appointments";
    public const string SITS = "Sits";
    public const string SALES = "Sales";

    public const string ROOKIE = "ROOKIE";
    public const string INTERMEDIATE = "INTERMEDIATE";
    public const string PROFESSIONAL = "PROFESSIONAL";
    public const string EXPERT = "EXPERT";
    /// <summary>
    /// Year totals for the selected rep, replaced by each successful GetYearStatistics.
    /// CreateListOfGameplanDataObjects reads its time as "HH:MM" and its appointments, sits and
    /// sales as numeric strings.
    /// </summary>
    public StatisticsRoot yearStatisticsRootObject;
    /// <summary>
    /// Relative path; GetYearStatistics prefixes SysalinAPI.BaseUrl and appends the year time frame
    /// and user id.
    /// </summary>
    private static string statisticsUrl = "/modules/plugins/dashboard/stats/canvas-stat.jsp";

    public bool apiCallFinished;
    public CustomDropdown.TMP_Dropdown_Modified userDropdown;
    public TMP_Text userDropdownLabel;
    public TMP_Dropdown monthDropdown;
    /// <summary>
    /// These five strings are filled by GetDateInfo in MM/dd/yyyy form.
    /// </summary>
    public string selectedDate;
    public string selectedDateWeekStart;
    public string selectedDateWeekEnd;
    public string selectedDateMonthStart;
    public string selectedDateMonthEnd;

    [Header("Test Variables References")]
    public string uuid;
    public string startTime;
    public string endTime;
    public DateInput dateInput;

    /// <summary>
    /// While true, picking a date only recomputes the date strings; RefreshGameplanData clears it
    /// so later picks reload data.
    /// </summary>
    public bool init = true;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable so the handler is attached only while enabled and
        // is not added twice across enable cycles.
        dateInput.onDatePicked += DateChangeHandler;
    }

    private void OnDisable()
    {
        dateInput.onDatePicked -= DateChangeHandler;
    }

    /// <summary>
    /// A coroutine, so it runs only when started with StartCoroutine. It hides the panel and shows
    /// the loader, waits for the API, rebuilds the dropdown from SysalinAPI.users, then sets
    /// today's date and selects the signed-in user.
    /// </summary>
    public IEnumerator InitializeUserDropdownItems()
    {
        gameplanPanel.Hide();
        loader.Open();
        yield return new WaitUntil(() => SysalinAPI.IsReady);

        userDropdown.ResetOptions();
        userDropdown.ClearOptions();
        foreach (KeyValuePair<string, SysalinUser> user in SysalinAPI.users)
        {
            userDropdown.CreateItemPrefab(user.Value.label, user.Value.uuid, null, user.Value.color, null, false, user.Value.imgLink);
        }
        userDropdown.InitializeDropdownOptions(false);
        userDropdown.onValueChanged.AddListener(onUserChange);

        dateInput.SetValue(DateTime.Now);
        // With init still true on first run, this only fills the date strings without fetching.
        DateChangeHandler(DateTime.Now);
        InitializeDefaultUserData();
    }

    public void InitializeDefaultUserData()
    {
        // The dropdown selection is set by the uuid string, not by an index.
        uuid = SysalinAPI.userUuid;
        userDropdown.SetValue(uuid);
    }

    public void onUserChange(int index)
    {
        // The option's text is used as the uuid, and RefreshGameplanData then looks that string up
        // in SysalinAPI.users.
        uuid = userDropdown.options[index].text;
        RefreshGameplanData();
    }

    public void DateChangeHandler(DateTime dateTime)
    {
        GetDateInfo(dateTime);
        if (!init)
        {
            RefreshGameplanData();
        }
    }

    public void RefreshGameplanData()
    {
        gameplanPanel.Hide();
        loader.Open();
        // Clearing init here makes later date picks refresh too.
        init = false;
        // Throws if uuid is not a key in SysalinAPI.users.
        userDropdownLabel.text = SysalinAPI.users[uuid].label;
        // startTime and endTime are passed unchanged. CreateListOfGameplanDataObjects later reads
        // the loaded statistics from this same instance.
        GamificationIndividualDataManager.Instance.InitializeData(uuid, startTime, endTime);
    }

    /// <summary>
    /// Needs GamificationIndividualDataManager's base distribution and per-day statistics and
    /// yearStatisticsRootObject already loaded. Each metric pairs a current value with its target
    /// for the year, today, week and month, and an empty statistics list counts as 0 for that span.
    /// </summary>
    public void CreateListOfGameplanDataObjects()
    {
        listOfGameplanDataObjects.Clear();

        var data = GamificationIndividualDataManager.Instance;
        var canvasStats = CanvasStatisticsManager.Instance;
        var distribution = data.baseDistribution;
        var todayStats = data.canvasStatisticsTodayPerDay.statistics;
        var weekStats = data.canvasStatisticsWeekPerDay.statistics;
        var monthStats = data.canvasStatisticsMonthPerDay.statistics;
        string experience;

        experience = ReturnExperienceString();
        // Only the first entry of today's list is used. Its "HH:MM" time becomes hours rounded to
        // one decimal, so "1:20" gives 1.333 and then 1.3.
        float timeToday = todayStats.Count > 0 ? (float)Math.Round(ConvertTimeStringToHours(todayStats[0].metrics.timeInField), 1) : 0f;
        float timeWeek = weekStats.Count > 0 ? (float)Math.Round(canvasStats.ReturnTotalTimeInField(weekStats), 1) : 0f;
        float timeMonth = monthStats.Count > 0 ? (float)Math.Round(canvasStats.ReturnTotalTimeInField(monthStats), 1) : 0f;
        // The year time is also an "HH:MM" string converted and rounded the same way.
        GameplanDataObject timeInField = ReturnGameplanDataObject(TIME_IN_FIELD, experience,
            (float)Math.Round(ConvertTimeStringToHours(yearStatisticsRootObject.time), 1), distribution.timeInFieldHours.total,
            timeToday, distribution.timeInFieldHours.perDay,
            timeWeek, distribution.timeInFieldHours.perWeek,
            timeMonth, distribution.timeInFieldHours.perMonth);
        listOfGameplanDataObjects.Add(timeInField);

        experience = ReturnExperienceString();
        GameplanDataObject doorsKnocked = ReturnGameplanDataObject(DOORS_KNOCKED, experience,
            yearStatisticsRootObject.knocked, distribution.doorsKnocked.total,
            todayStats.Count > 0 ? todayStats[0].metrics.doorsKnocked : 0, distribution.doorsKnocked.perDay,
            weekStats.Count > 0 ? canvasStats.ReturnTotalDoorsKnocked(weekStats) : 0, distribution.doorsKnocked.perWeek,
            monthStats.Count > 0 ? canvasStats.ReturnTotalDoorsKnocked(monthStats) : 0, distribution.doorsKnocked.perMonth);
        listOfGameplanDataObjects.Add(doorsKnocked);

        experience = ReturnExperienceString();
        GameplanDataObject decisionMakers = ReturnGameplanDataObject(DECISION_MAKERS, experience,
            yearStatisticsRootObject.decision, distribution.decisionMakers.total,
            todayStats.Count > 0 ? todayStats[0].metrics.decisionMakers : 0, distribution.decisionMakers.perDay,
            weekStats.Count > 0 ? canvasStats.ReturnTotalDecisionMakers(weekStats) : 0, distribution.decisionMakers.perWeek,
            monthStats.Count > 0 ? canvasStats.ReturnTotalDecisionMakers(monthStats) : 0, distribution.decisionMakers.perMonth);
        listOfGameplanDataObjects.Add(decisionMakers);

        experience = ReturnExperienceString();
        // float.Parse throws on a non-numeric string; GetYearStatistics replaces blank
        // appointments, sits and sales with "0".
        GameplanDataObject appointments = ReturnGameplanDataObject(APPOINTMENTS, experience,
            float.Parse(yearStatisticsRootObject.appointments), distribution.appointments.total,
            todayStats.Count > 0 ? todayStats[0].metrics.appointments : 0, distribution.appointments.perDay,
            weekStats.Count > 0 ? canvasStats.ReturnTotalAppointments(weekStats) : 0, distribution.appointments.perWeek,
            monthStats.Count > 0 ? canvasStats.ReturnTotalAppointments(monthStats) : 0, distribution.appointments.perMonth);
        listOfGameplanDataObjects.Add(appointments);

        experience = ReturnExperienceString();
        GameplanDataObject sits = ReturnGameplanDataObject(SITS, experience,
            float.Parse(yearStatisticsRootObject.sits), distribution.sits.total,
            todayStats.Count > 0 ? todayStats[0].metrics.sits : 0, distribution.sits.perDay,
            weekStats.Count > 0 ? canvasStats.ReturnTotalSits(weekStats) : 0, distribution.sits.perWeek,
            monthStats.Count > 0 ? canvasStats.ReturnTotalSits(monthStats) : 0, distribution.sits.perMonth);
        listOfGameplanDataObjects.Add(sits);

        experience = ReturnExperienceString();
        GameplanDataObject sales = ReturnGameplanDataObject(SALES, experience,
            float.Parse(yearStatisticsRootObject.sales), distribution.sales.total,
            todayStats.Count > 0 ? todayStats[0].metrics.sales : 0, distribution.sales.perDay,
            weekStats.Count > 0 ? canvasStats.ReturnTotalSales(weekStats) : 0, distribution.sales.perWeek,
            monthStats.Count > 0 ? canvasStats.ReturnTotalSales(monthStats) : 0, distribution.sales.perMonth);
        listOfGameplanDataObjects.Add(sales);

        // Tiles first, so the panel is shown and the loader closed before the metrics container is
        // initialised.
        UpdateGameplanDataTiles();
        UpdateGameplanMetricsTiles();
    }

    /// <summary>
    /// Copies the arguments into a new object; for each span the current value comes before the
    /// maximum.
    /// </summary>
    public GameplanDataObject ReturnGameplanDataObject(string heading, string experience, float totalCurrent, float totalMaximum, float perDayCurrent, float perDayMaximum, float perWeekCurrent, float perWeekMaximum, float perMonthCurrent, float perMonthMaximum)
    {
        return new GameplanDataObject
        {
            headingData = heading,
            experienceData = experience,
            totalCurrent = totalCurrent,
            totalMaximum = totalMaximum,
            perDayCurrent = perDayCurrent,
            perDayMaximum = perDayMaximum,
            perWeekCurrent = perWeekCurrent,
            perWeekMaximum = perWeekMaximum,
            perMonthCurrent = perMonthCurrent,
            perMonthMaximum = perMonthMaximum
        };
    }

    /// <summary>
    /// Binds by position, so it needs all six objects in the order CreateListOfGameplanDataObjects
    /// adds them.
    /// </summary>
    public void UpdateGameplanMetricsTiles()
    {
        var metrics = MetricsContainerPanelManager.Instance;
        metrics.timeInFieldMetricsObject.gameplanDataObject = listOfGameplanDataObjects[0];
        metrics.doorsKnockedMetricsObject.gameplanDataObject = listOfGameplanDataObjects[1];
        metrics.decisionMakersMetricsObject.gameplanDataObject = listOfGameplanDataObjects[2];
        metrics.appointmentsMetricsObject.gameplanDataObject = listOfGameplanDataObjects[3];
        metrics.sitsMetricsObject.gameplanDataObject = listOfGameplanDataObjects[4];
        metrics.salesMetricsObject.gameplanDataObject = listOfGameplanDataObjects[5];
        metrics.InitialiseMetricsContainerPanel();
    }

    /// <summary>
    /// Only the signed-in default user sees the financial goal panel. The profile panels follow
    /// noProfileData unless ReturnUserTypeCheck returns 0 or less for this uuid, in which case the
    /// no-setter panel replaces both.
    /// </summary>
    public void UpdateGameplanDataTiles()
    {
        for (int i = 0; i < listOfGameplanDataTiles.Count; i++)
        {
            listOfGameplanDataTiles[i].SetDetails(listOfGameplanDataObjects[i]);
        }
        gameplanPanel.Show();
        loader.Close();

        financialGoalPanel.SetActive(uuid == SysalinAPI.DefaultUser.uuid);

        bool hasProfile = !GamificationIndividualDataManager.Instance.noProfileData;
        hasProfilePanel.SetActive(hasProfile);
        noProfilePanel.SetActive(!hasProfile);

        // Runs after the profile panels were set so it can override them.
        if (GamificationAlgorithmManager.Instance.ReturnUserTypeCheck(uuid) <= 0)
        {
            noSetterPanel.SetActive(true);
            hasProfilePanel.SetActive(false);
            noProfilePanel.SetActive(false);
            return;
        }
        noSetterPanel.SetActive(false);
    }

    /// <summary>
    /// Shows six zeroed ROOKIE placeholders, then rebuilds from loaded data. If the rebuild throws,
    /// for example on an unparsable count, the tiles keep the zeros.
    /// </summary>
    public void ResetGameplanDataTiles()
    {
        listOfGameplanDataObjects.Clear();
        string[] headings = { TIME_IN_FIELD, DOORS_KNOCKED, DECISION_MAKERS, APPOINTMENTS, SITS, SALES };
        foreach (string heading in headings)
        {
            listOfGameplanDataObjects.Add(ReturnGameplanDataObject(heading, ROOKIE, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f));
        }
        for (int i = 0; i < listOfGameplanDataTiles.Count; i++)
        {
            listOfGameplanDataTiles[i].SetDetails(listOfGameplanDataObjects[i]);
        }
        CreateListOfGameplanDataObjects();
    }

    /// <summary>
    /// Maps experienceIndex 0 to 3 to the four level names; any other value, such as -1 or 4, falls
    /// back to ROOKIE.
    /// </summary>
    public string ReturnExperienceString()
    {
        switch (GamificationIndividualDataManager.Instance.experienceIndex)
        {
            case 0:
                return ROOKIE;
            case 1:
                return INTERMEDIATE;
            case 2:
                return PROFESSIONAL;
            case 3:
                return EXPERT;
            default:
                return ROOKIE;
        }
    }

    /// <summary>
    /// Parses a full month name with the invariant culture, and anything that does not match throws
    /// a FormatException. The year is always the current one, and DaysInMonth gives day 29 for
    /// February in a leap year.
    /// </summary>
    public (string, string) GenerateFirstAndLastDate(string monthString)
    {
        int year = DateTime.Now.Year;
        DateTime month = DateTime.ParseExact(monthString, "MMMM", CultureInfo.InvariantCulture);
        DateTime firstDate = new DateTime(year, month.Month, 1);
        DateTime lastDate = new DateTime(year, month.Month, DateTime.DaysInMonth(year, month.Month));
        // The quoted slashes stay literal, so the output is MM/dd/yyyy even where the culture's
        // date separator differs.
        string first = firstDate.ToString("MM'/'dd'/'yyyy");
        string last = lastDate.ToString("MM'/'dd'/'yyyy");
        return (first, last);
    }

    public void GetStatisticsData()
    {
        // Returns at once; apiCallFinished is the only completion signal this class gives.
        StartCoroutine(GetYearStatistics());
    }

    /// <summary>
    /// Fetches the selected rep's year; apiCallFinished is set true even when the request fails.
    /// </summary>
    public IEnumerator GetYearStatistics()
    {
        // Cleared first so anything polling it sees false until this request ends.
        apiCallFinished = false;
        yield return new WaitUntil(() => SysalinAPI.IsReady);

        // uuid is read once here, so a user change during the request does not alter the URL.
        string url = SysalinAPI.BaseUrl + statisticsUrl + "?tframe=year&userId=" + uuid;
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            // On a non-200 response the previous yearStatisticsRootObject stays in place.
            if (request.responseCode != 200)
            {
                Debug.LogError(request.error);
            }
            else
            {
                string json = request.downloadHandler.text;
                Debug.Log(json);
                // Replaces the whole object, so fields missing from the JSON take the class's
                // defaults rather than keeping old values.
                yearStatisticsRootObject = JsonUtility.FromJson<StatisticsRoot>(json);
                if (string.IsNullOrWhiteSpace(yearStatisticsRootObject.appointments))
                {
                    yearStatisticsRootObject.appointments = "0";
                }
                if (string.IsNullOrWhiteSpace(yearStatisticsRootObject.sits))
                {
                    yearStatisticsRootObject.sits = "0";
                }
                if (string.IsNullOrWhiteSpace(yearStatisticsRootObject.sales))
                {
                    yearStatisticsRootObject.sales = "0";
                }
            }
            apiCallFinished = true;
        }
    }

    public void GetDateInfo(DateTime inputDate)
    {
        selectedDate = inputDate.ToString("MM'/'dd'/'yyyy");

        // DayOfWeek counts Sunday as 0, so Sunday gives -1 and is moved to 6. Weeks therefore run
        // Monday to Sunday, and a Wednesday (3) steps back 2 days.
        int daysSinceMonday = (int)inputDate.DayOfWeek - 1;
        if (daysSinceMonday < 0)
        {
            daysSinceMonday = 6;
        }
        DateTime weekStart = inputDate.AddDays(-daysSinceMonday);
        DateTime weekEnd = weekStart.AddDays(6);
        selectedDateWeekStart = weekStart.ToString("MM'/'dd'/'yyyy");
        selectedDateWeekEnd = weekEnd.ToString("MM'/'dd'/'yyyy");

        DateTime monthStart = new DateTime(inputDate.Year, inputDate.Month, 1);
        // The first of the next month minus one day gives the last day, whatever the month's
        // length.
        DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1);
        selectedDateMonthStart = monthStart.ToString("MM'/'dd'/'yyyy");
        selectedDateMonthEnd = monthEnd.ToString("MM'/'dd'/'yyyy");
    }

    /// <summary>
    /// Expects exactly one colon. "7:45" gives 7 + 45/60 = 7.75, while "7:45:00" or a non-integer
    /// part logs an error and yields 0.
    /// </summary>
    private float ConvertTimeStringToHours(string timeString)
    {
        string[] parts = timeString.Split(':');
        if (parts.Length != 2)
        {
            Debug.LogError("Invalid time format. Expected format: HH:MM");
            return 0f;
        }
        if (int.TryParse(parts[0], out int hours) && int.TryParse(parts[1], out int minutes))
        {
            return hours + minutes / 60f;
        }
        Debug.LogError("Invalid time values. Ensure hours and minutes are integers.");
        return 0f;
    }
}
