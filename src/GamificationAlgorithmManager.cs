/*
 * Works out the user's base gamification targets once configuration, statistics and profile data
 * have arrived. ParseConfigurationData clears the ready flags and starts a coroutine that requests
 * statistics, waits for each source to report ready, and computes the base distribution before it
 * asks CanvasStatisticsManager to rebuild. The distribution step derives average daily working
 * hours from the profile's knocking schedule and a user type from the user's setter and sales
 * flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using Unity.Collections;
using UnityEngine;

public class GamificationAlgorithmManager : MonoBehaviour
{
    public static GamificationAlgorithmManager Instance;

    /// <summary>
    /// Cleared at the start of each parse and set only after baseDistribution is assigned, so code
    /// waiting on it reads the new targets.
    /// </summary>
    public bool gamificationInitialized;

    [Header("Algorithm Data")]
    [SerializeField, ReadOnly] private Algorithm algorithm;
    [Header("Profile Data")]
    [SerializeField, ReadOnly] private ProfileDataRoot profileData;

    [Header("User Input Variable References")]
    [SerializeField, ReadOnly] private int desiredCompensation;
    [SerializeField, ReadOnly] private int workHoursPerDay;

    [Header("Algorithm Calculated Value References")]
    public DistributionRoot baseDistribution = new DistributionRoot();

    [Header("Algorithm Dynamic Variables References")]
    [SerializeField, ReadOnly] public int experienceLevel;
    
    public bool defaultUserNoProfile;

    private void Awake()
    {
        Instance = this;
    }

    public void ParseConfigurationData()
    {
        // Both flags go false before the coroutine starts, so anything polling them waits for this
        // run instead of using a previous run's results.
        gamificationInitialized = false;
        CanvasStatisticsManager.Instance.canvasStatisticsUpdated = false;

        StartCoroutine(DelayedConfigurationParsing());
    }

    public IEnumerator DelayedConfigurationParsing()
    {
        GameplanDataManager.Instance.GetStatisticsData();

        yield return new WaitUntil(() => GamificationConfigurationAPIManager.Instance.apiCallFinished);
        yield return new WaitUntil(() => GameplanDataManager.Instance.apiCallFinished);
        yield return new WaitUntil(() => API.SysalinAPI.IsReady);

        algorithm = GamificationConfigurationAPIManager.Instance.gamificationConfiguration
            .gamification_configuration.algorithm;

        // The distribution is calculated first, so the refreshed graphs show its targets.
        yield return StartCoroutine(GetBaseDistributionData());

        RefreshStatisticsObject();
    }

    public IEnumerator GetBaseDistributionData()
    {
        yield return new WaitUntil(() => GamificationConfigurationAPIManager.Instance.apiCallFinished);
        yield return new WaitUntil(() => Core.TimeController.Instance.workingHoursCalculated);

        // get users profile data here and parse it

        profileData = JsonUtility.FromJson<ProfileDataRoot>(API.SysalinAPI.profile.ToString());

        workHoursPerDay = CalculateWorkingHours();
        experienceLevel = GamificationIndividualDataManager.Instance.ReturnExperienceIndex();
        // profileData comes from JsonUtility, which fills only the fields whose names match keys
        // in the profile JSON; absent keys leave 0 here and null for uuid, and a null uuid makes
        // ReturnUserTypeCheck return 0.
        desiredCompensation = profileData.financialGoals;

        // A schedule with no usable days yields 0 hours, which marks the user as having no
        // profile.
        defaultUserNoProfile = workHoursPerDay <= 0 ? true : false;

        baseDistribution = GamificationIndividualDataManager.Instance.CalculateUserBaseDistribution
            (desiredCompensation, workHoursPerDay, algorithm, ReturnUserTypeCheck(profileData.uuid));

        gamificationInitialized = true;
    }

    /// <summary>
    /// Averages the positive day lengths in the nested week/day schedule. Days whose times are both
    /// "00:00" or missing, whose times fail to parse, or whose end is not after the start are
    /// skipped and not counted.
    /// </summary>
    public int CalculateWorkingHours()
    {
        JSONNode schedule = API.SysalinAPI.profile["knockingSchedule"];

        if(schedule == null)
        {
            return 0;
        }

        double totalWorkingHoursSum = 0;
        int countWeeksDays = 0;

        foreach (KeyValuePair<string, JSONNode> weekData in schedule)
        {
            foreach (KeyValuePair<string, JSONNode> dayData in weekData.Value)
            {
                // A missing time counts as "00:00", so a day with neither key is skipped by the
                // next check.
                string startTime = (dayData.Value["startTime"] != null) ? (string)dayData.Value["startTime"] : "00:00";
                string endTime = (dayData.Value["endTime"] != null) ? (string)dayData.Value["endTime"] : "00:00";

                if (startTime == "00:00" && endTime == "00:00")
                {
                    continue;
                }

                if (TimeSpan.TryParse(startTime, out TimeSpan startTimeSpan) &&
                    TimeSpan.TryParse(endTime, out TimeSpan endTimeSpan))
                {
                    double hours = (endTimeSpan - startTimeSpan).TotalHours;

                    if (hours > 0)
                    {
                        totalWorkingHoursSum += hours;
                        countWeeksDays++;
                    }
                }
            }
        }

        if (countWeeksDays > 0)
        {
            // The cast binds before the division, so the sum is truncated and then
            // integer-divided: days of 8.5 h and 8 h give (int)16.5 / 2 = 16 / 2 = 8.
            return (int)totalWorkingHoursSum / countWeeksDays;
        }

        return 0;
    }

    public void RefreshStatisticsObject()
    {
        CanvasStatisticsManager.Instance.InitialiseCanvasStatisticsData();
    }

    /// <summary>
    /// Maps 1, 2, 3, 4 to 0, 1, 3, 2, so inputs 3 and 4 swap order; any other input returns 0.
    /// </summary>
    public int ReturnExperienceIndex(int index)
    {
        switch (index)
        {
            case 1:
                return 0;

            case 2:
                return 1;

            case 3:
                return 3;

            case 4:
                return 2;
        }

        return 0;
    }

    /// <summary>
    /// Returns 0 when the uuid is empty or missing from the user table, or when both flags are
    /// false; 1 for setter without sales; and 2 whenever sales is set, with or without setter.
    /// </summary>
    public int ReturnUserTypeCheck(string defaultUserUUID)
    {
        if (string.IsNullOrEmpty(defaultUserUUID))
        {
            Debug.Log("user uuid not found in ReturnUserTypeCheck");

            return 0;
        }

        if (!API.SysalinAPI.users.ContainsKey(defaultUserUUID))
        {
            Debug.Log("user not found in ReturnUserTypeCheck");

            return 0;
        }

        API.SysalinUser profileToShow = API.SysalinAPI.users[defaultUserUUID];

        if (profileToShow.setter == true && profileToShow.sales == false)
        {
            Debug.Log("user found as canvasser in ReturnUserTypeCheck");

            return 1;
        }

        if (profileToShow.setter == false && profileToShow.sales == true)
        {
            Debug.Log("user found as Closer in ReturnUserTypeCheck");

            return 2;
        }

        if (profileToShow.setter == true && profileToShow.sales == true)
        {
            Debug.Log("user found as Closer in ReturnUserTypeCheck");

            return 2;
        }

        Debug.Log("user not found in ReturnUserTypeCheck");

        return 0;
    }

}

/// <summary>
/// Target of JsonUtility.FromJson for the profile; a value loads only if its field name matches its
/// JSON key.
/// </summary>
[System.Serializable]
public class ProfileDataRoot
{
    public int financialGoals;
    public int experience;
    public string uuid;
    public string parentUuid;
    public int speed;
}

[System.Serializable]
public class DistributionRoot
{
    public IndividualField timeInFieldHours;
    public IndividualField doorsKnocked;
    public IndividualField decisionMakers;
    public IndividualField appointments;
    public IndividualField sits;
    public IndividualField sales;
    public IndividualField sitsCompensation;
    public IndividualField salesCompensation;
    public IndividualField totalCompensation;
}

/// <summary>
/// One target broken down as a total plus per-day, per-week and per-month values; GameplanManager
/// rounds each of them before display.
/// </summary>
[System.Serializable]
public class IndividualField
{
    public float total;
    public float perDay;
    public float perWeek;
    public float perMonth;
}
