/*
 * Loads one calendar availability record when the object is enabled and writes the edited version
 * back on request. OnEnable waits for API initialization, fetches the records and reads the first
 * one. That record switches on the matching day toggles, seeds baseTimes with a single shift built
 * from its start and end hours, and keeps its uuid. SaveAvailability builds JSON from every toggle
 * and from the first shift's hours. It updates the stored record when the last load found one and
 * creates a new record otherwise, so the create-or-update choice depends on a load having
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using SimpleJSON;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class CalendarAvailability : MonoBehaviour
    {
        [SerializeField] private DayTime baseTimes;
        [SerializeField] private List<Toggle> daysToggle;

        /// <summary>
        /// Day codes whose list index is also the index into daysToggle, so toggle order must
        /// follow this list.
        /// </summary>
        private readonly List<string> _days = new List<string> {"Su", "M", "T", "W", "Th", "F", "S"};

        private bool _isDataAvailable;
        private string _availabilityId;

        public void SaveAvailability()
        {
            StartCoroutine(SaveAvailabilityData());
        }

        private void OnEnable()
        {
            StartCoroutine(GetAvailabilityData());
        }

        private IEnumerator GetAvailabilityData()
        {
            yield return new WaitUntil(() => API.SysalinAPI.IsInitialized);

            yield return API.SysalinCalendarAPI.GetCalendarAvailability();

            var availability = API.SysalinCalendarAPI.calendarAvailability["data"][0];

            // With no record, the editor starts at 8:00 to 17:00 and a later save creates a record
            // instead of updating one.
            if (availability == null || availability.IsNull)
            {
                _isDataAvailable = false;
                
                baseTimes.Init(new WorkDay
                {
                    day = System.DayOfWeek.Monday,
                    workingShifts = new List<WorkShift>
                    {
                        new WorkShift
                        {
                            // Only the hour of these DateTime values is read back on save; the
                            // fixed date does not matter.
                            startTime = new System.DateTime(2024, 1, 1, 8, 0, 0),
                            endTime = new System.DateTime(2024, 1, 1, 17, 0, 0)
                        }
                    }
                });
                
                Debug.Log("No availability data");
                yield break;
            }

            // Spaces are removed and the last character is dropped, so "M, W, F," becomes "M,W,F".
            var days = availability["days"].Value.Replace(" ", "");
            days = days.Substring(0, days.Length - 1);

            var daysList = days.Split(',').ToList();

            // A known code switches on its own toggle wherever it appears in the list. An unknown
            // code switches off the toggle at its list position. Toggles not covered by either
            // case keep their previous state.
            for (var i = 0; i < daysList.Count; i++)
            {
                if (_days.Contains(daysList[i]))
                {
                    daysToggle[_days.IndexOf(daysList[i])].isOn = true;
                }
                else
                {
                    daysToggle[i].isOn = false;
                }
            }

            // The DateTime constructor below needs these hours in the range 0 to 23.
            var startHour = availability["start_hour"].AsInt;
            var endHour = availability["end_hour"].AsInt;

            baseTimes.Init(new WorkDay
            {
                day = System.DayOfWeek.Monday,
                workingShifts = new List<WorkShift>
                {
                    new WorkShift
                    {
                        startTime = new System.DateTime(2024, 1, 1, startHour, 0, 0),
                        endTime = new System.DateTime(2024, 1, 1, endHour, 0, 0)
                    }
                }
            });

            // This uuid is used later by SaveAvailabilityData to update the record.
            _availabilityId = availability["uuid"].Value;
            
            _isDataAvailable = true;
        }
        
        private IEnumerator SaveAvailabilityData()
        {
            var json = new JSONObject();
            
            json["type"] = "appt";
            json["employee_uuid"] = API.SysalinAPI.DefaultUser.uuid;
            
            // Keys run day0, day1 and so on in toggle order.
            var i = 0;
            foreach (var toggle in daysToggle)
            {
                json[$"day{i}"] = toggle.isOn;
                i++;
            }

            // "HH" always gives two digits, so a leading zero is removed: 08 becomes "8" and 00
            // becomes "0", while 17 stays "17".
            var startHour = baseTimes.GetShifts().workingShifts[0].startTime.ToString("HH");
            if (startHour[0] == '0')
            {
                startHour = startHour[1].ToString();
            }

            var endHour = baseTimes.GetShifts().workingShifts[0].endTime.ToString("HH");
            if (endHour[0] == '0')
            {
                endHour = endHour[1].ToString();
            }
            
            json["start_hour"] = startHour;
            json["end_hour"] = endHour;

            yield return null;

            // The flag set by the last load decides between updating the stored uuid and creating
            // a new record.
            if (_isDataAvailable)
            {
                yield return API.SysalinCalendarAPI.UpdateCalendarAvailability(json, _availabilityId);
            }
            else
            {
                yield return API.SysalinCalendarAPI.SaveCalendarAvailability(json);
            }
        }
    }
}
