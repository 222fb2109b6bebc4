/*
 * Loads homeowner records around the map centre into a hash grid of fixed-size cells, caches each
 * cell through a database-backed saver, and hands every cell entry to the spawner as a map marker.
 * Start waits for the API and the saver, then seeds the grid from persisted cells and runs a first
 * load. Map moves and Update raise a pending-load flag, and time since the last load gates when it
 * runs. A load reverse-geocodes the screen centre to a state name, stored in static fields,
 * requests that cell's owners, stores the cell in the saver, and spawns markers in batches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using Map;
using Offline;
using UnityEngine;
using UnityEngine.UI;

namespace Owners
{
    public class GridHomeOwnerLoader : MonoBehaviour
    {
        /// <summary>
        /// Edge length of one grid cell, passed straight to HashGrid and in the same units as the
        /// positions it is given.
        /// </summary>
        [SerializeField]
        float cellSize = 0.004f;
        [SerializeField]
        float minDelay = 1f;
        /// <summary>
        /// Minimum number of seconds between two disk saves of the saver's data.
        /// </summary>
        [SerializeField]
        float saveMaxCounter = 60;
        /// <summary>
        /// Distance the screen centre may move from the last geocoded point before the state name
        /// is looked up again.
        /// </summary>
        [SerializeField]
        float minDistanceInKm = 10;
        [SerializeField]
        private MapMover mapMover;
        [SerializeField]
        private OwnersSpawner ownersSpawner;
        [SerializeField]
        private Toggle ownersToggle;

        /// <summary>
        /// Time of the last disk save; it starts at 0, so the first save can happen once unscaled
        /// time passes saveMaxCounter.
        /// </summary>
        private float saveCounter;

        /// <summary>
        /// Set by the first instance to run Awake; later instances leave it unchanged.
        /// </summary>
        public static GridHomeOwnerLoader Instance;
        HashGrid<SysalinHomeOwners> _grid;
        public HashGrid<SysalinHomeOwners> Grid => _grid;
        bool _needToLoad;
        bool _isLoading;
        /// <summary>
        /// Stays true until Start has seeded the grid and run the first load; map-move requests are
        /// ignored while it is true.
        /// </summary>
        bool _isInit = true;
        /// <summary>
        /// Updated both when a load starts and when it ends, so the throttles in TryLoadOwners and
        /// Update count from whichever happened last; it stays 0 until the first load runs.
        /// </summary>
        float _startLoadTime;
        DbGenericSaver<int, Dictionary<string, List<SysalinHomeOwners>>> _ownersSaver;
        private static string _state;
        private static bool _isGeocoded;
        private static bool _isGeocodingInProgress;

        public bool HasInit => !_isInit;

        void Awake()
        {
            if (!Instance) Instance = this;
        }

        IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            // Only this one saver is created, and every cell written to it is keyed by the grid's
            // integer hash key.
            _ownersSaver = new DbGenericSaver<int, Dictionary<string, List<SysalinHomeOwners>>>(
                "owners.json", 1000, 5f);

            ownersToggle.onValueChanged.AddListener(ZoomIn);

            // The map-move handler is attached before the data is ready, but TryLoadOwners returns
            // early until _isInit is cleared below.
            OnlineMaps.instance.OnChangePosition += LoadOwners;
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);
            _ownersSaver.LoadData();
            yield return new WaitUntil(() => _ownersSaver.IsInitialized);
            yield return new WaitForSeconds(0.3f);
            // The grid must exist before UpdateForced, because UpdateOwners reads _grid.
            InitGrid();
            UpdateForced();
            _isInit = false;
        }

        public Dictionary<string, List<SysalinHomeOwners>> GetOwners(Vector2 position)
        {
            return _grid.GetData(position);
        }

        private void ZoomIn(bool isOn)
        {
            // Turning the toggle on while zoomed out below the spawner's threshold animates the
            // map to minZoom + 0.5 around the screen centre, so owners can be loaded there.
            if (isOn && OnlineMaps.instance.floatZoom < ownersSpawner.minZoom + 0.1f)
            {
                var position = OnlineMaps.instance.control.GetCoords(new Vector2(Screen.width, Screen.height) / 2f);

                StartCoroutine(mapMover.ZoomLerp(position, ownersSpawner.minZoom + 0.5f));
            }
        }

        void InitGrid()
        {
            _grid = new HashGrid<SysalinHomeOwners>(cellSize);
            var dict = _ownersSaver.GetAllDataWithKeys(); // from DB
            // The persisted dictionary replaces the grid's cells wholesale, so every cell saved
            // earlier counts as present to HasCell.
            _grid.cells = dict;
        }

        public IEnumerator LoadCellAtPosition(Vector2 position)
        {
            yield return UpdateOwners(position);
        }

        private void LoadOwners()
        {
            TryLoadOwners();
        }

        private bool TryLoadOwners()
        {
            if (_isInit)
            {
                return false;
            }

            if (!ownersToggle.isOn)
            {
                return false;
            }

            // The flag is set before the throttle checks, so a request that is refused here is
            // retried later by Update.
            _needToLoad = true;
            // Refuses while a load runs or within 5 seconds of the last load's start or end.
            if (_isLoading || _startLoadTime > 0 && (Time.unscaledTime - _startLoadTime) < 5f)
            {
                return false;
            }

            if (_startLoadTime > 0 && (Time.unscaledTime - _startLoadTime) < 1f)
            {
                return false;
            }

            UpdateForced();

            return true;
        }

        void Update()
        {
            if (!ownersToggle.isOn)
            {
                return;
            }

            if (!_needToLoad)
            {
                return;
            }

            // Continues only if some control action is active or the pan gesture has stopped.
            if (!Core.Controls.AnyAction() && !Sysalin.Maps.MapGesturesController.Instance.IsPanStopped)
            {
                return;
            }

            // Loads only after minDelay seconds since the last load; while _startLoadTime is still
            // 0 this never fires.
            if (_startLoadTime > 0 && (Time.unscaledTime - _startLoadTime) > minDelay)
            {
                UpdateForced();
                _needToLoad = false;
            }
        }

        void UpdateForced()
        {
            if (_isLoading)
            {
                // StopAllCoroutines also ends a ZoomLerp started from ZoomIn on this object, so
                // IsZooming is cleared here or the next load would wait on it forever.
                StopAllCoroutines();
                MapMover.IsZooming = false;
            }

            if (OnlineMaps.instance.floatZoom < ownersSpawner.minZoom)
            {
                return;
            }

            // The map position is stored as (longitude, latitude), so the components are swapped
            // and the grid is keyed in (latitude, longitude) order.
            StartCoroutine(UpdateOwners(
                new Vector2(OnlineMaps.instance.position.y, OnlineMaps.instance.position.x)));
        }

        IEnumerator UpdateOwners(Vector2 center)
        {
            _isLoading = true;
            _startLoadTime = Time.unscaledTime;
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            yield return new WaitUntil(() => _ownersSaver.IsInitialized);
            yield return new WaitUntil(() => !MapMover.IsZooming);
            bool loadedAlready = false;
            if (!_grid.HasCell(center))
            {
                yield return LoadOwners(center);
                loadedAlready = true;
            }

            // Copied so that later changes to the grid do not alter the dictionary being iterated.
            var ownersDict = new Dictionary<string, List<SysalinHomeOwners>>(_grid.GetData(center));
            // A cached cell with fewer than 5 entries is fetched again once. The result is then
            // read directly from the grid, without a copy.
            if (ownersDict.Count < 5 && !loadedAlready)
            {
                yield return LoadOwners(center);
                loadedAlready = true;
                ownersDict = _grid.GetData(center);
            }

            var index = 0;
            var indexMax = 100;
            foreach (var owners in ownersDict)
            {
                // One marker per dictionary entry, built from that entry's first owner.
                ownersSpawner.AddMarker(owners.Value.FirstOrDefault());
                // Yields a frame after every 100 markers, so a cell with 250 entries spawns over
                // three frames.
                if (++index % indexMax == 0)
                {
                    index = 0;
                    yield return null;
                }
            }

            yield return null;
            ownersSpawner.UpdateMarkerVisibility();
            _isLoading = false;
            _startLoadTime = Time.unscaledTime;
        }

        IEnumerator LoadOwners(Vector2 center)
        {
            var bounds = _grid.GetCellBounds(center);
            // Cell bounds are swapped back to (x, y) map order, and bounds[1] and bounds[0] are
            // passed as the south-west and north-east corners.
            yield return LoadHomeOwnersFromServer(
                new Vector2(bounds[1].y, bounds[1].x),
                new Vector2(bounds[0].y, bounds[0].x));

            yield return null;
            var key = _grid.GetHashKey(center);
            _ownersSaver.UpdateData(new Dictionary<int, Dictionary<string, List<SysalinHomeOwners>>>
            {
                { key, _grid.GetData(center) }
            });
            // The cell is always written into the saver's data, but it is saved to disk at most
            // once every saveMaxCounter seconds.
            if (Time.unscaledTime - saveCounter > saveMaxCounter)
            {
                saveCounter = Time.unscaledTime;
                if (_ownersSaver.IsLocked) yield return new WaitUntil(() => !_ownersSaver.IsLocked);
                yield return _ownersSaver.SaveData();
            }

            yield return null;
        }

        IEnumerator LoadHomeOwnersFromServer(Vector2 sw, Vector2 ne)
        {
            var coords = OnlineMapsTileSetControl.instance.GetCoords(new Vector2(Screen.width, Screen.height) / 2f);

            // The lookup uses the screen centre, not the cell centre. It runs when no state is
            // known, when no point has been checked yet (near zero), or after moving more than
            // minDistanceInKm.
            if (string.IsNullOrWhiteSpace(_state) ||
                _lastCheck.magnitude < 0.1f || 
                OnlineMapsUtils.DistanceBetweenPointsD(coords, _lastCheck) > minDistanceInKm)
            {
                // If another geocode is already running, its state name is reused once it
                // finishes; only if it found none does this call geocode again.
                if (_isGeocodingInProgress)
                {
                    yield return new WaitUntil(() => !_isGeocodingInProgress);
                    if (!string.IsNullOrWhiteSpace(_state))
                    {
                        _isGeocoded = true;
                    }
                    else
                    {
                        _isGeocodingInProgress = true;
                        GeocodeAtCoords(coords);
                        yield return new WaitUntil(() => _isGeocoded);
                        _isGeocodingInProgress = false;
                    }
                }
                else
                {
                    _isGeocodingInProgress = true;
                    GeocodeAtCoords(coords);
                    yield return new WaitUntil(() => _isGeocoded);
                    _isGeocodingInProgress = false;
                }

                // With no state name the request is skipped, and _lastCheck stays unchanged so the
                // next load tries again.
                if (string.IsNullOrWhiteSpace(_state))
                {
                    yield break;
                }
                yield return null;
            }
            _lastCheck = coords;
            yield return SysalinAPI.GetHomeOwners(_state, sw, ne);
            yield return null;
        }

        private Vector2 _lastCheck;

        private static void GeocodeAtCoords(Vector2 coords)
        {
            // The state is cleared before the request, so a failed or blank result leaves it empty
            // and the caller skips the server request.
            _state = string.Empty;
            _isGeocoded = false;
            GeocodeAPI.ReverseGeocodeAtCoords(coords.x, coords.y, SetState);
        }

        private static void SetState(GeocodeAddress result)
        {
            // The done flag is set even for a null result, so coroutines waiting on _isGeocoded
            // don't wait forever.
            GeocodeRecived();
            _isGeocodingInProgress = false;

            if (result == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(result.State))
            {
                _state = result.State;
            }

            _isGeocodingInProgress = false;
        }

        private static void GeocodeRecived()
        {
            _isGeocoded = true;
        }
        
        public static string GetCurrentState()
        {
            return _state;
        }

        public static void UpdateState(string newState)
        {
            // Setting a state from outside lets the next load skip geocoding if the screen centre
            // is still within minDistanceInKm of the last check.
            _state = newState;
        }
    }
}
