/*
 * Shows paid, pending and approved commission amounts for a chosen period, with fill bars for
 * pending and approved. Awake fills the period dropdown. Enabling the object, picking a period
 * other than custom, or confirming custom dates each start UodateWidget. That coroutine waits a
 * random delay, requests SysalinAPI.UpdateComission with the period value, and reads the response
 * from SysalinAPI.comission. Amounts are taken from the first "data" entries of each type whose
 * text has no "%".
 */
using System.Collections;
using System.Collections.Generic;
using API;
using SimpleJSON;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Widgets
{
    public class Comission : MonoBehaviour
    {
        [SerializeField] private int periodDefaultId;
        [SerializeField] private List<DropDownOption> period;
        [SerializeField] private TMP_Dropdown periodDropdown;
        [SerializeField] private CustomDate customDate;

        [SerializeField] private float min = 0.1f;
        [SerializeField] private float max = 0.9f;
        
        [SerializeField] private TextMeshProUGUI pendingTxt;
        [SerializeField] private Image pendingImg;

        [SerializeField] private TextMeshProUGUI paidTxt;
        [SerializeField] private Image paidImg;

        [SerializeField] private TextMeshProUGUI approvedTxt;
        [SerializeField] private Image approvedImg;

        private bool _custom;

        private void Awake()
        {
            //dropdown
            periodDropdown.ClearOptions();

            var optionLabels = new List<string>();
            foreach (var option in period)
            {
                optionLabels.Add(option.label);
            }

            periodDropdown.AddOptions(optionLabels);
            periodDropdown.onValueChanged.AddListener(UpdateVals);
            periodDropdown.SetValueWithoutNotify(periodDefaultId);
            periodDropdown.placeholder.gameObject.SetActive(true);
            //dropdown
        }

        private void UpdateVals(int arg0)
        {
            // Choosing a custom option opens the date picker and sets the dropdown to -1 without
            // notifying. The widget only refreshes after a date is confirmed; cancelling just
            // unsubscribes.
            if (period[arg0].value.Contains("custom"))
            {
                customDate.ShowDate();
                customDate.OnDateSelected += OnCustomDateSelected;
                customDate.OnDateSelectCancel += Unsub;
                _custom = true;
                periodDropdown.SetValueWithoutNotify(-1);
                return;
            }

            StartCoroutine(UodateWidget());
        }

        private void Unsub()
        {
            customDate.OnDateSelected -= OnCustomDateSelected;
            customDate.OnDateSelectCancel -= Unsub;
        }

        private void OnCustomDateSelected()
        {
            Unsub();
            StartCoroutine(UodateWidget());
        }

        private void OnEnable()
        {
            StartCoroutine(UodateWidget());
        }

        private IEnumerator UodateWidget()
        {
            // Random.value is between 0 and 1, so the request starts after a delay of up to one
            // second.
            yield return new WaitForSeconds(Random.value);
            string val;

            // A value of -1 means a custom range. The option whose value equals "custom" is used,
            // or index 0 if there is none.
            if (periodDropdown.value < 0)
            {
                var id = period.FindIndex(x => x.value.AreEqualStrings("custom"));
                if (id < 0) id = 0;
                val = period[id].value;
            }
            else
            {
                val = period[periodDropdown.value].value;
            }

            yield return SysalinAPI.UpdateComission(val);

            _custom = false;

            // Without a "data" key the texts and bars keep their previous values.
            if (SysalinAPI.comission.HasKey("data"))
            {
                // NumberStyles.Any with US culture accepts grouped values, so "1,234.50" parses as
                // 1234.5.
                var totalVal = double.Parse((string)GetContainerByType("total")["value"],
                    System.Globalization.NumberStyles.Any,
                    Helper.UsCulture);
                
                var paidVal = double.Parse((string)GetContainerByType("paid")["value"], System.Globalization.NumberStyles.Any, Helper.UsCulture);
                // "##,0.00" formats 1234.5 as "$1,234.50".
                paidTxt.text = "$" + paidVal.ToString("##,0.00", Helper.UsCulture);

                var pendingVal = double.Parse((string)GetContainerByType("pending")["value"], System.Globalization.NumberStyles.Any, Helper.UsCulture);
                pendingTxt.text = "$" + pendingVal.ToString("##,0.00", Helper.UsCulture);

                var approvedCont = GetContainerByType("approved");
                var approvedVal = double.Parse((string)approvedCont["value"], System.Globalization.NumberStyles.Any, Helper.UsCulture);
                Debug.Log((string)approvedCont["value"] + " approvedVal: " + approvedVal.ToString());
                approvedTxt.text = "$" + approvedVal.ToString("##,0.00", Helper.UsCulture);

                // Bars stack: approved covers pending plus approved. Example: total 1000, pending
                // 200, approved 300, min 0.1, max 0.9 gives 0.26 and 0.5. A zero total gives the
                // min fill.
                pendingImg.fillAmount = totalVal == 0 ? min : (float)(pendingVal / totalVal * (max - min) + min);
                approvedImg.fillAmount = totalVal == 0 ? min : (float)((pendingVal+approvedVal) / totalVal * (max - min) + min);
                // The paid bar is always full, so it forms the background behind the other two.
                paidImg.fillAmount = 1;
            }
        }

        /// <summary>
        /// Returns the first entry of the given type whose "text" has no "%". When none matches it
        /// returns an empty object.
        /// </summary>
        private JSONNode GetContainerByType(string type)
        {
            foreach (var container in SysalinAPI.comission["data"].AsArray.Values)
            {
                if (container["type"] == type && !container["text"].Value.Contains("%"))
                    return container;
            }

            return new JSONObject();
        }
    }
}
