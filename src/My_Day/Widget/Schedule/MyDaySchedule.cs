/*
 * Shows a seven-day week strip and the schedule of one selected date. Start makes today the
 * selected date and computes the Sunday of its week, and the strip is always built from
 * _currSunday. Picking a day, picking a date in the picker, or re-enabling the object all go
 * through LoadScheduleOfDate, which marks the matching day and restarts a single loading
 * coroutine. That coroutine waits on SysalinMyDayAPI, reads its static scheduleData and fills the
 * task list, deciding per item whether a click opens a job or a customer. The next and previous
 * buttons only shift the week that is shown.
 */
using API;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Widgets;

namespace My_Day.Widget.Schedule
{
    public class MyDaySchedule : MonoBehaviour
    {
        [SerializeField] private ActionScreenLoader actionScreen;

        #region Inspector

        [Header("Title Date")]
        [SerializeField] private Button dateSelectorButton;
        [SerializeField] private Button addScheduleButton;
        [SerializeField] private TMPro.TMP_Text datePlacement;

        [Header("Week Days")]
        [SerializeField] private List<ScheduleWeekDayController> sevenDaysList;
        [SerializeField] private TMPro.TMP_Text weekDayDisplayMonth;
        [SerializeField] private Button nextButton;
        [SerializeField] private Button prevButton;

        [Header("Tasks")]
        [SerializeField] private GameObject emptyTaskView;
        [SerializeField] ScheduleItemController scheduleItemPrefab;
        [SerializeField] RectTransform otherTasksParent;
        [SerializeField] private UiFadeAlpha uiLoader;
        #endregion


        /// <summary>
        /// _selectedDate is the date whose schedule is shown. _currSunday is the first day of the
        /// week on the strip, and it can differ from the selected date's week after the week
        /// buttons are used.
        /// </summary>
        private DateTime _selectedDate;
        private DateTime _currSunday;
        private DateTime _today;
        private bool _isInited;
        /// <summary>
        /// Holds the one running schedule load, so that a newer request can stop it.
        /// </summary>
        private Coroutine _coroutineLock;
        private ScheduleData _scheduleData;
        private void Awake()
        {
            dateSelectorButton.onClick.RemoveAllListeners();
            addScheduleButton.onClick.RemoveAllListeners();

            dateSelectorButton.onClick.AddListener(() => {
                // The picker's callback moves the strip to the picked date's week before loading
                // that date's schedule.
                DateTimePicker.Instance.SelectDate(false, _selectedDate, (DateTime selectedDate) =>
                {
                    _selectedDate = selectedDate;
                    LoadWeekDaysOnUI();
                    LoadScheduleOfDate(_selectedDate);
                }, null);
            });

            addScheduleButton.onClick.AddListener(() => {
            }); 

            nextButton.onClick.AddListener(LoadNextWeek);
            prevButton.onClick.AddListener(LoadPrevWeek);

        }
        private void Start()
        {
            _today = _selectedDate = DateTime.Now;
            _currSunday = GetSundayOfWeek(_selectedDate);

            LoadWeekDaysOnUI(true);
            LoadScheduleOfDate(_today);
            _isInited = true;
        }

        private void OnEnable()
        {
            // Start runs after the first OnEnable, so the first enable is skipped here and the
            // first load comes from Start. Later re-enables reload the selected date.
            if (!_isInited)
            {
                return;
            }

            LoadScheduleOfDate(_selectedDate);
        }

        /// <summary>
        /// Loads the week days based on _currentSunday
        /// </summary>
        /// <param name="useSunday">If true, just uses the _currentSunday as the sunday value. else, sets Sunday to based on _currentDay.</param>
        private void LoadWeekDaysOnUI(bool useSunday = false)
        {
            if(!useSunday) // Sets the _currentSunday , if use sunday is false.
                _currSunday = GetSundayOfWeek(_selectedDate);

            // Shows the second space-separated word of the Sunday's long date string. In an en-US
            // culture that word is the month name.
            weekDayDisplayMonth.text = _currSunday.ToLongDateString().Split(" ")[1];

            DateTime iteratingDay = _currSunday;

            foreach(var day in sevenDaysList) {
                // Copies the day for the closure. iteratingDay is shared by every lambda, so
                // capturing it directly would make all seven buttons load Sunday plus seven, its
                // value after the loop.
                var x = iteratingDay;
                day.SetData(iteratingDay, () => { LoadScheduleOfDate(x); });
                // Every day starts deselected here; only LoadScheduleOfDate marks the selected
                // one.
                day.Deselect();
                iteratingDay = iteratingDay.AddDays(1);
            }
        }

        
        /// <summary>
        /// Loads the date title details and restarts loading of the schedule data.
        /// </summary>
        private void LoadScheduleOfDate(DateTime date)
        {
            datePlacement.text = date.ToLongDateString();
            _selectedDate = date;

            // Stopping the earlier load means a load for a previously chosen date can no longer
            // finish and overwrite the list for this one.
            if (_coroutineLock != null)
            {
                StopCoroutine(_coroutineLock);
                _coroutineLock = null;
            }

            foreach (var day in sevenDaysList)
            {
                // Compares dates without their time, because _selectedDate set in Start carries
                // the current time of day.
                if (day._day.Date == _selectedDate.Date)
                {
                    day.Select();
                }
                else
                {
                    day.Deselect();
                }
            }
            _coroutineLock = StartCoroutine(LoadScheduleInternal(date));
        }

        private IEnumerator LoadScheduleInternal(DateTime date)
        {
            Helper.DestroyChilds(otherTasksParent);
            uiLoader.Show();
            emptyTaskView.SetActive(false);
            // The result is read from the API's static scheduleData after the wait; the call does
            // not return it.
            yield return SysalinMyDayAPI.GetScheduleForDate(date);
            LoadScheduleToUI(SysalinMyDayAPI.scheduleData);
            uiLoader.Hide();
        }

        /// <summary>
        /// Loads the data for schedule based on scheduleData
        /// </summary>
        /// <param name="scheduleData">Loade schedule data</param>
        private void LoadScheduleToUI(ScheduleData scheduleData)
        {
            _scheduleData = scheduleData;

            Helper.DestroyChilds(otherTasksParent);

            // On null data this returns before TryShowingNothingWindow, so the empty view keeps
            // the hidden state that LoadScheduleInternal gave it.
            if (scheduleData == null || _scheduleData.items == null)
            {
                return;
            }

            // Each foreach iteration has its own schedule variable, so each click closure opens
            // the uuid of its own item.
            foreach (var schedule in _scheduleData.items)
            {
                ScheduleItemController item = Instantiate(scheduleItemPrefab, otherTasksParent);

                if(schedule.image == "job") // If the image is for a job, open the job.
                    item.SetData(schedule, () => actionScreen.LoadJob(schedule.uuid));
                else // Else used the customer popup
                    item.SetData(schedule, () => actionScreen.LoadCustomer(schedule.uuid));
            }
            TryShowingNothingWindow();
        }

        private void TryShowingNothingWindow()
        {
            
            if(_scheduleData.items == null || _scheduleData.items.Count == 0)
            {
                emptyTaskView.SetActive(true);
                return;
            }

            emptyTaskView.SetActive(false);
        }


        private void LoadNextWeek()
        {
            // Only the shown week moves. The selected date and its task list stay, and the rebuild
            // clears the selection mark.
            _currSunday = _currSunday.AddDays(7);
            LoadWeekDaysOnUI(true);
        }

        private void LoadPrevWeek()
        {
            _currSunday = _currSunday.AddDays(-7);
            LoadWeekDaysOnUI(true);
        }


        /// <summary>
        /// Returns the Sunday datetime of the gived day.
        /// </summary>
        private static DateTime GetSundayOfWeek(DateTime day)
        {
            // DayOfWeek counts Sunday as 0, so a Wednesday (3) steps back three days. The time of
            // day is kept.
            return day.AddDays(-(int)day.DayOfWeek);
        }
    }
}
