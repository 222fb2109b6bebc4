/*
 * Drives the metrics panel, where six metric rows each pair a goal tile with an actual tile and
 * the GameplanDataObject they read from. A dropdown picks day, week, month or year;
 * OnDropDownChanged maps its index to a CurrentTimeState, and SwitchTimeState pushes the matching
 * goal into every goal tile and the matching actual/goal pair into every actual tile. The data
 * objects need their values before any switch, because every switch reads them directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class MetricsContainerPanelManager : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; the last instance to wake replaces any earlier one.
    /// </summary>
    public static MetricsContainerPanelManager Instance;

    public MetricObject timeInFieldMetricsObject;
    public MetricObject doorsKnockedMetricsObject;
    public MetricObject decisionMakersMetricsObject;
    public MetricObject appointmentsMetricsObject;
    public MetricObject sitsMetricsObject;
    public MetricObject salesMetricsObject;

    /// <summary>
    /// The period last applied by SwitchTimeState; it is stored before the tiles are updated.
    /// </summary>
    public CurrentTimeState currentTimeState;

    /// <summary>
    /// Declaration order matches the dropdown indices 0 to 3 used in OnDropDownChanged, so
    /// reordering either one changes which period an option shows.
    /// </summary>
    public enum CurrentTimeState
    {
        DAY,
        WEEK,
        MONTH,
        YEAR,
    }

    public TMP_Dropdown timeChangeDropdown;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Applies the day view first, then moves the dropdown to index 0 so the visible option matches
    /// the state just applied.
    /// </summary>
    public void InitialiseMetricsContainerPanel()
    {
        SwitchTimeState(CurrentTimeState.DAY);
        // TMP_Dropdown raises onValueChanged when its value is changed in code to a different
        // index; if OnDropDownChanged listens to it, the day view is applied a second time.
        timeChangeDropdown.value = 0;
    }

    /// <summary>
    /// Indices outside 0 to 3 fall to the default case and leave the current state and the tiles
    /// unchanged.
    /// </summary>
    public void OnDropDownChanged()
    {
        switch (timeChangeDropdown.value)
        {
            case 0:
                SwitchTimeState(CurrentTimeState.DAY);
                break;

            case 1:
                SwitchTimeState(CurrentTimeState.WEEK);
                break;

            case 2:
                SwitchTimeState(CurrentTimeState.MONTH);
                break;

            case 3:
                SwitchTimeState(CurrentTimeState.YEAR);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Public, so other code can set a period directly; doing so does not move the dropdown, which
    /// keeps showing its old option.
    /// </summary>
    public void SwitchTimeState(CurrentTimeState newTimeState)
    {
        // The state is stored before the switch, so it reflects the request even for a value
        // outside the four named cases, which updates no tile.
        currentTimeState = newTimeState;

        switch (currentTimeState)
        {
            // Each case fills all six goal tiles first, then all six actual tiles; each actual
            // tile also receives the same period's maximum, which it uses to compute its
            // percentage.
            case CurrentTimeState.DAY:
                timeInFieldMetricsObject.goalDataTileManager
                    .SetDetails(timeInFieldMetricsObject.gameplanDataObject.perDayMaximum);

                doorsKnockedMetricsObject.goalDataTileManager
                    .SetDetails(doorsKnockedMetricsObject.gameplanDataObject.perDayMaximum);

                decisionMakersMetricsObject.goalDataTileManager
                    .SetDetails(decisionMakersMetricsObject.gameplanDataObject.perDayMaximum);

                appointmentsMetricsObject.goalDataTileManager
                    .SetDetails(appointmentsMetricsObject.gameplanDataObject.perDayMaximum);

                sitsMetricsObject.goalDataTileManager
                    .SetDetails(sitsMetricsObject.gameplanDataObject.perDayMaximum);

                salesMetricsObject.goalDataTileManager
                    .SetDetails(salesMetricsObject.gameplanDataObject.perDayMaximum);

                // Worked example: perDayCurrent 3 against perDayMaximum 4 shows 3 and "25%" in the
                // negative colour, while the goal tile shows 4.
                timeInFieldMetricsObject.actualDataTileManager
                    .SetDetails(timeInFieldMetricsObject.gameplanDataObject.perDayCurrent,
                    timeInFieldMetricsObject.gameplanDataObject.perDayMaximum);

                doorsKnockedMetricsObject.actualDataTileManager
                    .SetDetails(doorsKnockedMetricsObject.gameplanDataObject.perDayCurrent,
                    doorsKnockedMetricsObject.gameplanDataObject.perDayMaximum);

                decisionMakersMetricsObject.actualDataTileManager
                    .SetDetails(decisionMakersMetricsObject.gameplanDataObject.perDayCurrent,
                    decisionMakersMetricsObject.gameplanDataObject.perDayMaximum);

                appointmentsMetricsObject.actualDataTileManager
                    .SetDetails(appointmentsMetricsObject.gameplanDataObject.perDayCurrent,
                    appointmentsMetricsObject.gameplanDataObject.perDayMaximum);

                sitsMetricsObject.actualDataTileManager
                    .SetDetails(sitsMetricsObject.gameplanDataObject.perDayCurrent,
                    sitsMetricsObject.gameplanDataObject.perDayMaximum);

                salesMetricsObject.actualDataTileManager
                    .SetDetails(salesMetricsObject.gameplanDataObject.perDayCurrent,
                    salesMetricsObject.gameplanDataObject.perDayMaximum);

                break;

            // The week, month and year cases repeat the day layout with their matching fields, so
            // a new metric row needs lines in all four cases.
            case CurrentTimeState.WEEK:
                timeInFieldMetricsObject.goalDataTileManager
                    .SetDetails(timeInFieldMetricsObject.gameplanDataObject.perWeekMaximum);

                doorsKnockedMetricsObject.goalDataTileManager
                    .SetDetails(doorsKnockedMetricsObject.gameplanDataObject.perWeekMaximum);

                decisionMakersMetricsObject.goalDataTileManager
                    .SetDetails(decisionMakersMetricsObject.gameplanDataObject.perWeekMaximum);

                appointmentsMetricsObject.goalDataTileManager
                    .SetDetails(appointmentsMetricsObject.gameplanDataObject.perWeekMaximum);

                sitsMetricsObject.goalDataTileManager
                    .SetDetails(sitsMetricsObject.gameplanDataObject.perWeekMaximum);

                salesMetricsObject.goalDataTileManager
                    .SetDetails(salesMetricsObject.gameplanDataObject.perWeekMaximum);

                // Week example: 45 against a goal of 50 shows "10%" in the negative colour; 55
                // would show "10%" in the positive colour with the trend image turned.
                timeInFieldMetricsObject.actualDataTileManager
                    .SetDetails(timeInFieldMetricsObject.gameplanDataObject.perWeekCurrent,
                    timeInFieldMetricsObject.gameplanDataObject.perWeekMaximum);

                doorsKnockedMetricsObject.actualDataTileManager
                    .SetDetails(doorsKnockedMetricsObject.gameplanDataObject.perWeekCurrent,
                    doorsKnockedMetricsObject.gameplanDataObject.perWeekMaximum);

                decisionMakersMetricsObject.actualDataTileManager
                    .SetDetails(decisionMakersMetricsObject.gameplanDataObject.perWeekCurrent,
                    decisionMakersMetricsObject.gameplanDataObject.perWeekMaximum);

                appointmentsMetricsObject.actualDataTileManager
                    .SetDetails(appointmentsMetricsObject.gameplanDataObject.perWeekCurrent,
                    appointmentsMetricsObject.gameplanDataObject.perWeekMaximum);

                sitsMetricsObject.actualDataTileManager
                    .SetDetails(sitsMetricsObject.gameplanDataObject.perWeekCurrent,
                    sitsMetricsObject.gameplanDataObject.perWeekMaximum);

                salesMetricsObject.actualDataTileManager
                    .SetDetails(salesMetricsObject.gameplanDataObject.perWeekCurrent,
                    salesMetricsObject.gameplanDataObject.perWeekMaximum);
                break;

            case CurrentTimeState.MONTH:
                timeInFieldMetricsObject.goalDataTileManager
                    .SetDetails(timeInFieldMetricsObject.gameplanDataObject.perMonthMaximum);

                doorsKnockedMetricsObject.goalDataTileManager
                    .SetDetails(doorsKnockedMetricsObject.gameplanDataObject.perMonthMaximum);

                decisionMakersMetricsObject.goalDataTileManager
                    .SetDetails(decisionMakersMetricsObject.gameplanDataObject.perMonthMaximum);

                appointmentsMetricsObject.goalDataTileManager
                    .SetDetails(appointmentsMetricsObject.gameplanDataObject.perMonthMaximum);

                sitsMetricsObject.goalDataTileManager
                    .SetDetails(sitsMetricsObject.gameplanDataObject.perMonthMaximum);

                salesMetricsObject.goalDataTileManager
                    .SetDetails(salesMetricsObject.gameplanDataObject.perMonthMaximum);

                // Month example: 0 against a goal of 20 gives -100, shown as "100%" in the
                // negative colour.
                timeInFieldMetricsObject.actualDataTileManager
                    .SetDetails(timeInFieldMetricsObject.gameplanDataObject.perMonthCurrent,
                    timeInFieldMetricsObject.gameplanDataObject.perMonthMaximum);

                doorsKnockedMetricsObject.actualDataTileManager
                    .SetDetails(doorsKnockedMetricsObject.gameplanDataObject.perMonthCurrent,
                    doorsKnockedMetricsObject.gameplanDataObject.perMonthMaximum);

                decisionMakersMetricsObject.actualDataTileManager
                    .SetDetails(decisionMakersMetricsObject.gameplanDataObject.perMonthCurrent,
                    decisionMakersMetricsObject.gameplanDataObject.perMonthMaximum);

                appointmentsMetricsObject.actualDataTileManager
                    .SetDetails(appointmentsMetricsObject.gameplanDataObject.perMonthCurrent,
                    appointmentsMetricsObject.gameplanDataObject.perMonthMaximum);

                sitsMetricsObject.actualDataTileManager
                    .SetDetails(sitsMetricsObject.gameplanDataObject.perMonthCurrent,
                    sitsMetricsObject.gameplanDataObject.perMonthMaximum);

                salesMetricsObject.actualDataTileManager
                    .SetDetails(salesMetricsObject.gameplanDataObject.perMonthCurrent,
                    salesMetricsObject.gameplanDataObject.perMonthMaximum);
                break;

            // The year option reads the total fields, because IndividualField has no yearly value
            // of its own.
            case CurrentTimeState.YEAR:
                timeInFieldMetricsObject.goalDataTileManager
                    .SetDetails(timeInFieldMetricsObject.gameplanDataObject.totalMaximum);

                doorsKnockedMetricsObject.goalDataTileManager
                    .SetDetails(doorsKnockedMetricsObject.gameplanDataObject.totalMaximum);

                decisionMakersMetricsObject.goalDataTileManager
                    .SetDetails(decisionMakersMetricsObject.gameplanDataObject.totalMaximum);

                appointmentsMetricsObject.goalDataTileManager
                    .SetDetails(appointmentsMetricsObject.gameplanDataObject.totalMaximum);

                sitsMetricsObject.goalDataTileManager
                    .SetDetails(sitsMetricsObject.gameplanDataObject.totalMaximum);

                salesMetricsObject.goalDataTileManager
                    .SetDetails(salesMetricsObject.gameplanDataObject.totalMaximum);

                // A total equal to its goal gives a 0% trend, which the actual tile draws in the
                // negative colour because only a difference above zero counts as positive, unlike
                // the >= rule in GameplanV3DataTileManager.
                timeInFieldMetricsObject.actualDataTileManager
                    .SetDetails(timeInFieldMetricsObject.gameplanDataObject.totalCurrent,
                    timeInFieldMetricsObject.gameplanDataObject.totalMaximum);

                doorsKnockedMetricsObject.actualDataTileManager
                    .SetDetails(doorsKnockedMetricsObject.gameplanDataObject.totalCurrent,
                    doorsKnockedMetricsObject.gameplanDataObject.totalMaximum);

                decisionMakersMetricsObject.actualDataTileManager
                    .SetDetails(decisionMakersMetricsObject.gameplanDataObject.totalCurrent,
                    decisionMakersMetricsObject.gameplanDataObject.totalMaximum);

                appointmentsMetricsObject.actualDataTileManager
                    .SetDetails(appointmentsMetricsObject.gameplanDataObject.totalCurrent,
                    appointmentsMetricsObject.gameplanDataObject.totalMaximum);

                sitsMetricsObject.actualDataTileManager
                    .SetDetails(sitsMetricsObject.gameplanDataObject.totalCurrent,
                    sitsMetricsObject.gameplanDataObject.totalMaximum);

                salesMetricsObject.actualDataTileManager
                    .SetDetails(salesMetricsObject.gameplanDataObject.totalCurrent,
                    salesMetricsObject.gameplanDataObject.totalMaximum);
                break;

            default:
                break;
        }
    }
}

/// <summary>
/// Groups the two tiles of one metric row with the data they display; SwitchTimeState reads all
/// three, so each must be assigned.
/// </summary>
[System.Serializable]
public class MetricObject
{
    public GoalDataTileManager goalDataTileManager;
    public ActualDataTileManager actualDataTileManager;
    /// <summary>
    /// Holds both the current and the maximum value for every period; SwitchTimeState chooses among
    /// them.
    /// </summary>
    public GameplanDataObject gameplanDataObject;
}
