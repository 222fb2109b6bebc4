/*
 * Draws driving routes on an OnlineMaps map. The CreatePath overloads turn markers or points into
 * longitude/latitude pairs and start a coroutine. The coroutine asks Google Directions for each
 * consecutive pair in turn, then keeps each leg as its own MapPath or joins them all into one. All
 * paths are redrawn whenever the map moves or zooms. ClearPaths destroys them.
 */
using System.Collections;
using System.Collections.Generic;
using Markers;
using UnityEngine;

namespace Sysalin.Maps
{
    public class MapPathManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake replaces any earlier one.
        /// </summary>
        public static MapPathManager Instance;

        [SerializeField] private float pathWidth;
        /// <summary>
        /// Colours are cycled by path index. The array must not be empty when a path is made,
        /// because the modulo by length 0 throws DivideByZeroException.
        /// </summary>
        [SerializeField] private Color[] arrayOfPathColors = { };
        private List<MapPath> listOfPathPatches = new List<MapPath>();

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            OnlineMaps.instance.OnChangePosition += UpdatePath;
            OnlineMaps.instance.OnChangeZoom += UpdatePath;
        }

        private void OnDestroy()
        {
            // Checked because the map may already be destroyed when this object is.
            if (OnlineMaps.instance)
            {
                OnlineMaps.instance.OnChangePosition -= UpdatePath;
                OnlineMaps.instance.OnChangeZoom -= UpdatePath;
            }
        }

        public void CreatePath(Marker3d startPoint, Marker3d endPoint)
        {
            // x holds longitude and y latitude; the double coordinates are narrowed to float.
            Vector2 start = new Vector2((float)startPoint.data.longitude, (float)startPoint.data.latitude);
            Vector2 end = new Vector2((float)endPoint.data.longitude, (float)endPoint.data.latitude);

            // With only two points there is a single leg, so separate and joined modes draw the
            // same path.
            CreatePath(new Vector2[] { start, end }, true);
        }

        public void CreatePath(Vector2 startPoint, Vector2 endPoint)
        {
            CreatePath(new Vector2[] { startPoint, endPoint }, true);
        }

        public void CreatePath(Marker3d[] points, bool treatPathBetweenMarkersSeparate = false)
        {
            List<Vector2> newPoints = new List<Vector2>();
            foreach (var point in points)
            {
                newPoints.Add(new Vector2((float)point.data.longitude, (float)point.data.latitude));
            }
            CreatePath(newPoints.ToArray(), treatPathBetweenMarkersSeparate);
        }

        public void CreatePath(Vector2[] points, bool treatPathBetweenMarkersSeparate = false)
        {
            if (points.Length < 2)
            {
                Debug.Log("Not enough points to create a path.");
                return;
            }

            StartCoroutine(CreatePathRoutine(points, treatPathBetweenMarkersSeparate));
        }

        IEnumerator CreatePathRoutine(Vector2[] points, bool isSeperatePath)
        {
            List<OnlineMapsVector2d> listOfPoints = new List<OnlineMapsVector2d>();
            // n points make n-1 legs: 4 points send 3 requests, one after another, so joined legs
            // stay in route order.
            for (int i = 0; i < points.Length - 1; i++)
            {
                Vector2 start = points[i];
                Vector2 end = points[i + 1];

                OnlineMapsGoogleDirections dir = new OnlineMapsGoogleDirections(OnlineMapsKeyManager.GoogleMaps(), start, end);
                dir.OnComplete += delegate (string response)
                {
                    OnlineMapsGoogleDirectionsResult result = OnlineMapsGoogleDirections.GetResult(response);
                    // A failed or route-less response is skipped, so that leg is missing from the
                    // drawing. Only the first route's overview polyline is used.
                    if (result == null || result.routes.Length <= 0) return;

                    if (isSeperatePath) AddPath(result.routes[0].overview_polylineD);
                    else
                        listOfPoints.AddRange(result.routes[0].overview_polylineD);
                };
                dir.Send();

                // Waits for this leg's request before sending the next.
                yield return dir.GetWWW();
            }
            if (!isSeperatePath)
            {
                AddPath(listOfPoints.ToArray());
            }

            // Redraws at once so new paths appear without waiting for the map to move.
            UpdatePath();
        }

        private void OnRequestComplete(string response)
        {
            OnlineMapsGoogleDirectionsResult result = OnlineMapsGoogleDirections.GetResult(response);

            if (result == null || result.routes.Length <= 0)
            {
                Debug.Log("No result");
                return;
            }

            AddPath(result.routes[0].overview_polylineD);

            UpdatePath();
        }

        private void AddPath(OnlineMapsVector2d[] points)
        {
            listOfPathPatches.Add(CreateMapPath(points));
        }

        private MapPath CreateMapPath(OnlineMapsVector2d[] points)
        {
            // The index is the count before the new path is added: with 3 colours, the fourth path
            // (count 3) uses colour 0.
            var drawingColor = arrayOfPathColors[GetPathCount() % arrayOfPathColors.Length];
            MapPath line = new MapPath(points, this.pathWidth, drawingColor);
            line.Initialize(transform, true);
            return line;
        }

        public void AppendPath(MapPath mapPath, OnlineMapsVector2d[] points)
        {
            mapPath.AppendPath(points, false);
        }

        private void UpdatePath()
        {
            foreach (var points in listOfPathPatches)
            {
                points.UpdateRenderer();
            }
        }

        public MapPath GetPath(int index)
        {
            // Only the upper bound is checked; a negative index reaches the list indexer, which
            // throws ArgumentOutOfRangeException.
            if (index >= listOfPathPatches.Count)
            {
                Debug.Log("No path available in this index.");
                return null;
            }

            return listOfPathPatches[index];
        }

        public int GetPathCount()
        {
            return listOfPathPatches.Count;
        }

        public void ClearPaths()
        {
            // Each path's GameObject is destroyed before the list is emptied, so no drawn line
            // outlives its entry.
            foreach (var patches in listOfPathPatches)
            {
                Destroy(patches.GetPathTransform().gameObject);
            }

            listOfPathPatches.Clear();
        }
    }
}
