/*
 * Holds one schedule entry as flat string fields. It is filled from a SimpleJSON node by turning
 * the node back into JSON text and letting Unity's JsonUtility copy values into the fields whose
 * names match the keys.
 */
using SimpleJSON;
using System;
using UnityEngine;

namespace My_Day.Widget.Schedule
{
    [Serializable]
    public class ScheduleAppointmentData
    {
        public string uuid;
        public string image;
        public string date;
        public string subtitle;
        public string subtitle2;
        public string title;
        public string status;
        public string subaction;
        public string email;
        public string uuid2;
        public string custom1;
        public string custom2;
        public string custom3;
        public string custom4;
        public string custom5;
        public string custom6;
        public string click;

        public static ScheduleAppointmentData ParseScheduleAppointment(JSONNode scheduleAppointmentData)
        {
            return JsonUtility.FromJson<ScheduleAppointmentData>(scheduleAppointmentData.ToString());
        }
    }
}
