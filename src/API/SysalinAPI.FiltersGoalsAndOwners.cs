using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DG.Tweening;
using Map;
using Newtonsoft.Json;
#if LF
using Lead.Management;
using Lookup;
#endif
using SimpleJSON;
using Sysalin;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Scripting;
using Utils;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Profiling;

namespace API
{
    public static partial class SysalinAPI
    {
        static IEnumerator GetFilters(bool forced = false)
        {
            if (CanSkipLogin && PlayerPrefs.HasKey("FilterApptTypes") && !forced)
            {
                var filterItems = JSON.Parse(PlayerPrefs.GetString("FilterApptTypes"));
                filterApptTypes.Clear();
                foreach (var nodeData in filterItems)
                {
                    filterApptTypes[nodeData.Key] = new List<string>();
                    foreach (var filters in nodeData.Value.AsArray)
                    {
                        filterApptTypes[nodeData.Key].Add(filters.Value.ToString().Replace("\"", ""));
                    }
                }
            }
            else
            {
                string apiUrl = $"{base_Url}/{filterApptTypesUrl}";
                using (UnityWebRequest www = UnityWebRequest.Get(apiUrl))
                {
                    yield return www.SendWebRequest();

                    if (www.responseCode != 200)
                    {
                        Debug.Log(www.error);
                    }
                    else if (www.downloadHandler != null)
                    {
                        var responseText = www.downloadHandler.text;
                        if (!www.downloadHandler.text.ToLower().Contains("error"))
                        {
                            SimpleJSON.JSONNode filterItems = JSON.Parse(responseText);
                            PlayerPrefs.SetString("FilterApptTypes", responseText);
                            filterApptTypes.Clear();
                            foreach (var nodeData in filterItems)
                            {
                                filterApptTypes[nodeData.Key] = new List<string>();
                                foreach (var filters in nodeData.Value.AsArray)
                                {
                                    filterApptTypes[nodeData.Key].Add(filters.Value.ToString().Replace("\"", ""));
                                }
                            }
                        }

                        LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                    }
                }
            }
        }

        static IEnumerator GetJobFilters(bool forced = false)
        {
            if (CanSkipLogin && PlayerPrefs.HasKey("FilterJobTypes") && !forced)
            {
                filterJobTypes.Clear();
                var filterItems = JSON.Parse(PlayerPrefs.GetString("FilterJobTypes"));
                foreach (var nodeData in filterItems)
                {
                    filterJobTypes[nodeData.Key] = new List<string>();
                    foreach (var filters in nodeData.Value.AsArray)
                    {
                        filterJobTypes[nodeData.Key].Add(filters.Value.ToString().Replace("\"", ""));
                    }
                }
            }
            else
            {
                string apiUrl = $"{base_Url}/{filterJobTypesUrl}";
                using (UnityWebRequest www = UnityWebRequest.Get(apiUrl))
                {
                    yield return www.SendWebRequest();

                    if (www.responseCode != 200)
                    {
                        Debug.Log(www.error);
                    }
                    else if (www.downloadHandler != null)
                    {
                        var responseText = www.downloadHandler.text;
                        if (!www.downloadHandler.text.ToLower().Contains("error"))
                        {
                            SimpleJSON.JSONNode filterItems = JSON.Parse(responseText);
                            PlayerPrefs.SetString("FilterJobTypes", responseText);
                            filterJobTypes.Clear();
                            foreach (var nodeData in filterItems)
                            {
                                filterJobTypes[nodeData.Key] = new List<string>();
                                foreach (var filters in nodeData.Value.AsArray)
                                {
                                    filterJobTypes[nodeData.Key].Add(filters.Value.ToString().Replace("\"", ""));
                                }
                            }
                        }

                        LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                    }
                }
            }
        }

        public static IEnumerator GetFrameworkBoard(string frameworkBoard)
        {
            string apiUrl = base_Url + "/" + frameworkBoard;
            using (UnityWebRequest www = UnityWebRequest.Get(apiUrl))
            {
                yield return www.SendWebRequest();

                if (www.responseCode != 200)
                {
                    Debug.Log(www.error);
                }
                else if (www.downloadHandler != null)
                {
                    var responseText = www.downloadHandler.text;
                    Debug.Log(www.downloadHandler.text);
                    boardFrameworkData = JSON.Parse(responseText);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }

        public static IEnumerator GetGoals(bool forced = false)
        {
            if (CanSkipLogin && PlayerPrefs.HasKey("Goals") && !forced)
            {
                SysalinAPI.metrics = JSON.Parse(PlayerPrefs.GetString("Goals"));
            }
            else
            {
                var apiUrl = SysalinAPI.base_Url + "/" + SysalinAPI.goalsUrl + "&uuid=" + SysalinAPI.DefaultUser.uuid +
                             "&role=canvasser";
                using (UnityWebRequest www = UnityWebRequest.Get(apiUrl))
                {
                    yield return www.SendWebRequest();

                    if (www.responseCode != 200)
                    {
                        Debug.Log(apiUrl);
                        Debug.Log(www.error);
                    }
                    else if (www.downloadHandler != null)
                    {
                        var responseText = www.downloadHandler.text;
                        if (!www.downloadHandler.text.ToLower().Contains("error"))
                        {
                            PlayerPrefs.SetString("Goals", responseText);
                            SysalinAPI.metrics = JSON.Parse(responseText);
                        }

                        LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                    }
                }
            }
        }

        public static IEnumerator GetHomeOwners(string state, Vector2 sw, Vector2 ne)
        {
            // Prepare request
            homeOwners.Clear();
            var apiUrl =
                $"{HomeownerServerURL }/get_homeowners?state={state}&min_lat={sw.y.ToString(Helper.UsCulture)}&min_lon={sw.x.ToString(Helper.UsCulture)}&max_lat={ne.y.ToString(Helper.UsCulture)}&max_lon={ne.x.ToString(Helper.UsCulture)}";
            if (ShowPermitData)
            {
                apiUrl += $"&get_permit={ShowPermitData}";
            }

            using (var www = UnityWebRequest.Get(apiUrl))
            {
                yield return www.SendWebRequest();

                if (www.responseCode != 200 || www.downloadHandler == null ||
                    string.IsNullOrWhiteSpace(www.downloadHandler.text))
                {
                    yield break;
                }

                var responseText = www.downloadHandler.text;
                var bodies = JSON.Parse(responseText);
                if (bodies == null || !bodies.IsArray || bodies.AsArray.Count == 0)
                {
                    yield break;
                }

                var rawHOs = new List<SysalinHomeOwners>();
                var rawNodes = new Dictionary<SysalinHomeOwners, SimpleJSON.JSONNode>();
                var counter = 0;
                foreach (var node in bodies.AsArray.Values)
                {
                    if (string.IsNullOrWhiteSpace(node.ToString()) || !node.HasKey("UUID") ||
                        string.IsNullOrWhiteSpace(node["UUID"].Value) || node["ADDRESS"].Value == "null")
                    {
                        continue;
                    }

                    var homeOwner = new SysalinHomeOwners(node)
                    {
                        latitude = node.HasKey("LATITUDE")
                            ? double.Parse(node["LATITUDE"].Value, NumberStyles.Any,
                                Helper.UsCulture)
                            : 0,
                        longitude = node.HasKey("LONGITUDE")
                            ? double.Parse(node["LONGITUDE"].Value, NumberStyles.Any,
                                Helper.UsCulture)
                            : 0,
                        coordinatesKey =
                            $"{node["ADDRESS"].Value.Replace(" ", "").ToLower()}_{node["STATE"].Value.Replace(" ", "").ToLower()}"
                    };

                    rawHOs.Add(homeOwner);
                    rawNodes[homeOwner] = node;
                    counter += 1;
                    if (counter % 30 != 0) continue;
                    yield return null;
                }

                var grouped = rawHOs.GroupBy(o => o.coordinatesKey)
                    .ToDictionary(g => g.Key, g => g.ToList());
                Dictionary<string, List<SysalinHomeOwners>> syntheticOwnerGroups = new();
                foreach (var entry in grouped)
                {
                    var group = entry.Value;
                    if (group.Any(o => o.isTheOwner ||
                                      o.isABuisness)) continue;
                    if (group.Count <= 1) continue;
                    var source = group.FirstOrDefault();
                    if (source == null || string.IsNullOrEmpty(source.fullName))
                    {
                        continue;
                    }

                    var nameParts = source.fullName.Split(' ');
                    var syntheticOwner = new SysalinHomeOwners(rawNodes[source]);
                    syntheticOwner.latitude = source.latitude;
                    syntheticOwner.longitude = source.longitude;
                    syntheticOwner.coordinatesKey = source.coordinatesKey;
                    syntheticOwner.first = string.Join(" ", nameParts.Take(nameParts.Length - 1).ToArray());
                    syntheticOwner.last = nameParts.Last();
                    syntheticOwner.isTheOwner = true;
                    syntheticOwner.hasConsumerData = false;
                    syntheticOwner.hasPropertyData = true;
                    syntheticOwner.isABuisness = false;
                    syntheticOwner.uuid = source.fullName + source.zip;
                    syntheticOwner.soldDateR = source.soldDateR;
                    if (!syntheticOwnerGroups.ContainsKey(syntheticOwner.coordinatesKey))
                    {
                        syntheticOwnerGroups[syntheticOwner.coordinatesKey] = new();
                    }

                    syntheticOwnerGroups[syntheticOwner.coordinatesKey].Add(syntheticOwner);
                }

                homeOwners = new();
                foreach (var entry in grouped)
                {
                    var mergedGroup = new List<SysalinHomeOwners>();
                    if (syntheticOwnerGroups.TryGetValue(entry.Key, out var synthOwners))
                    {
                        mergedGroup.AddRange(synthOwners!);
                    }

                    mergedGroup.AddRange(entry.Value);
                    mergedGroup.Sort((o1, o2) =>
                    {
                        var ownerComparison = o2.isTheOwner.CompareTo(o1.isTheOwner);
                        if (ownerComparison != 0) return ownerComparison;
                        var ageA = o1.age > 0 ? o1.age : int.MinValue;
                        var ageB = o2.age > 0 ? o2.age : int.MinValue;
                        return ageB.CompareTo(ageA);
                    });
                    homeOwners[entry.Key] = mergedGroup;
                }

                counter = 0;
                var snapshot = new Dictionary<string, List<SysalinHomeOwners>>(homeOwners);
                foreach (var list in snapshot.Values)
                {
                    Vector2 position = new(
                        (float)list.FirstOrDefault().latitude,
                        (float)list.FirstOrDefault().longitude
                    );
                    Owners.GridHomeOwnerLoader.Instance.Grid.InsertElement(position, list,
                        list.FirstOrDefault().coordinatesKey);
                    counter += 1;
                    if (counter % 30 != 0) continue;
                    yield return null;
                }
            }
        }
        
        public static IEnumerator GetListOfNotes(string uuid)
        {
            // Prepare request
            listOfNotes.Clear();

            yield return CheckServerConnection();
            if (!HasNetworkConnection)
            {
                foreach (var note in ApiBuffer.NotesToCreate)
                {
                    if (note.parentUuid != uuid) continue;
                    listOfNotes.Add(note);
                }

                yield break;
            }

            var apiUrl = base_Url + "/" + notesList + "&parentId=" + uuid;
            using (var www = UnityWebRequest.Get(apiUrl))
            {
                yield return www.SendWebRequest();

                if (www.result is not UnityWebRequest.Result.Success)
                {
                    Debug.Log(www.error);
                }
                else if (www.downloadHandler != null)
                {
                    var responseText = www.downloadHandler.text;
                    var node = JSON.Parse(responseText);
                    foreach (var data in node["items"].AsArray)
                    {
                        var noteData = JsonUtility.FromJson<NoteData>(data.Value.ToString());
                        noteData.title = noteData.title.Replace("<br/>", "\n");
                        noteData.subtitle = noteData.subtitle.Replace("<br/>", "\n");
                        DateTime.TryParse((string)data.Value["date"], Helper.UsCulture,
                            System.Globalization.DateTimeStyles.None, out var parsedDate);
                        noteData.date = parsedDate;
                        listOfNotes.Add(noteData);
                    }

                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
    }
}
