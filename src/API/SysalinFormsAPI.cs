/*
 * Coroutines that read, list, save and create simple forms on a server, falling back to local data
 * when the connection check fails. Each read coroutine clears its shared static collections and
 * then refills them (pages, default values, attachments, form list, form types), so callers should
 * read those collections only after the coroutine finishes. Online replies are parsed with
 * SimpleJSON and cached in PlayerPrefs under "form" plus the form type, and under "formTypes".
 * Offline reads parse those cached strings and take values and attachments from ApiBuffer and
 * APIFileUploader. Writes are saved to ApiBuffer first, then sent as a POST, and are removed from
 * the buffer only after the server accepts them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Firebase.Crashlytics;
using TMPro;
using SimpleJSON;
using Sysalin.Attachments;
using Data;
using Utils;

namespace API
{
    public static class SysalinFormsAPI
    {
        /// <summary>
        /// Filled by ListForms, either from the server's "items" array or, offline, from buffered
        /// inserts for the parent.
        /// </summary>
        public static List<SysalinSimpleFormListItem> listOfForms = new List<SysalinSimpleFormListItem>();
        /// <summary>
        /// Filled by FormTypes with only the entries whose type reads "SimpleForm".
        /// </summary>
        public static List<SysalinFormType> listOfFormsTypes = new List<SysalinFormType>();
        /// <summary>
        /// Keyed by filecode; several files that share a code go into one list, so two files with
        /// filecode "sig" give one key with two entries.
        /// </summary>
        public static Dictionary<string, List<AttachmentData>> attachments = new(); //All attachments
        /// <summary>
        /// Keyed by form type; ParseForm replaces the whole list for a type each time that type is
        /// parsed.
        /// </summary>
        public static Dictionary<string, List<SysalinSimpleFormPage>> formsPages = new();
        /// <summary>
        /// Field key to value, taken from the reply's "data" object when online or from ApiBuffer
        /// otherwise.
        /// </summary>
        public static Dictionary<string, string> defaultValues = new();

        private const string listForms = "modules/common/formlist_cmd.jsp?cmd=list&mobile=1&page=1";
        private const string formTypes = "modules/common/formlist_cmd.jsp?cmd=listFormTypes";
        private const string getForm = "modules/common/simpleforms_cmd.jsp?cmd=fetch_json";
        private const string saveForm = "modules/common/simpleforms_cmd.jsp?cmd=save_json";
        private const string insertForm = "modules/common/simpleforms_cmd.jsp?cmd=insert";

        public static IEnumerator GetForms(string parentUuid, string key, string formType)
        {
            // The three collections are cleared first so a form opened earlier cannot leave its
            // pages, values or files behind when this load fails or finds no cache.
            formsPages.Clear();
            defaultValues.Clear();
            attachments.Clear();

            yield return SysalinAPI.CheckServerConnection();

            if (!SysalinAPI.HasNetworkConnection)
            {
                if (PlayerPrefs.HasKey("form" + formType))
                {
                    // resetValue is true here, so values stored inside the cached JSON are blanked
                    // and only the buffered values loaded next apply.
                    ParseForm(formType, PlayerPrefs.GetString("form" + formType), parentUuid, key, true);
                    
                    //Load cached data
                    defaultValues.Clear(); //Just In case
                    // The out parameter makes the field refer to whatever ApiBuffer hands back,
                    // replacing the dictionary that was just cleared.
                    ApiBuffer.TryGetFormData(parentUuid, key, out defaultValues);
                    
                    //Load cached attachments
                    attachments.Clear();
                    APIFileUploader.TryGetFormAttacments(out attachments);
                }
                else
                {
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                }

                yield break;
            }

            string url = SysalinAPI.BaseUrl + "/" + getForm + "&key=" + key + "&parentId=" + parentUuid;
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                Debug.Log(url);

                if (request.responseCode != 200)
                {
                    Debug.Log(request.error);
                }
                else if (request.downloadHandler != null)
                {
                    string result = request.downloadHandler.text;
                    Debug.Log(result);

                    // Only a reply that holds a form is parsed and cached; an error text holds none,
                    // while a label or answer may hold the word "error".
                    if (JSON.Parse(result)?.HasKey("form") == true)
                    {
                        ParseForm(formType, result, parentUuid, key);
                        PlayerPrefs.SetString("form" + formType, result); 
                    }
                    // Updated on every 200 reply that has a body, even when it held no form; the
                    // format is a 12-hour clock with an AM/PM marker.
                    SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }

        private static void ParseForm(string formType, string result, string parentUuid, string formUuid, bool resetValue = false)
        {
            JSONNode resultItem = JSON.Parse(result);

            //Forms
            if (resultItem.HasKey("form"))
            {
                if (resultItem["form"].HasKey("pages"))
                {
                    // A fresh list is made per parse, so pages from an earlier parse of the same
                    // type are dropped and not appended to.
                    formsPages[formType] = new List<SysalinSimpleFormPage>();

                    foreach (KeyValuePair<string, JSONNode> formPageItem in resultItem["form"]["pages"])
                    {
                        SysalinSimpleFormPage page = SysalinSimpleFormPage.Parse(formPageItem.Value);
                        // Page structure comes from the JSON, but each field's value is blanked so
                        // a stale server value cannot show through offline.
                        if (resetValue)
                        {
                            foreach (SysalinSimpleForm item in page.forms)
                            {
                                item.value = string.Empty;
                            }
                        }
                        formsPages[formType].Add(page);
                    }
                }
            }

            //Data
            if (resultItem.HasKey("data") && SysalinAPI.HasNetworkConnection)
            {
                foreach (KeyValuePair<string, JSONNode> formDataItem in resultItem["data"])
                {
                    // The cast turns each JSON value into a string, so nested objects or numbers
                    // are stored as their string form.
                    defaultValues[formDataItem.Key] = ((string) formDataItem.Value);
                }
            }
            else
            {
                defaultValues.Clear(); //Just In case
                ApiBuffer.TryGetFormData(parentUuid, formUuid, out defaultValues);
            }

            //Files
            if (resultItem.HasKey("files") && SysalinAPI.HasNetworkConnection)
            {
                foreach (KeyValuePair<string, JSONNode> formDataItem in resultItem["files"])
                {
                    // Entries without a filecode, or whose filecode is blank, are skipped and
                    // never reach the attachments map.
                    if (formDataItem.Value.HasKey("filecode"))
                    {
                        string filecode = formDataItem.Value["filecode"].Value;

                        if (!string.IsNullOrWhiteSpace(filecode))
                        {
                            if (!attachments.ContainsKey(filecode))
                            {
                                attachments[filecode] = new List<AttachmentData>();
                            }

                            // JsonUtility fills the fields whose names match the JSON; parentUuid
                            // and filecode are then set from the call arguments and the code read
                            // above.
                            AttachmentData attachmentData = JsonUtility.FromJson<AttachmentData>(formDataItem.Value.ToString());
                            attachmentData.parentUuid = parentUuid;
                            attachmentData.filecode = filecode;
                            attachmentData.preview = attachmentData.thumbnail; //This is for UI purposes

                            // If the date cannot be parsed with the US culture, TryParse leaves
                            // create_date at DateTime.MinValue and the attachment is still added.
                            DateTime.TryParse(formDataItem.Value["create_date"], Helper.UsCulture, System.Globalization.DateTimeStyles.None, out attachmentData.create_date); //Incase of legacy versions that will break this
                            attachments[filecode].Add(attachmentData);
                        }
                    }
                }
            }
            else
            {
                // When offline, or when the reply has no "files", the attachments map is replaced
                // by the locally kept uploads.
                APIFileUploader.TryGetFormAttacments(out attachments);
            }
        }

        public static IEnumerator ListForms(string parentUuid)
        {
            // Guards against the public field having been set to null elsewhere before Clear is
            // called.
            if (listOfForms == null)
                listOfForms = new List<SysalinSimpleFormListItem>();

            listOfForms.Clear();

            yield return SysalinAPI.CheckServerConnection();

            if (!SysalinAPI.HasNetworkConnection)
            {
                //Get forms from local
                List<SysalinFormInsert> offlineForms = ApiBuffer.GetFormsToAdd(parentUuid);
                if (offlineForms != null)
                {
                    foreach (var formCreate in offlineForms)
                    {
                        // Offline entries carry only uuid, title and the form type in subtitle; no
                        // other list fields are set.
                        SysalinSimpleFormListItem newForm = new SysalinSimpleFormListItem
                        {
                            uuid = formCreate.formUuid,
                            title = formCreate.title,
                            subtitle = formCreate.formType,
                        };
                        
                        SysalinFormsAPI.listOfForms.Add(newForm);
                    }
                }

                yield break;
            }

            string url = SysalinAPI.BaseUrl + "/" + listForms + "&parentId=" + parentUuid;
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                Debug.Log(url);
                
                if (request.responseCode != 200)
                {
                    Debug.Log(request.error);
                }
                else if (request.downloadHandler != null)
                {
                    string result = request.downloadHandler.text;
                    Debug.Log(result);

                    // Any reply containing "error", in any letter case, is not parsed, and the
                    // list stays empty.
                    if (!request.downloadHandler.text.ToLower().Contains("error"))
                    {
                        ParseFormList(result);
                    }
                }
            }
                
        }

        private static void ParseFormList(string result)
        {
            // Expects an "items" array at the top level; each element is turned into a list item
            // through its JSON text.
            foreach (KeyValuePair<string, JSONNode> formItem in JSON.Parse(result)["items"].AsArray)
            {
                var item = JsonUtility.FromJson<SysalinSimpleFormListItem>(formItem.Value.ToString());
                listOfForms.Add(item);
            }
        }

        public static IEnumerator SaveForms(string parentUuid, string formUuid, Dictionary<string, string> formsResult)
        {
            // The values are buffered and saved to disk before any network step, so they stay
            // stored locally if the send below is skipped or fails.
            if (ApiBuffer.AddForms(parentUuid, formUuid, formsResult))
            {
                var addSaveTask = ApiBuffer.Save();
                yield return new WaitUntil(() => addSaveTask.IsCompleted);
            }

            // When the buffer reports a pending insert for this form key, the send stops here and
            // the values remain in the buffer.
            if (ApiBuffer.HasFormInsertKey(formUuid))
            {
                Debug.Log(4);
                yield break;
            }

            Debug.Log(9);
            
            string url = SysalinAPI.BaseUrl + "/" + saveForm;
            
            string queryParam = "&parentUuid=" + parentUuid;
            queryParam += "&key=" + formUuid;
            foreach (var keyValue in formsResult)
            {
                // Keys are appended as they are while values are escaped, so {"name": "A B"} adds
                // "&name=A%20B"; a null value is sent as an empty value.
                queryParam += "&" + keyValue.Key + "=" + Uri.EscapeDataString(keyValue.Value ?? string.Empty);
            }
            
            url += queryParam;
            
            Debug.Log(url);

            // The body is empty; every field travels in the URL query, and the request gives up
            // after 60 seconds.
            using (UnityWebRequest request = UnityWebRequest.PostWwwForm(url, string.Empty))
            {
                request.timeout = 60;
                yield return request.SendWebRequest();
                
                // A non-200 code or a body containing "error" ends the coroutine with the buffered
                // values left in place.
                if (request.responseCode != 200 || (request.downloadHandler != null && request.downloadHandler.text.ToLower().Contains("error")))
                {
                    Debug.Log(request.error);
                    yield break;
                }

                //Remove ApiBuff FormResult
                if (ApiBuffer.RemoveForms(parentUuid, formUuid))
                {
                    var removeSaveTask = ApiBuffer.Save();
                    yield return new WaitUntil(() => removeSaveTask.IsCompleted);
                }
            }
        }

        public static IEnumerator FormTypes(string parentUuid)
        {
            listOfFormsTypes.Clear();

            yield return SysalinAPI.CheckServerConnection();

            if (!SysalinAPI.HasNetworkConnection)
            {
                // Offline, the last form-type reply cached in PlayerPrefs is parsed; without a
                // cache the user sees a retry error and the list stays empty.
                if (PlayerPrefs.HasKey("formTypes"))
                    ParseFormTypes(PlayerPrefs.GetString("formTypes"));
                else
                {
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                }
                
                yield break;
            }
            
            //Get from server.
            string url = SysalinAPI.BaseUrl + "/" + formTypes + "&parentId=" + parentUuid;

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                Debug.Log(url);

                if (request.responseCode != 200)
                {
                    Debug.Log(request.error);
                }
                else if (request.downloadHandler != null)
                {
                    string result = request.downloadHandler.text;
                    Debug.Log(result);

                    if (!request.downloadHandler.text.ToLower().Contains("error"))
                    {
                        ParseFormTypes(result);
                        // The raw reply is cached only when it does not contain "error", so the
                        // offline path always reads a reply that passed this check.
                        PlayerPrefs.SetString("formTypes", result);
                        SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                    }
                }
            }
        }

        private static void ParseFormTypes(string result)
        {
            // The reply is read as a top-level JSON array of form types.
            foreach (KeyValuePair<string, JSONNode> formTypeItem in JSON.Parse(result).AsArray)
            {
                var item = JsonUtility.FromJson<SysalinFormType>(formTypeItem.Value.ToString());
                // Spaces are removed and case is ignored, so "Simple Form" and "simpleform" both
                // match, while any other type is dropped.
                if (item.type.Replace(" ", "").Equals("SimpleForm", StringComparison.InvariantCultureIgnoreCase))
                {
                    listOfFormsTypes.Add(item);
                }
            }
        }
        
        public static IEnumerator InsertForm(SysalinFormInsert insertData)
        {
            // The insert is buffered and saved first, as in SaveForms, so a failed or skipped
            // request leaves it stored locally.
            if (ApiBuffer.AddFormInsert(insertData))
            {
                var addSaveTask = ApiBuffer.Save();
                yield return new WaitUntil(() => addSaveTask.IsCompleted);
            }

            // When the buffer reports a create key for this parent, the request is skipped and the
            // insert stays buffered.
            if (ApiBuffer.HasCreateKey(insertData.parentUuid))
            {
                yield break;
            }
            
            string url = SysalinAPI.BaseUrl + "/"+ insertForm;

            string queryParam = "&parentUuid=" + insertData.parentUuid;
            // The server's formUuid parameter gets the form type's uuid, while uuid carries the
            // new form's own id.
            queryParam += "&formUuid=" + insertData.formTypeUuid;
            queryParam += "&uuid=" + insertData.formUuid; 
            // Only the title is escaped; the other values go into the URL unchanged.
            queryParam += "&formName=" + Uri.EscapeDataString(insertData.title ?? string.Empty); 
            queryParam += "&formType=" + insertData.formType; 

            url += queryParam;
            
            using (UnityWebRequest request = UnityWebRequest.PostWwwForm(url, string.Empty))
            {
                request.timeout = 60;
                yield return request.SendWebRequest();

                if (request.responseCode != 200 || (request.downloadHandler != null && request.downloadHandler.text.ToLower().Contains("error")))
                {
                    Debug.Log(request.error);
                }
                else
                {
                    //Remove insert
                    if (ApiBuffer.RemoveFormInsert(insertData))
                    {
                        var removeSaveTask = ApiBuffer.Save();
                        yield return new WaitUntil(() => removeSaveTask.IsCompleted);
                    }

                    SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
    }
}
