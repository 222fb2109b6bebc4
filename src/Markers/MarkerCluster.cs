/*
 * A group of map objects shown as one cluster, with a center and a zoom level derived from its
 * members' coordinates.
 */
using System.Collections.Generic;
using API;
using Core;
using Utils;
using UnityEngine;

namespace Markers {
    /// <summary>
    /// Данные для отображения
    /// </summary>
    public class MarkerCluster {
        public Vector3 position;
        public Vector2 center;
        public int zoom;

        public List<SysalinMapObject> markers = new();

        public void UpdateCenter() {
            var coords = new Vector2[markers.Count];
            var lats = new float[markers.Count];
            var lngs = new float[markers.Count];
            var minMax = new Vector2();

            for (var i = 0; i < markers.Count; i++) {
                var coord = markers[i].GetCoords();
                coords[i] = coord;
                lats[i] = coord.x;
                lngs[i] = coord.y;
            }

            // The center is the per-axis median rather than the mean, so one far-off member barely
            // moves it: x values 1, 2 and 10 give 2 rather than 4.33.
            center = new Vector2(lats.GetMedian(), lngs.GetMedian());
            // Only the zoom from this helper is kept; its center output is discarded.
            OnlineMapsUtils.GetCenterPointAndZoom(coords, out minMax, out zoom);
        }
    }
}
