/*
 * Holds a selected date behind a text field and opens a shared date picker to change it. A year of
 * 1980 or earlier means no date: the field shows "--/--/----" and GetValue returns an empty
 * string. Text is parsed with Helper.UsCulture and written as MM-dd-yyyy. A pick ends with
 * onEndPick, after onDatePicked when a date was chosen.
 */
using System;
using TMPro;
using UnityEngine;
using Utils;

namespace UI
{
    public class DateInput : MonoBehaviour
    {
        [SerializeField] TMP_InputField dateInput;

        public Action<DateTime> onDatePicked;
        public Action onStartPick;
        public Action onEndPick;
        DateTime _selectedDate;
        bool _isLocked;

        public void SetValue(string val)
        {
            // Unparsable text is shown as given while the date becomes the 1980 marker, so
            // GetValue reports empty.
            if (!DateTime.TryParse(val, Helper.UsCulture, System.Globalization.DateTimeStyles.None, out _selectedDate))
            {
                _selectedDate = new DateTime(1980, 1, 1);
                dateInput.text = val;
            }
            else
                SetValue(_selectedDate);
        }

        public void SetValue(DateTime selectedDate)
        {
            this._selectedDate = selectedDate;
            dateInput.text = selectedDate.Year <= 1980 ? "--/--/----" : this._selectedDate.ToString("MM-dd-yyyy");
        }
        
        public void OnDatePickClick()
        {
            if (_isLocked)
                return;
            
            onStartPick?.Invoke();
            
            // The picker opens on the current date when the text does not parse or parses to a
            // year of 1980 or earlier, as with the "--/--/----" placeholder.
            if (!DateTime.TryParse(dateInput.text, Helper.UsCulture, System.Globalization.DateTimeStyles.None, out _selectedDate)
                || string.IsNullOrWhiteSpace(GetValue()))
                _selectedDate = DateTime.Now;

            DateTimePicker.Instance.SelectDate(false, _selectedDate, OnDatePicked, OnDatePickCancel);
        }

        public void OnDatePicked(DateTime date)
        {
            _selectedDate = date;
            dateInput.text = _selectedDate.ToString("MM-dd-yyyy");
            onDatePicked?.Invoke(_selectedDate);
            onEndPick?.Invoke();
        }

        private void OnDatePicked(int year, int month, int day)
        {
            _selectedDate = new DateTime(year, month, day);
            dateInput.text = _selectedDate.ToString("MM-dd-yyyy");
            onDatePicked?.Invoke(_selectedDate);
            onEndPick?.Invoke();
        }

        private void OnDatePickCancel()
        {
            onEndPick?.Invoke();
        }

        public string GetValue() => GetValue("MM-dd-yyyy");
        public string GetValue(string format) => _selectedDate.Year > 1980 ? _selectedDate.ToString(format) : string.Empty;
        public DateTime GetDate() => _selectedDate;

        public void Reset()
        {
            // MinValue has year 1, below the 1980 cut-off, so GetValue returns empty.
            _selectedDate = DateTime.MinValue;
            dateInput.text = "--/--/----";
        }

        public void SetLocked(bool isLocked)
        {
            this._isLocked = isLocked;
        }
    }
}
