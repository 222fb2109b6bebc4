/*
 * Loads map markers for the visible area whenever the map is zoomed or moved, throttling the
 * requests and spreading the work over frames. Start waits for the API, restores the locally saved
 * marker and area data, then runs the first load. After that, map events go through
 * TryLoadMarkers, and Update retries deferred requests once the user pauses. _isLoading and
 * _startLoadTime, shared by all three paths, decide when a new run may start.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Core;
using Map;
using UnityEngine;
using Offline;
using Sysalin.Maps;

namespace Markers
{
    public class MarkerLoader : MonoBehaviour
    {
        [SerializeField]
        private MarkerSpawner markerSpawner;
        [SerializeField]
        private ClusterSystem clusterSystem;
        [SerializeField]
        private ClusterSystem clusterSystemAppt;
        [SerializeField]
        private ClusterSystem clusterSystemJobs;
        [SerializeField]
        private PathTracer pathTracer;
        [SerializeField]
        private AreaLoader areaLoader;
        [SerializeField]
        private ApptLoader apptLoader;
        [SerializeField]
        private Widgets.QuickFilter _quickFilter;

        [SerializeField]
        private float minDelay = 1f;
        [SerializeField]
        private float maxZoom;
        [SerializeField]
        private float saveMaxCounter = 60;
        /// <summary>
        /// Time of the last local save; because it starts at zero, the first save happens once
        /// unscaled time passes saveMaxCounter.
        /// </summary>
        private float saveCounter;

        private OnlineMapsTileSetControl _control;
        private float _startLoadTime;
        /// <summary>
        /// Blocks event-triggered loads until Start has issued the first one.
        /// </summary>
        private bool _isInit = true;

        private bool _isLoading;
        private bool _needToLoad;

        private List<SysalinMarker> _markers = new();
        
        IEnumerator Start()
        {
            var map = OnlineMaps.instance;
            map.OnChangeZoom += LoadMarkers;
            map.OnChangePosition += LoadMarkers;
            _control = OnlineMapsTileSetControl.instance;

            yield return new WaitUntil(() => SysalinAPI.IsReady);

            yield return new WaitForSeconds(0.3f);
            
            DbMarkerSaver.LoadData();
            yield return null;
            DbAreaSaver.LoadData();
            yield return null;

            
            UpdateForced();
            _isInit = false;
        }

        private void LoadMarkers()
        {
            TryLoadMarkers();
        }
        
        private bool TryLoadMarkers()
        {
            if(_isInit) return false;

            // Recorded even when the load is refused below, so that Update picks the request up
            // later.
            _needToLoad = true;
            
            // Refuses while a load runs or within 5 seconds of the last start or finish: if a load
            // ends at t=10, a move at t=12 is deferred and a move at t=16 loads at once.
            if (_isLoading || (_startLoadTime > 0 && Time.unscaledTime - _startLoadTime < 5f)) {
                return false;
            }

            if (_startLoadTime > 0 && Time.unscaledTime - _startLoadTime < 1f) {
                return false;
            }

            UpdateForced();
            return true;
        }

        
        private void Update() {
            // Deferred loads wait until zooming has ended, no load is running, and the user acts
            // or a pan stops, and then until more than minDelay seconds have passed since the last
            // load.
            if(!_needToLoad || MapMover.IsZooming || _isLoading) return;
            if (!(Controls.AnyAction() || MapGesturesController.Instance.IsPanStopped)) return;
            
            if (_startLoadTime > 0 && Time.unscaledTime - _startLoadTime > minDelay) {
                UpdateForced();
                _needToLoad = false;
            }
        }
        
        private void UpdateForced()
        {
            // Cancels any run still in progress, so only the newest bounds are loaded.
            StopAllCoroutines();
            StartCoroutine(UpdateMarkers());
        }
        
        private IEnumerator UpdateMarkers()
        {
            _isLoading = true;
            _startLoadTime = Time.unscaledTime;
            
            // Below maxZoom nothing is loaded, not even areas or appointments.
            if (OnlineMaps.instance.floatZoom < maxZoom) {
                Debug.Log(OnlineMaps.instance.floatZoom+"<"+maxZoom +": not loading the pins");
                _isLoading = false;
                yield break;
            }
            
            yield return new WaitUntil(()=> SysalinAPI.IsReady);
            yield return new WaitUntil(()=> DbMarkerSaver.IsInitialized);
            yield return new WaitUntil(()=> ApiBuffer.IsInitialized);
            
            // Cached markers inside the screen bounds appear before the network reply arrives;
            // adding them yields a frame every 100 markers.
            var bounds = SettingsController.Instance.ScreenBounds();
            var markers = DbMarkerSaver.GetMarkersInBounds(bounds);

            var index = 0;
            const int indexMax = 100;
            
            foreach (var marker in markers) {
                markerSpawner.AddMarker(marker);
                index++;
                if (index % indexMax == 0) {
                    index = 0;
                    yield return null;
                }
            }
            yield return null;
            // Buffered pins join the current set without replacing an entry that already has the
            // same uuid.
            if (SysalinAPI.currentPins != null)
            {
                foreach (var pin in ApiBuffer.MarkersToCreate) {
                    if (pin == null) continue;
                    if (!SysalinAPI.currentPins.ContainsKey(pin.uuid)) {
                        SysalinAPI.currentPins.Add(pin.uuid, pin);
                    }
                }
            }
            
            // Bounds are read again because the view may have moved during the frames spent above.
            bounds = SettingsController.Instance.ScreenBounds();
            yield return SysalinAPI.GetPins(bounds.SouthWest, bounds.NorthEast, _quickFilter.GetFilers());
            if (!markerSpawner.IsMarkersHidden || markerSpawner.ActiveArea) {
                // At most one cluster system is switched on. General clustering needs server
                // clusters and either no list mode or no non-marker filter. The other two apply
                // only when general clustering is off, in list mode, and with exactly one of the
                // appointment and job filters set. Example: clusters present, list mode, a
                // non-marker filter and the appointment filter alone turn on only the appointment
                // system.
                clusterSystem.UseClustering = SysalinAPI.clusters.Count > 0 && (!_quickFilter.IsList || !_quickFilter.HasAnyNotMarkerFilter);
                clusterSystemAppt.UseClustering = !clusterSystem.UseClustering && SysalinAPI.clusters.Count > 0 && _quickFilter.IsList && _quickFilter.HasApptFilter && !_quickFilter.HasJobFilter;
                clusterSystemJobs.UseClustering = !clusterSystem.UseClustering && SysalinAPI.clusters.Count > 0 && _quickFilter.IsList && !_quickFilter.HasApptFilter && _quickFilter.HasJobFilter;

                if (clusterSystem.UseClustering) {
                    clusterSystem.SpawnCluster(SysalinAPI.clusters);
                }
                else if (clusterSystemAppt.UseClustering) {
                    clusterSystemAppt.SpawnCluster(SysalinAPI.clusters);
                }
                else if (clusterSystemJobs.UseClustering) {
                    clusterSystemJobs.SpawnCluster(SysalinAPI.clusters);
                }
                else {
                    // Without clustering, the local store is refreshed with the fetched pins and
                    // saved at most once every saveMaxCounter seconds.
                    DbMarkerSaver.UpdateMarkers(bounds, SysalinAPI.currentPins);

                    if(Time.unscaledTime - saveCounter > saveMaxCounter) {
                        saveCounter = Time.unscaledTime;
                        yield return DbMarkerSaver.SaveData();
                    }

                    yield return null;
                    if (SysalinAPI.currentPins != null && SysalinAPI.currentPins.Count > 0)
                    {
                        index = 0;
                        //DELETE OBSOLETE
                        if (markerSpawner.AllMarkers != null && markerSpawner.AllMarkers.Count > 3000)
                        {
                            // Once more than 3000 markers are spawned, those not among the current
                            // pins are removed; keys are gathered first so that no deletion
                            // happens while AllMarkers is being enumerated.
                            var toDel = new List<string>();
                            foreach (var savedMarker in markerSpawner.AllMarkers)
                            {
                                if(!SysalinAPI.currentPins.ContainsKey(savedMarker.Key))
                                    toDel.Add(savedMarker.Key);
                            }
                            foreach (var marker in toDel)
                            {
                                markerSpawner.DeleteMarker(marker);
                                index++;
                                if (index % indexMax == 0)
                                {
                                    index = 0;
                                    yield return null;
                                }
                            }
                        }
                        index = 0;
                        // Iterating a copy of the pin values keeps the yielding loop below from
                        // enumerating the dictionary itself if it changes while the loop is
                        // paused.
                        _markers.Clear();
                        foreach (var marker in SysalinAPI.currentPins.Values)
                        {
                            _markers.Add(marker);
                        }

                        foreach (var marker in _markers)
                        {
                            markerSpawner.AddMarker(marker);
                            
                            index++;
                            if (index % indexMax == 0)
                            {
                                index = 0;
                                yield return null;
                            }
                        }
                    }
                }

                yield return null;
                
                if (SysalinAPI.sysalinMapUsers != null && SysalinAPI.sysalinMapUsers.Count > 0)
                {
                    foreach (var user in SysalinAPI.sysalinMapUsers.Values)
                    {
                        pathTracer.SpawnUser(user);
                    }
                }
                
                yield return null;

                // Visibility is recomputed after all markers and users for this run exist.
                markerSpawner.UpdateMarkerVisibility();
            }

            // Areas and appointments load whenever the zoom check passed, even if markers are
            // hidden.
            areaLoader.LoadAreas();
            apptLoader.LoadData();

            _isLoading = false;
            // Stamping the finish time makes the 5-second and minDelay throttles count from the
            // end of the load.
            _startLoadTime = Time.unscaledTime;
        }
    }
}
