/*
 * Shows one day of the week strip: the day number, a three-letter day name and a selection mark.
 * Its button runs the action passed to the latest SetData. _day is public so the schedule can find
 * the day that matches the selected date.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace My_Day.Widget.Schedule
{
    public class ScheduleWeekDayController : MonoBehaviour
    {
        [SerializeField] private GameObject isSelectedIndicator;
        [SerializeField] private TMP_Text dateText;
        [SerializeField] private TMP_Text dayText;
        [SerializeField] private Button button;

        private Action prevOnClick = null;
        public DateTime _day;

        public void SetData(DateTime day, Action onClick = null)
        {
            _day = day;
            dateText.text = day.Day.ToString();
            // The DayOfWeek enum name is not localized, so Wednesday shows as "Wed" in any
            // culture.
            dayText.text = day.DayOfWeek.ToString().Substring(0,3);

            // The handler of the previous SetData is removed, so a click runs only this one.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => { onClick?.Invoke(); });

            prevOnClick = onClick;
        }

        public void Select()
        {
            isSelectedIndicator.SetActive(true);
        }

        public void Deselect()
        {
            isSelectedIndicator.SetActive(false);
        }

    }
}
