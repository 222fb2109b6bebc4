/*
 * Keeps a list of canvassing counters, each counting the pins whose type codes it supports. At
 * startup it restores them from PlayerPrefs, extends them from the API's pin types, and raises
 * them to today's server statistics. When a pin is created, or saved long enough after its
 * creation, every matching stat is incremented and the pin's uuid is recorded. The list is then
 * written back to PlayerPrefs and OnStatsUpdated fires. At shift end, markers and areas are saved
 * and a summary is posted to the statistics API.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using Markers;
using Newtonsoft.Json;
using Offline;
using SimpleJSON;
using UnityEngine;
using Utils;
using Widgets;

namespace Core
{
    [System.Serializable]
    public sealed class CanvassingStat
    {
        public string statId;
        public string label;
        public float value;
        public string[] excludePinTypes;
        public string[] supportedPinTypes;
        public List<string> pinIds = new List<string>();
        public Func<SysalinMarker, bool> additionalCheck = null;

        /// <summary>
        /// Exclusions win over support. With a null supported list, a pin passes only when an
        /// exclude list exists and did not match, so a stat with neither list matches nothing. For
        /// example, exclude ["x"] with supported null accepts a pin of code "y". When
        /// additionalCheck is set, it must pass as well.
        /// </summary>
        public bool HasPinType(SysalinMarker pin)
        {
            if (excludePinTypes != null)
                if (excludePinTypes.Any(p => p.AreEqualStrings(pin.pinType.code)))
                    return false;
            if (supportedPinTypes == null)
                return excludePinTypes != null;
            if (additionalCheck != null) 
                return additionalCheck.Invoke(pin) && supportedPinTypes.Any(p => p.AreEqualStrings(pin.pinType.code));
            return supportedPinTypes.Any(p => p.AreEqualStrings(pin.pinType.code));
        }
        
        /// <summary>
        /// Follows the same rules as HasPinType, except that supported codes are compared with the
        /// pin's status2 rather than its type code. Exclusions are still compared with
        /// pinType.code.
        /// </summary>
        public bool HasSubPinType(SysalinMarker pin)
        {
            if (excludePinTypes != null)
                if (excludePinTypes.Any(p => p.AreEqualStrings(pin.pinType.code)))
                    return false;
            if (supportedPinTypes == null)
                return excludePinTypes != null;
            
            if (additionalCheck != null)
                return additionalCheck.Invoke(pin) && supportedPinTypes.Any(p => p.AreEqualStrings(pin.status2));

            return supportedPinTypes.Any(p => p.AreEqualStrings(pin.status2));
        }

        public bool IsEqual(string otherStatId)
        {
            return statId.AreEqualStrings(otherStatId);
        }
    }
    
    public class StatManager : MonoBehaviour, IExitable
    {
        public static StatManager Instance { get; private set; }
        public static event Action OnStatsUpdated;
        
        [SerializeField] private LocationController _locationController;
        [SerializeField] private List<CanvassingStat> stats;

        public static bool IsInitialized;
        
        private void Awake()
        {
            if (Instance)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }
        /// <summary>
        /// ReadStats runs only after two frames, and the pin events are subscribed only after it.
        /// Pins created before that point are not counted. Until IsInitialized is set at the end,
        /// SaveStats writes nothing.
        /// </summary>
        private IEnumerator Start()
        {
            IsInitialized = false;
            
            ShiftControls.onShiftEnded.AddListener(SendStats);
            
            yield return null;
            yield return null;
            ReadStats();
            yield return null;
            
            MarkerPlacer.OnPinCreated += OnPinCreated;
            MarkerData.OnMarkerSave += OnPinUpdatedSave;

            yield return new WaitUntil(() => SysalinAPI.IsReady);
                
            var knockPins = new List<string>();
            var optyPins = new List<string>();

            // Each top-level pin type and each of its sub types feeds the knock and opportunity
            // code lists and gets stats of its own through SetStats.
            foreach (var pin in SysalinAPI.pinTypes)
            {
                if (pin.knock)
                    knockPins.Add(pin.code);
                if (pin.openFlag)
                    optyPins.Add(pin.code);
                SetStats(pin);
                if (pin.pins != null)
                {
                    foreach (var subPin in pin.pins)
                    {
                        if (subPin.knock)
                            knockPins.Add(subPin.code);
                        if (subPin.openFlag)
                            optyPins.Add(subPin.code);
                        SetStats(subPin);
                    }
                }
            }
            // When no type is flagged as a knock, every top-level code counts as one; sub type
            // codes are not included.
            if (knockPins.Count == 0)
                knockPins = SysalinAPI.pinTypes.Select(c => c.code).ToList();
            
            // The placeholder entries "opportunity_only" and "all" are swapped for the code lists
            // gathered above. For example, a stat configured with ["all"] ends up supporting every
            // knock code.
            foreach (var stat in stats)
            {
                if (stat.supportedPinTypes.Contains("opportunity_only"))
                    stat.supportedPinTypes = optyPins.ToArray();
                else if (stat.supportedPinTypes.Contains("all"))
                    stat.supportedPinTypes = knockPins.ToArray();
            }
                
            yield return null;
            OnStatsUpdated?.Invoke();
            
            // Waits a random delay of zero to one second before requesting today's statistics.
            yield return new WaitForSeconds(UnityEngine.Random.value);

            yield return SysalinStatisticsAPI.GetStatistics("today", "", "");
            
            if (SysalinStatisticsAPI.StatisticsData.IsNull())
                yield break;
            
            // Server values can only raise local ones. For example, local Sales 2 and server 3
            // gives 3, while local 4 and server 3 keeps 4. Time in field is treated the same way.
            if (SysalinStatisticsAPI.StatisticsData.Time > TimeController.Instance.TimeInField)
                TimeController.Instance.SetTimeInField(SysalinStatisticsAPI.StatisticsData.Time);
            
            if (GetStatVal("Appointments") < SysalinStatisticsAPI.StatisticsData.Appointments)
                TrySetStat("Appointments", SysalinStatisticsAPI.StatisticsData.Appointments);
            if (GetStatVal("Sales") < SysalinStatisticsAPI.StatisticsData.Sales)
                TrySetStat("Sales", SysalinStatisticsAPI.StatisticsData.Sales);
            if (GetStatVal("Sits") < SysalinStatisticsAPI.StatisticsData.Sits)
                TrySetStat("Sits", SysalinStatisticsAPI.StatisticsData.Sits);
            if (GetStatVal("DoorsKnocked") < SysalinStatisticsAPI.StatisticsData.Knocked)
                TrySetStat("DoorsKnocked", SysalinStatisticsAPI.StatisticsData.Knocked);
            if (GetStatVal("Decision Maker") < SysalinStatisticsAPI.StatisticsData.Decision)
                TrySetStat("Decision Maker", SysalinStatisticsAPI.StatisticsData.Decision);
            if (GetStatVal("Looping") < SysalinStatisticsAPI.StatisticsData.Looping)
                TrySetStat("Looping", SysalinStatisticsAPI.StatisticsData.Looping);
            if (GetStatVal("DQ") < SysalinStatisticsAPI.StatisticsData.Dq)
                TrySetStat("DQ", SysalinStatisticsAPI.StatisticsData.Dq);
            
            // From here on, the appointments stat also requires ApptCheck to pass for a pin to
            // count.
            GetStatRaw("Appointments").additionalCheck = ApptCheck;
            
            OnStatsUpdated?.Invoke();
            // Set last, so no stat save happens before the server sync and the placeholder
            // replacement are done.
            IsInitialized = true;
        }

        /// <summary>
        /// Detaches from the static events, so the destroyed instance is no longer called.
        /// </summary>
        private void OnDestroy()
        {
            MarkerPlacer.OnPinCreated -= OnPinCreated;
            MarkerData.OnMarkerSave -= OnPinUpdatedSave;
            ShiftControls.onShiftEnded.RemoveListener(SendStats);
        }

        /// <summary>
        /// A pin counts only within 3 seconds of its createTime. Saves reaching OnPinUpdated come
        /// at least CanvasVisitTime minutes after creation, so they fail this check unless that
        /// time is under 3 seconds.
        /// </summary>
        private bool ApptCheck(SysalinMarker marker)
        {
            return (DateTime.Now - marker.createTime).TotalSeconds < 3
                && ApptCheckNoCreateDate(marker);
        }

        /// <summary>
        /// Requiring a year after 1980 rejects an unset appointment time, since a default DateTime
        /// has year 1.
        /// </summary>
        public bool ApptCheckNoCreateDate(SysalinMarker marker)
        {
            return !string.IsNullOrWhiteSpace(marker.firstname) 
                && !string.IsNullOrWhiteSpace(marker.lastname)
                && marker.apptTime.Year > 1980;
        }

        /// <summary>
        /// Ensures a stat exists for the pin code and another for its type group. For example, code
        /// "A" with type "T" adds stat "A" supporting ["A"]. Stat "T" gets "A" appended, or is
        /// created supporting ["A"] if it does not exist.
        /// </summary>
        private void SetStats(SysalinPinType sysalinPinType)
        {
            if(!stats.Any(s => s.IsEqual(sysalinPinType.code)))
                stats.Add(new CanvassingStat()
                {
                    label = sysalinPinType.label,
                    statId = sysalinPinType.code,
                    supportedPinTypes = new string[] { sysalinPinType.code }
                });

            if (stats.Any(s => s.IsEqual(sysalinPinType.type)))
            {
                var type = stats.First(s => s.IsEqual(sysalinPinType.type)); 
                if (!type.supportedPinTypes.Contains(sysalinPinType.code))
                    type.supportedPinTypes = type.supportedPinTypes.Append(sysalinPinType.code).ToArray();
            }
            else
            {
                stats.Add(new CanvassingStat()
                {
                    label = sysalinPinType.type,
                    statId = sysalinPinType.type,
                    supportedPinTypes = new string[] { sysalinPinType.code }
                });
            }
        }

        /// <summary>
        /// Saves made less than CanvasVisitTime minutes after creation are ignored. For example,
        /// with a value of 5, a save at 2 minutes is skipped and one at 6 minutes counts. Creation
        /// itself is counted through OnPinCreated.
        /// </summary>
        private void OnPinUpdatedSave(SysalinMarker obj)
        {
            if (obj == null)
                return;
            if (string.IsNullOrWhiteSpace(obj.uuid))
                return;
            if ((DateTime.Now - obj.createTime).TotalSeconds < SysalinAPI.CanvasVisitTime * 60f)
                return;
            
            OnPinUpdated(obj);
        }
        
        /// <summary>
        /// Shared by pin creation and qualifying saves. It increments every matching stat, so one
        /// pin can raise several stats, such as its code stat and its type-group stat.
        /// </summary>
        private void OnPinUpdated(SysalinMarker obj)
        {
            if (obj == null)
                return;
            if (string.IsNullOrWhiteSpace(obj.uuid))
                return;

            // A pin with a non-blank status2 is matched only by sub type, never by its main type
            // code.
            bool isSub = !string.IsNullOrWhiteSpace(obj.status2);
            
            foreach (var stat in stats)
            {
                if (isSub)
                {
                    if (stat.HasSubPinType(obj))
                    {
                        stat.value++;
                        // The uuid is appended without checking for an existing entry, so pinIds
                        // can hold the same pin more than once.
                        stat.pinIds.Add(obj.uuid);
                    }
                }
                else
                {
                    if (stat.HasPinType(obj))
                    {
                        stat.value++;
                        stat.pinIds.Add(obj.uuid);
                    }
                }
            }
            
            SaveStats();
            OnStatsUpdated?.Invoke();
        }

        /// <summary>
        /// The upload coroutine is only started. Playback is switched straight away, without
        /// waiting for the upload to finish.
        /// </summary>
        private void SendStats()
        {
            StartCoroutine(SaveStatsData());
            
            TimeController.Instance.SwitchPlayback(true);
        }

        /// <summary>
        /// Stats whose id contains "goal", in any letter case, keep their value. The pinIds lists
        /// are not cleared.
        /// </summary>
        public void ResetStats()
        {
            foreach (var t in stats)
            {
                if (!t.statId.Contains("goal", StringComparison.InvariantCultureIgnoreCase))
                    t.value = 0;
            }
            SaveStats();
            OnStatsUpdated?.Invoke();
        }

        /// <summary>
        /// Sets the first stat with this id and returns false, without adding anything, when no
        /// such stat exists.
        /// </summary>
        public bool TrySetStat(string statId, float value)
        {
            if (stats.Any(s => s.IsEqual(statId)))
            {
                stats.First(s => s.IsEqual(statId)).value = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false and leaves an existing stat untouched when the id is taken. Null lists
        /// become empty arrays, so with the defaults the new stat matches no pin.
        /// </summary>
        public bool AddStat(string statId, string label, float value, string[] excludePinTypes = null, string[] supportedPinTypes = null)
        {
            if (stats.Any(s => s.IsEqual(statId)))
                return false;
            
            stats.Add(new CanvassingStat()
                {
                    statId = statId,
                    label = label,
                    value = value,
                    excludePinTypes = excludePinTypes ?? Array.Empty<string>(),
                    supportedPinTypes = supportedPinTypes ?? Array.Empty<string>(),
                });
            return true;
        }


        /// <summary>
        /// Restores the JSON written by SaveStats. Non-goal values are zeroed when TimeController
        /// reports a new day, while goal values carry over.
        /// </summary>
        private void ReadStats()
        {
            var data = PlayerPrefs.GetString("statsData");
            if (string.IsNullOrEmpty(data))
                return;

            var jsonData = JSON.Parse(data);
                
            var enumerator = jsonData["stats"].GetEnumerator();
            while (enumerator.MoveNext())
            {
                var statJson = enumerator.Current;

                // For a stat already present, only the value is taken from storage; its stored
                // pin-type lists and pinIds are ignored.
                if (stats.Any(s => s.IsEqual(statJson.Key)))
                {
                    var stat = stats.First(s => s.IsEqual(statJson.Key));
                    if (!statJson.Key.ToLower().Contains("goal") && TimeController.Instance.IsNotSameDay)
                        stat.value = 0;
                    else
                        stat.value = statJson.Value["value"];
                }
                else
                {
                    // A stat known only from storage is rebuilt with its label, value, pin-type
                    // lists and pinIds.
                    var stat = new CanvassingStat();
                    stat.statId = statJson.Key;
                    stat.label = statJson.Value["label"];
                    
                    if (!stat.statId.ToLower().Contains("goal") && TimeController.Instance.IsNotSameDay)
                        stat.value = 0;
                    else
                        stat.value = statJson.Value["value"];

                    if (statJson.Value.HasKey("supportedPinTypes"))
                    {
                        List<string> supportedPinTypes = new List<string>();
                        foreach (var t in statJson.Value["supportedPinTypes"].Children) supportedPinTypes.Add(t.Value);
                        stat.supportedPinTypes = supportedPinTypes.ToArray();
                    }
                    if (statJson.Value.HasKey("excludePinTypes"))
                    {
                        List<string> excludePinTypes = new List<string>();
                        foreach (var t in statJson.Value["excludePinTypes"].Children) excludePinTypes.Add(t.Value);
                        stat.excludePinTypes = excludePinTypes.ToArray();
                    }
                    if (statJson.Value.HasKey("pinIds"))
                    {
                        List<string> pinIds = new List<string>();
                        foreach (var t in statJson.Value["pinIds"].Children) pinIds.Add(t.Value);
                        stat.pinIds = pinIds;
                    }
                    
                    stats.Add(stat);
                }
            }
        }

        /// <summary>
        /// A missing id is logged and reads as 0.
        /// </summary>
        public float GetStatVal(string statId)
        {
            var stat = GetStatRaw(statId);
            if (stat != null) return stat.value;

            Debug.Log("Stat not found: " + statId);
            return 0;
        }

        private CanvassingStat GetStatRaw(string statId)
        {
            return stats.FirstOrDefault(s => s.IsEqual(statId));
        }
        
        /// <summary>
        /// Builds a fixed-decimal format: 2 gives "0.00", while 0 or any negative count gives "0".
        /// </summary>
        public string GetStat(string statId, int decimalCount = 0)
        {
            var format = "0";
            if (decimalCount > 0)
                format += ".";
            for (int i = 1; i < decimalCount; i++)
                format += "0";
            
            return GetStatVal(statId).ToString(format);
        }

        public bool IsPinSupported(string statId, SysalinMarker pin)
        {
            var stat = GetStatRaw(statId);
            if (stat == null)
                return false;
            return stat.HasPinType(pin);
        }
        
        public string[] GetExcludedPinTypes(string statId)
        {
            if (stats.Any(s => s.IsEqual(statId)))
                return stats.First(s => s.IsEqual(statId)).excludePinTypes;
            return Array.Empty<string>();
        }
        
        public string GetStatPercent(string statId1, string statId2)
        {
            return (GetStatPercent01(statId1, statId2).ToString("0") + "%");
        }
        
        /// <summary>
        /// Returns the plain ratio, not multiplied by 100. For example, 3 and 4 give 0.75. The
        /// result is 0 when either stat is missing or the second value is zero.
        /// </summary>
        public float GetStatPercent01(string statId1, string statId2)
        {
            var stat1 = GetStatRaw(statId1);
            if (stat1 == null) return 0;
            var stat2 = GetStatRaw(statId2);
            if (stat2 == null || stat2.value == 0) return 0;
            return stat1.value / stat2.value;
        }

        /// <summary>
        /// Does nothing before initialization completes.
        /// </summary>
        private void SaveStats()
        {
            if(!IsInitialized)
                return;
            
            var data = new JSONObject();
            // Each stat is stored under "stats", keyed by its statId. The lists are written only
            // when present, and pinIds only when non-empty. Indexing a missing key in SimpleJSON
            // yields a node that becomes an object on the first Add.
            data.Add("time", DateTime.Now.ToString(Helper.UsCulture) ?? "");
            
            foreach (var stat in stats)
            {
                var statObject = new JSONObject();
                statObject.Add("label", stat.label);
                statObject.Add("value", stat.value);
                statObject.Add("statId", stat.statId);
                if (stat.supportedPinTypes != null)
                {
                    JSONArray supportedPinTypes = new JSONArray();
                    foreach (var type in stat.supportedPinTypes)
                        supportedPinTypes.Add(type);
                    statObject.Add("supportedPinTypes", supportedPinTypes);
                }
                if (stat.excludePinTypes != null)
                {
                    JSONArray excludePinTypes = new JSONArray();
                    foreach (var type in stat.excludePinTypes)
                        excludePinTypes.Add(type);
                    statObject.Add("excludePinTypes", excludePinTypes);
                }
                if (stat.pinIds.Count > 0)
                {
                    JSONArray pinIds = new JSONArray();
                    foreach (var pinId in stat.pinIds)
                        pinIds.Add(pinId);
                    statObject.Add("pinIds", pinIds);
                }

                data["stats"].Add(stat.statId, statObject);
            }
            
            PlayerPrefs.SetString("statsData", data.ToString());
            // The location controller's total distance is stored alongside the stats.
            PlayerPrefs.SetFloat("TotalDistance", _locationController.TotalDistance);
        }

        private void OnPinCreated(SysalinMarker pin)
        {
            OnPinUpdated(pin);
        }

        /// <summary>
        /// The divisor never drops below one hour, so a shorter time in field returns the raw
        /// count. For example, 12 doors in 30 minutes gives 12, and 12 doors in 2 hours gives 6.
        /// </summary>
        public float GetStatValPerHour(string statId)
        {
            // Not Started Shift
            if (TimeController.Instance.TimeInField.TotalHours <= 0)
                return 0;
            return GetStatVal(statId) / Mathf.Max((float)TimeController.Instance.TimeInField.TotalHours, 1f);
        }

        public float GetStatValPerShiftHour(string statId)
        {
            // Not Started Shift
            if (TimeController.Instance.WorkingHours.TotalHours <= 0)
                return 0;
            // Unlike the per-hour value above, there is no one-hour floor. For example, 4 in a
            // 0.5-hour shift gives 8.
            return GetStatVal(statId) / (float)TimeController.Instance.WorkingHours.TotalHours;
        }
        
        /// <summary>
        /// Uses the same format rules as GetStat, applied to the per-hour value.
        /// </summary>
        public string GetStatPerHour(string statId, int decimalCount = 0)
        {
            var format = "0";
            if (decimalCount > 0)
                format += ".";
            for (int i = 1; i < decimalCount; i++)
                format += "0";
            
            return GetStatValPerHour(statId).ToString(format);
        }
        

        public void OnExit()
        {
            SaveStats();
        }

        /// <summary>
        /// Because SaveStats is a no-op before initialization, pausing during startup stores
        /// nothing.
        /// </summary>
        public void OnPause()
        {
            SaveStats();
        }

        public void OnUnPause()
        {
        }

        /// <summary>
        /// Guards SaveStatsData: a call made while an upload is running returns at once.
        /// </summary>
        public bool _isSaving { get; set; }
        
        /// <summary>
        /// Markers and areas are saved first, then ExitManager's quit handling runs, and only then
        /// is the summary built and posted.
        /// </summary>
        public IEnumerator SaveStatsData()
        {
            if (_isSaving)
                yield break;
            _isSaving = true;
            yield return DbMarkerSaver.SaveData();
            yield return DbAreaSaver.SaveData();
            GetComponent<ExitManager>().OnApplicationQuit();
            JSONObject data = new JSONObject();
            data["steps"] = _locationController.CurrentSteps;
            // Calories are steps times 0.03817, rounded. For example, 10000 steps gives 381.7,
            // which rounds to 382.
            data["calories"] = Mathf.RoundToInt((float)_locationController.CurrentSteps * 0.03817f);
            data["timeInField"] = Mathf.RoundToInt((float)TimeController.Instance.TimeInField.TotalSeconds);
            // The "sites" key carries the value of the "Sits" stat.
            data["sites"] = GetStatVal("Sits");
            data["appointments"] = GetStatVal("Appointments");
            data["sales"] = GetStatVal("Sales");
            data["doorsKnocked"] = GetStatVal("DoorsKnocked");
            data["doorsPerHour"] = GetStatValPerHour("DoorsKnocked");
            data["date"] = DateTimeOffset.Now.ToUnixTimeSeconds();
            yield return SysalinStatisticsAPI.SaveStatistics(data);
            _isSaving = false;
        }
    }
}
