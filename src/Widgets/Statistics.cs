/*
 * Shows field statistics for a selected period and combines server figures with the device's local
 * counters. Start fills the dropdown from the serialized period list, waits for the API and loads.
 * OnEnable reloads on later enables. Picking a custom option opens a date-range picker and sets
 * the dropdown to -1, which later refreshes treat as a custom range. UpdateData first writes local
 * figures, shows the loading view and requests the period's statistics. While local counters
 * apply, several figures then show the larger of the local and server values; otherwise they show
 * the server value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using Core;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Widgets {
    public class Statistics : MonoBehaviour {
        [SerializeField]
        private CustomDate customDate;

        [SerializeField]
        private TMP_Text periodLabel;

        [SerializeField]
        private TMP_Dropdown periodDropdown;

        [SerializeField]
        private List<DropDownOption> period;

        [SerializeField]
        private TMP_Text timeInField;

        [SerializeField]
        private TMP_Text appointments;

        [SerializeField]
        private TMP_Text doorsKnocked;

        [SerializeField]
        private TMP_Text sits;

        [SerializeField]
        private TMP_Text totalSales;

        [SerializeField]
        private TMP_Text assistedSales;

        [SerializeField]
        private TMP_Text decisionMakers;

        [SerializeField]
        private TMP_Text looping;

        [SerializeField]
        private TMP_Text canvasingLooping;

        [SerializeField]
        private TMP_Text canvasingDecisionMakers;

        [SerializeField]
        private TMP_Text canvasingDQ;

        [SerializeField]
        private GameObject loading;

        [SerializeField]
        private GameObject content;

        [SerializeField]
        private GameObject noData;

        private const bool UseLocal = true;
        
        private IEnumerator Start() {
            // Dropdown index i maps to period[i]. CanUseLocalStats treats index 0 as the period
            // that includes local counters.
            periodDropdown.ClearOptions();
            List<string> per = new List<string>();
            foreach (DropDownOption x in this.period) {
                per.Add(x.label);
            }
            periodDropdown.AddOptions(per);
            periodDropdown.onValueChanged.AddListener(UpdateVals);
            // Setting the value without notifying keeps UpdateVals from running, so the first load
            // comes from Start instead.
            periodDropdown.SetValueWithoutNotify(0);
            periodDropdown.placeholder.gameObject.SetActive(true);
            periodLabel.text = string.Empty;

            yield return new WaitUntil(() => SysalinAPI.IsReady);
            // _started is set only after the API is ready, so an OnEnable before then does not
            // start a second load.
            _started = true;
            
            yield return UpdateData();
        }

        private bool _started = false;
        /// <summary>
        /// Start runs once, so later re-enables refresh from here.
        /// </summary>
        private void OnEnable() {
            if(_started) { StartCoroutine(UpdateData()); }
        }

        private void UpdateVals(int arg0) {
            periodLabel.text = string.Empty;
            // Any option whose value contains "custom" opens the picker. No request is made until
            // a date is chosen.
            if(period[arg0].value.Contains("custom")) {
                customDate.ShowDate();
                // The handlers are added each time the picker opens and removed by Unsub on select
                // or cancel, so they do not stack.
                customDate.OnDateSelected += OnCustomDateSelected;
                customDate.OnDateSelectCancel += Unsub;
                _custom = true;
                // -1 means no option is selected. UpdateData and CanUseLocalStats read it as a
                // custom range, and choosing the custom option again still fires onValueChanged.
                periodDropdown.SetValueWithoutNotify(-1);
                return;
            }
            _custom = false;
            StartCoroutine(UpdateData());
        }

        /// <summary>
        /// After a cancel the dropdown stays at -1, so the next refresh sends the picker's current
        /// start and end dates.
        /// </summary>
        private void Unsub() {
            customDate.OnDateSelected -= OnCustomDateSelected;
            customDate.OnDateSelectCancel -= Unsub;
        }

        private void OnCustomDateSelected() {
            string start = customDate.GetStartDate();
            string end = customDate.GetEndDate();
            // A single-day range shows one date; otherwise the start and end appear on two lines.
            periodLabel.text = start == end ? start : start + "\n" + end;
            Unsub();
            StartCoroutine(UpdateData());
        }

        private bool _custom = false;
        private IEnumerator UpdateData() {
            // Local figures are written before the request, so they appear while it is loading.
            if(CanUseLocalStats()) {
                // TimeSpan.Hours is only the hours component and leaves out whole days. Hours and
                // minutes are clamped at zero and padded, so 1 h 5 min shows as "01h : 05m".
                timeInField.text = $"{Mathf.Max(TimeController.Instance.TimeInField.Hours, 0):00}h : {Mathf.Max(TimeController.Instance.TimeInField.Minutes, 0):00}m";
                appointments.text = StatManager.Instance.GetStat("Appointments");
                doorsKnocked.text = StatManager.Instance.GetStat("DoorsKnocked");
                decisionMakers.text = StatManager.Instance.GetStat("Decision Maker");
            }
            
            noData.SetActive(false);
            content.SetActive(false);
            loading.SetActive(true);
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            string periodToSend;
            // At -1 the period value comes from the first option equal to "custom", or from option
            // 0 if there is none.
            if(periodDropdown.value < 0) {
                int index = period.FindIndex(x => x.value.AreEqualStrings("custom"));
                if(index < 0) { index = 0; }
                periodToSend = period[index].value;
            }
            else {
                periodToSend = period[periodDropdown.value].value;
            }

            // Only custom ranges send dates; every other period sends empty strings.
            if(_custom || periodDropdown.value < 0) {
                yield return SysalinStatisticsAPI.GetStatistics(periodToSend, customDate.GetStartDate(), customDate.GetEndDate());
            } else {
                yield return SysalinStatisticsAPI.GetStatistics(periodToSend, "", "");
            }

            // Cleared after each request; while the dropdown stays at -1 the chosen custom range
            // is still sent on later refreshes.
            _custom = false;
            // With no statistics returned, only noData is shown, and the labels keep what they
            // had, including the local values written above.
            if(SysalinStatisticsAPI.StatisticsData.IsNull()) {
                loading.SetActive(false);
                noData.SetActive(true);
                yield break;
            }
            
            if(CanUseLocalStats()) {
                // A larger server time is copied into TimeController so the local clock catches
                // up. Otherwise the local time is shown.
                if(SysalinStatisticsAPI.StatisticsData.Time > TimeController.Instance.TimeInField) {
                    TimeController.Instance.SetTimeInField(SysalinStatisticsAPI.StatisticsData.Time);
                    timeInField.text = SysalinStatisticsAPI.StatisticsData.GetFormattedTime();
                } else {
                    timeInField.text = $"{Mathf.Max(TimeController.Instance.TimeInField.Hours, 0):00}h : {Mathf.Max(TimeController.Instance.TimeInField.Minutes, 0):00}m";
                }
            } else {
                timeInField.text = SysalinStatisticsAPI.StatisticsData.GetFormattedTime();
            }

            if(CanUseLocalStats()) {
                // This shows the larger of the two counts. For example, local 3 against server 5
                // shows 5, and local 6 against server 5 shows the local 6. Sales, assisted sales
                // and sits always come from the server.
                if(StatManager.Instance.GetStatVal("Appointments") < SysalinStatisticsAPI.StatisticsData.Appointments) {
                    appointments.text = $"{SysalinStatisticsAPI.StatisticsData.Appointments}";
                } else {
                    appointments.text = StatManager.Instance.GetStat("Appointments");
                }
            } else {
                appointments.text = $"{SysalinStatisticsAPI.StatisticsData.Appointments}";
            }
            assistedSales.text = $"{SysalinStatisticsAPI.StatisticsData.AssistedSales}";
            totalSales.text = $"{SysalinStatisticsAPI.StatisticsData.Sales}";
            sits.text = $"{SysalinStatisticsAPI.StatisticsData.Sits}";
            
            if(CanUseLocalStats()) {
                if(StatManager.Instance.GetStatVal("DoorsKnocked") < SysalinStatisticsAPI.StatisticsData.Knocked) {
                    doorsKnocked.text = $"{SysalinStatisticsAPI.StatisticsData.Knocked}";
                } else {
                    doorsKnocked.text = StatManager.Instance.GetStat("DoorsKnocked");
                }
            } else {
                doorsKnocked.text = $"{SysalinStatisticsAPI.StatisticsData.Knocked}";
            }

            if(CanUseLocalStats()) {
                if(StatManager.Instance.GetStatVal("Decision Maker") < SysalinStatisticsAPI.StatisticsData.Decision) {
                    decisionMakers.text = $"{SysalinStatisticsAPI.StatisticsData.Decision}";
                } else {
                    decisionMakers.text = StatManager.Instance.GetStat("Decision Maker");
                }
            } else {
                decisionMakers.text = $"{SysalinStatisticsAPI.StatisticsData.Decision}";
            }

            // Only entries with the three known labels fill a canvas field. count counts every
            // entry, so the content appears whenever the summary is not empty.
            if(SysalinStatisticsAPI.StatisticsData.CanvasSummary.Count > 0) {
                int count = 0;
                foreach(Data.SummaryUnit sData in SysalinStatisticsAPI.StatisticsData.CanvasSummary) {
                    if(sData.Label == "DecisionMakers") {
                        if(CanUseLocalStats()) {
                            // The canvas decision-maker figure uses the same Decision total as the
                            // main figure, not a value from the summary entry.
                            if(StatManager.Instance.GetStatVal("Decision Maker") < SysalinStatisticsAPI.StatisticsData.Decision) {
                                canvasingDecisionMakers.text = $"{SysalinStatisticsAPI.StatisticsData.Decision}";
                            } else {
                                canvasingDecisionMakers.text = StatManager.Instance.GetStat("Decision Maker");
                            }
                        } else {
                            canvasingDecisionMakers.text = $"{SysalinStatisticsAPI.StatisticsData.Decision}";
                        }
                    } else if(sData.Label == "Looping") {
                        if(CanUseLocalStats()) {
                            if(StatManager.Instance.GetStatVal("Looping") < SysalinStatisticsAPI.StatisticsData.Looping) {
                                canvasingLooping.text = $"{SysalinStatisticsAPI.StatisticsData.Looping}";
                            } else {
                                canvasingLooping.text = StatManager.Instance.GetStat("Looping");
                            }
                        } else {
                            canvasingLooping.text = $"{SysalinStatisticsAPI.StatisticsData.Looping}";
                        }
                    } else if(sData.Label == "DQ") {
                        if(CanUseLocalStats()) {
                            if(StatManager.Instance.GetStatVal("DQ") < SysalinStatisticsAPI.StatisticsData.Dq) {
                                canvasingDQ.text = $"{SysalinStatisticsAPI.StatisticsData.Dq}";
                            } else {
                                canvasingDQ.text = StatManager.Instance.GetStat("DQ");
                            }
                        } else {
                            canvasingDQ.text = $"{SysalinStatisticsAPI.StatisticsData.Dq}";
                        }
                    }
                    count++;
                }
                if(count > 0) {
                    content.SetActive(true);
                } else {
                    noData.SetActive(true);
                }
            } else {
                noData.SetActive(true);
            }
            
            // Loading is hidden on both the content path and the no-data path.
            loading.SetActive(false);
        }

        /// <summary>
        /// Local counters apply to period index 0, or to a custom range whose start and end are
        /// both today. Today is formatted as MM/dd/yyyy in US culture, so it matches only if the
        /// picker returns dates in that format. Every other selection uses server values alone.
        /// </summary>
        private bool CanUseLocalStats() {
            if(periodDropdown.value == 0) { return true; }
            if(periodDropdown.value < 0) {
                if(customDate.GetStartDate() == customDate.GetEndDate()) {
                    return customDate.GetStartDate() == DateTime.Now.ToString("MM/dd/yyyy", Helper.UsCulture);
                } else { return false; }
            } else { return false; }
        }
    }
}
