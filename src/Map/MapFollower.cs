/*
 * Keeps a 3D marker tied to a map coordinate. On every map position or zoom change, it asks its
 * ClusterSystem to reposition the marker using a serialized screen offset.
 */
using Markers;
using UnityEngine;

namespace Map
{
    public class MapFollower : Marker3dBase
    {
        [SerializeField]
        private ClusterSystem spawner;

        [SerializeField]
        private Vector2 offset;

        private void Start()
        {
            // Subscribing in Start requires OnlineMaps.instance to already exist at that point.
            OnlineMaps.instance.OnChangePosition += UpdateMarker;
            OnlineMaps.instance.OnChangeZoom += UpdateMarker;
        }

        private void OnDestroy()
        {
            // The map may already be destroyed during scene teardown, so unsubscribing is guarded.
            if (OnlineMaps.instance)
            {
                OnlineMaps.instance.OnChangePosition -= UpdateMarker;
                OnlineMaps.instance.OnChangeZoom -= UpdateMarker;
            }
        }

        public void SetCoordsPosition(Vector2 coords)
        {
            Coords = coords;
            UpdateMarker();
        }

        public void UpdateMarker()
        {
            // Spawner must be assigned, in the inspector or through SetCluster, before the map
            // first moves or zooms.
            spawner.UpdateMarkerPosition(this, offset);
        }

        public void SetCluster(ClusterSystem clusterSystem)
        {
            spawner = clusterSystem;
        }
    }
}
