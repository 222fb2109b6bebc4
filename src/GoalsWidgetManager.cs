/*
 * Drives the goals widget. Once InitializeData sees both the gamification settings and the
 * statistics loaded, it sets the rank label and loads the period picked in the time filter
 * dropdown. A filter change shows the loader and switches every bar graph tile to that period. It
 * then builds current totals from CanvasStatisticsManager and targets from
 * GamificationAlgorithmManager's base distribution. UpdateData stores these in the public current
 * and max fields, hides the loader and picks which panel to show. Finally it calls
 * CoreDataManager.InitializeMetricsData, which reads the same fields back, so the fields must be
 * written before that call.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class GoalsWidgetManager : MonoBehaviour
{
    public enum MetricsDetailsType
    {
        COMPENSATION,
        APPOINTMENTS,
        SITS,
        SALES
    }

    /// <summary>
    /// Set in Awake; CoreDataManager reads the metric fields through it.
    /// </summary>
    public static GoalsWidgetManager Instance;

    [Header("UI Public References")]
    public TextMeshProUGUI rankText;
    public TMP_Dropdown timeFilterDropdown;

    [Header("Bar Graphs Manager Reference")]
    public BarGraphsManager barGraphsManager;

    /// <summary>
    /// Current and max pairs for the selected period, written by UpdateData. The max holds a
    /// per-day, per-week or per-month target depending on the filter.
    /// </summary>
    public float compensationCurrentData = 0;
    public float compensationMaxData;
    public float appointmentsCurrentData = 0;
    public float appointmentsMaxData;
    public float sitsCurrentData = 0;
    public float sitsMaxData;
    public float salesCurrentData = 0;
    public float salesMaxData;

    public CoreDataManager coreDataManager;
    public GameObject loader;
    public GameObject goalsPanel;
    public GameObject noProfilePanel;
    public GameObject noSetterPanel;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Maps experienceLevel values 0 to 3 onto rank names; any other level leaves the previous text
    /// in place.
    /// </summary>
    public void SetRankText()
    {
        switch (GamificationAlgorithmManager.Instance.experienceLevel)
        {
            case 0:
                rankText.text = "ROOKIE";
                break;
            case 1:
                rankText.text = "INTERMEDIATE";
                break;
            case 2:
                rankText.text = "PROFESSIONAL";
                break;
            case 3:
                rankText.text = "EXPERT";
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A coroutine, so the caller must start it with StartCoroutine. Both waits must pass before
    /// any statistics are read, because the Get methods below rely on both managers.
    /// </summary>
    public IEnumerator InitializeData()
    {
        yield return new WaitUntil(() => GamificationAlgorithmManager.Instance.gamificationInitialized);
        yield return new WaitUntil(() => CanvasStatisticsManager.Instance.canvasStatisticsUpdated);

        SetRankText();
        OnTimeFilterChange();
    }

    public void OnTimeFilterChange()
    {
        // The loader stays visible and the goals panel hidden until UpdateData runs. If a Get
        // method throws before calling UpdateData, both stay that way and only the error is
        // logged.
        loader.SetActive(true);
        goalsPanel.SetActive(false);

        // Dropdown index 0, 1 and 2 select day, week and month. Any other index loads today's
        // figures without switching the graphs, so the tiles keep their previous period.
        switch(timeFilterDropdown.value)
        {
            case 0:
                ChangeBarGraphs(GraphTileManager.GraphType.DAILY);
                GetTodayData();
                break;
            case 1:
                ChangeBarGraphs(GraphTileManager.GraphType.WEEKLY);
                GetWeekData();
                break;
            case 2:
                ChangeBarGraphs(GraphTileManager.GraphType.MONTHLY);
                GetMonthData();
                break;
            default:
                GetTodayData();
                break;
        }
    }

    public void ChangeBarGraphs(GraphTileManager.GraphType graphType)
    {
        foreach (GraphTileManager tile in barGraphsManager.graphTilesList)
        {
            tile.SwitchState(graphType);
        }
    }

    private void GetTodayData()
    {
        try
        {
            // Only the first statistics entry is read for today. A missing manager, list, entry or
            // metrics object yields null, and each current value then falls back to 0.
            var metrics = CanvasStatisticsManager.Instance?.canvasStatisticsTodayPerDay?.statistics?.Count > 0
                ? CanvasStatisticsManager.Instance.canvasStatisticsTodayPerDay.statistics[0]?.metrics
                : null;

            UpdateData(
                metrics?.compensation ?? 0,
                GamificationAlgorithmManager.Instance?.baseDistribution?.totalCompensation?.perDay ?? 0,
                metrics?.appointments ?? 0,
                GamificationAlgorithmManager.Instance?.baseDistribution?.appointments?.perDay ?? 0,
                metrics?.sits ?? 0,
                GamificationAlgorithmManager.Instance?.baseDistribution?.sits?.perDay ?? 0,
                metrics?.sales ?? 0,
                GamificationAlgorithmManager.Instance?.baseDistribution?.sales?.perDay ?? 0
            );
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error in UpdateData processing: " + ex.Message + "\n" + ex.StackTrace);
        }
    }

private void GetWeekData()
    {
        try
        {
            // Weekly current values come from the ReturnTotal methods applied to the week's
            // per-day statistics.
            var statistics = CanvasStatisticsManager.Instance?.canvasStatisticsWeekPerDay?.statistics;

            if (statistics != null && statistics.Count > 0)
            {
                UpdateData(
                    CanvasStatisticsManager.Instance?.ReturnTotalCompensation(statistics) ?? 0,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.totalCompensation?.perWeek ?? 0,
                    CanvasStatisticsManager.Instance?.ReturnTotalAppointments(statistics) ?? 0,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.appointments?.perWeek ?? 0,
                    CanvasStatisticsManager.Instance?.ReturnTotalSits(statistics) ?? 0,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.sits?.perWeek ?? 0,
                    CanvasStatisticsManager.Instance?.ReturnTotalSales(statistics) ?? 0,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.sales?.perWeek ?? 0
                );
            }
            else
            {
                // With no weekly statistics the current values are 0 but the weekly targets still
                // apply, so the panels and rings still refresh and show empty progress.
                UpdateData(
                    0f,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.totalCompensation?.perWeek ?? 0,
                    0f,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.appointments?.perWeek ?? 0,
                    0f,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.sits?.perWeek ?? 0,
                    0f,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.sales?.perWeek ?? 0
                );
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error in weekly UpdateData processing: " + ex.Message + "\n" + ex.StackTrace);
        }
    }
    
    private void GetMonthData()
    {
        try
        {
            // Follows the same flow as the week, using the month's per-day statistics and the
            // per-month targets.
            var statistics = CanvasStatisticsManager.Instance?.canvasStatisticsMonthPerDay?.statistics;

            if (statistics != null && statistics.Count > 0)
            {
                UpdateData(
                    CanvasStatisticsManager.Instance?.ReturnTotalCompensation(statistics) ?? 0,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.totalCompensation?.perMonth ?? 0,
                    CanvasStatisticsManager.Instance?.ReturnTotalAppointments(statistics) ?? 0,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.appointments?.perMonth ?? 0,
                    CanvasStatisticsManager.Instance?.ReturnTotalSits(statistics) ?? 0,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.sits?.perMonth ?? 0,
                    CanvasStatisticsManager.Instance?.ReturnTotalSales(statistics) ?? 0,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.sales?.perMonth ?? 0
                );
            }
            else
            {
                UpdateData(
                    0f,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.totalCompensation?.perMonth ?? 0,
                    0f,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.appointments?.perMonth ?? 0,
                    0f,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.sits?.perMonth ?? 0,
                    0f,
                    GamificationAlgorithmManager.Instance?.baseDistribution?.sales?.perMonth ?? 0
                );
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error in monthly UpdateData processing: " + ex.Message + "\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// Stores the figures, then resolves which panel shows. If ReturnUserTypeCheck for
    /// API.SysalinAPI.userUuid returns 0 or less, only noSetterPanel shows. Otherwise goalsPanel
    /// shows when defaultUserNoProfile is false, and noProfilePanel shows when it is true.
    /// </summary>
    private void UpdateData(
        float compensationCData,
        float compensationMData,
        float appointmentsCData,
        float appointmentsMData,
        float sitsCData,
        float sitsMData,
        float salesCData,
        float salesMData)
    {
        compensationCurrentData = compensationCData;
        compensationMaxData = compensationMData;
        appointmentsCurrentData = appointmentsCData;
        appointmentsMaxData = appointmentsMData;
        sitsCurrentData = sitsCData;
        sitsMaxData = sitsMData;
        salesCurrentData = salesCData;
        salesMaxData = salesMData;

        // The loader is hidden in every branch, including when the no-setter panel wins.
        loader.SetActive(false);

        if (!GamificationAlgorithmManager.Instance.defaultUserNoProfile)
        {
            goalsPanel.SetActive(true);
            noProfilePanel.SetActive(false);

            // This check overrides the profile branch and hides both panels that were just
            // activated.
            if (GamificationAlgorithmManager.Instance.ReturnUserTypeCheck(API.SysalinAPI.userUuid) <= 0)
            {
                noSetterPanel.SetActive(true);

                goalsPanel.SetActive(false);
                noProfilePanel.SetActive(false);
            }
            else
            {
                noSetterPanel.SetActive(false);
            }
        }
        else
        {
            goalsPanel.SetActive(false);
            noProfilePanel.SetActive(true);

            // Applies the same override, so a non-positive check hides the no-profile panel too.
            if (GamificationAlgorithmManager.Instance.ReturnUserTypeCheck(API.SysalinAPI.userUuid) <= 0)
            {
                noSetterPanel.SetActive(true);

                goalsPanel.SetActive(false);
                noProfilePanel.SetActive(false);
            }
            else
            {
                noSetterPanel.SetActive(false);
            }
        }

        // Runs whichever panel is visible. It must come after the field writes above, because it
        // reads those fields through Instance.
        coreDataManager.InitializeMetricsData();
    }
}
