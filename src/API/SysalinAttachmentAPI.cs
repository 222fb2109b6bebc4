/*
 * Coroutines that call the server's attachment endpoints and leave their results in static fields
 * instead of returning them, so a caller starts one, waits for it to finish, and then reads
 * CurrentAttachmentsJson, AttachmentTypesData, MaxAttachmentCount or IsAttachmentDeleted.
 * Attachment types are cached as raw JSON in PlayerPrefs and parsed from there unless a refresh is
 * forced. Upload and delete both remove entries from the APIFileUploader queue. Successful
 * responses also stamp SysalinAPI.LastLoginDetails.LastUsageTime.
 */
using System.Collections;
using System.Text;
using Data;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using Sysalin.Attachments;
using UnityEngine;
using UnityEngine.Networking;

namespace API
{
    public static class SysalinAttachmentAPI
    {
        /// <summary>
        /// Sent as the rp parameter next to the page number, so page 3 asks the server for rows 21
        /// to 30.
        /// </summary>
        public const int RecordPerPage = 10;
        /// <summary>
        /// In seconds, as UnityWebRequest.timeout expects; only GetAttachmentsForPin applies it.
        /// </summary>
        public const int TimeoutDelay = 5;

        // URL strings
        public const string k_GetAttachmentsTypesAPI = "modules/common/attachment_cmd.jsp?cmd=types&format=json";
        public const string k_GetAttachmentsForPinAPI = "modules/common/attachment_cmd.jsp?cmd=listdata";
        public const string k_UploadAttachmentAPI = "modules/common/attachment_post_file.jsp";
        public const string k_DeleteAttachmentAPI = "modules/common/attachment_cmd.jsp?cmd=delete";

        /// <summary>
        /// Cleared at the start of every GetAttachmentsForPin and on failure, so a null value after
        /// the coroutine ends means no list was loaded.
        /// </summary>
        public static JSONNode CurrentAttachmentsJson; // To store currentJson
        public static AttachmentTypesData AttachmentTypesData = null;

        /// <summary>
        /// Holds 10 until the first successful list call, then totalRows from each response.
        /// </summary>
        public static int MaxAttachmentCount = 10;
        /// <summary>
        /// Reset to false when each DeleteAttachment starts and set to true only once a response
        /// body arrives.
        /// </summary>
        public static bool IsAttachmentDeleted = false;


        // Is AttachmentTypes Loaded?
        public static bool IsThereAttachmentTypes()
        {
            // An empty type list from the server counts as not loaded.
            return AttachmentTypesData != null && AttachmentTypesData.Types.Count > 0;
        }

        // Retrieve Attachment types
        public static IEnumerator GetAttachmentTypes(bool forced = false)
        {
            // A cached copy is parsed with no network request, and LastUsageTime is left unchanged
            // on this path.
            if (!forced && !string.IsNullOrEmpty(CachedAttachmentTypes))
            {
                AttachmentTypesData = new AttachmentTypesData(JSON.Parse(CachedAttachmentTypes));
                yield break;
            }

            // Cleared before the request so that callers see null until the new response is
            // parsed; on failure it stays null.
            AttachmentTypesData = null;

            string url = SysalinAPI.BaseUrl + "/" + k_GetAttachmentsTypesAPI;

            using (UnityWebRequest req = UnityWebRequest.Get(url))
            {
                yield return req.SendWebRequest();

                if (req.result != UnityWebRequest.Result.Success)
                {
                    AttachmentTypesData = null;
                    Debug.Log(req.error);
                    yield break;
                }

                if (req.downloadHandler != null)
                {
                    string json = req.downloadHandler.text;
                    // The raw text is cached before parsing, so whatever the server returned is
                    // what later runs will parse.
                    CachedAttachmentTypes = req.downloadHandler.text;
                    AttachmentTypesData = new AttachmentTypesData(JSON.Parse(json));

                    // Stored as text on a 12-hour clock with an AM/PM marker.
                    SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }

        /// <summary>
        /// Kept in PlayerPrefs under a fixed key so the cache survives restarts; an empty string
        /// means nothing is cached.
        /// </summary>
        public static string CachedAttachmentTypes
        {
            get => PlayerPrefs.GetString("UserData_AttachmentTypes", "");
            set => PlayerPrefs.SetString("UserData_AttachmentTypes", value);
        }

        //Our temporary attachment list that would hold our API result
        public static IEnumerator GetAttachmentsForPin(string uuid, int pageNo = 1, string filecode = "",
            string searchType = "", string searchQuery = "")
        {
            CurrentAttachmentsJson = null;

            string additionalParameters = "";

            // The search pair is added only for a non-blank query; the query is URL-escaped, the
            // search type is not.
            if (!string.IsNullOrWhiteSpace(searchQuery))
            {
                additionalParameters += "&qtype=" + searchType + "&query=" + System.Uri.EscapeDataString(searchQuery);
            }

            // "None" is treated the same as no file-code filter.
            if (filecode == "None")
                filecode = "";

            if (!string.IsNullOrWhiteSpace(filecode))
            {
                additionalParameters += "&_attach_file_code=" + filecode;
            }

            // For uuid "abc", page 2 and no filters this yields the list command with
            // &parent_uuid=abc&page=2&rp=10.
            string url = SysalinAPI.BaseUrl + "/" + k_GetAttachmentsForPinAPI
                         + "&parent_uuid=" + uuid
                         + string.Format("&page={0}&rp={1}{2}", pageNo, RecordPerPage, additionalParameters);

            using (UnityWebRequest req = UnityWebRequest.Get(url))
            {
                req.timeout = TimeoutDelay;
                yield return req.SendWebRequest();

                if (req.result != UnityWebRequest.Result.Success)
                {
                    CurrentAttachmentsJson = null;
                    Debug.Log(req.error);
                }
                else if (req.downloadHandler != null)
                {
                    CurrentAttachmentsJson = JSONNode.Parse(req.downloadHandler.text);
                    MaxAttachmentCount = CurrentAttachmentsJson["totalRows"].AsInt;

                    SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }

        public static IEnumerator UploadAttachmentForPin(AttachmentData fileData, byte[] uploadData)
        {
            // When ApiBuffer reports a create key for the parent uuid, the coroutine ends without
            // sending anything.
            if (ApiBuffer.HasCreateKey(fileData.parentUuid))
                yield break;

            // Captured up front so the matching queue entry can be removed once the server accepts
            // the upload.
            string fileKey = fileData.uuid;

            WWWForm postData = new WWWForm();

            // An update sends no parentUuid; only an insert names the parent.
            if (fileData.isUpdate)
            {
                postData.AddField("cmd", "update");
            }
            else
            {
                postData.AddField("cmd", "insert");
            }

            postData.AddField("uuid", fileData.uuid ?? "");

            if (!fileData.isUpdate)
                postData.AddField("parentUuid", fileData.parentUuid ?? "");

            postData.AddField("label", fileData.label ?? "");
            postData.AddField("file_code", fileData.filecode ?? "");
            postData.AddField("format", "json");

            // The file part is attached only when there are bytes, so an update can change label
            // or file code alone; the upload's file name is name followed by extension.
            if (uploadData != null && uploadData.Length > 0)
                postData.AddBinaryData("file", uploadData, fileData.name + fileData.extension);

            string url = SysalinAPI.BaseUrl + "/" + k_UploadAttachmentAPI;

            using (UnityWebRequest req = UnityWebRequest.Post(url, postData))
            {
                yield return req.SendWebRequest();

                // Success here is judged by HTTP 200 rather than by req.result.
                if (req.responseCode != 200)
                {
                    Debug.Log(req.error);
                    yield break;
                }

                if (req.downloadHandler != null)
                {
                    string json = req.downloadHandler.text;

                    Debug.Log(json);

                    var parseJson = JSON.Parse(json);

                    //Check if we get true or false from server
                    if ((parseJson.HasKey("success") && parseJson["success"].AsBool) 
                        || (parseJson.HasKey("status") && parseJson["status"].AsBool) 
                        || (!parseJson.HasKey("success") && !parseJson.HasKey("status") && !json.ToLower().Contains("error")))
                    {
                        APIFileUploader.RemoveFileFromQueue(fileKey);
                        yield return null;
                    }

                    // Stamped whenever a body came back, even when the server rejected the upload.
                    SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }

        public static IEnumerator DeleteAttachment(string uuid)
        {
            IsAttachmentDeleted = false;
            
            // Removed from the upload queue before the request, so a pending upload of this item
            // is dropped even when the delete then fails.
            APIFileUploader.RemoveFileFromQueue(uuid);
            
            WWWForm postData = new WWWForm();
            postData.AddField("cmd", "delete");
            postData.AddField("key", uuid);

            // The uuid goes in both the query string and the form field.
            string url = SysalinAPI.BaseUrl + "/modules/common/attachment_cmd.jsp?cmd=delete&key=" + uuid;

            using (UnityWebRequest req = UnityWebRequest.Post(url, postData))
            {
                yield return req.SendWebRequest();

                if (req.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(req.error);
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                    IsAttachmentDeleted = false;
                }
                else if (req.downloadHandler != null)
                {
                    string json = req.downloadHandler.text;

                    // The body is not inspected; any successful transport counts as deleted.
                    IsAttachmentDeleted = true;

                    SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
    }
}
