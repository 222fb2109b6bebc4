/*
 * Coroutines list, insert, update and delete notes on a server endpoint through UnityWebRequest,
 * and report results through public static fields instead of return values. A caller runs one with
 * StartCoroutine, waits for it to end, then reads CurrentNotesJson and MaxNotesCount or the
 * matching Is flag before starting another call of the same kind, since the fields are shared.
 * After a successful add or update, the affected uuid is dropped from ApiBuffer and the buffer is
 * saved. Delete checks ApiBuffer first and skips the server when the key is found there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;

namespace API
{
    public static class SysalinNotesAPI
    {
        /// <summary>
        /// Page size sent as rp on every list request; with totalRows 35, pages 1 to 4 cover all
        /// notes (35 / 10 rounded up).
        /// </summary>
        public const int RecordsPerCall = 10;
        const string k_GetNotesAPI = "modules/common/notes_cmd.jsp?cmd=list";
        const string k_AddNotesAPI = "modules/common/notes_cmd.jsp?cmd=insert";
        const string k_UpdateNotesAPI = "modules/common/notes_cmd.jsp?cmd=update";
        const string k_DeleteNotesAPI = "modules/common/notes_cmd.jsp?cmd=delete";
        /// <summary>
        /// Parsed response of the last list call; null while a request is in flight and after a
        /// failed one.
        /// </summary>
        public static JSONNode CurrentNotesJson;
        /// <summary>
        /// Taken from totalRows of the last successful list response and left unchanged by a failed
        /// call.
        /// </summary>
        public static int MaxNotesCount = 0;
        /// <summary>
        /// Reset to false when AddNote starts and set true only after a successful reply, so
        /// reading it mid-request gives false.
        /// </summary>
        public static bool IsNoteAdded = false;
        public static bool IsNoteUpdated = false;
        public static bool IsNoteDeleted = false;
        public static IEnumerator GetNotesList(string uuid, int pageNo = 1)
        {
            CurrentNotesJson = null;
            // The query string already begins with cmd=list, so every further parameter is joined
            // with an ampersand.
            string url = SysalinAPI.BaseUrl + "/" + k_GetNotesAPI + "&parent_uuid=" + uuid + $"&page={pageNo}&rp={RecordsPerCall}&mobile=1";
            using (var webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    CurrentNotesJson = null;
                    Debug.Log(webRequest.error);
                }
                else if (webRequest.downloadHandler != null)
                {
                    CurrentNotesJson = JSON.Parse(webRequest.downloadHandler.text);
                    MaxNotesCount = CurrentNotesJson["totalRows"].AsInt;
                }
            }
        }
        public static IEnumerator AddNote(string parentUUID, string noteText, string typeCode = "", List<string> ListOfMentionedUserUuids = null)
        {
            IsNoteAdded = false;
            // Each mentioned uuid gets a trailing semicolon, so ["a","b"] becomes "a;b;"; a null
            // or empty list leaves mentions empty and the field is not posted.
            string mentions = "";
            if (ListOfMentionedUserUuids is not null)
            {
                foreach (var uuid in ListOfMentionedUserUuids)
                {
                    mentions += uuid + ";";
                }
            }
            string url = SysalinAPI.BaseUrl + "/" + k_AddNotesAPI;
            WWWForm form = new WWWForm();
            form.AddField("parentUuid", parentUUID);
            // Each newline is sent as "\n\r"; noteText must not be null because Replace is called
            // on it.
            form.AddField("body", noteText.Replace("\n", "\n\r"));
            if (!string.IsNullOrEmpty(typeCode))
            {
                form.AddField("typeCode", typeCode);
            }
            if (!string.IsNullOrEmpty(mentions))
            {
                form.AddField("mentions", mentions);
            }
            // cmd is posted in the form body as well as in the URL query.
            form.AddField("cmd", "insert");
            form.AddField("mobile", "1");
            using (var webRequest = UnityWebRequest.Post(url, form))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(webRequest.error);
                    IsNoteAdded = false;
                }
                else if (webRequest.downloadHandler != null)
                {
                    IsNoteAdded = true;
                    
                    // Remove from cache
                    if (ApiBuffer.RemoveNote(parentUUID))
                    {
                        var task = ApiBuffer.Save();
                        // Waits until the save task ends in any state; IsNoteAdded is already true
                        // by then.
                        yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
                    }
                }
            }
        }
        public static IEnumerator UpdateNote(string uuid, string noteText, string typeCode = "", List<string> ListOfMentionedUserUuids = null)
        {
            IsNoteUpdated = false;
            string mentions = "";
            if (ListOfMentionedUserUuids != null)
            {
                foreach (var item in ListOfMentionedUserUuids)
                {
                    mentions += item + ";";
                }
            }
            string url = SysalinAPI.BaseUrl + "/" + k_UpdateNotesAPI;
            WWWForm form = new WWWForm();
            form.AddField("uuid", uuid);
            // Update posts the note's own uuid and the text under comment_details, where add uses
            // parentUuid and body.
            form.AddField("comment_details", noteText.Replace("\n", "\n\r"));
            if (!string.IsNullOrEmpty(typeCode))
            {
                form.AddField("typeCode", typeCode);
            }
            if (!string.IsNullOrEmpty(mentions))
            {
                form.AddField("mentions", mentions);
            }
            form.AddField("cmd", "update");
            form.AddField("mobile", "1");
            using (var webRequest = UnityWebRequest.Post(url, form))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(webRequest.error);
                    IsNoteUpdated = false;
                }
                else if (webRequest.downloadHandler != null)
                {
                    IsNoteUpdated = true;
                    
                    // Remove from cache
                    if (ApiBuffer.RemoveNote(uuid))
                    {
                        var task = ApiBuffer.Save();
                        yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
                    }
                }
            }
        }

        public static IEnumerator DeleteNote(string uuid)
        {
            // A note whose key is in ApiBuffer is removed only from the buffer, and no server
            // request is sent for it.
            if (ApiBuffer.HasNoteKey(uuid))
            {
                // If in cache, then remove it from cache
                if (ApiBuffer.RemoveNote(uuid))
                {
                    var task = ApiBuffer.Save();
                    yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
                }
                
                // Set true even when RemoveNote returns false.
                IsNoteDeleted = true;
                yield break;
            }

            IsNoteDeleted = false;
            // Delete is sent as a GET with the uuid passed as key.
            string url = SysalinAPI.BaseUrl + "/" + k_DeleteNotesAPI + "&key=" + uuid + "&mobile=1";
            using (var webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(webRequest.error);
                    IsNoteDeleted = false;
                }
                else if (webRequest.downloadHandler != null)
                {
                    IsNoteDeleted = true;
                }
            }
        }
    }
}
