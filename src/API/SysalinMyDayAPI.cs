/*
 * Fetches My Day data from the server as Unity coroutines and keeps each parsed result in a public
 * static field that callers read once the coroutine has finished. Each Get method clears its
 * field, builds a GET URL from SysalinAPI.BaseUrl, a relative command path and the date, and waits
 * for the request. On a 200 response with a non-blank body, it parses the JSON with SimpleJSON
 * into the matching data type. A null field therefore means the request failed, returned blank, or
 * is still running. UpdateStatus sends a status change and, on success, shows a notification and
 * raises onStatusUpdated.
 */
using My_Day.Widget.Dashboard;
using SimpleJSON;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace API
{
    public static class SysalinMyDayAPI
    {
        /// <summary>
        /// The path already holds a '?' query, so the date is appended later with '&amp;'. Paging
        /// and sort order are fixed here and not taken from callers.
        /// </summary>
        private const string getSchedule = "mobile/modules/myday/myday_cmd.jsp?cmd=list&mobile=1&filter=all&sortorder=asc&rp=10&page=1";
        private const string statusUpdate = "mobile/modules/myday/results_cmd.jsp?cmd=change_status&format=json";

        /// <summary>
        /// These native command paths end at the cmd parameter, and the methods below append date
        /// and sort parameters to them.
        /// </summary>
        private const string getApptsData = "mobile/modules/myday/myday_native.jsp?cmd=appointments";
        private const string getNeedUpdateData = "mobile/modules/myday/myday_native.jsp?cmd=needs_update";
        private const string getFollowUpData = "mobile/modules/myday/myday_native.jsp?cmd=follow_up";
        private const string getTaskData = "mobile/modules/myday/myday_native.jsp?cmd=job_tasks";
        private const string ADD_SCHEDULE = "modules/calendar/cal_slot_cmd.jsp?cmd=mobile_model&key=";

        /// <summary>
        /// Each field holds the result of the most recent call of its method. Two overlapping calls
        /// of the same method write to the same field, so the last one to finish wins.
        /// </summary>
        public static My_Day.Widget.Schedule.ScheduleData scheduleData;
        public static AppointmentData apptData;
        public static TasksData tsksData;
        public static FollowUpData followUpData;
        public static NeedsUpdateData needsUpdateData;

        /// <summary>
        /// Called with the customer's uuid and the label of the newly chosen status after a
        /// successful update.
        /// </summary>
        public static Action<string, string> onStatusUpdated;

        //Data GET COmmand
        public static IEnumerator GetScheduleForDate(DateTime date)
        {
            // Cleared before the request so that a failed or blank response leaves null, not data
            // from an earlier date.
            scheduleData = null;
            // Month, Day and Year are ints, so they are not zero-padded. For example, month 3 and
            // day 5 produce date=3/5/ followed by the four-digit year.
            string getUrl = string.Format("{0}/{1}&date={2}/{3}/{4}", SysalinAPI.BaseUrl, getSchedule, date.Month, date.Day, date.Year);
            using (UnityWebRequest webRequest = UnityWebRequest.Get(getUrl))
            {
                yield return webRequest.SendWebRequest();
                // Any other code is only logged, including 0 when no response arrives. The field
                // stays null and the coroutine ends normally.
                if (webRequest.responseCode != 200)
                    Debug.Log(webRequest.error);
                else
                {
                    if (webRequest.downloadHandler != null)
                    {
                        string json = webRequest.downloadHandler.text;
                        // A blank body ends the coroutine early and leaves scheduleData null.
                        if (string.IsNullOrWhiteSpace(json))
                            yield break;
                        scheduleData = My_Day.Widget.Schedule.ScheduleData.ParseSchedule(JSON.Parse(json));
                    }
                }
            }
        }

        //Data GET COmmand
        public static IEnumerator GetApptsData(DateTime date, bool isAsc = true)
        {
            apptData = null;
            string getUrl = string.Format("{0}/{1}&date={2}/{3}/{4}", SysalinAPI.BaseUrl, getApptsData, date.Month, date.Day, date.Year);
            // isAsc picks between ascending and descending order by apptTime, with ascending as
            // the default.
            getUrl += "&sortname=apptTime&sortorder=" + (isAsc ? "asc" : "desc");
            using (UnityWebRequest webRequest = UnityWebRequest.Get(getUrl))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.responseCode != 200)
                    Debug.Log(webRequest.error);
                else
                {
                    if (webRequest.downloadHandler != null)
                    {
                        string json = webRequest.downloadHandler.text;
                        Debug.Log(json);
                        if (string.IsNullOrWhiteSpace(json))
                            yield break;
                        apptData = AppointmentData.Parse(JSON.Parse(json));
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as GetApptsData, but against the job tasks command, with the result stored in
        /// tsksData.
        /// </summary>
        public static IEnumerator GetTasksData(DateTime date, bool isAsc = true)
        {
            tsksData = null;
            string getUrl = string.Format("{0}/{1}&date={2}/{3}/{4}", SysalinAPI.BaseUrl, getTaskData, date.Month, date.Day, date.Year);
            getUrl += "&sortname=apptTime&sortorder=" + (isAsc ? "asc" : "desc");

            using (UnityWebRequest webRequest = UnityWebRequest.Get(getUrl))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.responseCode != 200)
                    Debug.Log(webRequest.error);
                else
                {
                    if (webRequest.downloadHandler != null)
                    {
                        string json = webRequest.downloadHandler.text;
                        Debug.Log(json);
                        if (string.IsNullOrWhiteSpace(json))
                            yield break;
                        tsksData = TasksData.Parse(JSON.Parse(json));
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as GetApptsData, but against the needs update command, with the result stored
        /// in needsUpdateData.
        /// </summary>
        public static IEnumerator GetNeedsUpdateData(DateTime date, bool isAsc = true)
        {
            needsUpdateData = null;
            string getUrl = string.Format("{0}/{1}&date={2}/{3}/{4}", SysalinAPI.BaseUrl, getNeedUpdateData, date.Month, date.Day, date.Year);
            getUrl += "&sortname=apptTime&sortorder=" + (isAsc ? "asc" : "desc");

            using (UnityWebRequest webRequest = UnityWebRequest.Get(getUrl))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.responseCode != 200)
                    Debug.Log(webRequest.error);
                else
                {
                    if (webRequest.downloadHandler != null)
                    {
                        string json = webRequest.downloadHandler.text;
                        Debug.Log(json);
                        if (string.IsNullOrWhiteSpace(json))
                            yield break;
                        needsUpdateData = NeedsUpdateData.Parse(JSON.Parse(json));
                    }
                }
            }
        }

        public static IEnumerator GetFollowUpData(DateTime date, bool isAsc = true)
        {
            followUpData = null;
            string getUrl = string.Format("{0}/{1}&date={2}/{3}/{4}", SysalinAPI.BaseUrl, getFollowUpData, date.Month, date.Day, date.Year);
            // Unlike the other lists, follow-ups are sorted by followUpDate.
            getUrl += "&sortname=followUpDate&sortorder=" + (isAsc ? "asc" : "desc");
            using (UnityWebRequest webRequest = UnityWebRequest.Get(getUrl))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.responseCode != 200)
                    Debug.Log(webRequest.error);
                else
                {
                    if (webRequest.downloadHandler != null)
                    {
                        string json = webRequest.downloadHandler.text;
                        Debug.Log(json);
                        if (string.IsNullOrWhiteSpace(json))
                            yield break;
                        followUpData = FollowUpData.Parse(JSON.Parse(json));
                    }
                }
            }
        }

        public static IEnumerator UpdateStatus(SysalinCustomer customer, int statusId, string descriptionText)
        {
            // statusId is an index into customer.status_list, so it must be in range or indexing
            // throws before any request is sent. Only the comment text is URL-escaped, and a null
            // description is sent as an empty value.
            string url = SysalinAPI.BaseUrl + $"/mobile/modules/myday/results_cmd.jsp?cmd=change_status&format=json&key=" + customer.uuid
                + $"&status=" + customer.status_list[statusId].code + "&comments=" + Uri.EscapeDataString(descriptionText ?? string.Empty);
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.responseCode != 200)
                    Debug.Log(webRequest.error);
                else
                {
                    // Success is judged only by the 200 code and a present handler; the response
                    // body is not read.
                    if (webRequest.downloadHandler != null)
                    {
                        Notification.Instance.ShowMessage("Status updated");
                        // The label comes from the same status_list entry whose code was sent.
                        onStatusUpdated?.Invoke(customer.uuid, customer.status_list[statusId].label);
                    }
                }
            }
        }
    }

}
