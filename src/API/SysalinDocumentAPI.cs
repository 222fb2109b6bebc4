/*
 * Fetches one page of a folder's document list as a coroutine and leaves the parsed JSON and the
 * total row count in static fields, so callers read them once the coroutine has finished. It also
 * holds the fixed URL prefix for the add-document page.
 */
using System.Collections;
using Utils;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using UnityEngine.Networking;
using UnityEngine;
using TMPro;
using Sysalin.Attachments;
using Newtonsoft.Json;

namespace API
{
    public static class SysalinDocumentAPI
    {
        public const int RecordPerPage = 10;
        private const string k_GetDocumentListAPI = "modules/plugins/document/document_cmd.jsp?cmd=list";
        public static JSONNode CurrentDocumentListJson = null;

        public static IEnumerator GetDocumentList(string uuid, int pageNo = 1)
        {
            // Cleared first so a caller polling this field sees null until the new page has
            // arrived; it stays null when the request fails.
            CurrentDocumentListJson = null;
            // For example, pageNo 2 puts page=2&rp=10 in the query, with the page size always
            // taken from RecordPerPage.
            string url = string.Format("{0}/{1}&parent_uuid={2}&page={3}&rp={4}&mobile=1", SysalinAPI.BaseUrl, k_GetDocumentListAPI, uuid, pageNo, RecordPerPage);
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    CurrentDocumentListJson = null;
                    Debug.Log(request.error);
                    yield break;
                }
                else if (request.downloadHandler != null)
                {
                    CurrentDocumentListJson = JSON.Parse(request.downloadHandler.text);
                    // Only a successful response updates the count, so after a failure the
                    // previous value, 10 at start, is kept.
                    MaxDocumentsCount = CurrentDocumentListJson["totalRows"].AsInt;
                }
            }
        }

        /// <summary>
        /// Computed once when the class is first initialized. The inner page's query separators are
        /// percent-encoded so that they stay inside the page parameter, and the string ends in key=
        /// so that a key can be appended.
        /// </summary>
        public static string AddDocEndPoint = SysalinAPI.BaseUrl + "/index.jsp?nomenu=1&page=modules/plugins/document/document_stage.jsp%3Fembed=1%26key=";
        public static int MaxDocumentsCount = 10;
    }
}
