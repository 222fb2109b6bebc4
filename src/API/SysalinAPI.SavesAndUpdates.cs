using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Data;
using Newtonsoft.Json;
using SimpleJSON;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using static Data.AppState;

#if IncludeAgora
    using agora_gaming_rtc;
#endif
namespace API
{
    public static partial class SysalinAPI
    {

        public static IEnumerator SaveArea( SysalinArea area)
        {
            if (!string.IsNullOrWhiteSpace(area.teamUuid))
            {
                area.assignedUserUuids.Clear();
            }
            else if (area.assignedUserUuids.Count > 0)
            {
                area.teamUuid = "";
            }
            if (!ApiBuffer.HasArea(area.uuid))
            {
                ApiBuffer.AddArea(area);
            }
            string url = $"{base_Url}/{saveAreaUrl}" +
                         $"&area0_label={Uri.EscapeDataString(area.label.Trim())}" +
                         $"&area0_color={Uri.EscapeDataString("#" + ColorUtility.ToHtmlStringRGB(area.color))}" +
                         $"&area0_uuid={area.uuid}";
            if (!string.IsNullOrWhiteSpace(area.teamUuid))
            {
                url += $"&area0_team={Uri.EscapeDataString(area.teamUuid)}";
            }
            else
            {
                if (area.assignedUserUuids != null)
                    foreach (var assignedUserUuid in area.assignedUserUuids)
                    {
                        if ( !string.IsNullOrWhiteSpace(assignedUserUuid)&&users.TryGetValue(assignedUserUuid, out var val))
                        {
                            url += $"&area0_user_uuid={val.uuid}";
                        }
                    }
            }

            if (area.pins != null)
                for (int i = 0; i < area.pins.Count; i++)
                {
                    url += $"&area0_pin_lat_{i}={area.pins[i].latitude.ToString(Helper.UsCulture)}" +
                           $"&area0_pin_lng_{i}={area.pins[i].longitude.ToString(Helper.UsCulture)}";
                }

            url += $"&area0_min_lat=" +
                   $"{area.latitude.ToString(Helper.UsCulture)}" +
                   $"&area0_max_lng=" +
                   $"{area.longitude2.ToString(Helper.UsCulture)}" +
                   $"&area0_max_lat=" +
                   $"{area.latitude2.ToString(Helper.UsCulture)}" +
                   $"&area0_min_lng=" +
                   $"{area.longitude.ToString(Helper.UsCulture)}";
            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            if (www.responseCode == 200)
            {
                if (www.downloadHandler != null)
                {
                    Debug.Log(www.downloadHandler.text);
                    ApiBuffer.RemoveArea(area.uuid);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(www.error);
            }
        }

        public static IEnumerator SaveProfile(SimpleJSON.JSONObject json)
        {
            string url = $"{base_Url}/{profileUrl}?cmd=post&uuid={userUuid}";

            byte[] bodyRaw = new UTF8Encoding().GetBytes(json.ToString());
            using var www = UnityWebRequest.PostWwwForm(url, "");
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();
            if (www.responseCode == 200)
            {
                if (www.downloadHandler != null)
                {
                    var _ = www.downloadHandler.text;
                    OnProfileSave?.Invoke();
                    if (CanSkipLogin)
                    {
                        HasInit = false;
                        yield return GetProfile(true);
                    }

                    yield return GetProfile(true);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(www.error);
                Notification.Instance.ShowError(ErrorMessages.TryAgain);
            }
        }

        public static IEnumerator SelectSiteSurveySlot(string customer_uuid, string job_uuid, string startDateTime)
        {
            string url = $"{base_Url}/{_SubmitSiteSurveyAPI}&customer_uuid={customer_uuid}&parentUuid={job_uuid}&startTime={Uri.EscapeUriString(startDateTime)}";
            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            Debug.Log(url);
            if (www.result == UnityWebRequest.Result.Success)
            {
                if (www.downloadHandler != null)
                {
                    Notification.Instance.ShowMessageGreen("Site survey updated.");
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(www.error);
                Notification.Instance.ShowError(ErrorMessages.TryAgain);
            }
        }

        public static IEnumerator SwapCardForBoard(string swapUrl, string status, string cardUuid, Dictionary<string, string> detailsMap = null)
        {
            string url = $"{base_Url}/{swapUrl}";

            string apiData = $"&status={status}";
            apiData += $"&key={cardUuid}";
            if (detailsMap != null)
                foreach (var pair in detailsMap)
                {
                    apiData += $"&{pair.Key}={pair.Value}";
                }

            url += apiData;
            using var www = UnityWebRequest.PostWwwForm(url, "");
            {
                yield return www.SendWebRequest();
                Debug.Log(url);
                if (www.responseCode == 200)
                {
                    if (www.downloadHandler != null)
                    {
                        Debug.Log(www.downloadHandler.text);
                        LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                    }
                }
                else
                {
                    Debug.Log(www.error);
                }
            }
        }

        public static IEnumerator UpdateAreaDecr(string areaUuid, string descript)
        {
            string url = $"{base_Url}/{updateDescrArea}&key={areaUuid}&descript={Helper.ToASCII(descript)}";

            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();

            if (www.responseCode == 200)
            {
                if (www.downloadHandler != null)
                {
                    Debug.Log(www.downloadHandler.text);
                    if (www.downloadHandler.text.ToLower().Contains("error"))
                    {
                        Notification.Instance.ShowError(www.downloadHandler.text.Replace("Error:", "").Trim());
                    }

                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(www.error);
                Notification.Instance.ShowError(ErrorMessages.TryAgain);
            }
        }

        public static IEnumerator UpdateComission(string period)
        {
            string url = $"{base_Url}/{comissionUrl}" +
                          $"period={period}";

            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();

            if (www.responseCode == 200)
            {
                if (www.downloadHandler != null)
                {
                    var data = www.downloadHandler.text;
                    if (!www.downloadHandler.text.ToLower().Contains("error"))
                    {
                        comission = JSON.Parse(data);
                    }

                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(www.error);
            }
        }


        public static IEnumerator UpdateFunnel(string period,string startDate ,string endDate,string team)
        {
            yield return new WaitUntil(()=>IsReady);
            string url ="period="+ period;
            if ( !string.IsNullOrWhiteSpace(startDate))
            {
                url += "&start="+startDate+"&end="+endDate;
            }
            url = $"{base_Url}/{funnelUrl}" +
                          $"{url}&team={team}";

            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();

            if (www.responseCode == 200)
            {
                if (www.downloadHandler != null)
                {
                    var data = www.downloadHandler.text;
                    if (!www.downloadHandler.text.ToLower().Contains("error"))
                    {
                        funnel = JSON.Parse(data);
                    }

                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
            else
            {
                Debug.Log(www.error);
            }
        }
        public static IEnumerator UpdatePin(SysalinMarker markerData)
        {
            if (markerData != null)
            {
                if (ApiBuffer.AddMarkerToUpdate(markerData))
                {
                    var task = ApiBuffer.Save();
                    yield return new WaitUntil(() => (task.IsCompleted || task.IsFaulted || task.IsCanceled));
                }
                
                yield return null;

                string url = $"{base_Url}/{updatePin}&unity=1";
                WWWForm form = GetDataForm(markerData);

                using var www = UnityWebRequest.Post(url, form);
                {
                    www.timeout = Timeout;
                    yield return www.SendWebRequest();
                }

                if (www.result == UnityWebRequest.Result.Success)
                {
                    if (www.downloadHandler != null)
                    {
                        if (
                            !www.downloadHandler.text.ToLower().Contains("error"))
                        {
                            if( ApiBuffer.RemoveMarkerToUpdate(markerData))
                            {
                                var task = ApiBuffer.Save();
                                yield return new WaitUntil(() => (task.IsCompleted || task.IsFaulted || task.IsCanceled));
                            }
                        }
    
                        LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                    }
                }
                else
                {
                    Debug.Log(www.error);
                }
            }
        }
    }
}
