/*
 * Loads area outlines for the visible map in two passes and hands each one to AreaSpawner. The
 * coroutine first spawns areas cached by DbAreaSaver inside the screen bounds. It then waits for
 * SysalinAPI.LoadAreas, merges SysalinAPI.currentAreas into the cache, saves the cache at most
 * once per saveMaxCounter seconds, and spawns the fetched areas. AreaSpawner.SpawnNewArea skips
 * uuids it already holds, so an area returned by both passes appears once. _isLoading stays true
 * for the whole pass.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Core;
using Offline;
using UnityEngine;

namespace Markers
{
    public class AreaLoader : MonoBehaviour
    {
        [SerializeField] private AreaSpawner markerSpawner;
        [SerializeField] private float        saveMaxCounter = 60f;
        [SerializeField] private float        maxZoom        = 10f;
        private                  List<SysalinArea> _areas = new();

        private OnlineMapsTileSetControl control;

        private float saveCounter;

        private bool _isLoading;

        private void Start()
        {
            control = OnlineMapsTileSetControl.instance;
        }

        public void LoadAreas()
        {
            // A pass that is already running is left to finish, and this call is dropped rather
            // than queued.
            if (_isLoading)
            {
                return;
            }

            StopAllCoroutines();

            if (OnlineMaps.instance.floatZoom < maxZoom)
            {
                return;
            }

            StartCoroutine(UpdateAreas());
        }


        private IEnumerator UpdateAreas()
        {
            _isLoading = true;

            yield return new WaitUntil(() => DbAreaSaver.IsInitialized);

            var bounds = SettingsController.Instance.ScreenBounds();
            var areas  = DbAreaSaver.GetAreasInBounds(bounds);

            var index    = 0;
            var indexMax = 50;


            // Spawning yields one frame after every 50 areas, so with 120 areas it pauses after
            // the 50th and the 100th.
            foreach (var area in areas)
            {
                markerSpawner.SpawnNewArea(area);

                index++;
                if (index % indexMax == 0)
                {
                    index = 0;
                    yield return null;
                }
            }

            yield return null;
            // Bounds are read again because the map may have moved during the frames spent
            // spawning cached areas.
            bounds = SettingsController.Instance.ScreenBounds();
            yield return SysalinAPI.LoadAreas(bounds.SouthWest, bounds.NorthEast);
            yield return null;

            DbAreaSaver.UpdateAreas(SysalinAPI.currentAreas);

            // saveCounter starts at 0, so the first save comes once the app has run longer than
            // saveMaxCounter seconds. With 60, a pass at 75 s saves and sets the counter to 75,
            // and the next save must wait until after 135 s.
            if (Time.unscaledTime - saveCounter > saveMaxCounter)
            {
                saveCounter = Time.unscaledTime;
                yield return DbAreaSaver.SaveData();
                yield return null;
            }

            yield return null;

            if (SysalinAPI.currentAreas != null && SysalinAPI.currentAreas.Count > 0)
            {
                index = 0;
                _areas.Clear();
                foreach (SysalinArea area in SysalinAPI.currentAreas.Values)
                {
                    _areas.Add(area);
                }

                foreach (SysalinArea area in _areas)
                {
                    markerSpawner.SpawnNewArea(area);

                    index++;
                    if (index % indexMax == 0)
                    {
                        index = 0;
                        yield return null;
                    }
                }

                yield return null;
            }

            markerSpawner.UpdateAreas();

            _isLoading = false;
        }
    }
}
