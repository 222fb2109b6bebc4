using UnityEngine;

namespace Markers
{
    public partial class MarkerSpawnerBase<T, TData>
    {
        /// <summary>
        /// Makes a new marker for the pool under markersParent; it follows pin size changes until
        /// it is destroyed.
        /// </summary>
        protected virtual T OnCreate()
        {
            var marker = Instantiate(markerPrefab, markersParent);
            onSizeUpdated += marker.UpdatePinSize;
            return marker;
        }

        /// <summary>
        /// Called when the pool is full or cleared.
        /// </summary>
        protected virtual void OnDestroyMarker(T marker)
        {
            onSizeUpdated -= marker.UpdatePinSize;
            Destroy(marker.gameObject);
        }
    }
}
