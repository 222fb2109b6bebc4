/*
 * Fetches the first page of pin history for one parent uuid in a Unity coroutine and hands the
 * parsed JSON to a caller-supplied callback, logging the request URL and raw response along the
 * way.
 */
using System.Collections;
using SimpleJSON;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace API
{
    /// <summary>
    /// Handles callbacks and API interactions related to Pins.
    /// </summary>
    public static class SysalinPinAPI 
    {
        /// <summary>
        /// Page and page size are fixed at 1 and 20, and the trailing &amp; lets the parent_uuid
        /// parameter be appended directly.
        /// </summary>
        private static string s_PinHistoryCmd = "mobile/modules/crm/pin_history.jsp?page=1&rp=20&";

        public static IEnumerator GetPinHistory(string uuid, Action<JSONNode> callback)
        {
            string endpoint = SysalinAPI.BaseUrl + "/" + s_PinHistoryCmd + "parent_uuid=" + uuid + "&cmd=" + "list";
            Debug.Log(endpoint);

            using (UnityWebRequest request = UnityWebRequest.Get(endpoint))
            {
                yield return request.SendWebRequest();
                // On failure the error is logged and the callback is never invoked, so callers
                // waiting on it receive nothing.
                if (request.responseCode != (long)SysalinAPI.ResponseCode.Success)
                {
                    Debug.LogError(request.error);
                }
                else
                {
                    if(request.downloadHandler != null)
                    {
                        string res = request.downloadHandler.text;
                        Debug.Log("Pin History Response => " + res);
                        callback?.Invoke(JSON.Parse(res));
                    }                
                }
            }
        }
    }
}
