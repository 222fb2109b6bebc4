/*
 * Text field for a time of day that opens a shared picker on click and writes the picked time back
 * as 12-hour text. Year 1000 marks no time: GetValue then returns empty, otherwise 24-hour
 * "HH:mm". Locking blocks the picker but not SetValue.
 */
using JetBrains.Annotations;
using System;
using TMPro;
using UnityEngine;

namespace UI
{
    public class TimeInput : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField timeInput;

        [SerializeField] private MinuteMode minuteMode = MinuteMode.Minute1;
        
        private DateTime _selectedTime;

        private bool _isLocked;

        public void SetValue(string val)
        {
            if (!DateTime.TryParse(val, out _selectedTime))
            {
                // Unparsable input is kept as text while the stored time becomes the year-1000
                // no-time marker.
                _selectedTime = new DateTime(1000, 01, 01, 0, 0, 0);
                timeInput.text = val;
                return;
            }

            _selectedTime.AddYears(1);
            timeInput.text = _selectedTime.ToString("hh:mm tt");
        }

        public void SetValue(DateTime time)
        {
            _selectedTime = time;
            // E.g. 14:05 shows as "02:05 PM"; the marker year shows "No time".
            timeInput.text = _selectedTime.Year == 1000 ? "No time" : _selectedTime.ToString("hh:mm tt");
        }

        [UsedImplicitly]
        public void OnTimePickClick()
        {
            if (_isLocked)
            {
                return;
            }
            
            // Falls back to now when the text doesn't parse or the parsed time is the marker, so
            // the picker opens at the current hour and minute.
            if (!DateTime.TryParse(timeInput.text, out _selectedTime) || string.IsNullOrWhiteSpace(GetValue()))
            {
                _selectedTime = DateTime.Now;
            }

            bool emptyAllowed = false;

            DateTimePicker.Instance.SelectTime(emptyAllowed, _selectedTime.Hour, _selectedTime.Minute, OnStartTimePicked, OnTimePickCancel, minuteMode);
        }

        private void OnStartTimePicked(DateTime time)
        {
            _selectedTime = time;
            timeInput.text = _selectedTime.ToString("hh:mm tt");
        }

        private void OnStartTimePicked(int hourOfDay, int minute)
        {
            // The picked hour and minute are put on today's date with zero seconds.
            _selectedTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hourOfDay, minute, 0);
            timeInput.text = _selectedTime.ToString("hh:mm tt");
        }
        
        private void OnTimePickCancel()
        {
            
        }

        public string GetValue()
        {
            // Uses 24-hour format, unlike the 12-hour display text.
            return _selectedTime.Year == 1000 ? string.Empty : _selectedTime.ToString("HH:mm");
        }

        public DateTime GetTime()
        {
            return _selectedTime;
        }

        public void SetLocked(bool isLocked)
        {
            this._isLocked = isLocked;
        }
    }
}
