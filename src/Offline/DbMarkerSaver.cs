/*
 * Keeps map markers keyed by UUID in memory and in markers.json under the persistent data folder.
 * Any UUID listed in ApiBuffer.MarkersToDelete is skipped both when loading and when saving.
 * LoadData is async void and sets IsInitialized when it finishes. UpdateMarkers merges new
 * markers, first trimming the store when it is over its limit, and marks it dirty. SaveData is a
 * Unity coroutine that writes the file only when the store is dirty, using FillJson to write each
 * marker under the field names the loader reads back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using API;
using Map;

namespace Offline
{
    public static class DbMarkerSaver
    {
        private static Dictionary<string, SysalinMarker> _markers = new();
        private static int _maxCount = 3000;
        private static bool _needSave;

        public static bool IsInitialized { get; private set; }

        private static string dataPath => Path.Combine(directoryPath, "markers.json");

        private static string directoryPath => Path.Combine(Application.persistentDataPath, "data");

        public static async void LoadData()
        {
            Debug.Log(dataPath);
            // The whole store is replaced before reading, so markers added before loading are
            // lost.
            _markers = new();
            
            if (File.Exists(dataPath))
            {
                try
                {
                    using var reader = new StreamReader(dataPath);
                    var json = JSON.Parse(await reader.ReadToEndAsync());

                    foreach (var pair in json)
                    {
                        var markerData = pair.Value;
                        // Entries are keyed by the uuid stored inside each record, not by the
                        // record's JSON key.
                        var markerUuid = markerData["uuid"].Value;

                        if (ApiBuffer.MarkersToDelete.Contains(markerUuid)) continue;
                        
                        var parsedData = SysalinMarker.ParsePinData(markerData, false);
                        // Add throws on a repeated uuid; the catch then ends loading and keeps the
                        // markers read up to that point.
                        _markers.Add(markerUuid, parsedData);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                
                // An existing file that yields no markers is deleted, so a broken or empty file is
                // not read again on the next load.
                if (_markers.Count == 0)
                {
                    ClearAll();
                }
            }
            
            IsInitialized = true;
        }
    
        public static IEnumerator SaveData()
        {
            // Writes only after UpdateMarkers has stored data since the last save.
            if (!_needSave) 
            {
        
                yield break;
            }

            _needSave = false;
            
            var json = new JSONObject();

            foreach (var markerData in _markers)
            {
                // Markers waiting for deletion stay in memory but are left out of the file.
                if (ApiBuffer.MarkersToDelete.Contains(markerData.Value.uuid)) continue;
                
                var id = markerData.Key.ToString();
                FillJson(json, id, markerData.Value);
            }

            // The JSON is built before a frame is yielded, so it reflects the store as it was when
            // this call started.
            yield return null;

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        
            using var writer = new StreamWriter(dataPath);
            var task = writer.WriteAsync(json.ToString());

            // The writer is disposed when the coroutine ends after this wait. A failed write is
            // not retried until UpdateMarkers marks the store dirty again.
            yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
        }

        /// <summary>
        /// Keys must match what SysalinMarker.ParsePinData reads back; the "appointmnet" spelling
        /// is part of the stored format. Numbers are written in Helper.UsCulture so the file does
        /// not depend on the device locale.
        /// </summary>
        public static void FillJson(JSONObject json, string id, SysalinMarker markerData)
        {
            json[id].Add("uuid", markerData.uuid);
            json[id].Add("lastname", markerData.lastname);
            json[id].Add("firstname", markerData.firstname);
            json[id].Add("county", markerData.county);
            json[id].Add("city", markerData.city);
            json[id].Add("state", markerData.state);
            json[id].Add("zip", markerData.zip);
            json[id].Add("address1", markerData.address1);
            json[id].Add("label", markerData.label);
            json[id].Add("status", markerData.code);
            json[id].Add("interest", markerData.interest);
            json[id].Add("status2", markerData.status2);
            json[id].Add("notes", markerData.notes);
            json[id].Add("phone", markerData.phone);
            json[id].Add("appointmnetDate", markerData.appointmnetDate);
            json[id].Add("appointmnetTime", markerData.appointmnetTime);
            json[id].Add("assignedUuid", markerData.assignedUuid);
            json[id].Add("cid", markerData.cid);
            json[id].Add("createTime", markerData.createTime.ToString(Helper.UsCulture));
            json[id].Add("apptTime", markerData.apptTime.ToString(Helper.UsCulture));
            json[id].Add("createUserUuid", markerData.createUserUuid);
            json[id].Add("latitude", markerData.latitude.ToString(Helper.UsCulture));
            json[id].Add("longitude", markerData.longitude.ToString(Helper.UsCulture));
            json[id].Add("userLatitude", markerData.userLatitude.ToString(Helper.UsCulture));
            json[id].Add("userLongitude", markerData.userLongitude.ToString(Helper.UsCulture));
            json[id].Add("gotAddress", markerData.gotAddress);
            
            foreach (var data in markerData.customData)
            {
                // customData entries are written as extra keys at the same level as the fixed
                // fields.
                json[id].Add(data.Key, data.Value);
            }
        }

        private static OnlineMapsVector2d Parse(string onlineMapsVector2d)
        {
            // Expects text wrapped in one character at each end: "(1.5, 2.5)" becomes "1.5, 2.5",
            // which is split on the comma and parsed as 1.5 and 2.5 in US culture.
            // NumberStyles.Float accepts the leading space.
            onlineMapsVector2d = onlineMapsVector2d[1..(onlineMapsVector2d.Length - 1)];
            var split = onlineMapsVector2d.Split(",");
            
            return new(double.Parse(split[0], NumberStyles.Float, Helper.UsCulture), double.Parse(split[1], NumberStyles.Float, Helper.UsCulture));
        }

        public static void RemoveMarker(string uuid)
        {
            // Removal changes memory only; it reaches the file with a later save after
            // UpdateMarkers.
            if (!_markers.ContainsKey(uuid)) return;

            _markers.Remove(uuid);
        }
    
        public static void UpdateMarkers(MapBounds bounds, Dictionary<string, SysalinMarker> newMarkers)
        {
            // Once the store is over _maxCount, markers inside bounds are removed first, then
            // max(newMarkers.Count, _maxCount / 5) more from the start of enumeration. With 3001
            // stored, 100 in bounds and 20 new, 100 and then 600 are removed, leaving 2301 before
            // the merge.
            if (_markers.Count > _maxCount)
            {
                RemoveMarkersInRange(bounds);
                
                var countToRemove = Mathf.Max(newMarkers.Count, _maxCount / 5);
                for (var i = 0; i < countToRemove; i++)
                {
                    if (_markers.Keys.Count == 0) break;
                    _markers.Remove(_markers.Keys.First()); // Удаляем самые старые записи.
                }
            }

            var def = _markers.Count;
            _needSave = _markers.Count != def;
            foreach (var markerPair in newMarkers)
            {
                _markers[markerPair.Key] = markerPair.Value;
            }
            // New and changed pins alike are written by the next save.
            _needSave = true;
        }

        private static void RemoveMarkersInRange(MapBounds bounds)
        {
            var markersToRemove = new List<string>();

            foreach (var markerPair in _markers)
            {
                // Markers for which ApiBuffer.HasCreateKey is true are never removed by this
                // trimming.
                if (ApiBuffer.HasCreateKey(markerPair.Key)) continue;
                
                // OnlineMapsVector2d takes longitude first, the same x/y order GetMarkersInBounds
                // passes to bounds.Contains.
                var latLong = new OnlineMapsVector2d(markerPair.Value.longitude, markerPair.Value.latitude);
                
                if (bounds.Contains(latLong))
                {
                    markersToRemove.Add(markerPair.Key);
                }
            }
            
            // Keys are removed after enumeration, because changing a Dictionary while enumerating
            // it throws.
            foreach (var markerKey in markersToRemove)
            {
                _markers.Remove(markerKey);
            }
        }

        public static List<SysalinMarker> GetAllMarkers()
        {
            // Returns a new list, which also includes markers pending deletion.
            return _markers.Values.ToList();
        }
        
        public static List<SysalinMarker> GetMarkersInBounds(MapBounds bounds)
        {
            var markers = new List<SysalinMarker>();

            if (_markers != null && _markers.Count > 0)
            {
                foreach (var markerData in _markers.Values)
                {
                    var latLong = new OnlineMapsVector2d(markerData.longitude, markerData.latitude);
                
                    // Pending deletions are filtered out at query time as well as at load and
                    // save.
                    if (bounds.Contains(latLong) && !ApiBuffer.MarkersToDelete.Contains(markerData.uuid))
                    {
                        markers.Add(markerData);
                    }
                }
            }
            
            return markers;
        }

        public static void ClearAll()
        {
            _markers?.Clear();
            // _needSave is not reset here, so a pending SaveData can recreate the file with
            // whatever the store holds at that point.
            if (File.Exists(dataPath))
            {
                File.Delete(dataPath);
            }
        }
    }
}
