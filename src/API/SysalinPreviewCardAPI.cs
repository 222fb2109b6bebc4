/*
 * Static Unity coroutines that call CRM and dispatch endpoints under SysalinAPI.BaseUrl. They
 * fetch follow-up status options through the CachedAPIResponses cache, send a customer's follow-up
 * details, read a job summary into check-in options and booking statuses, and set a job's check-in
 * mode. Each yields on SendWebRequest and hands its results to caller-supplied callbacks instead
 * of returning them. Successful calls stamp SysalinAPI.LastLoginDetails.LastUsageTime as 12-hour
 * local time with AM/PM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using SimpleJSON;
using UI.ActionsScreen;
using UnityEngine;
using UnityEngine.Networking;
using Color = UnityEngine.Color;

namespace API
{
    public static class SysalinPreviewCardAPI
    {
        /// <summary>
        /// Public static selection state that other code can set and read; none of the methods here
        /// use it, so callers pass uuids explicitly.
        /// </summary>
        public static string SelectedCustomerUuid = "";
        public static string SelectedJobUuid = "";
        /// <summary>
        /// Relative path joined to BaseUrl with a "/"; ChangeAllDetails appends more parameters
        /// with "&amp;", so it must keep its "?" query.
        /// </summary>
        static string s_ChangeAllCustomerDetailsCmd = "modules/crm/canvas_adv_cmd.jsp?cmd=update_date";

        /// <summary>
        /// Serves both as the request path and as the key in CachedAPIResponses, so changing it
        /// also misses earlier cached entries.
        /// </summary>
        const string k_FollowUpStatusOptionCmd = "modules/crm/canvas_adv_cmd.jsp?cmd=list_status&type=LEAD_STATUS";

        public static string PreviousPreviewCardUUID = "";

        /// <summary>
        /// Unlike the other paths, this one already starts with "/" and is appended to BaseUrl
        /// directly; the job uuid is appended as the key value.
        /// </summary>
        static string checkInTypeURL = "/mobile/modules/dispatch/job_summary_cmd.jsp?key=";

        public static IEnumerator GetJobStatusOptions(Action<JSONNode> callback = null)
        {
            // A cached hit calls back with the parsed text, makes no request and leaves
            // LastUsageTime unchanged; whitespace-only cache content counts as a miss.
            string cachedResponse = CachedAPIResponses.GetAPIResponse(k_FollowUpStatusOptionCmd);
            if (!string.IsNullOrWhiteSpace(cachedResponse))
            {
                callback?.Invoke(JSON.Parse(cachedResponse));
                yield break;
            }
            string url = $"{SysalinAPI.BaseUrl}/{k_FollowUpStatusOptionCmd}";

            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();

            // Only the HTTP status code is tested here; on any code other than 200 the error is
            // logged and the callback never runs.
            if (www.responseCode != 200)
            {
                Debug.LogError(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var response = www.downloadHandler.text;
                // Only the body of a 200 response is cached, so later calls reuse it instead of
                // going to the network.
                CachedAPIResponses.SaveAPIResponse(k_FollowUpStatusOptionCmd, www.downloadHandler.text);
                callback?.Invoke(JSON.Parse(response));
                SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
            }
        }

        /// <summary>
        /// Each optional field becomes a query parameter only when it carries a real value; jobUuid
        /// and jobStatus are not sent. All values go into the URL exactly as given.
        /// </summary>
        public static IEnumerator ChangeAllDetails(string uuid, string jobUuid, string jobStatus,string followUpStage, string dealStage, string apptFollowupDate, string apptFollowupTime, string callFollowupDate, string callFollowupTime = "", Action<JSONNode> OnSuccess = null, Action OnFailure = null)
        {
            // followUpStage is sent as lead_status and dealStage as appt_status; blank or
            // whitespace values are left out.
            string addFollowupStatus = string.IsNullOrWhiteSpace(followUpStage) ? "" : "&lead_status=" + followUpStage;
            string addDealStatus = string.IsNullOrWhiteSpace(dealStage) ? "" : "&appt_status=" + dealStage;
            // Dates and times equal to PreviewCardData.DefaultDateTime are dropped as "not set",
            // so callers must use the same formats, "MM-dd-yyyy" and "HH:mm". For example, passing
            // DefaultDateTime formatted as "HH:mm" omits apptFollowupDateTime, while a value in
            // any other format never matches and is always sent.
            string addApptFollowupDate = apptFollowupDate == UI.ActionsScreen.PreviewCardData.DefaultDateTime.ToString("MM-dd-yyyy") ? "" : "&apptFollowupDate=" + apptFollowupDate;
            string addApptFollowupTime = apptFollowupTime == UI.ActionsScreen.PreviewCardData.DefaultDateTime.ToString("HH:mm") ? "" : "&apptFollowupDateTime=" + apptFollowupTime;
            string addCallFollowupDate = callFollowupDate == UI.ActionsScreen.PreviewCardData.DefaultDateTime.ToString("MM-dd-yyyy") ? "" : "&callFollowupDate=" + callFollowupDate;
            string addCallFollowupTime = string.IsNullOrWhiteSpace(callFollowupTime) ? "" : "&callFollowupTime=" + callFollowupTime;

            // Every field travels in the query string; the body form carries only format=json.
            string url = $"{SysalinAPI.BaseUrl}/" + s_ChangeAllCustomerDetailsCmd + "&uuid=" + uuid + addFollowupStatus + addDealStatus + addApptFollowupDate + addApptFollowupTime + addCallFollowupDate + addCallFollowupTime + "&format=json";
            WWWForm form = new WWWForm();
            form.AddField("format", "json");

            using UnityWebRequest www = UnityWebRequest.Post(url, form);

            yield return www.SendWebRequest();

            // Connection, protocol and non-2xx failures all take this branch; OnFailure gets no
            // detail, only the log does.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                OnFailure?.Invoke();
            }
            else
            {
                var response = www.downloadHandler.text;
                OnSuccess?.Invoke(JSON.Parse(response));
                SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
            }
        }

        /// <summary>
        /// Each callback fires only if its part is present: listOfOptions needs check_in_types and
        /// both status callbacks need booking. A failed request fires none of them.
        /// </summary>
        public static IEnumerator SendGetJobSummaryAPI(string uuid, Action<string> currentStatus, Action<string> nextStatus, Action<List<SysalinJobCheckInType>> listOfOptions)
        {
            string url = SysalinAPI.BaseUrl + checkInTypeURL + uuid;

            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Dashboard Error: " + www.error);
            }
            else
            {
                var response = www.downloadHandler.text;
                JSONNode apiResponse = JSON.Parse(response);

                if (apiResponse != null)
                {
                    if (apiResponse.HasKey("check_in_types"))
                    {
                        List<SysalinJobCheckInType> options = new List<SysalinJobCheckInType>();

                        // Every array entry becomes one SysalinJobCheckInType, kept in response
                        // order.
                        foreach (var option in apiResponse["check_in_types"].AsArray.Values)
                        {
                            // Default values
                            string date = "--/--/--";
                            // These placeholders stay in place for any field that is missing or
                            // fails to parse.
                            string start = "--:--";
                            string end = "--:--";
                            string time = "--";
                            string status = "Default";

                            // Constants
                            const string dateTimeFormat = "MM/dd/yyyy HH:mm:ss tt";

                            // Parse 'start' time
                            if (!string.IsNullOrEmpty(option["start"]))
                            {
                                // The text must match the pattern exactly, under the current
                                // culture because the provider is null, or the placeholders
                                // remain. The date comes only from start, so an entry whose start
                                // fails keeps "--/--/--" even when end parses.
                                if (DateTime.TryParseExact(option["start"].Value.Trim(), dateTimeFormat, null, DateTimeStyles.None, out DateTime startDateTime))
                                {
                                    start = startDateTime.ToString("HH:mm:ss");
                                    date = startDateTime.ToString("yyyy-MM-dd");
                                }
                            }

                            // Parse 'end' time
                            if (!string.IsNullOrEmpty(option["end"]))
                            {
                                if (DateTime.TryParseExact(option["end"].Value.Trim(), dateTimeFormat, null, DateTimeStyles.None, out DateTime endDateTime))
                                {
                                    end = endDateTime.ToString("HH:mm:ss");
                                }
                            }

                            // Parse 'time' string
                            if (option["time"])
                            {
                                // Used as sent; no formatting is applied to time or status.
                                time = option["time"];
                            }

                            // Parse 'status' string
                            if (option["status"])
                            {
                                status = option["status"];
                            }

                            // Create the SysalinJobCheckInType object
                            SysalinJobCheckInType jobCheckIn = new SysalinJobCheckInType(
                                option["label"],
                                option["value"],
                                start,
                                end,
                                date,
                                time,
                                status,
                                option["color"]
                            );

                            // The list is passed to listOfOptions only after every entry is built.
                            options.Add(jobCheckIn);
                        }

                        // Invoke the callback with the options
                        listOfOptions?.Invoke(options);
                    }

                    // The booking's status and next_status are forwarded as strings without
                    // checks.
                    if (apiResponse.HasKey("booking"))
                    {
                        var bookingDataValues = apiResponse["booking"];
                        var currentStatusValue = bookingDataValues["status"];
                        var nextStatusValue = bookingDataValues["next_status"];
                        currentStatus?.Invoke(currentStatusValue);
                        nextStatus?.Invoke(nextStatusValue);
                    }

                    // Updated whenever parsing yields a node, even if neither expected key was
                    // present.
                    SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
                else
                {
                    Debug.LogError("Check-in Response doesn't contain expected data.");
                }
            }
        }

        /// <summary>
        /// Nothing reports back to the caller: a failure is only logged, and a successful response
        /// is parsed but not passed on.
        /// </summary>
        public static IEnumerator SetCheckInType(string checkInValue, string job_uuid)
        {
            // checkInValue becomes the mode and job_uuid the key, both placed into the URL as
            // given.
            string url = SysalinAPI.BaseUrl + "/mobile/modules/myday/job_checkin_cmd.jsp?cmd=set_time&mode=" +
                         checkInValue + "&key=" + job_uuid;
            
            using UnityWebRequest www = UnityWebRequest.Get(url);
            Debug.Log(url);
            yield return www.SendWebRequest();
            
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("CheckIn Error: " + www.error);
                yield break;
            }

            var response = www.downloadHandler.text;
            JSONNode responseJson = JSON.Parse(response);

            SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
        }
    }
}
