/*
 * Wraps the server's design-request endpoints as Unity coroutines and keeps their results in
 * shared static state. Each network method builds a GET URL or multipart POST from
 * SysalinAPI.BaseUrl plus a relative command path, yields on SendWebRequest, logs any error, and
 * parses a successful body with SimpleJSON. GetDropdownOptionsRequest fills the dropdown lookup
 * tables. Request records are cached in DictOfRequestData keyed by uuid, and the list, get and
 * bill-image calls read and overwrite that cache. GetBillImages expects its request to be cached
 * already, so a list call or GetRequestDataOf must finish first. The helpers map a stored key to
 * its dropdown option index.
 */
using Sysalin.SolarDesignRequest;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;

namespace API
{
    public class SysalinSolarDesignRequestAPI
    {
        #region "Private Static & Readonly Variables"

        /// <summary>
        /// Relative command paths joined onto SysalinAPI.BaseUrl with a "/". Most already carry a
        /// query string, so callers append extra parameters with "&amp;" rather than "?".
        /// </summary>
        private static string s_getDropdownOptionsCmd = $"modules/plugins/proposal/request_cmd.jsp?cmd=design_request_dropdowns";
        private static string s_insertCmd = $"modules/plugins/proposal/request_cmd.jsp?cmd=insert";
        private static string s_updateCmd = $"modules/plugins/proposal/request_cmd.jsp?cmd=update";
        private static string s_deleteCmd = $"modules/plugins/proposal/request_cmd.jsp?cmd=delete";
        private static string s_GetListOfRequestsAPI = $"modules/plugins/proposal/request_cmd.jsp?cmd=list";
        private static string s_getSpecificRequestCmd = $"modules/plugins/proposal/request_cmd.jsp?mobile=1&cmd=get";
        private static string s_getLinkedBillsCmd = $"mobile/modules/siteapp/siteapp_cmd.jsp?cmd=list_mobile&type=util_bill";
        private static string s_deleteLinkedBillsCmd = $"modules/common/attachment_cmd.jsp?cmd=delete";
        private static string s_postBillImageCmd = $"modules/common/attachment_post_file.jsp";

        #endregion



        #region "Public Static Variables"

        public const int RecordsPerCall = 10;

        /// <summary>
        /// Lookup tables for the design form's dropdowns, refilled by GetDropdownOptionsRequest.
        /// The string-keyed tables are what GetIndexByKey searches to turn a stored key into
        /// display text.
        /// </summary>
        public static Dictionary<string, string> DictOfDesignCompanies = new Dictionary<string, string>();
        public static Dictionary<int, string> DictOfExpedidatedLevel = new Dictionary<int, string>();
        public static Dictionary<string, string> DictOfStatusData = new Dictionary<string, string>();
        public static Dictionary<string, string> DictOfPanelsData = new Dictionary<string, string>();
        public static Dictionary<string, string> DictOfInvertorData = new Dictionary<string, string>();
        public static Dictionary<int, string> DictOfMountingData = new Dictionary<int, string>();
        public static Dictionary<string, string> DictOfAhjData = new Dictionary<string, string>();
        public static Dictionary<string, string> DictOfDealTypeData = new Dictionary<string, string>();
        public static bool IsToShowDesignCompanyField = false;

        /// <summary>
        /// Shared cache of request records keyed by uuid. Both list calls clear it before
        /// refilling, so it holds only the latest list plus any records added later by
        /// GetRequestDataOf.
        /// </summary>
        public static Dictionary<string, DesignRequestData> DictOfRequestData = new Dictionary<string, DesignRequestData>();

        /// <summary>
        /// Reset to null after a successful create or update.
        /// </summary>
        public static DesignRequestData PreviousDesignRequest = null;

        #endregion

        #region "Static Methods"

        /// <summary>
        /// Each method returning IEnumerator is a coroutine and does nothing until Unity runs it,
        /// for example with StartCoroutine. Callers learn the outcome only through callbacks or the
        /// static fields.
        /// </summary>
        public static IEnumerator GetDropdownOptionsRequest()
        {
            string getCurrenciesURL = SysalinAPI.BaseUrl + "/" + s_getDropdownOptionsCmd;
            using (UnityWebRequest www = UnityWebRequest.Get(getCurrenciesURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        // The old instances are cleared before the fields are reassigned. Any code
                        // still holding an old dictionary reference sees it emptied, not updated.
                        // If a key is missing from the response, its table stays empty instead of
                        // keeping the previous options.
                        DictOfDesignCompanies.Clear();
                        DictOfExpedidatedLevel.Clear();
                        DictOfStatusData.Clear();
                        DictOfPanelsData.Clear();
                        DictOfInvertorData.Clear();
                        DictOfMountingData.Clear();
                        DictOfAhjData.Clear();
                        DictOfDealTypeData.Clear();

                        JSONNode node = JSON.Parse(www.downloadHandler.text);

                        if (node.HasKey("show_design_company"))
                        {
                            IsToShowDesignCompanyField = node["show_design_company"].AsBool;
                        }

                        if (node.HasKey("design_company"))
                        {
                            // The SimpleJSON subtree is written back to JSON text so Newtonsoft
                            // can deserialize it into a typed dictionary.
                            DictOfDesignCompanies = JsonConvert.DeserializeObject<Dictionary<string, string>>(node["design_company"].ToString());
                        }

                        if (node.HasKey("Expedidated Level"))
                        {
                            // For the int-keyed tables, Newtonsoft converts JSON property names
                            // such as "3" into int keys. A property name that is not an integer
                            // makes deserialization throw.
                            DictOfExpedidatedLevel = JsonConvert.DeserializeObject<Dictionary<int, string>>(node["Expedidated Level"].ToString());
                        }

                        if (node.HasKey("Status"))
                        {
                            DictOfStatusData = JsonConvert.DeserializeObject<Dictionary<string, string>>(node["Status"].ToString());

                            // Adds two fixed status options on top of whatever the server sends,
                            // with each option's key equal to its display text.
                            DictOfStatusData.Add("Cancelled", "Cancelled");
                            DictOfStatusData.Add("Completed", "Completed");
                        }

                        if (node.HasKey("Panels"))
                        {
                            DictOfPanelsData = JsonConvert.DeserializeObject<Dictionary<string, string>>(node["Panels"].ToString());
                        }

                        if (node.HasKey("Inverters"))
                        {
                            DictOfInvertorData = JsonConvert.DeserializeObject<Dictionary<string, string>>(node["Inverters"].ToString());
                        }

                        if (node.HasKey("Mounting"))
                        {
                            DictOfMountingData = JsonConvert.DeserializeObject<Dictionary<int, string>>(node["Mounting"].ToString());
                        }

                        if (node.HasKey("Ahj"))
                        {
                            DictOfAhjData = JsonConvert.DeserializeObject<Dictionary<string, string>>(node["Ahj"].ToString());
                        }

                        if (node.HasKey("DealType"))
                        {
                            DictOfDealTypeData = JsonConvert.DeserializeObject<Dictionary<string, string>>(node["DealType"].ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The server is called with GET, and all field values travel in the query string built by
        /// data.ToQuery(). That string is appended directly after the insert command.
        /// </summary>
        public static IEnumerator CreateDesignRequest(DesignRequestData data, Action<JSONNode> OnSuccess, Action OnFailed=null)
        {
            string createDesignRequestURL = SysalinAPI.BaseUrl + "/" + s_insertCmd + data.ToQuery();
            Debug.Log("Create Design Request: " + createDesignRequestURL);

            using (UnityWebRequest www = UnityWebRequest.Get(createDesignRequestURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);

                    // OnFailed runs only when the transport or HTTP result is not Success. A
                    // successful response whose body reports an error still goes to OnSuccess.
                    OnFailed?.Invoke();
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        // Runs before the one-second wait, so PreviousDesignRequest is already
                        // null while OnSuccess is still pending.
                        PreviousDesignRequest = null;

                        // Waits one second of scaled game time before parsing the body and running
                        // OnSuccess. The request stays undisposed until the coroutine resumes.
                        yield return new WaitForSeconds(1f);

                        JSONNode node = JSON.Parse(www.downloadHandler.text);
                        OnSuccess?.Invoke(node);

                        Debug.Log("Create Design Server Response: " + node);
                    }
                }
            }
        }

        /// <summary>
        /// Like CreateDesignRequest but uses ToUpdateQuery. There is no failure callback, so on a
        /// failed request the caller is never notified and the error is only logged.
        /// </summary>
        public static IEnumerator UpdateDesignRequest(DesignRequestData data, Action<JSONNode> OnSuccess)
        {
            string updateDesignRequestURL = SysalinAPI.BaseUrl + "/" + s_updateCmd + data.ToUpdateQuery();
            Debug.Log("Update Design Request: " + updateDesignRequestURL);

            using (UnityWebRequest www = UnityWebRequest.Get(updateDesignRequestURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        PreviousDesignRequest = null;

                        yield return new WaitForSeconds(1f);

                        JSONNode node = JSON.Parse(www.downloadHandler.text);
                        OnSuccess?.Invoke(node);

                        Debug.Log("Update Design Server Response: " + node);
                    }
                }
            }
        }

        /// <summary>
        /// The record's uuid is passed as the "key" parameter. OnSuccess fires on any successful
        /// HTTP result; the parsed body is not inspected.
        /// </summary>
        public static IEnumerator DeleteDesignRequest(string uuid, Action OnSuccess)
        {
            string deleteDesignRequestURL = $"{SysalinAPI.BaseUrl}/{s_deleteCmd}&key={uuid}";

            using (UnityWebRequest www = UnityWebRequest.Get(deleteDesignRequestURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        JSONNode node = JSON.Parse(www.downloadHandler.text);

                        OnSuccess?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole cache from the "list" array. If two elements share a uuid, the later
        /// one overwrites the earlier.
        /// </summary>
        public static IEnumerator GetListOfRequestData()
        {
            string getRequestURL = SysalinAPI.BaseUrl + "/" + s_GetListOfRequestsAPI;

            using (UnityWebRequest www = UnityWebRequest.Get(getRequestURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        DictOfRequestData.Clear();

                        JSONNode node = JSON.Parse(www.downloadHandler.text);

                        JSONArray array = node["list"].AsArray;

                        foreach (var item in array)
                        {
                            DesignRequestData data = new DesignRequestData(item);

                            DictOfRequestData[data.uuid] = data;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one client's requests, filtered on c.uuid. It asks for up to 100 rows of page 1,
        /// sorted by r.createTime ascending. It replaces the whole cache, so records of other
        /// clients are dropped.
        /// </summary>
        public static IEnumerator GetListOfRequestDataForClient(string clientUuid, Action<JSONNode> OnSuccess, Action OnFailure)
        {
            string getRequestURL = SysalinAPI.BaseUrl + "/" + s_GetListOfRequestsAPI + $"&qtype=c.uuid&query={clientUuid}&mobile=2&rp=100&page=1&sortname=r.createTime&sortorder=asc&filter=all";

            using (UnityWebRequest www = UnityWebRequest.Get(getRequestURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                    OnFailure?.Invoke();
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        DictOfRequestData.Clear();

                        JSONNode node = JSON.Parse(www.downloadHandler.text);

                        JSONArray array = node["list"].AsArray;

                        foreach (var item in array)
                        {
                            // Each record is built with the parameterless constructor and then
                            // AddData, unlike GetListOfRequestData, which passes the element to
                            // the constructor.
                            DesignRequestData data = new DesignRequestData();
                            data.AddData(item);

                            DictOfRequestData[data.uuid] = data;
                        }

                        // OnSuccess receives the raw response root, not the cache, after every
                        // element has been stored.
                        OnSuccess?.Invoke(node);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the detailed record into the cache. An existing entry is updated in place through
        /// AddData, so other references to it see the new values; otherwise a new entry is added
        /// under requestUuid.
        /// </summary>
        public static IEnumerator GetRequestDataOf(string requestUuid, Action<JSONNode> OnSuccess)
        {
            string getRequestURL = SysalinAPI.BaseUrl + "/" + s_getSpecificRequestCmd + "&uuid=" + requestUuid;

            using (UnityWebRequest www = UnityWebRequest.Get(getRequestURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        JSONNode node = JSON.Parse(www.downloadHandler.text);

                        if (DictOfRequestData.ContainsKey(requestUuid))
                        {
                            DictOfRequestData[requestUuid].AddData(node);
                        }
                        else
                        {
                            DictOfRequestData.Add(requestUuid, new DesignRequestData(node));
                        }

                        Debug.Log(node.ToString());

                        OnSuccess?.Invoke(node);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads a texture as a PNG attachment linked to the request through parentUuid2, with
        /// file code util_bill. There is no callback, so the outcome is only logged and the caller
        /// learns nothing.
        /// </summary>
        public static IEnumerator UploadBillImage(Texture2D tex2d, string requestUuid)
        {
            string url = $"{SysalinAPI.BaseUrl}/{s_postBillImageCmd}";

            // EncodeToPNG produces a fresh byte array. The file name is the request uuid followed
            // by the local time formatted as month-day-year hour-minute-second, joined by hyphens.
            byte[] bytes = tex2d.EncodeToPNG();
            List<IMultipartFormSection> formData = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("parentUuid2", requestUuid),
                new MultipartFormDataSection("file_code", "util_bill"),
                new MultipartFormFileSection("ffile", bytes, requestUuid + DateTime.Now.ToString("MM-dd-yyyy HH-mm-ss") + ".png", "image/png"),
                new MultipartFormDataSection("format", "json")
            };
            using (UnityWebRequest unityWebRequest = UnityWebRequest.Post(url, formData))
            {
                yield return unityWebRequest.SendWebRequest();
                if (unityWebRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(unityWebRequest.error);
                }
                else
                {
                    string json = unityWebRequest.downloadHandler.text;
                    Debug.Log("Uploaded Successfully.");
                    Debug.Log(JSON.Parse(json).ToString());
                }
            }
        }

        /// <summary>
        /// The attachment's uuid goes into the "key" parameter. OnSuccess receives the parsed
        /// response; a failure is only logged.
        /// </summary>
        public static IEnumerator DeleteUploadedImage(string imageUUID, Action<JSONNode> OnSuccess)
        {
            string deleteURL = $"{SysalinAPI.BaseUrl}/{s_deleteLinkedBillsCmd}&key={imageUUID}";

            using (UnityWebRequest www = UnityWebRequest.Get(deleteURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        JSONNode node = JSON.Parse(www.downloadHandler.text);

                        OnSuccess?.Invoke(node);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the utility bill images attached to the request.
        /// </summary>
        /// <param name="requestUuid"></param>
        /// <returns></returns>
        public static IEnumerator GetBillImages(string requestUuid)
        {
            // parentId selects the attachments of this request, and type util_bill limits the list
            // to bill images.
            string getRequestURL = SysalinAPI.BaseUrl + "/" + s_getLinkedBillsCmd + "&parentId=" + requestUuid;
            Debug.Log(getRequestURL);

            using (UnityWebRequest www = UnityWebRequest.Get(getRequestURL))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    if (www.downloadHandler != null)
                    {
                        JSONNode node = JSON.Parse(www.downloadHandler.text);
                        // The response root is expected to be a JSON array of attachment objects,
                        // not an object with a "list" field as in the request-list calls.
                        JSONArray array = node.AsArray;

                        foreach (KeyValuePair<string, JSONNode> item in array)
                        {
                            // Stores each attachment's "key" mapped to its "click" value. Existing
                            // entries are overwritten, and entries absent from the response are
                            // kept. The indexer throws KeyNotFoundException if requestUuid was
                            // never cached.
                            DictOfRequestData[requestUuid].DictOfAttachedImagesURL[item.Value["key"].Value] = item.Value["click"].Value;
                        }
                    }
                }
            }
        }

        #endregion


        #region "Helper methods"

        /// <summary>
        /// Get the index of the data using the matching key values
        /// </summary>
        /// <param name="dropDown">The dropdown object</param>
        /// <param name="dict">the dictionary</param>
        /// <param name="valueToFind">the search value</param>
        /// <returns></returns>
        public static int GetIndexByKey(TMP_Dropdown dropDown, Dictionary<string, string> dict, string valueToFind)
        {
            // Blank, empty, null or unknown keys return 0, selecting the first option. A key that
            // is found but whose text matches no option returns -1 from GetIndexByName. Example:
            // dict {"7":"Flush"} with options ["Select","Flush"] and key "7" resolves to "Flush"
            // and returns 1.
            if (string.IsNullOrWhiteSpace(valueToFind))
            {
                return 0;
            }

            if (dict.Count == 0 || !dict.ContainsKey(valueToFind))
            {
                return 0;
            }

            return GetIndexByName(dropDown, dict[valueToFind]);
        }

        /// <summary>
        /// Returns the index of the first option whose text equals name, using an ordinal,
        /// case-sensitive comparison. It returns -1 for a null dropdown, an empty name or no match.
        /// </summary>
        public static int GetIndexByName(TMP_Dropdown dropDown, string name)
        {
            if (dropDown == null)
                return -1;

            if (string.IsNullOrEmpty(name))
                return -1;

            List<TMP_Dropdown.OptionData> list = dropDown.options;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].text.Equals(name))
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion
    }
}
