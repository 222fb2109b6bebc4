/*
 * Shows sales-funnel statistics for a chosen period and team. Start fills the period dropdown from
 * serialized options, and the team dropdown with Self, Total and each team in SysalinAPI.teams.
 * Changing either dropdown, or enabling the object, runs UpdateWidget. Choosing a custom period
 * opens customDate and waits for a date selection before requesting. UpdateWidget calls
 * SysalinAPI.UpdateFunnel and copies each typed entry of the response's data array into its
 * StatisticItem.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using API;
using SimpleJSON;
using TMPro;
using UI;
using UnityEngine;
using Utils;

namespace Widgets
{
    public class SalesFunnel : MonoBehaviour
    {
        [SerializeField] private CustomDate customDate;
        [SerializeField] private TMP_Text periodLabel;
        [SerializeField] private int periodDefaultId = 0;
        [SerializeField] private List<DropDownOption> period;
        [SerializeField] private TMP_Dropdown periodDropdown;
        [SerializeField] private List<DropDownOption> team;
        [SerializeField] private TMP_Dropdown teamDropdown;

        [SerializeField] private StatisticItem leads;
        [SerializeField] private StatisticItem appointments;
        [SerializeField] private StatisticItem sits;
        [SerializeField] private StatisticItem sales;
        [SerializeField] private StatisticItem kwh;
        [SerializeField] private StatisticItem cancels;
        [SerializeField] private StatisticItem lost;
        [SerializeField] private StatisticItem assistedSales;
        [SerializeField] private StatisticItem retentionRatio;
        
        /// <summary>
        /// True from choosing the custom period until the next request finishes; it makes
        /// UpdateWidget send customDate's start and end.
        /// </summary>
        private bool _custom = false;
        /// <summary>
        /// The serialized team list is replaced here; the option values, PARAM_self, PARAM_total or
        /// a team label, are what get sent to UpdateFunnel.
        /// </summary>
        private void Start()
        {
            periodDropdown.ClearOptions();
            List<string> labels = new List<string>();
            foreach (var option in period)
            {
                labels.Add(option.label);
            }
            periodDropdown.AddOptions(labels);
            periodDropdown.onValueChanged.AddListener(UpdateVals);
            // Set without notify, so Start makes no request; the first load comes from OnEnable.
            periodDropdown.SetValueWithoutNotify(periodDefaultId);
            periodDropdown.placeholder.gameObject.SetActive(true);
            periodLabel.text = string.Empty;
            
            team = new List<DropDownOption>();
            team.Add(new DropDownOption() { label = "Self", value = "PARAM_self" });
            team.Add(new DropDownOption() { label = "Total", value = "PARAM_total" });
            
            foreach (var mTeam in SysalinAPI.teams)
            {
                team.Add(new DropDownOption() { label = mTeam.label, value = mTeam.label });
            }
            
            teamDropdown.ClearOptions();
            labels.Clear();
            foreach (var option in team)
            {
                labels.Add(option.label);
            }
            teamDropdown.AddOptions(labels);
            teamDropdown.onValueChanged.AddListener(_ => StartCoroutine(UpdateWidget()));
        }

        /// <summary>
        /// An index past the end of period is ignored. For the custom option, both customDate
        /// events are subscribed and Unsub removes both, so repeated custom picks do not stack
        /// handlers.
        /// </summary>
        private void UpdateVals(int arg0)
        {
            if(period.Count <= arg0) return;
            periodLabel.text = string.Empty;
            if (period[arg0].value.Contains("custom"))
            {
                customDate.ShowDate();
                customDate.OnDateSelected += OnCustomDateSelected;
                customDate.OnDateSelectCancel += Unsub;
                _custom = true;
                // The value -1 is what UpdateWidget reads as the custom period in later requests.
                periodDropdown.SetValueWithoutNotify(-1);
                return;
            }

            _custom = false;
            StartCoroutine(UpdateWidget());
        }

        private void Unsub()
        {
            customDate.OnDateSelected -= OnCustomDateSelected;
            customDate.OnDateSelectCancel -= Unsub;
        }
        
        /// <summary>
        /// Shows one line when start and end are equal, otherwise start and end on two lines.
        /// </summary>
        private void OnCustomDateSelected()
        {
            var start = customDate.GetStartDate();
            var end = customDate.GetEndDate();
            if (start == end)
            {
                periodLabel.text = start;
            }
            else
            {
                periodLabel.text = start + "\n" + end;
            }
            
            Unsub();
            StartCoroutine(UpdateWidget());
        }

        
        private void OnEnable()
        {
            StartCoroutine(UpdateWidget());
        }

        private IEnumerator UpdateWidget()
        {
            // Unity runs OnEnable before Start, so this first yield lets Start fill team before
            // team[teamDropdown.value] is read.
            yield return null;
            // Waits a random 0 to 1 second before requesting.
            yield return new WaitForSeconds(Random.value);
            string value;
            // For -1, the option whose value equals "custom" is used, falling back to the first
            // option if there is none.
            if (periodDropdown.value < 0)
            {
                var index = period.FindIndex(x => Helper.AreEqualStrings(x.value, "custom"));
                if (index < 0) index = 0;
                value = period[index].value;
            }
            else
            {
                value = period[periodDropdown.value].value;
            }

            if (_custom || periodDropdown.value < 0)
            {
                yield return SysalinAPI.UpdateFunnel(value,
                    customDate.GetStartDate(), customDate.GetEndDate(), team[teamDropdown.value].value);
            }
            else
            {
                yield return SysalinAPI.UpdateFunnel(value, null, null, team[teamDropdown.value].value);
            }

            // Reset after the request; the custom dates are reused only while the dropdown still
            // shows the custom period.
            _custom = false;
            
            // Statistics are updated only when the response has a "data" key; otherwise the items
            // keep their old values.
            if (SysalinAPI.funnel.HasKey("data"))
            {
                SetStat(leads, "leads");
                SetStat(appointments, "appointments");
                SetStat(sales, "sales");
                SetStat(sits, "sits");
                // kWh is the only statistic shown with two decimals.
                SetStat(kwh, "kwh", 2);
                SetStat(cancels, "cancels");
                SetStat(lost, "lost");
                SetStat(assistedSales, "assisted_sales");
                SetStat(retentionRatio, "retention_ratio");
            }
        }

        /// <summary>
        /// An unknown type yields an empty JSONObject with no "value", so the item is left
        /// unchanged. Parsing uses NumberStyles.Any with US culture, so "1,234.5" becomes 1234.5.
        /// </summary>
        private void SetStat(StatisticItem stat, string statId, int numbOfDec = 0)
        {
            var container = GetContainerByType(statId);
            if (!container.HasKey("value")) return;
            float value = float.Parse(container["value"], NumberStyles.Any, Helper.UsCulture);
            stat.SetValue(value, numbOfDec);
            stat.Animate();
        }

        private JSONNode GetContainerByType(string type)
        {
            foreach (JSONNode container in SysalinAPI.funnel["data"].AsArray.Values)
            {
                if (container["type"] == type) return container;
            }

            return new JSONObject();
        }
    }
}
