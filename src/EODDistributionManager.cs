/*
 * Builds four target rows (Annual, Per Day, Per Week, Per Month) from
 * GamificationAlgorithmManager.Instance.baseDistribution, stores them in
 * listOfEODDistributionObjects, then rebuilds a panel by destroying its children and instantiating
 * one prefab. EODDistributionDetailsObject carries a heading plus current and maximum values for
 * six metrics, in the shape EODDistributionDetailsManager.SetDetails consumes. Maximums come from
 * the base distribution's total, perDay, perWeek and perMonth values. The current values are never
 * assigned here, so they stay at zero.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable wrapper holding a single details object under the field name
/// eoddistributiontesting; the empty constructor leaves that field null.
/// </summary>
[System.Serializable]
public class EODDistributionRoot
{
    public EODDistributionDetailsObject eoddistributiontesting;

    public EODDistributionRoot()
    {
    }
}

/// <summary>
/// Plain data row: every float defaults to 0 and heading to null until assigned.
/// </summary>
[System.Serializable]
public class EODDistributionDetailsObject
{
    public string heading;

    public float timeInFieldCurrent;
    public float timeInFieldMaximum;

    public float doorsKnockedCurrent;
    public float doorsKnockedMaximum;

    public float decisionMakersCurrent;
    public float decisionMakersMaximum;

    public float appointmentsCurrent;
    public float appointmentsMaximum;

    public float sitsCurrent;
    public float sitsMaximum;

    public float salesCurrent;
    public float salesMaximum;

    public EODDistributionDetailsObject()
    {
    }
}

public class EODDistributionManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several instances exist, the last one to wake wins.
    /// </summary>
    public static EODDistributionManager Instance;

    public bool isTesting;

    /// <summary>
    /// Instantiated once per rebuild under gameplanContentParentPanel.
    /// </summary>
    public GameObject gameplanDataTileParentPrefeb;
    public GameObject gameplanContentParentPanel;

    /// <summary>
    /// Rebuilt from scratch on each CreateEODDistributionObjects call, always in the order Annual,
    /// Per Day, Per Week, Per Month, so index 0 is the annual row.
    /// </summary>
    public List<EODDistributionDetailsObject> listOfEODDistributionObjects;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Entry point that only forwards to CreateEODDistributionObjects.
    /// </summary>
    public void InitiateEODDistributionCalculations()
    {
        CreateEODDistributionObjects();
    }

    public void CreateEODDistributionObjects()
    {
        // Clearing first keeps repeated calls from piling up rows; the list must already exist,
        // since Clear is called on it directly.
        listOfEODDistributionObjects.Clear();

        EODDistributionDetailsObject annualTotalObject = new EODDistributionDetailsObject();

        annualTotalObject.heading = "Annual";

        // Only maximums are filled for the annual row; its current fields stay at their default of
        // 0.
        annualTotalObject.timeInFieldMaximum = GamificationAlgorithmManager.Instance.baseDistribution.timeInFieldHours.total;
        annualTotalObject.doorsKnockedMaximum = GamificationAlgorithmManager.Instance.baseDistribution.doorsKnocked.total;
        annualTotalObject.decisionMakersMaximum = GamificationAlgorithmManager.Instance.baseDistribution.decisionMakers.total;
        annualTotalObject.appointmentsMaximum = GamificationAlgorithmManager.Instance.baseDistribution.appointments.total;
        annualTotalObject.sitsMaximum = GamificationAlgorithmManager.Instance.baseDistribution.sits.total;
        annualTotalObject.salesMaximum = GamificationAlgorithmManager.Instance.baseDistribution.sales.total;

        listOfEODDistributionObjects.Add(annualTotalObject);

        EODDistributionDetailsObject perDay = new EODDistributionDetailsObject();

        perDay.heading = "Per Day";

        // Copies the annual row's current values, which are still 0, so every row ends with
        // current values of 0 while its maximums come from the period-specific base values.
        perDay.timeInFieldCurrent = annualTotalObject.timeInFieldCurrent;
        perDay.timeInFieldMaximum = GamificationAlgorithmManager.Instance.baseDistribution.timeInFieldHours.perDay;
        perDay.doorsKnockedCurrent = annualTotalObject.doorsKnockedCurrent;
        perDay.doorsKnockedMaximum = GamificationAlgorithmManager.Instance.baseDistribution.doorsKnocked.perDay;
        perDay.decisionMakersCurrent = annualTotalObject.decisionMakersCurrent;
        perDay.decisionMakersMaximum = GamificationAlgorithmManager.Instance.baseDistribution.decisionMakers.perDay;
        perDay.appointmentsCurrent = annualTotalObject.appointmentsCurrent;
        perDay.appointmentsMaximum = GamificationAlgorithmManager.Instance.baseDistribution.appointments.perDay;
        perDay.sitsCurrent = annualTotalObject.sitsCurrent;
        perDay.sitsMaximum = GamificationAlgorithmManager.Instance.baseDistribution.sits.perDay;
        perDay.salesCurrent = annualTotalObject.salesCurrent;
        perDay.salesMaximum = GamificationAlgorithmManager.Instance.baseDistribution.sales.perDay;

        listOfEODDistributionObjects.Add(perDay);

        EODDistributionDetailsObject perWeek = new EODDistributionDetailsObject();

        perWeek.heading = "Per Week";

        perWeek.timeInFieldCurrent = annualTotalObject.timeInFieldCurrent;
        perWeek.timeInFieldMaximum = GamificationAlgorithmManager.Instance.baseDistribution.timeInFieldHours.perWeek;
        perWeek.doorsKnockedCurrent = annualTotalObject.doorsKnockedCurrent;
        perWeek.doorsKnockedMaximum = GamificationAlgorithmManager.Instance.baseDistribution.doorsKnocked.perWeek;
        perWeek.decisionMakersCurrent = annualTotalObject.decisionMakersCurrent;
        perWeek.decisionMakersMaximum = GamificationAlgorithmManager.Instance.baseDistribution.decisionMakers.perWeek;
        perWeek.appointmentsCurrent = annualTotalObject.appointmentsCurrent;
        perWeek.appointmentsMaximum = GamificationAlgorithmManager.Instance.baseDistribution.appointments.perWeek;
        perWeek.sitsCurrent = annualTotalObject.sitsCurrent;
        perWeek.sitsMaximum = GamificationAlgorithmManager.Instance.baseDistribution.sits.perWeek;
        perWeek.salesCurrent = annualTotalObject.salesCurrent;
        perWeek.salesMaximum = GamificationAlgorithmManager.Instance.baseDistribution.sales.perWeek;

        listOfEODDistributionObjects.Add(perWeek);

        EODDistributionDetailsObject perMonth = new EODDistributionDetailsObject();

        perMonth.heading = "Per Month";

        perMonth.timeInFieldCurrent = annualTotalObject.timeInFieldCurrent;
        perMonth.timeInFieldMaximum = GamificationAlgorithmManager.Instance.baseDistribution.timeInFieldHours.perMonth;
        perMonth.doorsKnockedCurrent = annualTotalObject.doorsKnockedCurrent;
        perMonth.doorsKnockedMaximum = GamificationAlgorithmManager.Instance.baseDistribution.doorsKnocked.perMonth;
        perMonth.decisionMakersCurrent = annualTotalObject.decisionMakersCurrent;
        perMonth.decisionMakersMaximum = GamificationAlgorithmManager.Instance.baseDistribution.decisionMakers.perMonth;
        perMonth.appointmentsCurrent = annualTotalObject.appointmentsCurrent;
        perMonth.appointmentsMaximum = GamificationAlgorithmManager.Instance.baseDistribution.appointments.perMonth;
        perMonth.sitsCurrent = annualTotalObject.sitsCurrent;
        perMonth.sitsMaximum = GamificationAlgorithmManager.Instance.baseDistribution.sits.perMonth;
        perMonth.salesCurrent = annualTotalObject.salesCurrent;
        perMonth.salesMaximum = GamificationAlgorithmManager.Instance.baseDistribution.sales.perMonth;

        listOfEODDistributionObjects.Add(perMonth);

        // Runs only after all four rows have been added.
        InitializeEODDistribution();
    }

    public void InitializeEODDistribution()
    {
        // Unity's Destroy defers removal to the end of the frame, so the old children still exist
        // alongside the new instance until then.
        foreach (Transform child in gameplanContentParentPanel.transform)
        {
            Destroy(child.gameObject);
        }

        Instantiate(gameplanDataTileParentPrefeb, gameplanContentParentPanel.transform);
    }

    /// <summary>
    /// Same H:M conversion as in CanvasStatisticsManager, plus a log of each input: "7:30" gives
    /// 7.5, and malformed input returns 0.
    /// </summary>
    private float ConvertTimeStringToHours(string timeString)
    {
        Debug.Log("Recieved time string: " + timeString);
        // Split the string into hours and minutes
        string[] parts = timeString.Split(':');

        if (parts.Length != 2)
        {
            Debug.LogError("Invalid time format. Expected format: HH:MM");
            return 0f;
        }

        if (int.TryParse(parts[0], out int hours) && int.TryParse(parts[1], out int minutes))
        {
            // Convert time to a decimal representation
            return hours + minutes / 60f;
        }
        else
        {
            Debug.LogError("Invalid time values. Ensure hours and minutes are integers.");
            return 0f;
        }
    }
}
