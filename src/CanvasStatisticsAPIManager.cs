using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

// Class to handle API calls for Canvas Statistics
public class CanvasStatisticsAPIManager : MonoBehaviour
{
    public static CanvasStatisticsAPIManager Instance;

    private string canvasStatisticsBaseUrl = "/mobile/modules/plugins/dashboard/widget/canvas_statistics.jsp?";

    private void Awake()
    {
        // The most recently awakened instance becomes the shared Instance.
        Instance = this;
    }

    public void CreateCanvasStatisticsRequest(string rTimeFrame, string rUserId, string rCmd,
        Action<string, string> callback, string rStart = "", string rEnd = "")
    {
        var uri = canvasStatisticsBaseUrl + "tframe=" + rTimeFrame + "&userId=" + rUserId + "&cmd=" + rCmd;
        // Both keys are always sent, and an empty bound leaves its key bare: start "a" with end ""
        // gives "&start=a&end".
        var uriAddition = "&start" + (string.IsNullOrEmpty(rStart) ? "" : "=" + rStart) +
                          "&end" + (string.IsNullOrEmpty(rEnd) ? "" : "=" + rEnd);
        var fullUri = uri + uriAddition;

        // Call the method to get canvas statistics with the constructed URI and other parameters
        GetCanvasStatistics(rCmd, callback, fullUri);
    }

    public void GetCanvasStatistics(string command, Action<string, string> callback, string url)
    {
        StartCoroutine(GetCanvasStatisticsAPI(command, callback, url));
    }

    /// <summary>
    /// The callback runs only on a successful 200 reply. Every other outcome is only logged, so
    /// callers get no call on failure.
    /// </summary>
    private IEnumerator GetCanvasStatisticsAPI(string command, Action<string, string> callback, string uri)
    {
        // Ensure that the SysalinAPI is ready before proceeding
        yield return new WaitUntil(() => API.SysalinAPI.IsReady);

        // The path stays relative until here, so the base address is read only after the API
        // reports ready.
        var url = API.SysalinAPI.BaseUrl + uri;

        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            yield return webRequest.SendWebRequest();

            // Check if there were any errors during the request
            if (webRequest.result != UnityWebRequest.Result.Success)
                Debug.LogError("Error: " + webRequest.error);
            else
            {
                // Check if the response code is OK (200)
                if (webRequest.responseCode == 200)
                    callback?.Invoke(command, webRequest.downloadHandler.text);
                else
                    Debug.LogError($"Unexpected response code: {webRequest.responseCode}");
            }
        }
    }
}
