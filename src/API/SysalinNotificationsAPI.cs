/*
 * Wraps notification commands on one server endpoint as Unity coroutines, each building a GET URL
 * from SysalinAPI.BaseUrl plus a fixed command string and sending it with UnityWebRequest. Results
 * are not returned to the caller. The count and list requests write into the public static fields
 * notificationsCount, totalCount and notifications, and the list request then raises
 * onListRecieved so listeners can read them. The mark, delete, clear and send requests only log an
 * error on failure. Nothing is sent until the caller iterates the returned enumerator, for example
 * with StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace API
{
    public static class SysalinNotificationsAPI
    {
        /// <summary>
        /// Raised once per page received by GetNotifications, after its rows are stored.
        /// </summary>
        public static event Action onListRecieved;


        /// <summary>
        /// Each command already carries a query string starting with ?cmd=, so the methods append
        /// further parameters with &amp; rather than ?.
        /// </summary>
        private static string getNotifications = "modules/common/notification_cmd.jsp?cmd=list";
        private static string getNotificationsCount = "modules/common/notification_cmd.jsp?cmd=notify_count&format=json";
        private static string deleteNotification = "modules/common/notification_cmd.jsp?cmd=delete&format=json";
        private static string clearNotification = "modules/common/notification_cmd.jsp?cmd=clearAll";
        private static string markNotification = "modules/common/notification_cmd.jsp?cmd=read";
        private static string sendNotification = "modules/common/notification_cmd.jsp?cmd=insert&format=json";

        /// <summary>
        /// Keyed by notification uuid and shared by all callers. GetNotifications only adds or
        /// replaces entries and nothing in this class removes them, so pages loaded one after
        /// another accumulate here.
        /// </summary>
        public static Dictionary<string, SysalinNotification> notifications = new Dictionary<string, SysalinNotification>();

        /// <summary>
        /// Set by GetNotificationsCount, and it keeps its previous value when that request fails.
        /// </summary>
        public static int notificationsCount;
        /// <summary>
        /// Set by GetNotifications from the response's total field, only when that field is
        /// present.
        /// </summary>
        public static int totalCount;


        public static IEnumerator GetNotificationsCount()
        {
            string endpoint = SysalinAPI.BaseUrl + "/" + getNotificationsCount;
            using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
            {
                yield return request.SendWebRequest();
                
                // Any response code other than the success value counts as failure: the error is
                // logged and the static fields are left as they were.
                if (request.responseCode != (long)SysalinAPI.ResponseCode.Success)
                {
                    Debug.Log(request.error);
                }
                else
                {
                    if (request.downloadHandler != null)
                    {
                        var json = SimpleJSON.JSON.Parse(request.downloadHandler.text);

                        // A successful response without a count key resets the count to 0 rather
                        // than keeping the old value.
                        notificationsCount = json.HasKey("count") ? json["count"].AsInt : 0;
                    }
                }
            }
        }

        public static IEnumerator GetNotifications(int page, int pageSize)
        {
            // With page 2 and pageSize 10 this yields
            // BaseUrl/modules/common/notification_cmd.jsp?cmd=list&page=2&rp=10&mobile=1.
            string endpoint = string.Format("{0}/{1}&page={2}&rp={3}&mobile=1", SysalinAPI.BaseUrl, getNotifications, page, pageSize);
            using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
            {
                yield return request.SendWebRequest();
                
                if (request.responseCode != (long)SysalinAPI.ResponseCode.Success)
                {
                    Debug.Log(request.error);
                }
                else
                {
                    if (request.downloadHandler != null)
                    {
                        var json = SimpleJSON.JSON.Parse(request.downloadHandler.text);

                        // The total is read first: the listeners work out the page count from it.
                        if (json.HasKey("total"))
                        {
                            totalCount = json["total"].AsInt;
                        }

                        if (json.HasKey("rows"))
                        {
                            foreach (var node in json["rows"].AsArray.Values)
                            {
                                // Blank rows are skipped, and rows without a non-blank uuid are
                                // never parsed, since the uuid is the dictionary key.
                                if (!string.IsNullOrWhiteSpace(node.ToString()))
                                {
                                    string uuid = "";

                                    if (node.HasKey("uuid"))
                                    {
                                        uuid = node["uuid"].Value;
                                    }

                                    if (!string.IsNullOrWhiteSpace(uuid))
                                    {
                                        SysalinNotification myNotification = SysalinNotification.Parse(node);
                                        // Indexer assignment rather than Add, so a uuid already
                                        // stored from an earlier page or reload is overwritten
                                        // instead of throwing.
                                        notifications[uuid] = myNotification;
                                    }
                                }
                            }

                            // Raised only when the response has a rows key, even if every row was
                            // skipped; a failed request or a body without rows raises nothing.
                            onListRecieved?.Invoke();
                        }

                        
                    }
                }
            }
        }

        //Mark Notification:
        public static IEnumerator MarkNotifiaction(string notificationId)
        {
            // Only the server is told; the matching entry in notifications is left unchanged.
            string endpoint = SysalinAPI.BaseUrl + "/" + markNotification + "&uuid=" + notificationId;

            using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
            {
                yield return request.SendWebRequest();

                if (request.responseCode != (long)SysalinAPI.ResponseCode.Success)
                {
                    Debug.Log(request.error);
                }
            }
        }


        //Delete Notification :
        public static IEnumerator DeleteNotifiaction(string notificationId)
        {
            // The response body is ignored, and the entry stays in the notifications dictionary
            // after a successful delete.
            string endpoint = SysalinAPI.BaseUrl + "/" + deleteNotification + "&uuid=" + notificationId;

            using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
            {
                yield return request.SendWebRequest();

                if (request.responseCode != (long)SysalinAPI.ResponseCode.Success)
                {
                    Debug.Log(request.error);
                }
            }
        }

        //Clear ALL Notification :
        public static IEnumerator ClearNotifiactions()
        {
            // No uuid is sent, and the local notifications dictionary and counts are not cleared
            // here.
            string endpoint = SysalinAPI.BaseUrl + "/" + clearNotification;

            using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
            {
                yield return request.SendWebRequest();

                if (request.responseCode != (long)SysalinAPI.ResponseCode.Success)
                {
                    Debug.Log(request.error);
                }
            }
        }

        //Send Notification :
        public static IEnumerator SendNotification(string notificationUserUuid , string message)
        {
            // The message is typed by the user, so it is escaped.
            string endpoint = SysalinAPI.BaseUrl + "/" + sendNotification + "&toUser=" + notificationUserUuid + "&desc=" + Uri.EscapeDataString(message);

            // The recipient uuid and the escaped message both travel in the query string of a GET
            // request, and success is not reported back to the caller.
            using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
            {
                yield return request.SendWebRequest();

                if (request.responseCode != (long)SysalinAPI.ResponseCode.Success)
                {
                    Debug.Log(request.error);
                }
            }
        }
    }
}
