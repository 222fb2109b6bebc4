/*
 * Edits the working schedule in one of three modes: everyday, weekdays or custom. Three toggles
 * are kept mutually exclusive and switch between a single shared shift editor and a per-day
 * editor. Start subscribes Init to TimeController's onShiftUpdated; Init loads
 * TimeController.workDays into the editors and picks the mode by comparing each day's shifts with
 * day 0. GetSchedule turns the current mode and editors back into a WorkDay list. Every mode
 * change calls expand.ManualUpdate so the container resizes to the visible editor.
 */
using System;
using Core;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Widgets
{
    public class KnockingSchedule : MonoBehaviour
    {
        [SerializeField] private VerticalSizeFiiter expand;
        [SerializeField] private Toggle everyday;
        [SerializeField] private Toggle weekdays;
        [SerializeField] private Toggle custom;
        [SerializeField] private ContentSizeFitter sizeFitter;
        [SerializeField] private GameObject customSchedule;
        [SerializeField] private GameObject simpleSchedule;
        /// <summary>
        /// Shared shift editor used for both everyday and weekdays modes; Init fills it from
        /// workDays[0].
        /// </summary>
        [SerializeField] private DayTime baseTimes;
        /// <summary>
        /// One editor per day. Init indexes it in step with TimeController.workDays, so it needs at
        /// least as many entries as workDays.
        /// </summary>
        [SerializeField] private DayTime[] customDays;

        private void Awake()
        {
            everyday.onValueChanged.AddListener(SetEveryDay);
            weekdays.onValueChanged.AddListener(SetWeekDay);
            custom.onValueChanged.AddListener(SetCustom);
        }

        private void OnDestroy()
        {
                TimeController.Instance.onShiftUpdated -= Init;
        }

        private void OnEnable()
        {
            StartCoroutine(UpdateUi());
        }

        /// <summary>
        /// Runs on every enable: re-applies the mode of whichever toggle is on (custom if neither
        /// of the other two), and resizes again after the frame so layout changed by SetActive is
        /// measured.
        /// </summary>
        private System.Collections.IEnumerator UpdateUi()
        {
            yield return new WaitForSeconds(0.1f);
            expand.ManualUpdate();
            if (everyday.isOn)
            {
                SetEveryDay(true);
            }
            else if (weekdays.isOn)
            {
                SetWeekDay(true);
            }
            else
            {
                SetCustom(true);
            }

            yield return new WaitForEndOfFrame();
            expand.ManualUpdate();
        }

        private void Start()
        {
            TimeController.Instance.onShiftUpdated += Init;
        }

        public void Init()
        {
            baseTimes.Init(TimeController.Instance.workDays[0]);

            // Weekdays mode is possible only if the first shift of both of the last two entries in
            // workDays has zero working minutes.
            var isWeek = TimeController.Instance.workDays[^1].workingShifts[0].WorkingMinutes == 0 &&
                                   TimeController.Instance.workDays[^2].workingShifts[0].WorkingMinutes == 0;
            var isEveryday = true;
            var workingShifts = TimeController.Instance.workDays[0].workingShifts.Count;
            // Each day is compared with day 0 by shift count, then by the hour and minute of every
            // shift's start and end.
            for (var i = 0; i < TimeController.Instance.workDays.Length; i++)
            {
                customDays[i].Init(TimeController.Instance.workDays[i]);
                if (isWeek || isEveryday)
                {
                    var targetWorkingShifts = TimeController.Instance.workDays[i].workingShifts.Count;
                    if (targetWorkingShifts != workingShifts)
                    {
                        // A different shift count always rules out everyday, but rules out
                        // weekdays only within the first five entries; the last two, the off days,
                        // may differ.
                        isEveryday = false;
                        if (i < 5)
                        {
                            isWeek = false;
                        }
                    }
                    else
                    {
                        // Example: days 0–4 each 09:00–17:00 and days 5–6 each one 00:00–00:00
                        // shift. At i = 5 the counts match but the times differ, so isEveryday
                        // becomes false while isWeek stays true, and weekdays mode is chosen.
                        var hasEqual = true;
                        for (var s = 0; s < targetWorkingShifts; s++)
                        {
                            hasEqual &= TimeController.Instance.workDays[i].workingShifts[s].startTime.Hour ==
                                        TimeController.Instance.workDays[0].workingShifts[s].startTime.Hour;
                            hasEqual &= TimeController.Instance.workDays[i].workingShifts[s].startTime.Minute ==
                                        TimeController.Instance.workDays[0].workingShifts[s].startTime.Minute;
                            hasEqual &= TimeController.Instance.workDays[i].workingShifts[s].endTime.Hour ==
                                        TimeController.Instance.workDays[0].workingShifts[s].endTime.Hour;
                            hasEqual &= TimeController.Instance.workDays[i].workingShifts[s].endTime.Minute ==
                                        TimeController.Instance.workDays[0].workingShifts[s].endTime.Minute;
                        }

                        isEveryday &= hasEqual;
                        if (i < 5 && isWeek)
                        {
                            isWeek &= hasEqual;
                        }
                    }
                }
            }

            // Everyday takes precedence over weekdays, and custom is the fallback.
            if (isEveryday)
            {
                SetEveryDay(true);
                everyday.isOn = true;
                return;
            }

            if (isWeek)
            {
                SetWeekDay(true);
                weekdays.isOn = true;
                return;
            }

            SetCustom(true);
            custom.isOn = true;
        }

        /// <summary>
        /// Off events return at once, so switching the other toggles off inside these handlers
        /// causes no recursion; only the toggle being turned on sets the panels.
        /// </summary>
        private void SetCustom(bool isOn)
        {
            if (!isOn)
                return;

            everyday.isOn = !isOn;
            weekdays.isOn = !isOn;

            simpleSchedule.SetActive(!isOn);
            customSchedule.SetActive(isOn);

            expand.ManualUpdate();
        }

        private void SetEveryDay(bool isOn)
        {
            if (!isOn)
                return;

            weekdays.isOn = !isOn;
            custom.isOn = !isOn;

            simpleSchedule.SetActive(isOn);
            customSchedule.SetActive(!isOn);

            expand.ManualUpdate();
        }

        private void SetWeekDay(bool isOn)
        {
            if (!isOn)
                return;

            everyday.isOn = !isOn;
            custom.isOn = !isOn;

            simpleSchedule.SetActive(isOn);
            customSchedule.SetActive(!isOn);

            expand.ManualUpdate();
        }

        public void UpdateSize()
        {
            Helper.RebuildLayout(sizeFitter);
            expand.ManualUpdate();
        }

        /// <summary>
        /// Rebuilds the week from the active mode. GetShifts is called once per day, and only the
        /// day field of the result is changed.
        /// </summary>
        public System.Collections.Generic.List<WorkDay> GetSchedule()
        {
            // Midnight today. Off days get one shift that starts and ends at this time, so it has
            // zero length.
            var timeNull = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            var result = new System.Collections.Generic.List<WorkDay>();
            if (everyday.isOn)
            {
                // Everyday mode maps i = 0..6 to (i + 1) mod 7, giving Monday through Saturday and
                // then Sunday (i = 6 → 0).
                for (var i = 0; i < 7; i++)
                {
                    var time = baseTimes.GetShifts();
                    var nextI = i + 1;
                    if (nextI == 7)
                        nextI = 0;
                    
                    time.day = (DayOfWeek)nextI;
                    result.Add(time);
                }

                return result;
            }

            if (weekdays.isOn)
            {
                // Days 1–5 in DayOfWeek are Monday through Friday.
                for (var i = 0; i < 5; i++)
                {
                    var time = baseTimes.GetShifts();
                    time.day = (DayOfWeek)(i + 1);
                    result.Add(time);
                }

                result.Add(new WorkDay()
                {
                    day = DayOfWeek.Saturday,
                    workingShifts = new System.Collections.Generic.List<WorkShift>()
                    {
                        new WorkShift()
                        {
                            startTime = timeNull,
                            endTime = timeNull
                        }
                    }
                });
                result.Add(new WorkDay()
                {
                    day = DayOfWeek.Sunday,
                    workingShifts = new System.Collections.Generic.List<WorkShift>()
                    {
                        new WorkShift()
                        {
                            startTime = timeNull,
                            endTime = timeNull
                        }
                    }
                });
                return result;
            }

            // Custom mode returns one entry per custom editor, in array order, with the day each
            // editor supplies.
            foreach (var dayTime in customDays)
            {
                result.Add(dayTime.GetShifts());
            }

            return result;
        }
    }
}
