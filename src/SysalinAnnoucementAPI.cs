using System;
using System.Collections;
using System.Collections.Generic;
using API;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace PageHistory
{
    /// <summary>
    /// Announcements for a user and their acknowledgement.
    /// </summary>
    public static class SysalinAnnoucementAPI
    {
        private const string listUrl = "modules/common/announcement_cmd.jsp?cmd=list&format=json";
        private const string acknowledgeUrl = "modules/common/announcement_cmd.jsp?cmd=acknowledge&format=json";

        /// <summary>
        /// The last list received; it stays as it was when a request fails.
        /// </summary>
        public static List<AnnoucementData> ListOfAnnoucementData = new List<AnnoucementData>();

        /// <summary>
        /// Expects {"announcements":[…]}. onDone runs after every answer, also a failed one.
        /// </summary>
        public static IEnumerator GetAnnoucementList(string userUuid, Action onDone)
        {
            var url = $"{SysalinAPI.BaseUrl}/{listUrl}&userId={Uri.EscapeDataString(userUuid ?? string.Empty)}";
            using (var request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    var json = JSON.Parse(request.downloadHandler.text);
                    var list = new List<AnnoucementData>();
                    foreach (var item in json?["announcements"].AsArray.Values ?? Array.Empty<JSONNode>())
                    {
                        list.Add(new AnnoucementData(item));
                    }
                    ListOfAnnoucementData = list;
                }
                else
                {
                    Debug.Log("Announcements: " + request.error);
                }
            }
            onDone?.Invoke();
        }

        /// <summary>
        /// Marks the announcement as acknowledged by the user; onDone gets whether the server
        /// answered {"status":true}.
        /// </summary>
        public static IEnumerator updateAnnoucement(string uuid, string userUuid, Action<bool> onDone)
        {
            var url = $"{SysalinAPI.BaseUrl}/{acknowledgeUrl}&key={Uri.EscapeDataString(uuid ?? string.Empty)}&userId={Uri.EscapeDataString(userUuid ?? string.Empty)}";
            using (var request = UnityWebRequest.PostWwwForm(url, string.Empty))
            {
                yield return request.SendWebRequest();

                var isSuccess = request.result == UnityWebRequest.Result.Success &&
                                JSON.Parse(request.downloadHandler.text)?["status"].AsBool == true;
                if (!isSuccess)
                {
                    Notification.Instance.ShowError("Could not acknowledge the announcement. Please try again.");
                }
                onDone?.Invoke(isSuccess);
            }
        }
    }
}
