/*
 * Date window for a single date (tab 0) or a start/end range (any other tab). The getters return
 * MM/dd/yyyy in the helper's US culture. OK and Cancel raise their actions and hide the window.
 */
using System;
using UI.Effects;
using UnityEngine;

namespace UI
{
    public class CustomDate : MonoBehaviour
    {
        [SerializeField] private TabToggle isRange;
        [SerializeField] private UiFadeAlpha customDateWind;
        [SerializeField] private DateInput singleDate;
        [SerializeField] private DateInput rangeStartDate;
        [SerializeField] private DateInput rangeEndDate;
        
        public Action OnDateSelected;
        public Action OnDateSelectCancel;
        
        public void ShowDate()
        {
            isRange.Select(0);
            customDateWind.Show();
            // Defaults are today for the single and start dates and tomorrow for the end date.
            Reset();
        }

        void Reset()
        {
            singleDate.SetValue(DateTime.Now);
            rangeStartDate.SetValue(DateTime.Now);
            rangeEndDate.SetValue(DateTime.Now.AddDays(1));
        }

        public string GetStartDate()
        {
            // In single mode both getters read singleDate, so start and end are the same day.
            return (isRange.SelectedId == 0 ? singleDate :rangeStartDate).GetDate().ToString("MM/dd/yyyy",global::Utils.Helper.UsCulture);
        }
        
        public string GetEndDate()
        {
            return (isRange.SelectedId == 0 ?singleDate : rangeEndDate).GetDate().ToString("MM/dd/yyyy",global::Utils.Helper.UsCulture);
        }

        public void OnOkClick()
        {
            OnDateSelected?.Invoke();
            Close();
        }

        void Close()
        {
            customDateWind.Hide();
        }

        public void OnCancelClick()
        {
            OnDateSelectCancel?.Invoke();
            Close();
        }
    }
}
