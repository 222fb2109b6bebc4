/*
 * Shows four goal sliders (doors knocked, appointments, sits, sales) that compare current counts
 * with targets for the period chosen in a dropdown. Start waits for SysalinAPI, subscribes to stat
 * updates and profile saves, then runs UpdateWidget, which reloads goals, fetches statistics for
 * non-day periods, copies two goal metrics into StatManager and calls UpdateVals. UpdateVals
 * starts SetOdometerValues only while the object is active; that coroutine waits for the
 * gamification and canvas statistics managers, picks the period's statistic list and goal field,
 * and passes the numbers to SetGamificationValues. A profile save only sets a flag that OnEnable
 * acts on later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using Core;
using SimpleJSON;
using TMPro;
using UI;
using UI.Effects;
using UI.Widget;
using UnityEngine;

namespace Widgets
{
    public class Goals : WidgetBase
    {
        /// <summary>
        /// Labels fill the dropdown in Awake, and UpdateWidget passes period[dropdown index].value
        /// to GetStatistics, so the list order must match the dropdown order and every dropdown
        /// index must exist here.
        /// </summary>
        [SerializeField] private List<DropDownOption> period;
        [SerializeField] private TMP_Dropdown periodDropdown;
        [SerializeField] private GoalSlider doors;
        [SerializeField] private GoalSlider appt;
        [SerializeField] private GoalSlider sites;
        [SerializeField] private GoalSlider sales;
        /// <summary>
        /// Reset to 0 at each UpdateWidget run and filled from the fetched statistics only when the
        /// selected period is not index 0.
        /// </summary>
        private int _apptAdd;
        private int _knockAdd;
        /// <summary>
        /// Set by NeedRefresh after a profile save; OnEnable reruns UpdateWidget when this is set
        /// and Start has finished.
        /// </summary>
        private bool _needRefresh;
        
        public UiFadeAlpha dataPanel;
        public UiFadeAlpha loader;

        /// <summary>
        /// True only after Start has waited for SysalinAPI and launched UpdateWidget.
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// True as soon as Start begins. Unity stops coroutines when the object is disabled, so
        /// begun-but-not-started means Start was cut off during its wait and OnEnable must run it
        /// again.
        /// </summary>
        private bool _startBegun;
        
        private void Awake()
        {
            base.Awake();
            
            // Clearing first drops any options set in the editor, so dropdown index i lines up
            // with period[i].
            periodDropdown.ClearOptions();
            var options = new List<string>();
            foreach (var option in period)
            {
                options.Add(option.label);
            }

            periodDropdown.AddOptions(options);
            // Every selection change reloads goals and statistics through OnDropdownValueChange.
            periodDropdown.onValueChanged.AddListener(OnDropdownValueChange);
        }

        private void OnEnable()
        {
            // Finished widget with a pending refresh: reload data. Start interrupted mid-wait:
            // restart it. Otherwise nothing, since Unity calls Start itself on first activation.
            if (_needRefresh && _isStarted)
            {
                StartCoroutine(UpdateWidget());
            }
            else if (_startBegun && !_isStarted)
            {
                StartCoroutine(Start());
            }
        }
        
        private IEnumerator Start()
        {
            // Removing before adding keeps a single registration when Start runs again from
            // OnEnable.
            StatManager.OnStatsUpdated -= UpdateVals;
            StatManager.OnStatsUpdated += UpdateVals;
            _startBegun = true;

            yield return new WaitUntil(() => SysalinAPI.IsReady);
            // Hooked up only after the API is ready, so saves before that do not mark the widget
            // for refresh.
            SysalinAPI.OnProfileSave += NeedRefresh;
            StartCoroutine(UpdateWidget());
            // Set right after UpdateWidget is launched, not after it completes.
            _isStarted = true;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            StatManager.OnStatsUpdated -= UpdateVals;
            // Both events are static, so a destroyed widget must leave them or it would still be
            // called.
            SysalinAPI.OnProfileSave -= NeedRefresh;
        }
        
        private void NeedRefresh()
        {
            _needRefresh = true;
            
            // Besides flagging the widget, asks the gamification manager to rebuild its statistics
            // object so the later refresh reads new values.
            GamificationAlgorithmManager.Instance.RefreshStatisticsObject();
        }

        private void UpdateVals()
        {
            // StartCoroutine fails on an inactive object, so updates that arrive while hidden are
            // skipped; OnEnable and UpdateWidget pick the data up later.
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine(SetOdometerValues());
            }
        }

        public IEnumerator SetOdometerValues()
        {
            //Waiting for CanvasStatisticsManager and GamificationAlgorithmManager to be initialized
            yield return new WaitUntil(() => GamificationAlgorithmManager.Instance?.gamificationInitialized ?? false);
            // Both flags must be true before any statistics list or goal distribution is read.
            yield return new WaitUntil(() => CanvasStatisticsManager.Instance?.canvasStatisticsUpdated ?? false);

            // Check GamificationAlgorithmManager has instance
            if (CanvasStatisticsManager.Instance == null || GamificationAlgorithmManager.Instance == null)
            {
                Debug.LogError("CanvasStatisticsManager or GamificationAlgorithmManager is null!");
                yield break;
            }

            // Gathering goals and statistics data
            try
            {
                float doorsGoal, apptsGoal, sitsGoal, salesGoal;
                int doorsCurrent, apptsCurrent, sitsCurrent, salesCurrent;
                // A missing dropdown yields -1, which falls to the default case and shows daily
                // figures.
                int period = periodDropdown?.value ?? -1;
                switch (period)
                {
                    // Day: current counts come only from the first entry of today's list, compared
                    // with the per-day goals. A null entry is replaced by a default-constructed
                    // Metrics.
                    case 0:
                        List<CanvasStatisticsPerDay.Statistic> todayStats =
                            CanvasStatisticsManager.Instance.canvasStatisticsTodayPerDay?.statistics;
                        if (todayStats != null && todayStats.Count > 0)
                        {
                            // Safely access metrics with null checks
                            CanvasStatisticsPerDay.Metrics metrics = todayStats[0]?.metrics ?? new CanvasStatisticsPerDay.Metrics();

                            doorsCurrent = metrics.doorsKnocked;
                            doorsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.doorsKnocked?.perDay ?? 0;

                            apptsCurrent = metrics.appointments;
                            apptsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.appointments?.perDay ?? 0;

                            sitsCurrent = metrics.sits;
                            sitsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.sits?.perDay ?? 0;

                            salesCurrent = metrics.sales;
                            salesGoal = GamificationAlgorithmManager.Instance.baseDistribution?.sales?.perDay ?? 0;

                            SetGamificationValues(doorsCurrent, doorsGoal, apptsCurrent, apptsGoal, sitsCurrent,
                                sitsGoal, salesCurrent, salesGoal);
                        }
                        else
                        {
                            // With no statistics for the period, every current value is 0 but the
                            // goals are still shown, so the panel never stays empty.
                            SetGamificationValues(0, GamificationAlgorithmManager.Instance.baseDistribution?.doorsKnocked?.perDay ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.appointments?.perDay ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.sits?.perDay ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.sales?.perDay ?? 0);
                        }

                        break;

                    // Week: the ReturnTotal helpers sum each metric over all entries of the week
                    // list, compared with the per-week goals.
                    case 1:
                        List<CanvasStatisticsPerDay.Statistic> weekStats =
                            CanvasStatisticsManager.Instance.canvasStatisticsWeekPerDay?.statistics;
                        if (weekStats != null && weekStats.Count > 0)
                        {
                            doorsCurrent = CanvasStatisticsManager.Instance.ReturnTotalDoorsKnocked(weekStats);
                            doorsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.doorsKnocked?.perWeek ?? 0;

                            apptsCurrent = CanvasStatisticsManager.Instance.ReturnTotalAppointments(weekStats);
                            apptsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.appointments?.perWeek ?? 0;

                            sitsCurrent = CanvasStatisticsManager.Instance.ReturnTotalSits(weekStats);
                            sitsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.sits?.perWeek ?? 0;

                            salesCurrent = CanvasStatisticsManager.Instance.ReturnTotalSales(weekStats);
                            salesGoal = GamificationAlgorithmManager.Instance.baseDistribution?.sales?.perWeek ?? 0;

                            SetGamificationValues(doorsCurrent, doorsGoal, apptsCurrent, apptsGoal, sitsCurrent,
                                sitsGoal, salesCurrent, salesGoal);
                        }
                        else
                        {
                            SetGamificationValues(0, GamificationAlgorithmManager.Instance.baseDistribution?.doorsKnocked?.perWeek ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.appointments?.perWeek ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.sits?.perWeek ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.sales?.perWeek ?? 0);
                        }

                        break;

                    // Month: same totals over the month list, against the per-month goals.
                    case 2:
                        List<CanvasStatisticsPerDay.Statistic> monthStats =
                            CanvasStatisticsManager.Instance.canvasStatisticsMonthPerDay?.statistics;
                        if (monthStats != null && monthStats.Count > 0)
                        {
                            doorsCurrent = CanvasStatisticsManager.Instance.ReturnTotalDoorsKnocked(monthStats);
                            doorsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.doorsKnocked?.perMonth ?? 0;

                            apptsCurrent = CanvasStatisticsManager.Instance.ReturnTotalAppointments(monthStats);
                            apptsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.appointments?.perMonth ?? 0;

                            sitsCurrent = CanvasStatisticsManager.Instance.ReturnTotalSits(monthStats);
                            sitsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.sits?.perMonth ?? 0;

                            salesCurrent = CanvasStatisticsManager.Instance.ReturnTotalSales(monthStats);
                            salesGoal = GamificationAlgorithmManager.Instance.baseDistribution?.sales?.perMonth ?? 0;

                            SetGamificationValues(doorsCurrent, doorsGoal, apptsCurrent, apptsGoal, sitsCurrent,
                                sitsGoal, salesCurrent, salesGoal);
                        }
                        else
                        {
                            SetGamificationValues(0, GamificationAlgorithmManager.Instance.baseDistribution?.doorsKnocked?.perMonth ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.appointments?.perMonth ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.sits?.perMonth ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.sales?.perMonth ?? 0);
                        }

                        break;
                        
                    // Any other index, such as 3 or -1, gets the day behaviour: first entry of
                    // today's list and per-day goals.
                    default:
                        List<CanvasStatisticsPerDay.Statistic> defaultStats =
                            CanvasStatisticsManager.Instance.canvasStatisticsTodayPerDay?.statistics;
                        if (defaultStats != null && defaultStats.Count > 0)
                        {
                            // Safely access metrics with null checks
                            CanvasStatisticsPerDay.Metrics metric = defaultStats[0]?.metrics ??
                                                                    new CanvasStatisticsPerDay.Metrics();

                            doorsCurrent = metric.doorsKnocked;
                            doorsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.doorsKnocked?.perDay ?? 0;

                            apptsCurrent = metric.appointments;
                            apptsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.appointments?.perDay ?? 0;

                            sitsCurrent = metric.sits;
                            sitsGoal = GamificationAlgorithmManager.Instance.baseDistribution?.sits?.perDay ?? 0;

                            salesCurrent = metric.sales;
                            salesGoal = GamificationAlgorithmManager.Instance.baseDistribution?.sales?.perDay ?? 0;

                            SetGamificationValues(doorsCurrent, doorsGoal, apptsCurrent, apptsGoal, sitsCurrent,
                                sitsGoal, salesCurrent, salesGoal);
                        }
                        else
                        {
                            SetGamificationValues(0, GamificationAlgorithmManager.Instance.baseDistribution?.doorsKnocked?.perDay ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.appointments?.perDay ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.sits?.perDay ?? 0,
                                0, GamificationAlgorithmManager.Instance.baseDistribution?.sales?.perDay ?? 0);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the coroutine ends, leaving the sliders with their
                // previous values.
                Debug.LogError($"Error in gamification processing: {ex.Message}\n{ex.StackTrace}");
            }
        }

        public void SetGamificationValues(int doorsCurrent, float doorsGoal, int apptsCurrent, float apptsGoal,
            int sitsCurrent, float sitsGoal, int salesCurrent, float salesGoal)
        {
            // Goals are cast to int, which truncates toward zero: a goal of 7.9 shows as 7.
            doors.SetGoalsData(doorsCurrent, (int)doorsGoal);
            appt.SetGoalsData(apptsCurrent, (int)apptsGoal);
            sites.SetGoalsData(sitsCurrent, (int)sitsGoal);
            sales.SetGoalsData(salesCurrent, (int)salesGoal);
            
            // Swapping the loader for the data panel here ends the loading state that
            // OnDropdownValueChange began.
            loader.Hide();
            dataPanel.Show();
        }

        /// <summary>
        /// Turns a per-hour rate into a total for the selected period. Example: WorkingWeekHours of
        /// 40 hours and statVal 2 with index 2 gives RoundToInt(40 × 4.3 × 2) = 344; with index 0
        /// and 8 working hours, 8 × 2.5 = 20.
        /// </summary>
        private int GetWorkingGoal(float statVal)
        {
            if (periodDropdown.value == 0) // day
            {
                return Mathf.RoundToInt((float)TimeController.Instance.WorkingHours.TotalHours * statVal);
            }

            if (periodDropdown.value == 1) // week
            {
                return Mathf.RoundToInt((float)TimeController.Instance.WorkingWeekHours.TotalHours * statVal);
            }

            if (periodDropdown.value == 2) // month
            {
                return Mathf.RoundToInt((float)TimeController.Instance.WorkingWeekHours.TotalHours * 4.3f * statVal);
            }

            if (periodDropdown.value == 3) // year
            {
                return Mathf.RoundToInt((float)TimeController.Instance.WorkingWeekHours.TotalHours * 52.1429f *
                                        statVal);
            }

            // Any index outside 0–3 uses the daily working hours.
            return Mathf.RoundToInt((float)TimeController.Instance.WorkingHours.TotalHours * statVal);
        }

        /// <summary>
        /// Int-argument overload so UpdateVals fits a callback that passes an int; the argument is
        /// ignored.
        /// </summary>
        private void UpdateVals(int arg0)
        {
            UpdateVals();
        }
        
        private IEnumerator UpdateWidget()
        {
            yield return new WaitUntil(() => SysalinAPI.IsReady);

            // Random.value lies in [0, 1], so the delay is at most one second.
            yield return new WaitForSeconds(UnityEngine.Random.value); // Чтобы обновлялись не одновременно.
            
            // Обновляем цели
            yield return SysalinAPI.GetGoals(true);

            // Обновляем статистику
            _apptAdd = 0;
            _knockAdd = 0;
            // Index 0 skips the statistics request, so both add-on counters stay 0 for the day
            // period.
            if (periodDropdown.value != 0)
            {
                yield return SysalinStatisticsAPI.GetStatistics(period[periodDropdown.value].value);
                _apptAdd = SysalinStatisticsAPI.StatisticsData.Appointments;
                _knockAdd = SysalinStatisticsAPI.StatisticsData.Knocked;
            }
            
            // Each StatManager goal is written only when its key is present; otherwise the earlier
            // stat value stays.
            if (SysalinAPI.metrics.HasKey("doors_knocked"))
            {
                StatManager.Instance.TrySetStat("DoorsKnockedGoal", SysalinAPI.metrics["doors_knocked"].AsFloat);
            }
            
            if (SysalinAPI.metrics.HasKey("appts"))
            {
                StatManager.Instance.TrySetStat("AppointmentsGoal", SysalinAPI.metrics["appts"].AsFloat);
            }

            // Shown before SetOdometerValues has filled the sliders; SetGamificationValues shows
            // the panel again once it has values.
            dataPanel.Show();
            loader.Hide();
            UpdateVals();
        }

        /// <summary>
        /// Reads one metric by title from the goals response and sets the slider's label, goal and
        /// current value; the title string is also used as the label.
        /// </summary>
        private void SetGoals(GoalSlider goal, string goalId)
        {
            var container = GetContainerByType(goalId);
            goal.SetLabel(goalId);
            goal.SetGoal(container["goal"]);
            goal.SetCurrentValue(container["current"]);
        }

        /// <summary>
        /// Linear search of the "metric" array: the first entry whose title equals type wins, and a
        /// new empty JSONObject is returned when none matches, so the result is never null.
        /// </summary>
        private JSONNode GetContainerByType(string type)
        {
            foreach (var c in SysalinAPI.metrics["metric"].AsArray.Values)
            {
                if (c["title"] == type)
                {
                    return c;
                }
            }

            return new JSONObject();
        }

        public void OnDropdownValueChange(int index)
        {
            // The panel stays hidden behind the loader until SetGamificationValues or UpdateWidget
            // shows it again. The index argument is unused because UpdateWidget reads
            // periodDropdown.value.
            dataPanel.Hide();
            loader.Show();
            StartCoroutine(UpdateWidget());
        }
    }
}
