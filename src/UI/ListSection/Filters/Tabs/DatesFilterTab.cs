/*
 * Drives a date filter tab built from three toggles, a single-or-range switch, three date pickers
 * and an optional preset dropdown. Toggle and range changes run UpdateElements, which registers
 * the single date picker as the selected option, relabels its preview, and shows or collapses the
 * expanded area. Dropdown presets fill the pickers from today's date. While a picker is open, the
 * outside-click close in Update is held off. Only the first toggle makes GetValue and
 * GetFirstValue return a date.
 */
using System;
using UI.Effects;
using UI.Filter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.ListSection.Filters.Tabs
{
    /// <summary>
    /// Filter tab option specialised for selecting a date range {from, to}
    /// </summary>
    public class DatesFilterTab : FilterTabBase
    {
        [SerializeField] private Toggle selectToggle;
        [SerializeField] private Toggle selectToggle2;
        [SerializeField] private Toggle selectToggle3;
        /// <summary>
        /// SelectedId 0 means a single date from date; any other id means a range from rangeDate to
        /// rangeEndDate.
        /// </summary>
        [SerializeField] private TabToggle isRange;
        [SerializeField] private UiShowUpExpand expand, expandHalf;
        [SerializeField] private DateFilter date, rangeDate, rangeEndDate;
        [SerializeField] private ContentSizeFitter _sizeFitter;

        /// <summary>
        /// Set while a date picker is open so Update skips the outside-click close;
        /// OnOptionSelected clears it.
        /// </summary>
        private bool _blockClose;
        
        [SerializeField] private TMPro.TMP_Dropdown dayDropdown;

        protected override void Start()
        {
            base.Start();
            if (isSecondary)
            {
                return;
            }

            selectToggle.onValueChanged.AddListener(UpdateElements);     
            selectToggle2.onValueChanged.AddListener(UpdateElements);
            selectToggle3.onValueChanged.AddListener(UpdateElements);

            date.OnStartSelect += BlockClose;
            rangeDate.OnStartSelect += BlockClose;
            rangeEndDate.OnStartSelect += BlockClose;

            date.OnEndSelect += UnBlockClose;
            rangeDate.OnEndSelect += UnBlockClose;
            rangeEndDate.OnEndSelect += UnBlockClose;
            isRange.onSelect.AddListener(UpdateElements);
            // The date option stays registered under one FilterID, so with skipCreation set,
            // selecting it again still raises the reload event instead of returning silently.
            skipCreation = true;
            
            date.Init();
            rangeDate.Init();
            rangeEndDate.Init();

            if (dayDropdown != null)
                dayDropdown.onValueChanged.AddListener(DayDropdownValueChanged);
        }

        /// <summary>
        /// Parameterless form used as the range switch's listener; the bool overload ignores its
        /// argument anyway.
        /// </summary>
        private void UpdateElements()
        {
            UpdateElements(true);
        }
        

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (isSecondary)
            {
                return;
            }

            date.OnStartSelect -= BlockClose;
            rangeDate.OnStartSelect -= BlockClose;
            rangeEndDate.OnStartSelect -= BlockClose;

            date.OnEndSelect -= UnBlockClose;
            rangeDate.OnEndSelect -= UnBlockClose;
            rangeEndDate.OnEndSelect -= UnBlockClose;
        }
        

        private void BlockClose()
        {
            _blockClose = true;
        }

        private void UnBlockClose()
        {
            _blockClose = false;
        }

        private void UpdateElements(bool arg0)
        {
            // Runs on every change, so the preview label reflects the current pickers before the
            // toggles are checked.
            OnOptionSelected(date);
            if (selectToggle.isOn||selectToggle2.isOn||selectToggle3.isOn)
            {
                expand.Show();
            }
            else
            {
                // With all toggles off, ResetOptions removes the preview the line above just
                // created and raises the reload event again.
                ResetOptions();
                expand.Hide();
            }
        }

        public void Reset()
        {
            // SetIsOnWithoutNotify keeps UpdateElements from running once per toggle, so
            // ColorOther is called by hand after each silent change to set the colouring.
            selectToggle.SetIsOnWithoutNotify(false);
            selectToggle.GetComponent<ColorToggle>().ColorOther(false);
            selectToggle2.SetIsOnWithoutNotify(false);
            selectToggle2.GetComponent<ColorToggle>().ColorOther(false);
            selectToggle3.SetIsOnWithoutNotify(false);
            selectToggle3.GetComponent<ColorToggle>().ColorOther(false);
            isRange.Select(0);
            // Assigning a different value raises the dropdown's onValueChanged, which runs
            // DayDropdownValueChanged with 0 and so Reset again; the inner call finds the value
            // already 0, so the chain stops there.
            if (dayDropdown != null)
                dayDropdown.value = 0;
            UpdateElements();
        }
        public override void ResetOptions()
        {
            if (isSecondary)
            {
                return;
            }
            selectToggle.SetIsOnWithoutNotify(false);
            selectToggle.GetComponent<ColorToggle>().ColorOther(false);
            selectToggle2.SetIsOnWithoutNotify(false);
            selectToggle2.GetComponent<ColorToggle>().ColorOther(false);
            selectToggle3.SetIsOnWithoutNotify(false);
            selectToggle3.GetComponent<ColorToggle>().ColorOther(false);
            if (dayDropdown != null)
                dayDropdown.value = 0;
            base.ResetOptions();
        }

        public override void OnOptionSelected(FilterOptionBase element)
        {
            if (isSecondary)
            {
                return;
            }

            _blockClose = false;
            
            base.OnOptionSelected(element);
            // Relies on base.OnOptionSelected having left an entry for this FilterID. The label
            // becomes DATE:x for a single date or FROM:x TO:y for a range, with x and y taken from
            // the pickers' GetValue.
            var text = displayElements[element.FilterID].GetComponentInChildren<TMPro.TMP_Text>();
            if (text)
            {
                text.text = isRange.SelectedId == 0 ? $"DATE:{date.GetValue()}":$"FROM:{rangeDate.GetValue()} TO:{rangeEndDate.GetValue()}";
            }

            StartCoroutine(DelayedUpdate());
        }

        private System.Collections.IEnumerator DelayedUpdate()
        {
            // Disabling the size fitter for one frame and enabling it again makes it recompute the
            // layout after the label text has changed.
            _sizeFitter.enabled = false;
            yield return null;
            _sizeFitter.enabled = true;
        }
        
        protected override void Update()
        {
            // While a picker is open, touches outside the sub-menu rect must not close it, so the
            // base check is skipped entirely.
            if (_blockClose)
            {
                return;
            }
            
            base.Update();
        }

        public override System.Collections.Generic.List<string> GetValue()
        {
            var value = new System.Collections.Generic.List<string>();
            // Yields at most one entry, and only for the first toggle; with only the second or
            // third toggle on, the list is empty.
            if (selectToggle.isOn)
            {
                value.Add(GetFirstValue());
            }

            return value;
        }

        /// <summary>
        /// First value selected in the filter tab
        /// </summary>
        public override string GetFirstValue()
        {
            if (selectToggle.isOn)
            {
                // For a range, only the start date is returned: FROM:a TO:b yields a.
                return isRange.SelectedId != 0 ? rangeDate.GetValue() : date.GetValue();
            }

            return string.Empty;
        }
        private void DayDropdownValueChanged(int elementIndex)
        {

            DateTime currentDate = DateTime.Today;
            // Makes sure a toggle is on before applying a preset. The second toggle stays on,
            // otherwise the first, otherwise the second is switched on, all without triggering
            // UpdateElements.
            if (selectToggle2.isOn)
            {
                selectToggle2.SetIsOnWithoutNotify(true);
                selectToggle2.GetComponent<ColorToggle>().ColorOther(true);
            }
            else if(selectToggle.isOn){
                selectToggle.SetIsOnWithoutNotify(true);
                selectToggle.GetComponent<ColorToggle>().ColorOther(true);
            }else{
                selectToggle2.SetIsOnWithoutNotify(true);
                selectToggle2.GetComponent<ColorToggle>().ColorOther(true);
            }
    
            // Indices outside 0 to 7 match no case and leave only the toggle change above; index 0
            // undoes even that through Reset.
            switch (elementIndex)
            {
                case 0:
                    Reset();
                    break;
                case 1:
                    SetIndividualDate(currentDate);//Set to today
                    break;
                case 2:
                    SetIndividualDate(currentDate.AddDays(-1));//Set to Last day
                    break;
                case 3:
                    SetRangeDate(GetWeekStartDate(currentDate), currentDate);//Set to current Week
                    break;
                case 4:
                    var (lastWeekStartDate, lastweekendDate) = GetStartAndEndDateOfLastWeek(currentDate);
                    SetRangeDate(lastWeekStartDate, lastweekendDate);//Set to Last week
                    break;
                case 5:
                    SetRangeDate(GetMonthStartDate(currentDate), currentDate);//Set to current month
                    break;
                case 6:
                    var (lastMonthStartDate, lastMonthEndDate) = GetStartAndEndDateOfLastMonth(currentDate);
                    SetRangeDate(lastMonthStartDate, lastMonthEndDate);//Set to Last month
                    break;
                case 7:
                    SetRangeDate(GetYearStartDate(currentDate), currentDate);//Set to current year
                    break;
            }
        }

        public void SetIndividualDate(DateTime dateTime)
        {
            // Switches to single mode before feeding the picker, so the label and GetFirstValue
            // read date.
            isRange.SelectedId = 0;
            date.dateSelection.OnDatePicked(dateTime); // Set single date value
        }

        public void SetRangeDate(DateTime startDate, DateTime endDate)//Set to ranged date i.g week/month/last week/last month/ current year
        {
            isRange.SelectedId = 1;
            rangeDate.dateSelection.OnDatePicked(startDate);  // Set start of range
            rangeEndDate.dateSelection.OnDatePicked(endDate);  // Set end of range
        }
        
        private DateTime GetWeekStartDate(DateTime today)
        {
            // DayOfWeek counts from Sunday as 0. On a Wednesday (3), three days are subtracted, so
            // the week starts on Sunday; the time of day is kept.
            int daysToSubtract = (int)today.DayOfWeek;
            return today.Subtract(TimeSpan.FromDays(daysToSubtract)); // Subtract current day of week
        }

        private DateTime GetMonthStartDate(DateTime today)
        {
            return new DateTime(today.Year, today.Month, 1); // Start of the current month
        }

        private DateTime GetYearStartDate(DateTime today)
        {

            return new DateTime(today.Year, 1, 1); // Start of the current year
        }

        // Calculate the start and end of last week
        private (DateTime, DateTime) GetStartAndEndDateOfLastWeek(DateTime today)
        {
            DateTime thisWeekStartDate = today.AddDays(-(int)today.DayOfWeek);
            // On a Wednesday, this week started 3 days ago, so last week runs from 10 days ago
            // (Sunday) to 4 days ago (Saturday).
            DateTime lastWeekStartDate = thisWeekStartDate.AddDays(-7);
            DateTime lastWeekEndDate = thisWeekStartDate.AddDays(-1);
            return (lastWeekStartDate, lastWeekEndDate);
        }

        // Calculate the start and end of last month
        private (DateTime, DateTime) GetStartAndEndDateOfLastMonth(DateTime today)
        {
            DateTime thisMonthStartDate = new DateTime(today.Year, today.Month, 1);
            // AddMonths from day 1 stays on day 1 and rolls into the previous year for January.
            // The day before this month's start is last month's final day, whatever its length.
            DateTime lastMonthStartDate = thisMonthStartDate.AddMonths(-1);
            DateTime lastMonthEndDate = thisMonthStartDate.AddDays(-1);
            return (lastMonthStartDate, lastMonthEndDate);
        }

    }
}
