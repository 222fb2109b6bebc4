/*
 * Wraps a DateInput as a selectable filter option. Picking a date marks the option selected, and
 * the start and end of picking are passed on through OnStartSelect and OnEndSelect. GetValue reads
 * the picked date back as a US-formatted string.
 */
using System;
using UnityEngine;

namespace UI.Filter
{
    public class DateFilter : FilterOptionBase
    {
        [SerializeField] public DateInput dateSelection = default!;

        public Action? OnStartSelect;
        public Action? OnEndSelect;

        protected override void Start()
        {
            base.Start();
            dateSelection.onDatePicked += DateSelected;
            dateSelection.onStartPick += InvokeStartEvent;
            dateSelection.onEndPick += InvokeEndEvent;
        }

        private void InvokeStartEvent()
        {
            OnStartSelect?.Invoke();
        }

        private void InvokeEndEvent()
        {
            OnEndSelect?.Invoke();
        }

        private void OnDestroy()
        {
            dateSelection.onDatePicked -= DateSelected;
            dateSelection.onStartPick -= InvokeStartEvent;
        }

        /// <summary>
        /// The picked date is ignored here; consumers read it later through GetValue.
        /// </summary>
        private void DateSelected(DateTime selectedDate)
        {
            Select();
        }

        public string GetValue()
        {
            // The "/" in the pattern is the culture's date separator, so the shared US culture
            // keeps month/day/year output independent of the device locale.
            return dateSelection.GetDate().ToString("MM/dd/yyyy", Utils.Helper.UsCulture);
        }

        public void Init()
        {
            dateSelection.SetValue(DateTime.Now);
        }
    }
}
