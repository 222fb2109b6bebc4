/*
 * Wraps the app's server endpoints as Unity coroutines: each method builds a URL from base_Url
 * plus an endpoint field, sends a UnityWebRequest and, on a 200 response, usually parses the body
 * with SimpleJSON. Results reach callers in two ways. Some methods replace a shared static field
 * (job, boardDetailsData, boardDetailsColumnData, boardModelData, canvas, completionData) that the
 * caller reads once the coroutine has finished. Others invoke onCustomerFetch, onJobFetch or
 * onPinFetch. Most methods stamp LastLoginDetails.LastUsageTime after a response arrives, and
 * marker deletion keeps ApiBuffer's pending-delete list in step with the request, saving the
 * buffer whenever it changes.
 */
using Data;
using DigitalRubyShared;
using Newtonsoft.Json;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;

namespace API
{
    public static partial class SysalinAPI
    {

        /// <summary>
        /// Reset to false at the start of every DeleteMaker request and set true only when a 200
        /// response body has no "error" text, so it describes the latest delete and should be read
        /// after that coroutine ends.
        /// </summary>
        public static bool IsMarkerDeleted = false;

        /// <summary>
        /// The uuid is queued in ApiBuffer and saved before any request is sent. It leaves the
        /// queue only when a 200 reply arrives with a body that is either a success or a short
        /// error. A non-200 reply, a missing download handler or an error body over 1000 characters
        /// leaves it queued.
        /// </summary>
        public static IEnumerator DeleteMaker(string uuid, bool skipError = true)
        {
            // A uuid longer than 1000 characters is never sent: it is only dropped from the
            // pending-delete buffer, and the buffer is saved if it was there.
            if (uuid.Length > 1000)
            {
                if (ApiBuffer.RemoveMarkerToDelete(uuid))
                {
                    Task task = ApiBuffer.Save();
                    // Task.IsCompleted is also true for faulted and canceled tasks, so the wait
                    // ends however the save finishes, and a failed save does not stop the
                    // coroutine.
                    yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
                }
                yield break;
            }

            // The buffer is saved only when AddMarkerToDelete returns true.
            if (ApiBuffer.AddMarkerToDelete(uuid))
            {
                Task task = ApiBuffer.Save();
                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
            }

            IsMarkerDeleted = false;
            // The pin leaves the local currentPins map before the server answers, so it is gone
            // locally even when the request fails.
            if (currentPins.ContainsKey(uuid))
            {
                currentPins.Remove(uuid);
            }
            string url = base_Url + "/" + deletePin + "&key=" + uuid;
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                // Only this method sets a timeout; the other requests shown keep UnityWebRequest's
                // default.
                webRequest.timeout = Timeout;
                yield return webRequest.SendWebRequest();

                if (webRequest.responseCode == 200)
                {
                    if (webRequest.downloadHandler != null)
                    {
                        Debug.Log(webRequest.downloadHandler.text);
                        // Failure is detected by a case-insensitive substring match, so any body
                        // containing "error" anywhere, even inside a field name, is treated as an
                        // error.
                        if (webRequest.downloadHandler.text.ToLower().Contains("error"))
                        {
                            // Long error bodies are not shown verbatim and keep the marker queued.
                            // Errors appear only when skipError is false, and its default is true,
                            // so failures are silent unless a caller asks otherwise.
                            if (webRequest.downloadHandler.text.Length > 1000)
                            {
                                if (!skipError)
                                {
                                    Notification.Instance.ShowError(global::Data.ErrorMessages.TryAgain);
                                }
                            }
                            else
                            {
                                if (!skipError)
                                {
                                    // Replace removes every case-sensitive "Error:" in the text
                                    // before trimming, so the text shown is the server's message
                                    // without its prefix.
                                    Notification.Instance.ShowError(webRequest.downloadHandler.text.Replace("Error:", "").Trim());
                                }

                                // A short error reply drops the uuid from the pending-delete
                                // buffer, the same as a success does.
                                if (ApiBuffer.RemoveMarkerToDelete(uuid))
                                {
                                    Task task = ApiBuffer.Save();
                                    yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
                                }
                            }
                        }
                        else
                        {
                            IsMarkerDeleted = true;

                            if (ApiBuffer.RemoveMarkerToDelete(uuid))
                            {
                                Task task = ApiBuffer.Save();
                                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
                            }
                        }

                        // Reached for both error and success bodies. The custom format gives
                        // month/day/year and 12-hour time with an AM/PM designator; "/" and the
                        // designator follow the current culture.
                        LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                    }
                }
                else
                {
                    // A non-200 reply only logs the error: IsMarkerDeleted stays false and the
                    // uuid stays in the pending-delete buffer.
                    Debug.Log(webRequest.error);
                }
            }
        }

        /// <summary>
        /// Sends a POST with an empty form body and no explicit timeout, and reports the outcome
        /// only through Notification messages.
        /// </summary>
        public static IEnumerator DeleteProposal(string uuid)
        {
            string url = base_Url + "/" + deleteProposal + "&key=" + uuid;
            using var webRequest = UnityWebRequest.PostWwwForm(url, string.Empty);
            yield return webRequest.SendWebRequest();
            if (webRequest.responseCode == 200)
            {
                if (webRequest.downloadHandler != null)
                {
                    string text = webRequest.downloadHandler.text;
                    // The server can answer 200 with an error text in the body, or with a false
                    // status, so both are checked before the success message is shown.
                    var parseJson = text.TrimStart().StartsWith("{") ? JSON.Parse(text) : null;
                    // The "error" text check runs before the status check. A body that does not
                    // start with '{' gives a null parseJson, so unless it contains "error" it
                    // falls through to the success message.
                    if (text.ToLower().Contains("error"))
                    {
                        Notification.Instance.ShowError(text.Replace("Error:", "").Trim());
                    }
                    else if (parseJson != null && parseJson.HasKey("status") && !parseJson["status"].AsBool)
                    {
                        Notification.Instance.ShowError(global::Data.ErrorMessages.TryAgain);
                    }
                    else
                    {
                        Notification.Instance.ShowMessage("Proposal Deleted Successfully");
                    }
                    Debug.Log(text);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(webRequest.error);
            }
            // Waits one extra frame before the coroutine ends.
            yield return null;
        }

        /// <summary>
        /// The parsed customer is not stored; it reaches listeners only through onCustomerFetch,
        /// and the null-conditional call makes the request a no-op when no listener is attached.
        /// </summary>
        public static IEnumerator FetchCustomerDetails(string uuid)
        {
            string url = base_Url + "/" + fetchCustomerUrl + "&format=json" + "&key=" + uuid;
            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();

            if (webRequest.responseCode == 200)
            {
                if (webRequest.downloadHandler != null)
                {
                    var jsonResult = JSON.Parse(webRequest.downloadHandler.text);

                    SysalinCustomer sysalinCustomer = SysalinCustomer.Parse(uuid, jsonResult);

                    onCustomerFetch?.Invoke(sysalinCustomer);

                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(webRequest.error);
            }
        }

        /// <summary>
        /// Parses with the same SysalinCustomer.Parse as customer details, stores the result in the
        /// static job field and then passes it to onJobFetch. A failed request leaves the previous
        /// job in place.
        /// </summary>
        public static IEnumerator FetchJobDetails(string uuid)
        {
            string url = base_Url + "/" + fetchJobUrl + "&format=json" + "&key=" + uuid;
            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();

            if (webRequest.responseCode == 200)
            {
                if (webRequest.downloadHandler != null)
                {
                    var jsonResult = JSON.Parse(webRequest.downloadHandler.text);
                    job = SysalinCustomer.Parse(uuid, jsonResult);

                    onJobFetch?.Invoke(job);

                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(webRequest.error);
            }
        }

        /// <summary>
        /// The pin id goes in a uuid query parameter alongside native=1, and the parsed marker is
        /// passed only to onPinFetch, never stored.
        /// </summary>
        public static IEnumerator FetchPinDetails(string pinId)
        { 
            string url = $"{base_Url}/{fetchPinUrl}&native=1&uuid={pinId}"; 
            Debug.Log("FetchPinDetails url: " + url);
            using var webRequest = UnityWebRequest.Get(url); 
            yield return webRequest.SendWebRequest();

            if (webRequest.responseCode == 200) 
            {
                if (webRequest.downloadHandler != null)
                {
                    var jsonResult = JSON.Parse(webRequest.downloadHandler.text);

                    SysalinMarker sysalinMarker = SysalinMarker.ParsePinData(jsonResult, true);

                    onPinFetch?.Invoke(sysalinMarker);

                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(webRequest.error);
            }
        }

        /// <summary>
        /// Each key and value is escaped with Uri.EscapeDataString. For example, subboardCode "A
        /// B", a null boardType and filters {status: open} give the query
        /// "boardName=A%20B&amp;status=open&amp;extended=1". extended=1 is added only when at least
        /// one filter exists.
        /// </summary>
        public static IEnumerator GetBoardDetails(string boardUrl, string subboardCode, string boardType, Dictionary<string, string> filtersQueryMap)
        {
            var boardUriBuilder = new UriBuilder(base_Url + "/" + boardUrl);

            var queryParams = new List<string>();

            if (!string.IsNullOrEmpty(subboardCode))
                queryParams.Add("boardName=" + Uri.EscapeDataString(subboardCode));

            if (!string.IsNullOrEmpty(boardType))
                queryParams.Add("boardType=" + Uri.EscapeDataString(boardType));

            if (filtersQueryMap != null && filtersQueryMap.Count > 0)
            {
                foreach (var kvp in filtersQueryMap)
                {
                    queryParams.Add(Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(kvp.Value));
                }
                queryParams.Add("extended=1");
            }

            // Setting Query replaces any query string that was part of boardUrl, and with no
            // parameters the query becomes empty.
            boardUriBuilder.Query = string.Join("&", queryParams);
            var url = boardUriBuilder.ToString();
            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            Debug.Log(url);
            if (webRequest.responseCode == 200)
            {
                if (webRequest.downloadHandler != null)
                {
                    var text = webRequest.downloadHandler.text;
                    Debug.Log(webRequest.downloadHandler.text);
                    // A failed request leaves the previous boardDetailsData unchanged.
                    boardDetailsData = JSON.Parse(text);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(webRequest.error);
            }
        }

        /// <summary>
        /// Builds the same kind of query as GetBoardDetails, but boardName is always present, even
        /// when empty, and keys and values are inserted without per-value escaping. The parsed page
        /// is stored under the column key of boardDetailsColumnData.
        /// </summary>
        public static IEnumerator GetBoardDetailsPerColumn(string boardUrl, string subboardCode, string boardType, Dictionary<string, string> filtersQueryMap, string column, int pageNo, int recordPerPage)
        {
            var boardUriBuilder = new UriBuilder(base_Url + "/" + boardUrl);
            string boardQuery = $"boardName={subboardCode}";
            if (!string.IsNullOrEmpty(boardType))
                boardQuery += $"&boardType={boardType}";
            if (filtersQueryMap != null)
            {
                foreach (var filter in filtersQueryMap)
                {
                    boardQuery += $"&{filter.Key}={filter.Value}";
                }
                if (filtersQueryMap.Count > 0)
                {
                    boardQuery += "&extended=1";
                }
            }
            boardQuery += $"&column={column}&pageNumber={pageNo}&recordsPerPage={recordPerPage}";
            boardUriBuilder.Query = boardQuery;

            var url = boardUriBuilder.ToString();
            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            Debug.Log(url);

            if (webRequest.responseCode == 200)
            {
                if (webRequest.downloadHandler != null)
                {
                    var text = webRequest.downloadHandler.text;
                    Debug.Log(webRequest.downloadHandler.text);
                    boardDetailsColumnData[column] = JSON.Parse(text);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(webRequest.error);
                // Unlike GetBoardDetails, a failure here also shows the TryAgain error.
                Notification.Instance.ShowError(ErrorMessages.TryAgain);
            }
        }

        public static IEnumerator GetBoardModel(string boardModelUrl)
        {
            // This endpoint starts its query with '?', while most others append '&' parameters to
            // an endpoint field.
            string url = base_Url + "/" + boardModelUrl + "?cmd=mobile_model";

            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            if (webRequest.responseCode == 200)
            {
                if (webRequest.downloadHandler != null)
                {
                    var text = webRequest.downloadHandler.text;
                    Debug.Log(webRequest.downloadHandler.text);
                    boardModelData = JSON.Parse(text);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(webRequest.error);
            }
        }

        public static IEnumerator GetCanvasSummary(string timeFrame, string startDate, string endDate)
        {
            // canvas is cleared first, so after the early exit below or a failed request it stays
            // null, and callers can test for null to detect no data.
            canvas = null;
            var query = $"&tframe={timeFrame}";
            if (!string.IsNullOrWhiteSpace(startDate))
                query += $"&start={startDate}";
            if (!string.IsNullOrWhiteSpace(endDate))
                query += $"&end={endDate}";
            // A custom time frame with neither date set ends without a request; a custom frame
            // with only one date is still sent.
            if (timeFrame == "custom" && string.IsNullOrWhiteSpace(startDate) && string.IsNullOrWhiteSpace(endDate))
            {
                yield break;
            }

            string url = base_Url + "/" + canvasSummary + query;

            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            if (webRequest.responseCode == 200)
            {
                if (webRequest.downloadHandler != null)
                {
                    canvas = JSON.Parse(webRequest.downloadHandler.text);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                canvas = null;
                Debug.Log(webRequest.error);
            }
        }

        /// <summary>
        /// Role and level are fixed. Success is judged by UnityWebRequest.Result rather than a 200
        /// code, and the body is stored as raw text in completionData without parsing.
        /// </summary>
        public static IEnumerator GetCompletionData(string timeFrame, string userId)
        {
            string url = base_Url + "/" + progress + "?&tframe=" + timeFrame + "&userId=" + userId + "&role=" + "canvasser" + "&level=" + "intermediate";
            Debug.Log(url);
            using var webRequest = UnityWebRequest.Get(url);
            yield return webRequest.SendWebRequest();
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(webRequest.error);
            }
            else
            {
                completionData = webRequest.downloadHandler.text;
                LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
            }
        }

        public static IEnumerator FetchSuperlative(bool forced)
        {
            // When superlativeAllowed is true, theme.latestValue is added as an extra path
            // segment. For example, forced true with superlativeAllowed false gives
            // base_Url/superlativeUrl?forced=1.
            string url = superlativeAllowed ? base_Url + "/" + superlativeUrl + "/" + theme.latestValue + "?forced=" + (forced ? 1 : 0) : base_Url + "/" + superlativeUrl + "?forced=" + (forced ? 1 : 0);
            Debug.Log(url);
            using var webRequest = UnityWebRequest.Get(url);

            yield return webRequest.SendWebRequest();

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(webRequest.error);
            }
            else
            {
                // The response is only logged: nothing is stored, no callback runs and
                // LastUsageTime is not updated.
                Debug.Log("superlative DATA:" + webRequest.downloadHandler.text);

            }
        }

    }
}
