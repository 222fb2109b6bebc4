/*
 * Edits one work shift's start and end times through two text fields and time-picker buttons. Init
 * copies a WorkShift and places the end on the start's calendar day. Each pick changes only the
 * hour and minute and keeps the date. IsValid needs the end to be strictly later than the start,
 * and the isValid object is shown whenever it is not. GetShift returns the edited range, or a
 * zero-length one when it is invalid.
 */
using System;
using Core;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets {
    public class ShiftTime : MonoBehaviour {
        public TMP_InputField startTime;
        public TMP_InputField endTime;
        public Button removeButton;
        public Button startButton, entButton;
        public GameObject isValid;

        public DateTime startTimeDate, endTimeDate;
        /// <summary>
        /// Equal times count as invalid. For example, 09:00 to 09:00 gives 0 minutes, which is
        /// false.
        /// </summary>
        public bool IsValid => (endTimeDate - startTimeDate).TotalMinutes > 0;
        public void Init(WorkShift workDayWorkingSift) {
            startTimeDate = workDayWorkingSift.startTime;
            // "hh:mm tt" is a 12-hour clock with AM/PM, so 14:05 shows as "02:05 PM".
            startTime.text = startTimeDate.ToString("hh:mm tt");
            // The end takes the start's date with the stored end hour and minute, and the seconds
            // are dropped. An end earlier in the day than the start, such as 22:00 to 02:00, is
            // therefore invalid.
            endTimeDate = new DateTime(startTimeDate.Year, startTimeDate.Month,
                startTimeDate.Day, workDayWorkingSift.endTime.Hour, workDayWorkingSift.endTime.Minute, 0);
            endTime.text = endTimeDate.ToString("hh:mm tt");

            startButton.onClick.AddListener(OnStartTimePickClick);
            entButton.onClick.AddListener(OnEndTimePickClick);
            // The warning object is active exactly when the loaded range is invalid.
            if(isValid) { isValid.SetActive(!IsValid); }
        }

        public void OnStartTimePickClick() {
            // The picker opens at the current start time in 1-minute steps. Cancelling leaves
            // everything unchanged.
            DateTimePicker.Instance.SelectTime(false, startTimeDate.Hour,
                startTimeDate.Minute, OnStartTimePicked, OnTimePickCancel, MinuteMode.Minute1);
        }

        private void OnStartTimePicked(DateTime time) {
            OnStartTimePicked(time.Hour, time.Minute);
        }
        
        private void OnStartTimePicked(int hourOfDay, int minute) {
            startTimeDate = new DateTime(startTimeDate.Year, startTimeDate.Month, startTimeDate.Day, hourOfDay, minute, 0);
            // A start moved to or past the end pulls the end up to match. For example, picking
            // 10:00 with the end at 09:30 sets the end to 10:00, which is still zero length, so
            // the warning shows.
            if(!IsValid) { endTimeDate = startTimeDate; }
            startTime.text = startTimeDate.ToString("hh:mm tt");
            isValid.SetActive(!IsValid);
        }

        public void OnEndTimePickClick() {
            DateTimePicker.Instance.SelectTime(false, endTimeDate.Hour, endTimeDate.Minute, OnEndTimePicked,
                OnTimePickCancel, MinuteMode.Minute1);
        }

        private void OnEndTimePicked(DateTime time) {
            OnEndTimePicked(time.Hour, time.Minute);
        }
        
        private void OnEndTimePicked(int hourOfDay, int minute) {
            // The start is never adjusted here, so an end before the start only turns on the
            // warning.
            endTimeDate = new DateTime(endTimeDate.Year, endTimeDate.Month, endTimeDate.Day, hourOfDay, minute, 0);
            endTime.text = endTimeDate.ToString("hh:mm tt");
            isValid.SetActive(!IsValid);
        }
        
        private void OnTimePickCancel() { }

        public void SwitchInteraction(bool isEnabled) {
            startButton.interactable = isEnabled;
            entButton.interactable = isEnabled;
            // The remove button is hidden rather than disabled.
            if(removeButton) { removeButton.gameObject.SetActive(isEnabled); }
            startTime.interactable = isEnabled;
            endTime.interactable = isEnabled;
        }

        public WorkShift GetShift() {
            // When the range is invalid, the shift is returned with zero length at the start time.
            return new WorkShift { 
                startTime = startTimeDate, endTime = IsValid ? endTimeDate : startTimeDate
            };
        }
    }
}
