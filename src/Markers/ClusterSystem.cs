/*
 * Groups map objects into on-screen clusters and positions markers on a canvas. ClusterMarkers
 * merges nearby SysalinMapObject entries into MarkerCluster groups while the map is zoomed out
 * below GetZoom. SpawnCluster instead shows clusters supplied as SysalinClusterPin data. Both draw
 * their clusters with a reused pool of Cluster3d objects whose button zooms the map in. The
 * UpdateMarker methods convert longitude and latitude to screen, viewport and then container-local
 * coordinates, and hide markers whose screen point falls off screen.
 */
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using Map;
using Orientation;
using UnityEngine;
using UnityEngine.Events;
using Sysalin.Maps;

namespace Markers
{
    public class ClusterSystem : MonoBehaviour
    {
        [SerializeField] private Cluster3d          clusterPrefab;
        [SerializeField] private float              baseDistance = 0.070f;
        [SerializeField] private float              decayFactor  = 2.0f;
        [SerializeField] private float              maxZoom      = 17f;
        [SerializeField] private Color              defaultClusterColor;
        [SerializeField] private OnlineMapsControlBase    control;
        [SerializeField] private RectTransform      container;
        [SerializeField] private Camera             worldCamera;
        private Canvas _canvas;

        /// <summary>
        /// In portrait the cutoff drops by 0.7, so with maxZoom 17, clustering happens below zoom
        /// 16.3 instead of below 17.
        /// </summary>
        private float GetZoom
        {
            get
            {
                if (!OrientationManager.IsLandscape)
                {
                    return maxZoom - 0.7f;
                }

                return maxZoom;
            }
        }

        public bool UseClustering { get; set; }

        /// <summary>
        /// While this is set, SpawnCluster does nothing and UpdateClusters hides every enabled
        /// cluster.
        /// </summary>
        public bool HasActiveArea { get; set; }

        private void Awake()
        {
            _canvas = container.GetComponentInParent<Canvas>();
        }

        private void Start()
        {
            if (!control)
            {
                control = OnlineMaps.instance.control;
            }
        }

        /// <summary>
        /// _clusters is a pool of Cluster3d objects reused by index. _clusterList holds the groups
        /// from the last pass, and _markersToCheck is scratch space for ClusterMarkers.
        /// </summary>
        private List<Cluster3d>     _clusters     = new();
        private List<SysalinMapObject>    _markersToCheck  = new();
        private List<MarkerCluster> _clusterList  = new();

        public void SpawnCluster(List<SysalinClusterPin> clusters)
        {
            if (HasActiveArea)
            {
                return;
            }

            // Clearing _clusterList here makes a later ClusterMarkers call made during a gesture
            // report no clusters.
            _clusterList.Clear();
            for (int i = 0; i < clusters.Count; i++)
            {
                Cluster3d clusterTemp;
                // Pooled clusters are reused by index, and new ones are created only when the pool
                // is too short. With 5 pooled and 3 pins, entries 3 and 4 are hidden below.
                if (_clusters.Count <= i)
                {
                    clusterTemp = Instantiate(clusterPrefab, container);
                    clusterTemp.UpdatePinSize(SettingsController.Instance.PinSize);
                    _clusters.Add(clusterTemp);
                }
                else
                {
                    clusterTemp = _clusters[i];
                }

                clusterTemp.SetColor(defaultClusterColor);
                clusterTemp.SetCount(clusters[i].zip);

                UpdateMarker(clusterTemp);

                Vector2 pinCoords = new Vector2((float)clusters[i].longitude, (float)clusters[i].latitude);
                clusterTemp.SetNewCoords(pinCoords);

                // Listeners are removed first so that a reused button does not stack handlers.
                clusterTemp.button.onClick.RemoveAllListeners();
                clusterTemp.button.onClick.AddListener(ZoomToCluster);

                clusterTemp.SetActiveNoAnim(true);
            }

            if (clusters.Count < _clusters.Count)
            {
                for (int i = clusters.Count; i < _clusters.Count; i++)
                {
                    _clusters[i].SetActiveNoAnim(false);
                }
            }
        }

        private void ZoomToCluster()
        {
            MapWindowManager.Instance.SkipTap();
            MapGesturesController.Instance.ZoomInAt(4);
        }

        public bool ClusterMarkers(List<SysalinMapObject> pinsData)
        {
            return ClusterMarkers(pinsData, defaultClusterColor);
        }

        public bool ClusterMarkers(List<SysalinMapObject> pinsData, Color color)
        {
            // While the map is zooming, being dragged or touched, clusters are not recomputed.
            // Existing ones are only repositioned, those off screen are hidden, and the result
            // reflects the last pass.
            if (MapMover.IsZooming
                || OnlineMaps.instance.control.isMapDrag
                || Core.Controls.StartTouch()
                || (MapGesturesController.Instance.IsMapDragged && !Core.Controls.EndTouch()))
            {
                for (int i = 0; i < _clusters.Count; i++)
                {
                    Cluster3d markerObject = _clusters[i];
                    if (!UpdateMarker(markerObject))
                    {
                        _clusters[i].SetActiveNoAnim(false);
                    }
                }

                return _clusterList.Count > 0;
            }

            _markersToCheck.Clear();
            _clusterList.Clear();
            _markersToCheck.AddRange(pinsData);

            // At or above GetZoom nothing is grouped, so _clusterList stays empty, every pooled
            // cluster is hidden, and false is returned.
            if (OnlineMaps.instance.floatZoom < GetZoom)
            {
                var distance = CalculateDistanceThreshold(OnlineMaps.instance.floatZoom);

                // Grouping is greedy and starts from the end of pinsData. Each pin not yet
                // absorbed seeds a group, which takes every remaining pin within the distance
                // threshold. Every visited pin is removed from pinsData, so the caller's list is
                // empty afterwards.
                for (int i = pinsData.Count - 1; i >= 0; i--)
                {
                    if (!_markersToCheck.Contains(pinsData[i]))
                    {
                        pinsData.RemoveAt(i);
                        continue;
                    }

                    var newCluster = new MarkerCluster();

                    _markersToCheck.Remove(pinsData[i]);

                    for (int j = _markersToCheck.Count - 1; j >= 0; j--)
                    {
                        // The distance compared is the magnitude of the vector that
                        // DistanceBetweenPoints returns for the two coordinates.
                        var result = OnlineMapsUtils.DistanceBetweenPoints(_markersToCheck[j].GetCoords(), pinsData[i].GetCoords());
                        if (result.magnitude < distance)
                        {
                            newCluster.markers.Add(_markersToCheck[j]);
                            _markersToCheck.RemoveAt(j);
                        }
                    }

                    // The seed is added last, so every group holds at least one marker.
                    newCluster.markers.Add(pinsData[i]);

                    pinsData.RemoveAt(i);
                    _clusterList.Add(newCluster);
                    newCluster.UpdateCenter();
                }
            }

            // Each group is drawn as a pooled cluster at its centre, showing its marker count.
            // UpdateMarker runs after activation, so a cluster that lands off screen is hidden
            // again.
            for (int i = 0; i < _clusterList.Count; i++)
            {
                Cluster3d clusterTemp;
                if (_clusters.Count <= i)
                {
                    clusterTemp = Instantiate(clusterPrefab, container);
                    clusterTemp.UpdatePinSize(SettingsController.Instance.PinSize);
                    _clusters.Add(clusterTemp);
                }
                else
                {
                    clusterTemp = _clusters[i];
                }

                MarkerCluster marker = _clusterList[i];
                marker.UpdateCenter();
                clusterTemp.SetNewCoords(marker.center);
                clusterTemp.SetColor(color);
                clusterTemp.SetCount(_clusterList[i].markers.Count);
                clusterTemp.button.onClick.RemoveAllListeners();
                clusterTemp.button.onClick.AddListener(ZoomToCluster);
                clusterTemp.SetActiveNoAnim(true);
                UpdateMarker(clusterTemp);
            }

            if (_clusterList.Count < _clusters.Count)
            {
                for (int i = _clusterList.Count; i < _clusters.Count; i++)
                {
                    _clusters[i].SetActiveNoAnim(false);
                }
            }

            return _clusterList.Count > 0;
        }

        public float _currentZoom { get; set; }

        public bool UpdateMarker(Marker3dBase marker, Vector2 offset = default)
        {
            // Locked markers are neither moved nor hidden. A marker whose screen point lies
            // outside the screen rectangle is hidden, and false is returned.
            if (marker.IsLocked)
            {
                return false;
            }

            Vector2 point = control.GetScreenPosition(marker.Coords.x, marker.Coords.y);

            var hide = point.x < 0 || point.x > Screen.width || point.y < 0 || point.y > Screen.height;

            if (hide)
            {
                if (marker.IsEnabled)
                {
                    marker.SetActive(false);
                }

                return false;
            }

            // Markers are shown again only when the map is not zooming. During a zoom they stay
            // hidden but are still positioned.
            if (!marker.IsEnabled && !MapMover.IsZooming)
            {
                marker.SetActive(true);
            }

            // Converts the screen point to viewport space and then to a position centred on the
            // container. With an 800x600 container, viewport (1, 0) maps to (400, -300).
            Vector3 viewport = worldCamera.ScreenToViewportPoint(point);
            var canvasPosition = new Vector2((viewport.x * container.sizeDelta.x) - (container.sizeDelta.x * 0.5f),
                                 (viewport.y * container.sizeDelta.y) - (container.sizeDelta.y * 0.5f));
            marker.SetLocalPosition(canvasPosition + offset); // Aplica o deslocamento

            return true;
        }

        /// <summary>
        /// Uses the same conversion as UpdateMarker but skips the lock and off-screen checks.
        /// </summary>
        public void UpdateMarkerPosition(Marker3dBase marker, Vector2 offset = default)
        {
            Vector2 point = control.GetScreenPosition(marker.Coords.x, marker.Coords.y);
            Vector3 viewport = worldCamera.ScreenToViewportPoint(point);
            var canvasPosition = new Vector2((viewport.x * container.sizeDelta.x) - (container.sizeDelta.x * 0.5f),
                                             (viewport.y * container.sizeDelta.y) - (container.sizeDelta.y * 0.5f));
            marker.SetLocalPosition(canvasPosition + offset);
        }

        /// <summary>
        /// With baseDistance 0.07 and decayFactor 2, zoom 15 gives 0.07 × 2^5 = 2.24, zoom 12 gives
        /// 17.92, and zoom 20 or more gives 0.07. Each zoom step down doubles the radius.
        /// </summary>
        private float CalculateDistanceThreshold(float zoomLevel)
        {
            // Calcula a diferença entre o nível de zoom atual e o máximo
            float zoomDifference = Mathf.Max(0, 20 - zoomLevel);
            // Calcula a distância de threshold com base na diferença de zoom
            return baseDistance * Mathf.Pow(decayFactor, zoomDifference);
        }

        /// <summary>
        /// Works like UpdateMarker but takes the position from the marker's data longitude and
        /// latitude, and applies no offset.
        /// </summary>
        public bool UpdateMarker<T>(Marker3dBaseGeneric<T> marker) where T : SysalinMapObject
        {
            if (marker.IsLocked)
            {
                return false;
            }

            Vector2 point = control.GetScreenPosition(marker.data.longitude, marker.data.latitude);

            var hide = point.x < 0 || point.x > Screen.width || point.y < 0 || point.y > Screen.height;
            if (hide)
            {
                if (marker.IsEnabled)
                {
                    marker.SetActive(false);
                }

                return false;
            }

            if (!marker.IsEnabled && !MapMover.IsZooming)
            {
                marker.SetActive(true);
            }

            Vector3 viewport = worldCamera.ScreenToViewportPoint(point);
            var canvasPosition = new Vector2((viewport.x * container.sizeDelta.x) - (container.sizeDelta.x * 0.5f),
                                 (viewport.y * container.sizeDelta.y) - (container.sizeDelta.y * 0.5f));
            marker.SetLocalPosition(canvasPosition);
            return true;
        }

        /// <summary>
        /// Positions a marker that is not locked from its data, without showing or hiding it.
        /// </summary>
        public void UpdatePosition<T>(Marker3dBaseGeneric<T> marker) where T : SysalinMapObject
        {
            if (marker.IsLocked)
            {
                return;
            }
            Vector2 point = control.GetScreenPosition(marker.data.longitude, marker.data.latitude);
            Vector3 viewport = worldCamera.ScreenToViewportPoint(point);
            var canvasPosition = new Vector2((viewport.x * container.sizeDelta.x) - (container.sizeDelta.x * 0.5f),
                                 (viewport.y * container.sizeDelta.y) - (container.sizeDelta.y * 0.5f));
            marker.SetLocalPosition(canvasPosition);
        }

        /// <summary>
        /// Rescales the pooled clusters; newly created ones take SettingsController's PinSize when
        /// they are instantiated.
        /// </summary>
        public void UpdatePinSize(float multiplier)
        {
            foreach (Cluster3d marker in _clusters)
            {
                marker.UpdatePinSize(multiplier);
            }
        }

        public void HideMarkers()
        {
            foreach (Cluster3d clusterObject in _clusters)
            {
                clusterObject.SetActiveNoAnim(false);
            }
        }

        /// <summary>
        /// Only enabled clusters are touched. With an active area, each one is hidden and then
        /// passed to TryEnable; a cluster that falls off screen is also passed to TryEnable.
        /// </summary>
        public void UpdateClusters()
        {
            foreach (Cluster3d cluster in _clusters)
            {
                if (!cluster || !cluster.IsEnabled)
                {
                    continue;
                }

                if (HasActiveArea)
                {
                    cluster.SetActive(false);
                    cluster.TryEnable();
                    continue;
                }

                if (!UpdateMarker(cluster))
                {
                    cluster.TryEnable();
                }
            }
        }

        /// <summary>
        /// Places a marker at a raw screen position, such as a pointer position, without changing
        /// its coordinates.
        /// </summary>
        public void MoveMarker(Marker3dBase marker3d, Vector2 eventDataPosition)
        {
            Vector3 viewport = worldCamera.ScreenToViewportPoint(eventDataPosition);
            var     position = new Vector2(viewport.x * container.sizeDelta.x - container.sizeDelta.x * 0.5f, viewport.y * container.sizeDelta.y - container.sizeDelta.y * 0.5f);
            marker3d.SetLocalPosition(position);
        }

        /// <summary>
        /// Works the opposite way to UpdateMarker: it turns the marker's world position into a
        /// screen point and then into map coordinates, which are stored on the marker. It does
        /// nothing when there is no control or camera.
        /// </summary>
        public void UpdateMarkerCoords(Marker3dBase marker3d)
        {
            if (!control)
            {
                return;
            }

            if (!worldCamera)
            {
                return;
            }

            Vector2 info = control.GetCoords(worldCamera.WorldToScreenPoint(marker3d.transform.position));

            marker3d.SetNewCoords(info);
        }
    }
}
