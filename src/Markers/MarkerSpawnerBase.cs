/*
 * Keeps every known map object in markers, keyed by uuid, and a pooled 3D instance only for those
 * currently shown, in displayedMarkers. A derived class fills a bool array through ApplyAreaFilter
 * and passes it to ApplyVisibility. Both walk markers.Values in the same order and match entries
 * by index, so markers must not change between the two calls. Each pan or zoom of the map runs
 * UpdatePositions, which moves the shown instances to their world positions through a transform
 * job. The pool callbacks toggle each instance's active state on Get and Release.
 */
using System.Collections.Generic;
using API;
using Core;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.Pool;

namespace Markers
{
    public partial class MarkerSpawnerBase<T, TData> : MonoBehaviour where T : Marker3dBaseGeneric<TData> where TData : SysalinMapObject
    {
        [SerializeField]
        private Transform markersParent;

        [SerializeField]
        private T markerPrefab;

        /// <summary>
        /// Initial pool capacity. At most maxPoolSize released instances are kept; extra ones are
        /// destroyed through OnDestroyMarker.
        /// </summary>
        [SerializeField]
        private int deefaultPoolCapacity = 50;

        [SerializeField]
        private int maxPoolSize = 500;
        /// <summary>
        /// Instances on screen, keyed by uuid; every key is also a key of markers.
        /// </summary>
        protected Dictionary<string, T> displayedMarkers = new();

        /// <summary>
        /// All known data keyed by uuid. The order of its Values is the index order of the
        /// visibility arrays.
        /// </summary>
        protected Dictionary<string, TData> markers = new();

        protected ObjectPool<T> markerPool;

        /// <summary>
        /// Subscribers receive the multiplier passed to UpdatePinSize.
        /// </summary>
        protected System.Action<float> onSizeUpdated;

        protected virtual void Awake()
        {
            // Get activates an instance through OnGet, and Release deactivates it through OnFree.
            markerPool = new ObjectPool<T>(
                OnCreate,
                OnGet,
                OnFree,
                OnDestroyMarker,
                false,
                deefaultPoolCapacity,
                maxPoolSize
            );
        }

        protected virtual void Start()
        {
            // Any pan or zoom repositions the shown markers.
            OnlineMaps.instance.OnChangePosition += UpdateMarkerVisibility;
            OnlineMaps.instance.OnChangeZoom += UpdateMarkerVisibility;
        }

        protected virtual void OnDestroy()
        {
            // Unsubscribes only while the map instance still exists.
            if (OnlineMaps.instance)
            {
                OnlineMaps.instance.OnChangePosition -= UpdateMarkerVisibility;
                OnlineMaps.instance.OnChangeZoom -= UpdateMarkerVisibility;
            }
        }

        public virtual void UpdatePinSize(float multiplier)
        {
            onSizeUpdated?.Invoke(multiplier);
        }

        protected virtual void OnFree(T marker)
        {
            marker.SetActive(false);
            marker.TryEnable();
        }

        protected virtual void OnGet(T marker)
        {
            marker.SetActive(true);
            marker.TryEnable();
        }
        
        
        public virtual void UpdateMarkerVisibility()
        {
            UpdatePositions();
        }
        
        protected virtual void UpdatePositions()
        {
            // Transforms and target positions are filled in the same order, so index i in each
            // refers to the same marker.
            TransformAccessArray transforms = new TransformAccessArray(displayedMarkers.Count);
            NativeArray<Vector3> newPositions = new NativeArray<Vector3>(displayedMarkers.Count, Allocator.TempJob);
            int i = 0;
            foreach (var disMarker in displayedMarkers.Values)
            {
                transforms.Add(disMarker.transform);
                newPositions[i] = OnlineMapsTileSetControl.instance.GetWorldPositionLight(disMarker.data.longitude, disMarker.data.latitude);
                i++;
            }

            UpdateOwnerTransformJob updateJob = new UpdateOwnerTransformJob
            {
                NewPositions = newPositions
            };
            JobHandle jobHandle = updateJob.Schedule(transforms);
            // Complete blocks until every transform has moved; only then are the native buffers
            // disposed.
            jobHandle.Complete();

            transforms.Dispose();
            newPositions.Dispose();
        }

        /// <summary>
        /// visibilityResults must hold at least markers.Count entries. The caller owns it and
        /// areaPoints, while the screen bounds and positions made here are disposed here.
        /// </summary>
        protected void ApplyAreaFilter(ref NativeArray<bool> visibilityResults, NativeArray<float2> areaPoints,
            bool hasAreaFiler)
        {
            var ownerPositions = new NativeArray<float2>(markers.Count, Allocator.TempJob);
            var screenBounds = SettingsController.Instance.GetScreenBoundPoints();

            int i = 0;
            foreach (var owner in markers.Values)
            {
                // Coordinates are cast to float for the job.
                ownerPositions[i] = new float2((float)owner.longitude, (float)owner.latitude);
                i++;
            }

            FilterByScreenAndAreaJob job = new FilterByScreenAndAreaJob
            {
                HasAreaFilter = hasAreaFiler,
                AreaPoints = areaPoints,
                ScreenBounds = screenBounds,
                OwnerPositions = ownerPositions,
                VisibilityResults = visibilityResults
            };

            // The job runs in batches of 64 and is completed before returning.
            JobHandle handle = job.Schedule(markers.Count, 64);
            handle.Complete();

            screenBounds.Dispose();
            ownerPositions.Dispose();
        }
        
        protected virtual void ApplyVisibility(ref NativeArray<bool> visibilityResults, bool hideAll = false)
        {
            // With hideAll set, every shown instance goes back to the pool and the results are
            // ignored.
            if (hideAll)
            {
                foreach (var key in displayedMarkers.Values)
                {
                    markerPool.Release(key);
                }

                displayedMarkers.Clear();
                return;
            }

            int i = 0;

            // Example: markers A, B and C with results true, false and true spawn A and C if they
            // are not yet shown, and release B if it is shown.
            foreach (var owner in markers.Values)
            {
                string key = owner.uuid;

                if (visibilityResults[i])
                {
                    i++;
                    //for spawn on screen
                    if (!displayedMarkers.TryGetValue(key, out var _))
                    {
                        T marker = SpawnMarker(owner);
                        // A marker that SpawnMarker returns as false or null is not recorded.
                        if (marker)
                        {
                            displayedMarkers[key] = marker;
                        }
                    }
                }
                else
                {
                    i++;
                    //for despawn off screen
                    if (displayedMarkers.TryGetValue(key, out var _))
                    {
                        DeleteMarker(key);
                    }
                }
            }
        }

        /// <summary>
        /// Only the instance is released. The data stays in markers and can be respawned on the
        /// next pass.
        /// </summary>
        public virtual void DeleteMarker(string id)
        {
            if (displayedMarkers.ContainsKey(id))
            {
                markerPool.Release(displayedMarkers[id]);
            }

            displayedMarkers.Remove(id);
        }

        /// <summary>
        /// Stores the data only and spawns nothing; a blank or duplicate uuid returns false.
        /// </summary>
        public virtual bool AddMarker(TData markerData)
        {
            if (string.IsNullOrWhiteSpace(markerData.uuid))
            {
                return false;
            }

            if (markers.TryGetValue(markerData.uuid, out TData _))
            {
                return false;
            }

            markers.Add(markerData.uuid, markerData);
            return true;
        }

        protected virtual T SpawnMarker(TData markerData)
        {
            // Get runs OnGet, so the instance is active before its data is set.
            T markerObj = markerPool.Get();
            markerObj.SetData(markerData);
            return markerObj;
        }
    }
}
