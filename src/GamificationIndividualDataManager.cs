using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using Unity.Collections;
using SimpleJSON;
using Core;
using API;

/// <summary>
/// Loads a rep's profile, grades their level, builds yearly targets split into day, week and month,
/// then chains statistics fetches.
/// </summary>
public class GamificationIndividualDataManager : MonoBehaviour
{
    #region Variables
    //Instance
    public static GamificationIndividualDataManager Instance;


    //Profile data
    public static JSONNode profile = new JSONObject();


    //Algorithm parsed data
    [Header("Algorithm Data"), ReadOnly][SerializeField] private Algorithm algorithm;
    [Header("User Profile Variables")] public int experienceLevel;
    int desiredCompensation;
    int workHoursPerDay;

    WorkDay _currentDay;
    public TimeSpan WorkingHours;


    //Core value references
    [Header("Core Value References"), ReadOnly][SerializeField] private float doorsKnockedPerHour;
    [ReadOnly][SerializeField] private float totalDays;
    [ReadOnly][SerializeField] private float totalWeeks;
    [ReadOnly][SerializeField] private float totalMonths;


    //Algorithm static variables
    [Header("Algorithm Static Variables References"), ReadOnly][SerializeField] private float compensationPerSit;
    [ReadOnly][SerializeField] private float compensationPerSale;
    [ReadOnly][SerializeField] private float canvasserSalePercentage;
    [ReadOnly][SerializeField] private float closerSalePercentage;

    
    //Algorithm Dynamic variables
    [Header("Algorithm Dynamic Variables References"), ReadOnly][SerializeField] public int experienceIndex;
    [ReadOnly][SerializeField] private float baseDoorsKnocked;
    [ReadOnly][SerializeField] private float decisionMakersRatio;
    [ReadOnly][SerializeField] private float appointmentsRatio;
    [ReadOnly][SerializeField] private float sitsRatio;
    [ReadOnly][SerializeField] private float salesRatio;
    [ReadOnly][SerializeField] private float timeInFieldHours;
    [ReadOnly][SerializeField] private float workWeekHours;
    [ReadOnly][SerializeField] private float loopingRatio;


    //Algorithm calculated reference
    [Header("Base Distribution Reference")]public DistributionRoot baseDistribution = new DistributionRoot();


    //Canvas Statistics data reference
    [Header("Canvas Statistics References")] public CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsTodayPerDay;
    public CanvasStatisticsPerHour.RootCanvasStatistics canvasStatisticsTodayPerHour;

    public CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsWeekPerDay;

    public CanvasStatisticsPerDay.RootCanvasStatistics canvasStatisticsMonthPerDay;

    //Canvas Statistics constants
    [Header("Canvas Statistics Constants References")] public const string TODAY = "today";
    public const string YESTERDAY = "Yesterday";
    public const string WEEK = "week";
    public const string LAST_WEEK = "lweek";
    public const string MONTH = "month";
    public const string LAST_MONTH = "lmonth";
    public const string YEAR = "year";
    public const string CUSTOM = "custom";


    public const string PER_HOUR_COMMAND = "per_hour";
    public const string PER_DAY_COMMAND = "per_day";


    //Divisors for daily, weekly and monthly distributions.
    private int dayDivisor = 260;
    private int weekDivisor = 52;
    private int monthDivisor = 12;
    private int daysInAWeek = 5;
    private int weeksInAMonth = 4;

    public string uuid;

    private string startTime;
    private string endTime;

    public bool noProfileData = false;
    public int userType; // as ReturnUserTypeCheck gives it: 0 unknown, 1 Setter, 2 Closer
    #endregion


    #region Initializers and profile check
    //Set the singleton.
    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Start and end are stored before the fetch chain begins.
    /// </summary>
    public void InitializeData(string id, string start, string end)
    {
        uuid = id;
        startTime = start;
        endTime = end;


        //Fetch profile data.
        GetProfile(uuid);
    }

    

    //Fetch the user's profile.
    /// <param name="uuid">The user's uuid.</param>
    public void GetProfile(string uuid)
    { 
        StartCoroutine(GetProfileData(uuid));
    }

    /// <summary>
    /// Coroutine that fetches profile data of a user based on their UUID from the SysalinAPI.
    /// If successful, it retrieves and parses the user's profile data, and starts the gamification algorithm process.
    /// If unsuccessful, it logs the error and stops the process.
    /// </summary>
    /// <param name="uuid">The user UUID to fetch the profile data for.</param>
    /// <returns>Yields until the profile data is successfully fetched and processed, or until an error occurs.</returns>
    public IEnumerator GetProfileData(string uuid)
    {
        yield return new WaitUntil(() => SysalinAPI.IsReady);

        string url = SysalinAPI.BaseUrl + "/" + SysalinAPI.profileUrl + "?cmd=get&uuid=" + uuid;
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            //Error check - bypass if error
            if (request.responseCode != 200)
            {
                Debug.Log(request.error);
            }
            //If no error then parse the data
            else if (request.downloadHandler != null)
            {
                //Parse data into the profile data
                profile = JSON.Parse(request.downloadHandler.text);

                //Start the gamification algorithm coroutine
                StartCoroutine(FetchAlgorithmConfiguration());
            }
            //If code reaches here something is wrong.
            else
            {
                Debug.Log("Else statement in GamificationInidividualDataManager: " + request.responseCode);
            }
        }
    }

    /// <summary>
    /// Fetches the algorithm configuration and user activity data.
    /// This method waits until the configuration API and gameplan data fetch completes
    /// before proceeding to calculate algorithm-related data.
    /// </summary>
    public IEnumerator FetchAlgorithmConfiguration()
    {
        //Check if the Gamification data API call is completed
        yield return new WaitUntil(() => GamificationConfigurationAPIManager.Instance.apiCallFinished);

        // Year statistics must be loaded before grading, because ReturnExperienceIndex reads them.
        GameplanDataManager.Instance.GetStatisticsData();

        yield return new WaitUntil(() => GameplanDataManager.Instance.apiCallFinished);


        //Save algorithm configuration - params defined as private variables at top
        algorithm = GamificationConfigurationAPIManager.Instance.gamificationConfiguration.gamification_configuration.algorithm;

        CalculateAlgorithmData();
    }

    /// <summary>
    /// Calculates the user's gamification algorithm data by processing the profile information and 
    /// distributing the user's base compensation, working hours, and performance metrics.
    /// Calls various methods to determine experience level, calculate working hours, and compute 
    /// the base distribution of compensation and other related fields.
    /// </summary>
    public void CalculateAlgorithmData()
    {
        //Experience Level
        experienceLevel = profile["experience"];

        //Desired compensation
        desiredCompensation = profile["financialGoals"];

        //Get working days per week
        workHoursPerDay = CalculateWorkingHours();

        // Distribution is computed before the zero-hours check, so with 0 working hours totalDays
        // divides by zero and becomes infinity or NaN.
        baseDistribution = CalculateUserBaseDistribution(desiredCompensation, workHoursPerDay, algorithm, GamificationAlgorithmManager.Instance.ReturnUserTypeCheck(profile["uuid"]));

        //Flag for preventing Gamification if the user hasn't set a Knocking Schedule
        if (workHoursPerDay == 0)
        {
            noProfileData = true;
        }
        else
        {
            noProfileData = false;
        }        
        // Starts the statistics chain: today per day, today per hour, week, then month, each
        // callback triggering the next.
        InitializeCanvasStatisticsDataFetch();
    }

    #endregion


    #region Calculators
    
    /// <summary>
    /// Calculates the total daily working hours based on the user's knocking schedule.
    /// If the schedule is valid, it computes the average working hours per day by summing the total hours and dividing by the number of days.
    /// </summary>
    public int CalculateWorkingHours()
    {
        // if profile is null, return default working hours
        if (profile["knockingSchedule"] == null)
        {
            return 0;
        }
        double weeklyHours = 0;
        int validDaysCount = 0;  // Count the number of valid working days

        // Loop through the working schedule
        foreach (var group in profile["knockingSchedule"])
        {
            foreach (var day in group.Value)
            {
                // Extract startTime and endTime
                string startTime = day.Value["startTime"] != null ? (string)day.Value["startTime"] : "00:00";
                string endTime = day.Value["endTime"] != null ? (string)day.Value["endTime"] : "00:00";

                // Skip "00:00" to "00:00" entries
                if (startTime == "00:00" && endTime == "00:00")
                {
                    continue; // Skip invalid (empty) days
                }

                // Parse times
                if (TimeSpan.TryParse(startTime, out var start) && TimeSpan.TryParse(endTime, out var end))
                {
                    double dailyHours = (end - start).TotalHours;

                    // Days ending at or before their start, such as overnight shifts, are left out
                    // of both the sum and the count.
                    if (dailyHours > 0)
                    {
                        weeklyHours += dailyHours; // Accumulate total daily hours
                        validDaysCount++;          // Increment valid days count
                    }
                }
            }
        }

        // Prevent division by zero and calculate average daily hours
        return validDaysCount > 0 ? ((int)weeklyHours / validDaysCount) : 0;
    }

    /// <summary>
    /// Calculates the base distribution for a user based on desired compensation, working hours, 
    /// and algorithm parameters.
    /// Computes time in the field, doors knocked, decision makers, appointments, sits, sales, 
    /// and compensation fields, dividing them into daily, weekly, and monthly values.
    /// </summary>
    public DistributionRoot CalculateUserBaseDistribution(int desiredCompensation, int workingHours, Algorithm algorithm, int type)
    {
        userType = type;
        DistributionRoot distributionResult = new DistributionRoot();
        // A grading error returns -1, and using it as a list index below throws.
        this.experienceIndex = ReturnExperienceIndex();


        Algorithm algorithmConfiguration = algorithm;

        //Static Variables
        compensationPerSit = algorithmConfiguration.comp_per_sit;
        compensationPerSale = algorithmConfiguration.comp_per_sale;
        canvasserSalePercentage = algorithmConfiguration.canvasser_sale_percentage;
        closerSalePercentage = algorithmConfiguration.closer_sale_percentage;

        //Dynamic Variables
        baseDoorsKnocked = algorithmConfiguration.levels[experienceIndex].level_standard_variables.base_doors_knocked;
        decisionMakersRatio = algorithmConfiguration.levels[experienceIndex].level_standard_variables.decision_makers_ratio;
        appointmentsRatio = algorithmConfiguration.levels[experienceIndex].level_standard_variables.appointments_ratio;
        sitsRatio = algorithmConfiguration.levels[experienceIndex].level_standard_variables.sits_ratio;
        salesRatio = algorithmConfiguration.levels[experienceIndex].level_standard_variables.sales_ratio;
        timeInFieldHours = algorithmConfiguration.levels[experienceIndex].level_standard_variables.time_in_field_hours;
        workWeekHours = algorithmConfiguration.levels[experienceIndex].level_standard_variables.work_week_hours;
        loopingRatio = algorithmConfiguration.levels[experienceIndex].level_standard_variables.looping_ratio;


        // For example, 60 base doors over 4 field hours gives 15 doors per hour.
        this.doorsKnockedPerHour = algorithmConfiguration.levels[experienceIndex].level_standard_variables.base_doors_knocked / algorithmConfiguration.levels[experienceIndex].level_standard_variables.time_in_field_hours;


        //Time in field calculator
        double calculatedTimeInField;

        //Setter
        if (userType < 2)
        {
            double calculatedTimeInField_Part1 =
                compensationPerSit + ((salesRatio) * (compensationPerSale) * (canvasserSalePercentage));

            double calculatedTimeInField_Part2 =
                (decisionMakersRatio) * (appointmentsRatio) * sitsRatio * (doorsKnockedPerHour);

            // This is pay per field hour: pay per sit plus the expected sales pay, multiplied by
            // sits produced per hour.
            calculatedTimeInField = calculatedTimeInField_Part1 * calculatedTimeInField_Part2;
        }
        //Closer
        else
        {
            double calculatedTimeInField_Part1 =
                ((salesRatio) * (compensationPerSale) * (closerSalePercentage));

            double calculatedTimeInField_Part2 =
                (decisionMakersRatio) * (appointmentsRatio) * sitsRatio * (doorsKnockedPerHour);

            calculatedTimeInField = calculatedTimeInField_Part1 * calculatedTimeInField_Part2;

        }

        //Distribute and round up to the nearest whole number
        distributionResult.timeInFieldHours = new IndividualField();
        // Hours needed in a year, for example 50000 divided by 25 per hour gives 2000 hours, 7.69
        // per day before rounding up to 8.
        distributionResult.timeInFieldHours.total = (float)(desiredCompensation / calculatedTimeInField);
        // Each split rounds up, so the per-day, per-week and per-month figures each meet or exceed
        // the yearly total spread over 260 days, 52 weeks or 12 months.
        distributionResult.timeInFieldHours.perDay = Mathf.Ceil(distributionResult.timeInFieldHours.total / dayDivisor);
        distributionResult.timeInFieldHours.perWeek = Mathf.Ceil(distributionResult.timeInFieldHours.total / weekDivisor);
        distributionResult.timeInFieldHours.perMonth = Mathf.Ceil(distributionResult.timeInFieldHours.total / monthDivisor);


        //Doors knocked calculator
        distributionResult.doorsKnocked = new IndividualField();
        // Each stage below multiplies the unrounded total of the stage before, so rounding never
        // compounds down the funnel.
        distributionResult.doorsKnocked.total = distributionResult.timeInFieldHours.total * doorsKnockedPerHour;
        distributionResult.doorsKnocked.perDay = Mathf.Ceil(distributionResult.doorsKnocked.total / dayDivisor);
        distributionResult.doorsKnocked.perWeek = Mathf.Ceil(distributionResult.doorsKnocked.total / weekDivisor);
        distributionResult.doorsKnocked.perMonth = Mathf.Ceil(distributionResult.doorsKnocked.total / monthDivisor);


        //Decision Makers calculator
        distributionResult.decisionMakers = new IndividualField();
        distributionResult.decisionMakers.total = distributionResult.doorsKnocked.total * decisionMakersRatio;
        distributionResult.decisionMakers.perDay = Mathf.Ceil(distributionResult.decisionMakers.total / dayDivisor);
        distributionResult.decisionMakers.perWeek = Mathf.Ceil(distributionResult.decisionMakers.total / weekDivisor);
        distributionResult.decisionMakers.perMonth = Mathf.Ceil(distributionResult.decisionMakers.total / monthDivisor);


        //Apointments calculator
        distributionResult.appointments = new IndividualField();
        distributionResult.appointments.total = distributionResult.decisionMakers.total * appointmentsRatio;
        distributionResult.appointments.perDay = Mathf.Ceil(distributionResult.appointments.total / dayDivisor);
        distributionResult.appointments.perWeek = Mathf.Ceil(distributionResult.appointments.total / weekDivisor);
        distributionResult.appointments.perMonth = Mathf.Ceil(distributionResult.appointments.total / monthDivisor);


        //Sits calculator
        distributionResult.sits = new IndividualField();
        distributionResult.sits.total = distributionResult.appointments.total * sitsRatio;
        distributionResult.sits.perDay = Mathf.Ceil(distributionResult.sits.total / dayDivisor);
        distributionResult.sits.perWeek = Mathf.Ceil(distributionResult.sits.total / weekDivisor);
        distributionResult.sits.perMonth = Mathf.Ceil(distributionResult.sits.total / monthDivisor);


        //Sales calculator
        distributionResult.sales = new IndividualField();
        distributionResult.sales.total = distributionResult.sits.total * salesRatio;
        distributionResult.sales.perDay = Mathf.Ceil(distributionResult.sales.total / dayDivisor);
        distributionResult.sales.perWeek = Mathf.Ceil(distributionResult.sales.total / weekDivisor);
        distributionResult.sales.perMonth = Mathf.Ceil(distributionResult.sales.total / monthDivisor);


        //Sits compensated calculator
        distributionResult.sitsCompensation = new IndividualField();
        float sitsCompTotal = userType < 2 ? distributionResult.sits.total * compensationPerSit : 0f;
        distributionResult.sitsCompensation.total = sitsCompTotal ;
        distributionResult.sitsCompensation.perDay = Mathf.Ceil(distributionResult.sitsCompensation.total / dayDivisor);
        distributionResult.sitsCompensation.perWeek = Mathf.Ceil(distributionResult.sitsCompensation.total / weekDivisor);
        distributionResult.sitsCompensation.perMonth = Mathf.Ceil(distributionResult.sitsCompensation.total / monthDivisor);


        //Sales compensated calculator
        distributionResult.salesCompensation = new IndividualField();
        // Closers (type 2, sales users in ReturnUserTypeCheck) use the closer percentage and setters
        // the canvasser percentage, matching the hours formula.
        distributionResult.salesCompensation.total = distributionResult.sales.total * compensationPerSale * (userType >= 2 ? closerSalePercentage : canvasserSalePercentage);
        distributionResult.salesCompensation.perDay = Mathf.Ceil(distributionResult.salesCompensation.total / dayDivisor);
        distributionResult.salesCompensation.perWeek = Mathf.Ceil(distributionResult.salesCompensation.total / weekDivisor);
        distributionResult.salesCompensation.perMonth = Mathf.Ceil(distributionResult.salesCompensation.total / monthDivisor);


        //Total compensated calculator
        distributionResult.totalCompensation = new IndividualField();
        // Because the hours were solved from this same rate, this total returns close to the
        // desired compensation.
        distributionResult.totalCompensation.total = (float)Math.Round(distributionResult.sitsCompensation.total + distributionResult.salesCompensation.total);
        distributionResult.totalCompensation.perDay = Mathf.Ceil(distributionResult.totalCompensation.total / dayDivisor);
        distributionResult.totalCompensation.perWeek = Mathf.Ceil(distributionResult.totalCompensation.total / weekDivisor);
        distributionResult.totalCompensation.perMonth = Mathf.Ceil(distributionResult.totalCompensation.total / monthDivisor);



        //Total days to reach target \ this value should not be rounded
        totalDays = (distributionResult.timeInFieldHours.total / workingHours);
        totalWeeks = totalDays / daysInAWeek;
        totalMonths = totalWeeks / weeksInAMonth;


        //Return the distribution data
        return distributionResult;
    }
    #endregion
    #region Canvas Statistics data methods


    //Initialises the Canvas Statistics class
    public void InitializeCanvasStatisticsDataFetch()
    {
        canvasStatisticsTodayPerDay = new CanvasStatisticsPerDay.RootCanvasStatistics();
        canvasStatisticsTodayPerHour = new CanvasStatisticsPerHour.RootCanvasStatistics();

        canvasStatisticsWeekPerDay = new CanvasStatisticsPerDay.RootCanvasStatistics();

        canvasStatisticsMonthPerDay = new CanvasStatisticsPerDay.RootCanvasStatistics();

        GetTodayCanvasStatisticsPerDay();
    }



    //Gets the today's Canvas Statistics per day
    public void GetTodayCanvasStatisticsPerDay()
    {   
        // Today's per-day figures use the selected date as both the start and the end of a custom
        // range.
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(CUSTOM, uuid, PER_DAY_COMMAND, TodayDataCallback, GameplanDataManager.Instance.selectedDate, GameplanDataManager.Instance.selectedDate);
    }

    //Gets today's Canvas Statistics per hour
    public void GetTodayCanvasStatisticsPerHour()
    {   
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(TODAY, uuid, PER_HOUR_COMMAND, TodayDataCallback, "", "");
    }

    //Gets the week's Canvas Statistics per day
    public void GetWeekCanvasStatisticsPerDay()
    {
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(CUSTOM, uuid, PER_DAY_COMMAND, WeekDataCallback, GameplanDataManager.Instance.selectedDateWeekStart, GameplanDataManager.Instance.selectedDateWeekEnd);
    }

    //Gets the month's Canvas Statistics per day 
    public void GetMonthCanvasStatisticsPerDay()
    {   
        CanvasStatisticsAPIManager.Instance.CreateCanvasStatisticsRequest(CUSTOM, uuid, PER_DAY_COMMAND, MonthDataCallback, GameplanDataManager.Instance.selectedDateMonthStart, GameplanDataManager.Instance.selectedDateMonthEnd);
    }

    public void TodayDataCallback(string command, string data)
    {
        // The same callback receives both per-day and per-hour replies and tells them apart by
        // command.
        if(command == PER_DAY_COMMAND)
        {

            canvasStatisticsTodayPerDay = JsonUtility.FromJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);

            GetTodayCanvasStatisticsPerHour();
        }
        else
        {
            canvasStatisticsTodayPerHour = JsonUtility.FromJson<CanvasStatisticsPerHour.RootCanvasStatistics>(data);

            GetWeekCanvasStatisticsPerDay();
        }
    }

    public void WeekDataCallback(string command, string data)
    {
        if(command == PER_DAY_COMMAND)
        {

            canvasStatisticsWeekPerDay = JsonUtility.FromJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);

            GetMonthCanvasStatisticsPerDay();
        }
    }

    public void MonthDataCallback(string command, string data)
    {

        canvasStatisticsMonthPerDay = JsonUtility.FromJson<CanvasStatisticsPerDay.RootCanvasStatistics>(data);

        // The month reply ends the chain, and the tiles are refreshed only here.
        GameplanDataManager.Instance.ResetGameplanDataTiles();
    }

    #endregion


    #region Utility methods
    //Returns the index for the corresponding date abbreviation.
    /// <param name="dayNameAbbreviation">The starting offset day name abbreviation.</param>
    private static int GetDayIndex(string dayNameAbbreviation)
    {
        return Array.IndexOf(CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames, dayNameAbbreviation);
    }
    #endregion


    #region Renduantes
    public int ReturnExperienceIndex()
    {
        // This method checks the ratios of decision makers, appointments, sits, and sales against the levels
        // defined in the algorithm settings and assigns an index based on the achieved level.
    
        // Helper function to safely convert a string to an integer, with a fallback value if the conversion fails.
        int SafeConvertToInt(string value)
        {
            // Attempt to convert the value to an integer (optimised conversion for ints)
            if (int.TryParse(value, out int result))
                return result;
            
            // In case of a conversion failure, it logs a warning and returns a default value of 0.
            Debug.LogWarning($"Invalid integer value: {value}. Defaulting to 0.");
            return 0;
        }

        // Method to determine the index based on the ratio and threshold levels.
        int GetIndex(float ratio, float[] thresholds)
        {
            for (int i = 0; i < thresholds.Length; i++)
            {
                // Thresholds are checked in order, so a ratio at or below level 0's ratio gives 0;
                // above all three gives 3.
                if (ratio <= thresholds[i])
                {
                    return i;
                }
            }
            return thresholds.Length; // Return the number of thresholds if no threshold is met
        }


        // Calculates the ratio between two given values (numerator and denominator).
        float GetRatio(int numerator, int denominator)
        {
            // A zero denominator gives a ratio of 0, which falls into the lowest level.
            return denominator == 0 ? 0 : (float)numerator / denominator;
        }


        try
        {
            // StatisticsRoot data holds relevant statistical data to determine the user's performance level.
            StatisticsRoot data = GameplanDataManager.Instance.yearStatisticsRootObject;
            var levels = GamificationConfigurationAPIManager.Instance.gamificationConfiguration.gamification_configuration.algorithm.levels;

            // These variables calculate the index based on the respective performance metrics (decision makers, appointments, sits, and sales).
            int decisionMakersIndex = GetIndex(GetRatio(data.decision, data.knocked), new float[]
            {
                levels[0].level_standard_variables.decision_makers_ratio,
                levels[1].level_standard_variables.decision_makers_ratio,
                levels[2].level_standard_variables.decision_makers_ratio
            });

            int appointmentsIndex = GetIndex(GetRatio(SafeConvertToInt(data.appointments), data.decision), new float[]
            {
                levels[0].level_standard_variables.appointments_ratio,
                levels[1].level_standard_variables.appointments_ratio,
                levels[2].level_standard_variables.appointments_ratio
            });

            int sitsIndex = GetIndex(GetRatio(SafeConvertToInt(data.sits), SafeConvertToInt(data.appointments)), new float[]
            {
                levels[0].level_standard_variables.sits_ratio,
                levels[1].level_standard_variables.sits_ratio,
                levels[2].level_standard_variables.sits_ratio
            });

            int salesIndex = GetIndex(GetRatio(SafeConvertToInt(data.sales), SafeConvertToInt(data.sits)), new float[]
            {
                levels[0].level_standard_variables.sales_ratio,
                levels[1].level_standard_variables.sales_ratio,
                levels[2].level_standard_variables.sales_ratio
            });

            // The level is the lowest index among the four metrics, so the weakest ratio sets the
            // level.
            return CheckNumbers(decisionMakersIndex, appointmentsIndex, sitsIndex, salesIndex);
        }
        catch (Exception ex)
        {
            // If there is any error in the process, it logs the exception message and stack trace.
            Debug.LogError($"Error in CalculateOverallIndex: {ex.Message}\n{ex.StackTrace}");
            return -1; // Return -1 in case of an error
        }
    }

    /// <summary>
    /// Checks an array of numbers and returns the smallest value between zero and the array length that it contains.
    /// </summary>
    public int CheckNumbers(params int[] numbers)
    {
        // Returns the smallest value from 0 to numbers.Length found in the array, or 0 when none
        // is present.
        for (int i = 0; i <= numbers.Length; i++)
        {
            if (Array.IndexOf(numbers, i) != -1)
            {
                return i;
            }
        }
        return 0;
    }
    
    public int CheckZeroAndReturn(string data)
    {
        // Convert.ToInt32 throws on text that is not a number, and returns 0 for a null string.
        if (Convert.ToInt32(data) <= 0)
        {
            return 0;
        }
        return Convert.ToInt32(data);
    }
    #endregion
}
