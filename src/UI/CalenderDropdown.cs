/*
 * Month, year and day picker that reports the chosen date as an invariant MM/dd/yyyy string.
 * selectedTime holds the date being edited, and the dropdowns replace its month or year, then
 * update which day buttons show. A day click completes the date, raises OnCalenderViewClose and
 * hides the object. Enabling the object resets it to today.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CalenderDropdown : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown monthDropDown;
        [SerializeField] private TMP_Dropdown yearDropDown;
        [SerializeField] private Button[] arrayOfDaysButtons;

        private DateTime selectedTime;
        private int startYear;

        public event Action<string> OnCalenderViewClose;

        private void OnEnable()
        {
            ResetToCurrentDate();
        }

        private void Start()
        {
            int arrayLength = arrayOfDaysButtons.Length;

            for (int i = 0; i < arrayLength; i++)
            {
                // Copying i gives each listener its own day number. Button index 0 is day 1.
                int index = i;
                arrayOfDaysButtons[i].onClick.AddListener(() => OnDayButtonClicked(index + 1));
            }

            monthDropDown.onValueChanged.AddListener(changedValue =>
            {
                OnMonthButtonClicked(changedValue);
            });

            yearDropDown.onValueChanged.AddListener(changedValue =>
            {
                OnYearButtonClicked(changedValue);
            });

            UpdateYearsDropdown();
        }

        public void OnDayButtonClicked(int day)
        {
            selectedTime = new DateTime(selectedTime.Year, selectedTime.Month, day);
            OnCloseButtonClicked(selectedTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
        }

        public void OnMonthButtonClicked(int month)
        {
            // The dropdown index is zero-based, hence month + 1. The day is clamped to the new
            // month's length, so moving 31 January to February in a non-leap year gives the 28th.
            int day = Math.Min(selectedTime.Day, DateTime.DaysInMonth(selectedTime.Year, month + 1));
            selectedTime = new DateTime(selectedTime.Year, month + 1, day);
            UpdateDayFields();
        }

        public void OnYearButtonClicked(int year)
        {
            // The index is an offset from startYear, so index 10 is the year of the last reset.
            // The day is clamped as for months: 29 February becomes 28 in a non-leap year.
            int yearSelected = startYear + year;
            int day = Math.Min(selectedTime.Day, DateTime.DaysInMonth(yearSelected, selectedTime.Month));
            selectedTime = new DateTime(yearSelected, selectedTime.Month, day);
            UpdateDayFields();
        }

        /// <summary>
        /// Runs from OnEnable, which comes before Start, so the year range is built here before the
        /// year index is computed as an offset from it.
        /// </summary>
        public void ResetToCurrentDate()
        {
            selectedTime = DateTime.Now;
            UpdateYearsDropdown();

            monthDropDown.value = selectedTime.Month - 1;

            int yearIndex = selectedTime.Year - startYear;
            yearDropDown.value = yearIndex;

            UpdateDayFields();
        }

        /// <summary>
        /// The default argument is the format pattern itself. Listeners receive that pattern when
        /// this is called without a date.
        /// </summary>
        public void OnCloseButtonClicked(string dateString = "MM/dd/yyyy")
        {
            OnCalenderViewClose?.Invoke(dateString);
            gameObject.SetActive(false);
        }

        private void UpdateYearsDropdown()
        {
            yearDropDown.options.Clear();
            // Covers ten years before to nine after the selected year. endYear is exclusive,
            // giving 20 entries.
            startYear = selectedTime.Year - 10;
            int endYear = selectedTime.Year + 10;
            for (int year = startYear; year < endYear; year++)
            {
                yearDropDown.options.Add(new TMP_Dropdown.OptionData(year.ToString()));
            }
            yearDropDown.RefreshShownValue();
        }

        private void UpdateDayFields()
        {
            int daysInMonth = DateTime.DaysInMonth(selectedTime.Year, selectedTime.Month);

            // Shows the first daysInMonth buttons and hides the rest, e.g. 30 visible for a 30-day
            // month.
            for (int i = 0; i < arrayOfDaysButtons.Length; i++)
            {
                if (i < daysInMonth)
                {
                    arrayOfDaysButtons[i].gameObject.SetActive(true);
                }
                else
                {
                    arrayOfDaysButtons[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
