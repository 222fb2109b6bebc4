/*
 * Opens the shared picker from inspector fields, in time or date mode as time selects, and logs
 * the picked value or the cancel. disableAmPm and dayFirst pass straight through. The date fields
 * must form a valid date, or the DateTime constructor throws.
 */
using System;
using UnityEngine;

namespace UI
{
    public class DateTimePickerTester : MonoBehaviour
    {
        public bool disableAmPm;
        public bool time;
        public bool dayFirst;
        
        public int hours = 10;
        public int minutes = 10;
        
        public int year = 2023;
        public int day = 28;
        public int month = 11;
        
        public void PickDate()
        {
            if (time)
            {
                DateTimePicker.Instance.SelectTime(disableAmPm, hours, minutes, time =>
                {
                    Debug.Log($"Hours:{time.Hour} - Minutes:{time.Minute}");
                }, () =>
                {
                    Debug.Log($"Cancel");
                });
            }
            else
            {
                DateTimePicker.Instance.SelectDate(dayFirst, new DateTime(year, month, day), date =>
                {
                    Debug.Log($"{date}");
                }, () =>
                {
                    Debug.Log($"Cancel");
                });
            }
        }
    }
}
