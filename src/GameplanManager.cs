/*
 * Builds the gameplan panel. A coroutine waits until both the gamification targets and the canvas
 * statistics are ready, then assembles one GameplanDataTileObject per metric from the
 * month-per-day statistics and the base distribution. InitializeGameplanTiles then replaces the
 * panel's children with one prefab instance per list entry. IntialiseGameplanTiles hides the panel
 * behind a loader until the tiles exist, so starting the coroutine directly skips hiding the panel
 * and opening the loader. A helper also turns "H:MM" text into decimal hours.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI;
using Sysalin.UI.Animations;
using UI.Effects;

public class GameplanManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference assigned in Awake; with more than one instance, the last to wake
    /// replaces the others.
    /// </summary>
    public static GameplanManager Instance;

    public GameObject gameplanDataTileParentPrefeb;
    public GameObject gameplanContentParentPanel;

    /// <summary>
    /// Rebuilt from scratch on each run of CreateGameplanTileObjects; its order is the order in
    /// which the tiles appear.
    /// </summary>
    public List<GameplanDataTileObject> listOfGameplanObjects;

    public UiFadeAlpha gameplanPanel;
    public UIModalTweenerController loader;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Hides the panel and opens the loader before starting the build; InitializeGameplanTiles
    /// reverses both once the tiles are created.
    /// </summary>
    public void IntialiseGameplanTiles()
    {
        gameplanPanel.Hide();
        loader.Open();

        StartCoroutine(CreateGameplanTileObjects());
    }

    public IEnumerator CreateGameplanTileObjects()
    {
        // GamificationAlgorithmManager.ParseConfigurationData clears both flags, so these waits
        // hold until a fresh configuration parse and statistics update have finished; if either
        // never becomes true, the loader stays open.
        yield return new WaitUntil(() => GamificationAlgorithmManager.Instance.gamificationInitialized);
        yield return new WaitUntil(() => CanvasStatisticsManager.Instance.canvasStatisticsUpdated);

        // Clearing first keeps repeated runs from appending a second set of six entries.
        listOfGameplanObjects.Clear();

        GameplanDataTileObject gKnockingHours = new GameplanDataTileObject();
        gKnockingHours.headingData = "Time in field (hours)";
        // Math.Round takes the float as a double and rounds half to even, so 2.5 hours becomes 2
        // and 3.5 becomes 4; the result is then cast back to float.
        gKnockingHours.current = (float)Math.Round(CanvasStatisticsManager.Instance.ReturnTotalTimeInField
            (CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics));
        gKnockingHours.totalMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .timeInFieldHours.total);
        gKnockingHours.perDayMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .timeInFieldHours.perDay);
        gKnockingHours.perWeekMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .timeInFieldHours.perWeek);
        gKnockingHours.perMonthMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .timeInFieldHours.perMonth);

        listOfGameplanObjects.Add(gKnockingHours);

        GameplanDataTileObject gDoorsKnocked = new GameplanDataTileObject();
        gDoorsKnocked.headingData = "Doors Knocked";
        // Of the current values, only time in field is rounded; the count totals are assigned as
        // returned.
        gDoorsKnocked.current = CanvasStatisticsManager.Instance.ReturnTotalDoorsKnocked
            (CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics);
        gDoorsKnocked.totalMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .doorsKnocked.total);
        gDoorsKnocked.perDayMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .doorsKnocked.perDay);
        gDoorsKnocked.perWeekMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .doorsKnocked.perWeek);
        gDoorsKnocked.perMonthMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .doorsKnocked.perMonth);

        listOfGameplanObjects.Add(gDoorsKnocked);

        GameplanDataTileObject gDecisionMakers = new GameplanDataTileObject();
        gDecisionMakers.headingData = "Decision Makers";
        gDecisionMakers.current = CanvasStatisticsManager.Instance.ReturnTotalDecisionMakers
            (CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics);
        gDecisionMakers.totalMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .decisionMakers.total);
        gDecisionMakers.perDayMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .decisionMakers.perDay);
        gDecisionMakers.perWeekMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .decisionMakers.perWeek);
        gDecisionMakers.perMonthMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .decisionMakers.perMonth);

        listOfGameplanObjects.Add(gDecisionMakers);

        GameplanDataTileObject gAppointments = new GameplanDataTileObject();
        gAppointments.headingData = "Appointments";
        gAppointments.current = CanvasStatisticsManager.Instance.ReturnTotalAppointments
            (CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics);
        gAppointments.totalMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .appointments.total);
        gAppointments.perDayMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .appointments.perDay);
        gAppointments.perWeekMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .appointments.perWeek);
        gAppointments.perMonthMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .appointments.perMonth);

        listOfGameplanObjects.Add(gAppointments);

        GameplanDataTileObject gSitsCompensation = new GameplanDataTileObject();
        gSitsCompensation.headingData = "Sits";
        gSitsCompensation.current = CanvasStatisticsManager.Instance.ReturnTotalSits
            (CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics);
        gSitsCompensation.totalMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .sits.total);
        gSitsCompensation.perDayMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .sits.perDay);
        gSitsCompensation.perWeekMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .sits.perWeek);
        gSitsCompensation.perMonthMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .sits.perMonth);

        listOfGameplanObjects.Add(gSitsCompensation);

        GameplanDataTileObject gSalesCompensation = new GameplanDataTileObject();
        gSalesCompensation.headingData = "Sales";
        gSalesCompensation.current = CanvasStatisticsManager.Instance.ReturnTotalSales
            (CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay.statistics);
        gSalesCompensation.totalMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .sales.total);
        gSalesCompensation.perDayMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .sales.perDay);
        gSalesCompensation.perWeekMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .sales.perWeek);
        gSalesCompensation.perMonthMaximum = (float)Math.Round(GamificationAlgorithmManager.Instance.baseDistribution
            .sales.perMonth);

        listOfGameplanObjects.Add(gSalesCompensation);

        // Called inline once the list is complete, so the tiles are built from all six entries.
        InitializeGameplanTiles();
    }

    public void InitializeGameplanTiles()
    {
        // Destroy is deferred to the end of the frame, so the old tiles still sit under the parent
        // while the new ones are instantiated beside them during this frame.
        foreach (Transform child in gameplanContentParentPanel.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (GameplanDataTileObject gameplanObject in listOfGameplanObjects)
        {
            // The prefab's root object must carry a GameplanDataTileParentManager, because
            // GetComponent is called on the instantiated object itself.
            Instantiate(gameplanDataTileParentPrefeb,
            gameplanContentParentPanel.transform).GetComponent<GameplanDataTileParentManager>().SetDetails(gameplanObject);
        }

        // The loader closes and the panel shows only after every tile has been created.
        loader.Close();
        gameplanPanel.Show();
    }

    /// <summary>
    /// Turns "H:MM" text into fractional hours: "7:30" gives 7.5, "1:90" gives 2.5 because minutes
    /// are not range-checked, and "-1:30" gives -0.5. Text that does not split into exactly two
    /// integer parts logs an error and returns 0.
    /// </summary>
    public float ConvertTimeStringToHours(string timeString)
    {
        // Split the string by the colon
        string[] parts = timeString.Split(':');

        // Ensure the string is in the correct format
        if (parts.Length != 2)
        {
            Debug.LogError("Invalid time format. Expected format: HH:MM");
            return 0f;
        }

        // Try to parse hours and minutes
        if (int.TryParse(parts[0], out int hours) && int.TryParse(parts[1], out int minutes))
        {
            // Convert minutes to a fraction of an hour
            float totalHours = hours + (minutes / 60f);
            return totalHours;
        }
        else
        {
            Debug.LogError("Invalid time values. Ensure hours and minutes are integers.");
            return 0f;
        }
    }
}
