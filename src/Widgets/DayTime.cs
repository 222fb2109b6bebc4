/*
 * Edits one weekday's shifts as a list of ShiftTime rows. Init keeps the first serialized row as a
 * template, destroys the other rows and creates one row per shift. It labels the day in US
 * English, and with no shifts it seeds the first row from TimeController defaults and switches the
 * day off. AddShift and RemoveShift keep the row count between one and maxShifts, refreshing the
 * layout and the add button. GetShifts builds a new WorkDay from the rows. Init must run before
 * GetShifts, which reads the stored day.
 */
using System.Collections.Generic;
using Core;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class DayTime : MonoBehaviour
    {
        [SerializeField] private List<ShiftTime> shifts;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private ShiftTime shiftPrefab;
        [SerializeField] private VerticalSizeFiiter fiiter;
        [SerializeField] private GameObject addButton;
        [SerializeField] private TMP_Text shiftsText;
        [SerializeField] private Transform line;
        [SerializeField] private Toggle isEnabled;
        
        [SerializeField] private int maxShifts = 5;

        private WorkDay _workDay;

        /// <summary>
        /// Without an enable toggle the day always counts as a working day.
        /// </summary>
        public bool IsWorkingDay => !isEnabled || isEnabled.isOn;

        public void Init(WorkDay workDay)
        {
            // A null shift list is treated as empty.
            if (workDay.workingShifts == null)
            {
                workDay.workingShifts = new List<WorkShift>();
            }

            if (shifts == null)
            {
                shifts = new List<ShiftTime>();
            }

            if (isEnabled)
            {
                isEnabled.onValueChanged.AddListener(SwitchInteraction);
            }

            _workDay = workDay;
            var dayFormat = System.Globalization.DateTimeFormatInfo.GetInstance(System.Globalization.CultureInfo.GetCultureInfo("en-US"));

            if (label)
            {
                label.text = dayFormat.GetDayName(workDay.day);
            }

            // An empty day shows the default hours in the first row, for example start hour 9 with
            // 8 hours gives 9:00 to 17:00. The loop below then does not run, so the row keeps
            // these values.
            if (workDay.workingShifts.Count == 0)
            {
                var startTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month,
                    System.DateTime.Now.Day, TimeController.Instance.defaultStartHour, 0, 0);
                
                var endTime = startTime +
                              System.TimeSpan.FromHours(TimeController.Instance.defaultShiftHours);
                
                shifts[0].Init(new WorkShift{startTime = startTime, endTime = endTime});

                if (isEnabled)
                    isEnabled.isOn = false;
            }
            
            //removing all child shifts since there might be shift prefab instanced as a child
            var toDestroy = new List<ShiftTime>();
            // Index 0 stays as the template whose parent holds every row, so shifts must contain
            // at least one element.
            for (var i = 1; i < shifts.Count; i++)
            {
                toDestroy.Add(shifts[i]);
            }

            foreach (var shift in toDestroy)
            {
                shifts.Remove(shift);
                Destroy(shift.gameObject);
            }
            
            for (var i = 0; i < workDay.workingShifts.Count; i++)
            {
                if (i >= shifts.Count)
                {
                    shifts.Add(Instantiate(shiftPrefab, shifts[0].transform.parent));
                }

                shifts[i].Init(workDay.workingShifts[i]);

                if (shifts[i].removeButton)
                {
                    // A local copy keeps each remove button bound to its own row.
                    var shift = shifts[i];
                    shifts[i].removeButton.onClick.AddListener(() =>
                    {
                        RemoveShift(shift);
                    });
                }
            }

            // The add button is hidden once maxShifts rows exist.
            addButton.gameObject.SetActive(shifts.Count < maxShifts);
            
            // Keeps the line object below every row.
            if(line)
                line.SetAsLastSibling();
        }

        /// <summary>
        /// Shows or hides all rows and the add button, switches the caption, then refits the
        /// layout.
        /// </summary>
        private void SwitchInteraction(bool isEnabled)
        {
            foreach (var shiftTime in shifts)
            {
                shiftTime.gameObject.SetActive(isEnabled);
            }
            addButton.SetActive(isEnabled);

            if (shiftsText)
            {
                shiftsText.text = isEnabled ? "SHIFTS:" : "DAY OFF";
            }

            fiiter.ManualUpdate();
        }

        public void AddShift()
        {
            if (shifts.Count >= maxShifts)
            {
                return;
            }
            
            var newShift = Instantiate(shiftPrefab, shifts[0].transform.parent);
            // The new shift starts one hour after the last row's start and lasts three hours, so a
            // last row at 9:00 gives 10:00 to 13:00.
            var start = shifts[shifts.Count - 1].startTimeDate + System.TimeSpan.FromHours(1);
            var end = start + System.TimeSpan.FromHours(3);
            newShift.Init(new WorkShift
            {
                startTime = start,
                endTime = end
            });
            
            newShift.removeButton.onClick.AddListener(() =>
            {
                RemoveShift(newShift);
            });
            
            shifts.Add(newShift);
            fiiter.ManualUpdate();
            
            addButton.gameObject.SetActive(shifts.Count < maxShifts);
            if(line)
                line.SetAsLastSibling();
        }

        private void RemoveShift(ShiftTime shift)
        {
            // The last row is never removed, so shifts[0] stays available as template and parent.
            if (shifts.Count <= 1)
            {
                return;
            }

            shifts.Remove(shift);
            Destroy(shift.gameObject);
            fiiter.ManualUpdate();

            addButton.gameObject.SetActive(shifts.Count < maxShifts);
        }

        public WorkDay GetShifts()
        {
            var day = new WorkDay();
            day.day = _workDay.day;
            day.workingShifts = new List<WorkShift>();

            // A day off becomes one zero-length shift at midnight today.
            if (!IsWorkingDay)
            {
                var start = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month,
                    System.DateTime.Now.Day, 0, 0, 0);
                
                day.workingShifts.Add(new WorkShift
                {
                    startTime = start,
                    endTime = start
                });
            }
            else
            {
                if (shifts == null)
                {
                    return day;
                }

                foreach (var shift in shifts)
                {
                    day.workingShifts.Add(shift.GetShift());
                }
            }
            
            return day;
        }
    }
}
