/*
 * Fetches canvas statistics for a time frame into a static field and posts statistics JSON back to
 * the server. Callers read StatisticsData after the GetStatistics coroutine ends.
 */
using System.Collections;

using Data;

using DigitalRubyShared;


using UnityEngine;
using UnityEngine.Networking;

public static class SysalinStatisticsAPI
{
    /// <summary>
    /// These paths have no leading '/', so one is inserted when the URL is built.
    /// </summary>
    private const string k_StatisticsAPI = "modules/plugins/dashboard/stats/canvas-stat.jsp";
    private const string k_SaveStatisticAPI = "modules/unityapis/stats.jsp?cmd=post";

    public static Data.CanvasStatistics StatisticsData;


    public static IEnumerator GetStatistics(string timeFrame, string startDate = "", string endDate = "")
    {
        // The field is cleared first, so a failed request leaves the default value instead of the
        // previous result.
        StatisticsData = default(Data.CanvasStatistics);
        string date = "?tframe=" + timeFrame;
        // End is added only together with start. For example, "week" with start S and end E gives
        // "?tframe=week&start=S&end=E". The values are not URL-encoded.
        if (! string.IsNullOrWhiteSpace(startDate))
        {
            date += "&start=" + startDate + "&end=" + endDate;
        }
        string url = API.SysalinAPI.BaseUrl + "/" + k_StatisticsAPI + date; 
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(request.error);
            }
            else
            {
                StatisticsData = CanvasStatistics.Parse(SimpleJSON.JSON.Parse(request.downloadHandler.text));
            }
        }
    }

    public static IEnumerator SaveStatistics(SimpleJSON.JSONObject json)
    {
        string url = API.SysalinAPI.BaseUrl + "/" + k_SaveStatisticAPI +
                     "&uuid=" + API.SysalinAPI.DefaultUser.uuid;
        // The form body is replaced right after with raw UTF-8 JSON and a JSON Content-Type, so
        // the server receives JSON and not form data.
        using (UnityWebRequest www = UnityWebRequest.PostWwwForm(url, ""))
        {
            byte[] body = new System.Text.UTF8Encoding().GetBytes(json.ToString());

            www.uploadHandler = new UploadHandlerRaw(body);
            www.downloadHandler = new DownloadHandlerBuffer();

            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            // Success is judged only by status 200. Any other code, including other 2xx codes,
            // shows the retry error notification.
            if (www.responseCode != 200)
            {
                Debug.Log(www.error);
                Notification.Instance.ShowError(ErrorMessages.TryAgain);
            }
            else
            {
                if (www.downloadHandler != null)
                {
                    Debug.Log(www.downloadHandler.text);
                }
            }
        }
    }
}
