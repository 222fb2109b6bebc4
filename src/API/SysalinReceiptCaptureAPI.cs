/*
 * Loads receipt-capture settings from the server, then posts receipt forms to the upload path
 * those settings supply. Initialize must finish first: it stores ReceiptCaptureBaseData and copies
 * its UploadUrl into k_UploadReceiptAPI, which UploadReceipt appends to BaseUrl. Before that the
 * path is empty, so an upload would post to BaseUrl followed by "/".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sysalin.ReceiptCapture;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace API
{
    public static class SysalinReceiptCaptureAPI
    {
        const string k_InitiReceiptCaptureAPI = "mobile/modules/invoice/receipt_capture_cmd.jsp";

        /// <summary>
        /// Filled only by a successful Initialize; every later Initialize overwrites it.
        /// </summary>
        public static string k_UploadReceiptAPI = "";
        
        public static ReceiptCaptureInitData ReceiptCaptureBaseData { get; private set; } = null;

        public static IEnumerator Initialize(Action OnSuccess)
        {
            string url = $"{SysalinAPI.BaseUrl}/" + k_InitiReceiptCaptureAPI;

            using var www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            // On failure only a log entry is written; OnSuccess is not called and the earlier
            // settings are kept.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var response = www.downloadHandler.text;
                ReceiptCaptureBaseData = new ReceiptCaptureInitData(JSON.Parse(response));
                
                k_UploadReceiptAPI = ReceiptCaptureBaseData.UploadUrl;
                OnSuccess?.Invoke();
            }
        }

        public static IEnumerator UploadReceipt(ReceiptCaptureData data, Action OnSuccess, Action OnFailure)
        {
            string url = $"{SysalinAPI.BaseUrl}/" + k_UploadReceiptAPI;
            var form = data.GetUploadForm();

            // The form body comes entirely from ReceiptCaptureData.GetUploadForm; the response
            // text is read but not passed to OnSuccess.
            using (UnityWebRequest www = UnityWebRequest.Post(url, form))
            {
                yield return www.SendWebRequest();
                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                    OnFailure?.Invoke();
                }
                else
                {
                    var response = www.downloadHandler.text;
                    OnSuccess?.Invoke();
                }
            }
        }
    }
}
