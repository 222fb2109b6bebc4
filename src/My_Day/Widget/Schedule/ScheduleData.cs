/*
 * Holds one page of schedule entries together with paging fields. ParseSchedule returns null when
 * the node has no "items" key. Otherwise it builds the list one entry at a time through
 * ScheduleAppointmentData, and an empty array gives an empty list. This parser leaves the paging
 * fields at zero.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace My_Day.Widget.Schedule
{
    [Serializable]
    public class ScheduleData
    {
        public List<ScheduleAppointmentData> items = new();
        public int page;
        public int maxPages;
        public int totalRows;
        public int recordsPerPage;
        public int startPos;

        public static ScheduleData ParseSchedule(JSONNode data)
        {
            ScheduleData sentData = null;
            if (data.HasKey("items"))
            {
                sentData = new ScheduleData();
                JSONArray items = data["items"].AsArray;
                foreach (var item in items.Values)
                {
                    ScheduleAppointmentData scheduleData = ScheduleAppointmentData.ParseScheduleAppointment(item);
                    sentData.items.Add(scheduleData);
                }
            }
            return sentData;
        }

    }
}
