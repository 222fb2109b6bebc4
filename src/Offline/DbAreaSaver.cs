/*
 * Keeps an in-memory cache of areas keyed by uuid and mirrors it to a JSON file in the app's
 * persistent data folder. LoadData rebuilds the dictionary from that file and then sets
 * IsInitialized. UpdateAreas merges fresh areas, evicts entries once the cache is over its limit,
 * and flags the cache as needing a save. The SaveData coroutine writes the dictionary back only
 * while that flag is set. The query methods read the same static dictionary, and ClearAll empties
 * it and deletes the file.
 */
using API;
using System.Collections;
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils;
using Map;
using System;
using System.Threading.Tasks;

namespace Offline
{
    public class DbAreaSaver
    {
        /// <summary>
        /// Becomes true when LoadData finishes, whether or not a file existed and whether or not
        /// parsing failed.
        /// </summary>
        public static bool IsInitialized { get; private set; } = false;

        private static string dataPath => Path.Combine(directoryPath, "areas.json");
        private static string directoryPath => Path.Combine(Application.persistentDataPath, "data");

        private static Dictionary<string, SysalinArea> _areas = new Dictionary<string, SysalinArea>();

        /// <summary>
        /// Size above which UpdateAreas starts evicting entries before it merges new ones.
        /// </summary>
        private static int _maxCount = 1000;
        /// <summary>
        /// Dirty flag: UpdateAreas sets it and SaveData clears it when a write starts, so a save
        /// with nothing new does no file work.
        /// </summary>
        private static bool _needSave = false;

        public static async void LoadData()
        {
            // The dictionary is replaced rather than cleared, so a reload starts empty. Areas
            // parsed before an exception stay in the new dictionary.
            _areas = new Dictionary<string, SysalinArea>();
            if (File.Exists(dataPath))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(dataPath))
                    {
                        string data = await reader.ReadToEndAsync();
                        JSONNode json = JSON.Parse(data);
                        // Each top-level key is one area, but the area's own uuid field, not that
                        // key, becomes the dictionary key.
                        foreach (KeyValuePair<string, JSONNode> item in json)
                        {
                            JSONNode node = item.Value;
                            SysalinArea area = new SysalinArea()
                            {
                                uuid = node["uuid"],
                                label = node["label"],
                                descript = node["descript"],
                                createUserUuid = node["createUserUuid"],
                                teamUuid = node["teamUuid"],

                            };

                            if (node.HasKey("assignedUserUuids") && node["assignedUserUuids"].Count > 0)
                            {
                                foreach (var id in node["assignedUserUuids"].Values)
                                {
                                    area.assignedUserUuids.Add(id);
                                }
                            }
                            
                            ColorUtility.TryParseHtmlString((string)node["color"],  out area.color);
                            // A failed parse leaves a default value, DateTime.MinValue for the
                            // time and 0 for the coordinates, so a malformed entry still loads.
                            DateTime.TryParse(node["createTime"], Helper.UsCulture, System.Globalization.DateTimeStyles.None, out area.createTime);
                            double.TryParse(node["latitude"], System.Globalization.NumberStyles.Any, Helper.UsCulture, out area.latitude);
                            double.TryParse(node["latitude2"], System.Globalization.NumberStyles.Any, Helper.UsCulture, out area.latitude2);
                            double.TryParse(node["longitude"], System.Globalization.NumberStyles.Any, Helper.UsCulture, out area.longitude);
                            double.TryParse(node["longitude2"], System.Globalization.NumberStyles.Any, Helper.UsCulture, out area.longitude2);

                            if (node.HasKey("pins") && node["pins"].Count > 0)
                            {
                                List<SysalinAreaPin> pins = new List<SysalinAreaPin>();
                                // Pins are read from the values of the pins object, so the
                                // pin-uuid keys that SaveData writes are ignored here.
                                foreach (var pinNode in node["pins"].Values)
                                {
                                    SysalinAreaPin pin = new SysalinAreaPin()
                                    {
                                        uuid = pinNode["uuid"],
                                        parentUuid = pinNode["parentUuid"]
                                    };
                                    double.TryParse(pinNode["latitude"], System.Globalization.NumberStyles.Any, Helper.UsCulture, out pin.latitude);
                                    double.TryParse(pinNode["longitude"], System.Globalization.NumberStyles.Any, Helper.UsCulture, out pin.longitude);
                                    int.TryParse(pinNode["orderNo"], System.Globalization.NumberStyles.Any, Helper.UsCulture, out pin.orderNo);

                                    pins.Add(pin);
                                }

                                area.pins = pins;
                            }
                            // Add throws on a repeated uuid. The catch below logs the exception,
                            // and the entries after it are not read.
                            _areas.Add(area.uuid, area);
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log(ex);
                }


                // An empty result deletes the file through ClearAll. This happens for an empty
                // file and for a failure on the first entry.
                if (_areas.Count == 0)
                {
                    ClearAll();
                }
            }
            IsInitialized = true;
        }

        public static IEnumerator SaveData()
        {
            // Returns without touching the file when nothing has been flagged since the last save.
            if (!_needSave)
                yield break;

            // The flag is cleared before the JSON is built. An UpdateAreas call during the frame
            // yield below therefore flags the cache again for the next save.
            _needSave = false;

            JSONObject json = new JSONObject();
            foreach (KeyValuePair<string, SysalinArea> item in _areas)
            {
                string key = item.Key.ToString();
                SysalinArea instance = item.Value;
                // Areas without a pin list are left out of the file, so they are gone after the
                // next load.
                if (instance.pins != null)
                {
                    // Indexing a missing key in SimpleJSON and then adding to it creates the
                    // nested object for this area.
                    json[key].Add("uuid", instance.uuid);

                    json[key].Add("label", instance.label);
                    json[key].Add("descript", instance.descript);
                    json[key].Add("color", ColorUtility.ToHtmlStringRGB(instance.color));

                    json[key].Add("createTime", instance.createTime.ToString(Helper.UsCulture));
                    json[key].Add("createUserUuid", instance.createUserUuid);
                    json[key].Add("teamUuid", instance.teamUuid);

                    json[key].Add("latitude", instance.latitude.ToString(Helper.UsCulture));
                    json[key].Add("latitude2", instance.latitude2.ToString(Helper.UsCulture));
                    json[key].Add("longitude", instance.longitude.ToString(Helper.UsCulture));
                    json[key].Add("longitude2", instance.longitude2.ToString(Helper.UsCulture));
                    for (int i = 0; i < instance.assignedUserUuids.Count; i++)
                    {
                        json[key]["assignedUserUuids"][i] = instance.assignedUserUuids[i];
                    }

                    for (int i = 0; i < instance.pins.Count; i++)
                    {
                        
                        var pin = instance.pins[i];
                        // Pins are keyed by their uuid, so two pins with the same uuid collapse
                        // into one entry.
                        json[key]["pins"][pin.uuid].Add("uuid", pin.uuid);
                        json[key]["pins"][pin.uuid].Add("parentUuid", pin.parentUuid);
                        json[key]["pins"][pin.uuid].Add("latitude", pin.latitude.ToString(Helper.UsCulture));
                        json[key]["pins"][pin.uuid].Add("longitude", pin.longitude.ToString(Helper.UsCulture));
                        json[key]["pins"][pin.uuid].Add("orderNo", pin.orderNo.ToString(Helper.UsCulture));
                    }
                }
            }

            // Yields one frame between building the JSON and writing to disk.
            yield return null;

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            using (StreamWriter writer = new StreamWriter(dataPath))
            {
                // The WaitUntil keeps the using block, and so the writer, open until the async
                // write ends, whether it succeeds, faults or is cancelled.
                Task task = writer.WriteAsync(json.ToString());

                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted || task.IsCanceled);
            }
        }

        public static void UpdateAreas(Dictionary<string, SysalinArea> newAreas)
        {
            // Eviction runs before the merge, and only when the cache is already over the limit.
            // Example: 1001 cached and 50 new gives max(50, 200) = 200 removals, leaving 801
            // before the 50 are added.
            if (_areas.Count > _maxCount)
            {
                int removeCount = Mathf.Max(newAreas.Count, _maxCount / 5);
                for (int i = 0; i < removeCount; i++)
                {
                    if (_areas.Keys.Count == 0)
                        break;
                    // Removes whichever key the dictionary enumerates first. The loop stops early
                    // if the cache becomes empty.
                    _areas.Remove(_areas.Keys.First());
                }
            }
            int count = _areas.Count;
            _needSave = _areas.Count != count;
            foreach (KeyValuePair<string, SysalinArea> area in newAreas)
            {


                // Indexer assignment overwrites an area that has the same key instead of throwing.
                _areas[area.Key] = area.Value;
            }
            // New and changed areas alike are written by the next save.
            _needSave = true;

        }

        /// <summary>
        /// Drops every area that has at least one pin inside the bounds. Areas with no pin list are
        /// kept.
        /// </summary>
        private static void RemoveAreasInRange(MapBounds bounds)
        {
            // Keys are gathered first because removing from a dictionary while enumerating it
            // throws.
            List<string> keysToRemove = new List<string>();

            foreach (KeyValuePair<string, SysalinArea> area in _areas)
            {
                if (area.Value.pins != null)
                {
                    foreach (var point in area.Value.pins)
                    {

                        if (bounds.Contains(point.coords))
                        {
                            keysToRemove.Add(area.Key);
                            break;
                        }
                    }
                }
            }

            foreach (var key in keysToRemove)
            {
                _areas.Remove(key);
            }
        }

        public static List<SysalinArea> GetAllAreas() => _areas.Values.ToList();
        /// <summary>
        /// Returns a new list, which is empty when the cache is empty. An area is included if any
        /// of the three intersection checks succeeds, and each check runs only after the previous
        /// one failed.
        /// </summary>
        public static List<SysalinArea> GetAreasInBounds(MapBounds bounds)
        {
            List<SysalinArea> areas = new List<SysalinArea>();

            if (_areas == null || _areas.Count <= 0)
                return areas;

            foreach (var area in _areas.Values)
            {
                bool isCorrectArea = bounds.Intersects(area.Bounds);
                if (!isCorrectArea)
                {
                    isCorrectArea |= area.Intersects(bounds);
                }
                if (!isCorrectArea)
                {
                    isCorrectArea |= area.Bounds.Intersects(bounds);
                }

                if (isCorrectArea)
                {
                    areas.Add(area);
                }
            }
            return areas;


        }

        /// <summary>
        /// Unknown uuids are ignored. The removal does not set the save flag, so the file only
        /// changes at a later flagged save.
        /// </summary>
        public static void RemoveArea(string uuid)
        {
            if (!_areas.ContainsKey(uuid))
                return;

            _areas.Remove(uuid);
        }

        /// <summary>
        /// Empties the in-memory cache and deletes the file, but leaves the save flag as it was.
        /// </summary>
        public static void ClearAll()
        {
            if (_areas != null)
                _areas.Clear();

            if (File.Exists(dataPath)) 
                File.Delete(dataPath);
        }
    }
}
