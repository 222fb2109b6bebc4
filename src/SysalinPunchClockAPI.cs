/*
 * Sends punch-clock check-in and check-out requests and reads the current clock-in time, each as a
 * coroutine that reports back through a callback. Check-in and check-out post the latitude and
 * longitude as form fields. Each one reports true only when the JSON status equals the quoted
 * string 'Success'. The dashboard request parses the "clockin" field as a date and passes null
 * when the field is missing or cannot be parsed. In all three, a failed transport only logs an
 * error and never invokes the callback, so callers must not wait on it.
 */
using System;
using System.Collections;

using Data;

using SimpleJSON;


using UnityEngine;
using UnityEngine.Networking;

using Utils;


public static class SysalinPunchClockAPI
{
    /// <summary>
    /// These paths start with '/', so they are added directly to BaseUrl.
    /// </summary>
    private static string checkOut = "/modules/plugins/timemanagement/punchclock_cmd.jsp?cmd=checkout" ;
    private static string checkIn = "/modules/plugins/timemanagement/punchclock_cmd.jsp?cmd=checkin";
    private static string dashboardURL = "/mobile/mobile_dashboard_cmd.jsp?type=android";
    
    public static IEnumerator SendCheckInRequest(double lat, double lon, Action<bool> successResult)
    {
        string url = API.SysalinAPI.BaseUrl +  checkIn;
        WWWForm form = new WWWForm();
        // Helper.UsCulture sets the number format, so the coordinates do not depend on the device
        // culture.
        form.AddField("lat", lat.ToString(Helper.UsCulture));
        form.AddField("lon", lon.ToString(Helper.UsCulture));
        using (UnityWebRequest www = UnityWebRequest.Post(url,form))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Check-in Error: " + www.error);
            }
            else
            {
                var json = JSON.Parse(www.downloadHandler.text);
                // The value must include the single quotes; a plain Success without quotes reports
                // false.
                if (json != null && json["status"] == "\'Success\'")
                {
                    successResult?.Invoke(true);
                }
                else
                {
                    successResult?.Invoke(false);
                }
            }
        }
    }
    
    /// <summary>
    /// This is the same flow as the check-in request, aimed at the check-out command.
    /// </summary>
    public static IEnumerator SendCheckOutRequest(double lat, double lon, Action<bool> successResult)
    {
        string url = API.SysalinAPI.BaseUrl + checkOut;
        WWWForm form = new WWWForm();
        form.AddField("lat", lat.ToString(Helper.UsCulture));
        form.AddField("lon", lon.ToString(Helper.UsCulture));
        using (UnityWebRequest www = UnityWebRequest.Post(url,form))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Check-out Error: " + www.error);
            }
            else
            {
                var json = JSON.Parse(www.downloadHandler.text);
                if (json != null && json["status"] == "\'Success\'")
                {
                    successResult?.Invoke(true);
                }
                else
                {
                    successResult?.Invoke(false);
                }
            }
        }
    }

    public static IEnumerator SendDashboardRequest(Action<DateTime?> onDateReceived)
    {
        using (var www = UnityWebRequest.Get(API.SysalinAPI.BaseUrl + dashboardURL))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Dashboard Error: " + www.error);
            }
            else
            {
                var json = JSON.Parse(www.downloadHandler.text);
                Debug.Log(json);
                if(json != null && json.HasKey("clockin"))
                {
                    DateTime timestamp;
                    // A missing key or an unparsable value both give null, so the caller cannot
                    // tell them apart.
                    if (DateTime.TryParse(json["clockin"], Helper.UsCulture, System.Globalization.DateTimeStyles.None, out timestamp))
                    {
                        onDateReceived?.Invoke(timestamp);
                    }
                    else
                    {
                        onDateReceived?.Invoke(null);
                    }
                }
                else
                {
                    onDateReceived?.Invoke(null);
                }
            }
        }
    }
}
