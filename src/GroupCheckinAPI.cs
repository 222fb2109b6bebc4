/*
 * Runs the group check-in flow against the server through three coroutines that send GET requests
 * built on SysalinAPI.BaseUrl. GroupCheckinInit loads a job's employees together with the type and
 * mode option lists, and hands each list to its own callback. GroupCheckIn and GroupCheckOut send
 * the chosen user UUIDs for a job and report the server's status flag through a bool callback.
 * Each coroutine has to be started from a MonoBehaviour, and results arrive only through the
 * callbacks once the request finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using API;

public class GroupCheckinAPI : MonoBehaviour
{
    // Can be used for checkin Employee in app
    private static string groupCheckInInitURL = $"/mobile/modules/myday/group_checkin_cmd.jsp?cmd=init&key=";
    /// <summary>
    /// Both command URLs already carry a query string, so the parameters added later are joined
    /// with &amp; rather than ?.
    /// </summary>
    private static string groupCheckInCMD = $"/mobile/modules/myday/myday_cmd.jsp?cmd=group_in";
    private static string groupCheckOutCMD = $"/mobile/modules/myday/myday_cmd.jsp?cmd=group_out";

    /// <summary>
    /// Each callback fires only when its key (employees, types or modes) is in the parsed response.
    /// On a failed request or a null parse, no callback fires at all and only an error is logged,
    /// so callers should not wait on any of them.
    /// </summary>
    public static IEnumerator GroupCheckinInit(string jobUUID, Action<List<GroupCheckinEmploye>> _groupCheckinEmployeesList, Action<List<EmployeeType>> _typeList, Action<List<EmployeeMode>> _modeList)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(SysalinAPI.BaseUrl + groupCheckInInitURL + jobUUID))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"GroupCheckin INIT Error: {www.error}");
            }

            else
            {
                string resultString = (www.downloadHandler.text);
                JSONNode resultArr = JSON.Parse(resultString);
                if (resultArr != null)
                {
                    if (resultArr.HasKey("employees"))
                    {
                        var maps = resultArr["employees"].AsArray;
                        List<GroupCheckinEmploye> groupCheckinEmployeesList = new List<GroupCheckinEmploye>();
                        foreach (JSONNode groupCheckinEmploye in maps.Values)
                        {
                            var uuid = groupCheckinEmploye["value"];
                            var name = groupCheckinEmploye["label"];
                            bool team = false;
                            bool me = false;
                            bool isCheckedIn = false;
                            // An employee counts as on standby unless a checkin_type entry is
                            // present. If it is, they are marked checked in with a label such as
                            // "Checked in at X", where X is that entry's value.
                            string checkinType = "On Standby";
                            // Missing team or me flags default to false.
                            if (groupCheckinEmploye["team"] != null) team = groupCheckinEmploye["team"].AsBool;
                            else team = false;
                            if (groupCheckinEmploye["me"] != null) me = groupCheckinEmploye["me"].AsBool;
                            else me = false;
                            if (groupCheckinEmploye["checkin_type"] != null)
                            {
                                isCheckedIn = true;
                                checkinType = $"Checked in at { groupCheckinEmploye["checkin_type"].Value}";
                            }
                            else
                            {
                                isCheckedIn = false;
                                checkinType = "On Standby";
                            }

                            groupCheckinEmployeesList.Add(new GroupCheckinEmploye(uuid, name, team, me, isCheckedIn, checkinType));
                        }

                        // The list is delivered even when the employees array is empty, in which
                        // case the callback gets an empty list.
                        _groupCheckinEmployeesList?.Invoke(groupCheckinEmployeesList);
                    }
                    if (resultArr.HasKey("types"))
                    {
                        var types = resultArr["types"].AsArray;
                        List<EmployeeType> typeList = new List<EmployeeType>();
                        foreach (JSONNode type in types.Values)
                        {
                            typeList.Add(new EmployeeType(type["value"], type["label"]));
                        }
                        _typeList?.Invoke(typeList);
                    }
                    if (resultArr.HasKey("modes"))
                    {
                        var modes = resultArr["modes"].AsArray;
                        List<EmployeeMode> modeList = new List<EmployeeMode>();
                        foreach (JSONNode mode in modes.Values)
                        {
                            modeList.Add(new EmployeeMode(mode["value"], mode["label"]));
                        }
                        _modeList?.Invoke(modeList);
                    }
                }
                else
                {
                    Debug.LogError("Group Check-in Response doesn't contain expected data.");
                }
            }
        }
    }

    /// <summary>
    /// epochDate is sent unchanged as the time parameter, so the caller chooses its unit and clock.
    /// </summary>
    public static IEnumerator GroupCheckIn(string jobType, string jobUUID, long epochDate, List<string> userUUIDs, Action<bool> isSuccess)
    {
        // Each user is added as a repeated user parameter, so two users give
        // ...&time=T&user=a&user=b.
        string finalURL = $"{SysalinAPI.BaseUrl}{groupCheckInCMD}&jobType={jobType}&key={jobUUID}&time={epochDate}";
        foreach (string userUUID in userUUIDs)
        {
            finalURL += "&user=" + userUUID;
        }
        Debug.Log("URL: " + finalURL);
        using (UnityWebRequest www = UnityWebRequest.Get(finalURL))
        {
            yield return www.SendWebRequest();

            // Unlike GroupCheckinInit, isSuccess is invoked on every path, with false for a
            // transport error, a null parse or a missing status key.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"GroupCheckin Error: {www.error}");
                isSuccess?.Invoke(false);
            }

            else
            {
                string resultString = (www.downloadHandler.text);
                JSONNode resultArr = JSON.Parse(resultString);
                Debug.Log(resultString);
                if (resultArr != null)
                {
                    if (resultArr.HasKey("status"))
                    {
                        // The explicit cast reads the status node as a boolean, so the server's
                        // own flag decides success even when the HTTP request itself succeeded.
                        isSuccess?.Invoke((bool)resultArr["status"]);
                    }
                    else
                    {
                        isSuccess?.Invoke(false);
                    }
                }
                else
                {
                    Debug.LogError("Check-in Response doesn't contain expected data.");
                    isSuccess?.Invoke(false);
                }
            }
        }
    }

    public static IEnumerator GroupCheckOut(string jobType, string jobUUID, List<string> userUUIDs, Action<bool> isSuccess)
    {
        // Unlike GroupCheckIn, the time is taken when the URL is built, as the current UTC time in
        // Unix milliseconds, and is not supplied by the caller.
        string finalURL = $"{SysalinAPI.BaseUrl}{groupCheckOutCMD}&jobType={jobType}&key={jobUUID}&time={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
        foreach (string userUUID in userUUIDs)
        {
            finalURL += "&user=" + userUUID;
        }
        Debug.Log("URL: " + finalURL);
        using (UnityWebRequest www = UnityWebRequest.Get(finalURL))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Group CheckOut Error: {www.error}");
                isSuccess?.Invoke(false);
            }

            else
            {
                string resultString = (www.downloadHandler.text);
                JSONNode resultArr = JSON.Parse(resultString);
                Debug.Log(resultString);
                if (resultArr != null)
                {
                    if (resultArr.HasKey("status"))
                    {
                        isSuccess?.Invoke((bool)resultArr["status"]);
                    }
                    else
                    {
                        isSuccess?.Invoke(false);
                    }
                }
                else
                {
                    Debug.LogError("Group Check-Out Response doesn't contain expected data.");
                    isSuccess?.Invoke(false);
                }
            }
        }
    }
}
