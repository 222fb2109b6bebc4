/*
 * Spawns home-owner markers through the shared marker base and sets their visibility and name
 * labels from the zoom level, the quick filter and the active area. Each created marker opens the
 * home-owner menu on click and subscribes to a label event raised by SwitchLabels; destroying the
 * marker unsubscribes it.
 */
using API;
using Core;
using Markers;
using Unity.Collections;
using UnityEngine;

namespace Owners
{
    public class OwnersSpawner : MarkerSpawnerBase<Owner3d, SysalinHomeOwners>
    {
        [SerializeField] private MarkerSpawner markerSpawner;
        [SerializeField] private Map.MapWindowManager mapWindowManager;
        [SerializeField] private Widgets.QuickFilter quickFilter;
        /// <summary>
        /// Below this zoom no owner markers show. Labels need a zoom strictly above minLabelZoom,
        /// so at 19.5 markers show but labels stay off.
        /// </summary>
        public float minZoom = 19;
        public float minLabelZoom = 20;
        private System.Action<bool> onLabelUpdated;

        protected override Owner3d OnCreate()
        {
            var ownerInstance = base.OnCreate();

            // Clearing first leaves exactly one click handler, even if the instance already had
            // listeners.
            ownerInstance.onClicked.RemoveAllListeners();
            ownerInstance.onClicked.AddListener(() =>
            {
                mapWindowManager.ShowHomeOwnerMenu(ownerInstance);
            });
            onLabelUpdated += ownerInstance.SwitchLabel;
            return ownerInstance;
        }

        protected override void OnDestroyMarker(Owner3d marker)
        {
            // Unsubscribing stops the label event from calling a destroyed marker.
            onLabelUpdated -= marker.SwitchLabel;
            base.OnDestroyMarker(marker);
        }

        public override void UpdateMarkerVisibility()
        {
            if (OnlineMaps.instance.floatZoom < minZoom || !quickFilter.DisplayHomeOwners)
            {
                // Path used when owners should not show: an empty array with the flag set. TempJob
                // arrays are disposed right after use.
                NativeArray<bool> arr = new NativeArray<bool>(0, Allocator.TempJob);
                ApplyVisibility(ref arr, true);
                arr.Dispose();
            }
            else
            {
                // While the map is zooming, only positions are updated and the visibility work is
                // skipped.
                if (Map.MapMover.IsZooming)
                {
                    UpdatePositions();
                    return;
                }

                NativeArray<bool> visibleArr = new NativeArray<bool>(markers.Count, Allocator.TempJob);

                var points = markerSpawner.GetActiveAreaPoints();
                // The area filter applies only when markers are hidden, an area is active and it
                // has more than two points.
                ApplyAreaFilter(ref visibleArr, points, markerSpawner.IsMarkersHidden && markerSpawner.ActiveArea && points.Length > 2);
                points.Dispose();

                ApplyVisibility(ref visibleArr, false);
                visibleArr.Dispose();

                UpdatePositions();
                SwitchLabels(SettingsController.Instance.DisplayHomeOwnerNames && OnlineMaps.instance.floatZoom > minLabelZoom);
            }
        }

        public void EnableOwners() => quickFilter.SwitchHomeOwners(true);

        public void RefreshOwners()
        {
            NativeArray<bool> array = new NativeArray<bool>(markers.Count, Allocator.TempJob);
            ApplyVisibility(ref array, false);
            array.Dispose();
            UpdatePositions();
        }
        public void SwitchLabels(bool enable)
        {
            // Zoom is checked again here, so passing true below the label zoom still hides the
            // labels.
            onLabelUpdated?.Invoke(enable && OnlineMaps.instance.floatZoom > minLabelZoom);
        }

    }
}
