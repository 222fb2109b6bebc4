/*
 * Drives a leaderboard screen. It fills the metric, period and group-by dropdowns, waits for the
 * API to be ready, then fetches data and shows the first three entries in fixed slots and the full
 * list in a table. Every dropdown change, custom date pick, re-enable or pull-to-refresh goes
 * through a coroutine that clears the view, shows the loader, awaits
 * SysalinLeaderboardAPI.GetLeaderboardData and then renders the API's static leaderBoardItems. The
 * state these paths share is the chosen group-by, the stored custom date range and a period index
 * of -1, which marks a custom range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using Sysalin;
using Sysalin.Widget.Leaderboard.API;
using TMPro;
using UI;
using UI.Effects;
using UnityEngine;
using Widgets;

namespace Leaderboard {
    public class LeaderboardController : MonoBehaviour {
        [SerializeField] private LeaderBoardTable tableContentWindow;
        [SerializeField] private UiShowUpEffectBase loaderReference;
        [SerializeField] private UiShowUpEffectBase notFoundReference;
        [SerializeField] private List<LeaderBoardItem> top3ranks;
        /// <summary>
        /// Set only at the end of Start, so OnEnable refetches only after that; the first enable,
        /// which Unity runs before Start, does not query before the API is ready.
        /// </summary>
        private bool _started;

        [Header("Matrix Dropdown Area")]
        [SerializeField] private GameObject _notSetupText;
    
        [SerializeField] private TMP_Dropdown metrics;
        [Space]
        [SerializeField] private CustomDate customDate;
        [SerializeField] private TMP_Text periodLabel;
        [SerializeField] private TMP_Dropdown periodDropdown;
        [SerializeField] private List<DropDownOption> period;
        [SerializeField] private TMP_Text _pointsText;

        [Space(5f)]
        [SerializeField] private TMP_Dropdown _groupByDropdown;
        [SerializeField] private List<DropDownOption> _groupByOptions;
        [SerializeField] private ScrollDownToRefresh _scrollDownToRefresh;
        [SerializeField] private GameObject _loadingObject;

        /// <summary>
        /// Group-by key sent with every data request. It starts as "user" and is replaced from
        /// _groupByOptions when the group-by dropdown changes.
        /// </summary>
        private string _currentSelectedGroupBy = "user";
        /// <summary>
        /// Metric index saved by RefreshCoroutine and restored after its fetch.
        /// </summary>
        private int _lastDropdownValue;
        /// <summary>
        /// Index 0 yields an empty name. Any other index reads the leaderboard at the same
        /// position, which relies on SetMetrics having added one option per leaderboard in list
        /// order.
        /// </summary>
        private string GetMetricsValue => metrics.value > 0 ? SysalinLeaderboardAPI.leaderBoards[metrics.value].name : string.Empty;
        private string _startDate, _endDate;

        /// <summary>
        /// Unity runs this Start as a coroutine because it returns IEnumerator. The dropdowns are
        /// wired before the wait, so they are populated while the API initialises.
        /// </summary>
        public IEnumerator Start() {
            _startDate = "";
            _endDate = "";
            
            InitTimeFrame();
            loaderReference.Show();
            notFoundReference.Hide();
            metrics.onValueChanged.AddListener(_ => OnChangeDropDownMetric());

            yield return new WaitUntil(() => SysalinAPI.IsReady);

            
            // Metrics and data are fetched here only when no leaderboards are loaded yet;
            // otherwise the lists the API already holds are shown.
            if (SysalinLeaderboardAPI.leaderBoards == null || SysalinLeaderboardAPI.leaderBoards.Count == 0) {
                yield return SysalinLeaderboardAPI.GetLeaderboardMetrics(true, "today", "user");
                yield return SysalinLeaderboardAPI.GetLeaderboardData("", "today", "", "", "user");
                _pointsText.text = SysalinLeaderboardAPI.LeaderboardName;
            }
            
            SetMetrics(SysalinLeaderboardAPI.leaderBoards);
            SetTopRankers(SysalinLeaderboardAPI.leaderBoardItems);

            // With no items the loader stays visible here. The request at the end of Start then
            // decides between showing results and showing the not-found panel.
            if (SysalinLeaderboardAPI.leaderBoardItems.Count > 0) {
                loaderReference.Hide();
                notFoundReference.Hide();
            }

            tableContentWindow.SetLeaderboard(SysalinLeaderboardAPI.leaderBoardItems);

            _started = true;

            // Waits one frame, then re-requests using the current dropdown selections.
            yield return null;
            OnChangeDropDownMetric();
        }

        private void InitTimeFrame() {
            periodDropdown.ClearOptions();
            var list = new List<string>();
            
            foreach (var v in period) {
                list.Add(v.label);
            }
            periodDropdown.AddOptions(list);
            periodDropdown.onValueChanged.AddListener(UpdateValues);

            // Selecting index 0 without notify avoids firing UpdateValues, and so a request,
            // during setup.
            periodDropdown.SetValueWithoutNotify(0);
            periodDropdown.placeholder.gameObject.SetActive(true);
            periodLabel.text = string.Empty;

            list.Clear();
            _groupByDropdown.ClearOptions();
            foreach (var v in _groupByOptions) {
                list.Add(v.label);
            }

            _groupByDropdown.AddOptions(list);
            _groupByDropdown.onValueChanged.AddListener(UpdateByGroup);
            _groupByDropdown.SetValueWithoutNotify(0);
        }

        /// <summary>
        /// Pull-to-refresh path. It fetches today's user-grouped data and redraws, then hands over
        /// to the metric helper, which re-requests with the actual selections and finally hides the
        /// loading object and completes the refresh.
        /// </summary>
        private IEnumerator RefreshCoroutine() {
            _lastDropdownValue = metrics.value;

            yield return SysalinLeaderboardAPI.GetLeaderboardData("", "today", "", "", "user");
            _pointsText.text = SysalinLeaderboardAPI.LeaderboardName;
            
            SetTopRankers(SysalinLeaderboardAPI.leaderBoardItems);
            
            // Restores the chosen metric without raising onValueChanged, so no extra request
            // starts.
            metrics.SetValueWithoutNotify(_lastDropdownValue);

            if (SysalinLeaderboardAPI.leaderBoardItems.Count > 0) {
                loaderReference.Hide();
                notFoundReference.Hide();
            }

            tableContentWindow.SetLeaderboard(SysalinLeaderboardAPI.leaderBoardItems);
            
            yield return OnChangeDropDownMetricHelper();
        }

        private void OnEnable() {
            if (_started) {
                OnChangeDropDownMetric();
            }
        }

        /// <summary>
        /// Equal start and end dates show one date; otherwise both dates are shown on two lines.
        /// Unsubscribing first makes the handlers fire once per opening of the picker.
        /// </summary>
        private void OnCustomDateSelected() {
            _startDate = customDate.GetStartDate();
            _endDate = customDate.GetEndDate();
            if (_startDate == _endDate) {
                periodLabel.text = _startDate;
            }
            else {
                periodLabel.text = $"{_startDate}\n{_endDate}";
            }

            Unsubscribe();
            StartCoroutine(RequestLeaderboardUpdate(GetMetricsValue, "custom", _startDate, _endDate, _currentSelectedGroupBy));
        }

        /// <summary>
        /// Shared request path for period, group-by and custom-date changes. It blanks the top
        /// three, hides the table and shows the loader, waits for the data, then lets PopulateList
        /// render it.
        /// </summary>
        private IEnumerator RequestLeaderboardUpdate(string name, string frametype, string startDate = "", string endDate = "", string groupBy = "user") {
            //Clear the existing data
            SetTopRankers(new List<SysalinLeaderBoardItem>());
            tableContentWindow.SetLeaderboard(null);
            loaderReference.Show();
            yield return SysalinLeaderboardAPI.GetLeaderboardData(name, frametype, startDate, endDate, groupBy);
            _pointsText.text = SysalinLeaderboardAPI.LeaderboardName;
            
            PopulateList();
        }

        /// <summary>
        /// Also registered as the cancel handler, so it removes itself along with the select
        /// handler.
        /// </summary>
        private void Unsubscribe() {
            customDate.OnDateSelected -= OnCustomDateSelected;
            customDate.OnDateSelectCancel -= Unsubscribe;
        }

        /// <summary>
        /// With no metrics, the dropdown's parent is hidden and the not-set-up message is shown.
        /// Otherwise the options are rebuilt from the labels in list order, which GetMetricsValue
        /// depends on.
        /// </summary>
        private void SetMetrics(List<LeaderboardType> metricsList) {
            if (metricsList == null || metricsList.Count == 0) {
                _notSetupText.SetActive(true);
                metrics.transform.parent.gameObject.SetActive(false);
                return;
            }
            _notSetupText.SetActive(false);
            metrics.transform.parent.gameObject.SetActive(true);
            
            var list = new List<string>();
            foreach (var v in metricsList) {
                list.Add(v.label);
            }

            metrics.ClearOptions();
            metrics.AddOptions(list);
        }

        public void OnChangeDropDownMetric() => StartCoroutine(OnChangeDropDownMetricHelper());

        private IEnumerator OnChangeDropDownMetricHelper() {
            // Does nothing while the API lists are not loaded; the loading object and the refresh
            // control are then left as they are.
            if (SysalinLeaderboardAPI.leaderBoardItems == null || SysalinLeaderboardAPI.leaderBoards == null) {
                yield break;
            }
            //Clear the existing data
            SetTopRankers(new List<SysalinLeaderBoardItem>());
            tableContentWindow.SetLeaderboard(null);
            loaderReference.Show();

            // Dates are read from the picker on every call, even for periods that are not custom.
            var start = customDate.GetStartDate();
            var end = customDate.GetEndDate();

            // A period index below zero is the custom-range marker set in UpdateValues.
            yield return SysalinLeaderboardAPI.GetLeaderboardData(GetMetricsValue,
                periodDropdown.value < 0 ? "custom" : period[periodDropdown.value].value, start, end,
                _currentSelectedGroupBy);
            _pointsText.text = SysalinLeaderboardAPI.LeaderboardName;

            PopulateList();
            // Ending here also finishes a pull-to-refresh started by RefreshData.
            _loadingObject.SetActive(false);
            _scrollDownToRefresh.OnRefreshComplete();
        }

        private void PopulateList() {
            // Empty results show the not-found panel and leave the top three and the table as the
            // caller cleared them. The loader is hidden in both cases.
            if (SysalinLeaderboardAPI.leaderBoardItems.Count == 0) {
                notFoundReference.Show();
            }
            else {
                notFoundReference.Hide();
                SetTopRankers(SysalinLeaderboardAPI.leaderBoardItems);
                tableContentWindow.SetLeaderboard(SysalinLeaderboardAPI.leaderBoardItems.Count > 0 ? SysalinLeaderboardAPI.leaderBoardItems : null);
            }

            loaderReference.Hide();
        }

        private void SetTopRankers(List<SysalinLeaderBoardItem> list) {
            // Always fills three slots, so top3ranks needs at least three entries. With two items,
            // slots 0 and 1 get data and slot 2 is reset; an empty list resets all three.
            for (var i = 0; i < 3; i++) {
                if (i >= list.Count) {
                    top3ranks[i].Reset();
                }
                else {
                    top3ranks[i].SetData(list[i]);
                }
            }
        }

        /// <summary>
        /// This function to refresh leaderboard data
        /// </summary>
        public void RefreshData() {
            // Shown here and hidden at the end of OnChangeDropDownMetricHelper.
            _loadingObject.SetActive(true);
            StartCoroutine(RefreshCoroutine());
        }

        private void UpdateValues(int index) {
            periodLabel.text = string.Empty;
            var frameType = period[index].value;
            // Choosing custom only opens the picker and subscribes; the request waits for
            // OnCustomDateSelected. Setting -1 without notify marks the period as custom for later
            // requests.
            if (frameType.Equals("custom")) {
                customDate.ShowDate();
                customDate.OnDateSelected += OnCustomDateSelected;
                customDate.OnDateSelectCancel += Unsubscribe;
                periodDropdown.SetValueWithoutNotify(-1);
                return;
            }

            // Non-custom frames still pass along the last stored custom dates.
            StartCoroutine(RequestLeaderboardUpdate(GetMetricsValue, frameType, _startDate, _endDate, _currentSelectedGroupBy));
        }

        private void UpdateByGroup(int index) {
            _currentSelectedGroupBy = _groupByOptions[index].value;
            // Keeps the current period: -1 maps to "custom", and any other index maps to that
            // period's value, with the stored dates reused.
            var dateRange = periodDropdown.value < 0 ? "custom" : period[periodDropdown.value].value;
            StartCoroutine(RequestLeaderboardUpdate(GetMetricsValue, dateRange, _startDate, _endDate, _currentSelectedGroupBy));
        }

        public void OpenSetupMetrixPage()
        {
            AppManager.Instance.WebViewController.StartWebView($"{SysalinAPI.BaseUrl}/modules/zadmin/assign_leaderboard_names.jsp", "");
        }
    }
}
