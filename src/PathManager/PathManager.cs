/*
 * Draws a fetched path on an OnlineMaps tile map as a gradient polyline with start and end
 * markers, and can move the map to frame the path and then take a screenshot. The InitPath
 * overloads reduce a date to milliseconds and start a coroutine that clears the previous path,
 * waits for SysalinListAPI.FetchPath, copies its points into _pathPoints and renders them.
 * UpdatePath also runs on every map zoom or position change, since the world positions of the
 * coordinates shift as the map moves; each run rebuilds _renderPoints, places the markers and
 * turns the start marker's child along the first segment. _renderPoints is the shared state: its
 * count decides IsPathDrawn, which gates rotation, focusing and screenshots, and its bounding box
 * drives FocusOnPath. Start must run first, because it caches the map, the control and the
 * Polyline that the other methods use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using Map;
using Shapes;
using UnityEngine;
using Utils;
using Helper = Utils.Helper;
using Random = UnityEngine.Random;

namespace PathManager
{
    public class PathManager : MonoBehaviour
    {
        #region Serialized fields

        /// <summary>
        /// Width given to every PolylinePoint that SetPoints builds.
        /// </summary>
        [SerializeField, Range(0f, 20f)] private float _lineThickness = 3f;
        [SerializeField, Range(0f, 1f)] public float _linePercent = 1f;
        /// <summary>
        /// Sampled from t = 0 at the first path point to t = 1 at the last, so the colour runs from
        /// start to end.
        /// </summary>
        [SerializeField] private Gradient _gradient;
        /// <summary>
        /// Copied to Polyline.Closed on every SetPoints call.
        /// </summary>
        [SerializeField] private bool _doClose;

        [SerializeField] private GameObject _startMarkerPrefab;
        [SerializeField] private GameObject _endMarkerPrefab;
        /// <summary>
        /// Applied once, when a marker is created; markers that already exist keep their scale.
        /// </summary>
        [SerializeField] private float _markerScale;

        [SerializeField] private LocationController _locationController;
        [SerializeField] private MapMover mapMover;
        [SerializeField] private CanvasToScreenPosition rect;
        [SerializeField] private ScreenshotMaker _screenshotMaker;

        #endregion

        #region Private Fields

        /// <summary>
        /// Set when a screenshot sequence starts and cleared 0.1 s after the capture, so repeated
        /// calls in between are ignored.
        /// </summary>
        private bool _isTakingScreenshot;

        private OnlineMaps _map;
        private OnlineMapsTileSetControl _control;
        private Polyline _polyline;

        /// <summary>
        /// Created lazily in ShowMarkers and removed and nulled in ClearPath, so each path gets
        /// fresh markers.
        /// </summary>
        private OnlineMapsMarker3D _startMarker;
        private OnlineMapsMarker3D _endMarker;

        /// <summary>
        /// Subtracted from the fitted zoom in FocusOnPath, which leaves some margin around the
        /// path.
        /// </summary>
        private float _zoomOffset = 2f;
        /// <summary>
        /// Coordinate pairs as fetched; the same x,y pair goes to GetWorldPosition and to marker
        /// SetPosition.
        /// </summary>
        private List<Vector2> _pathPoints = new List<Vector2>();
        /// <summary>
        /// World-space copies of the path points with colour and width, rebuilt on each redraw.
        /// </summary>
        private List<PolylinePoint> _renderPoints = new List<PolylinePoint>();

        #endregion

        #region Public Fields

        /// <summary>
        /// When false, UpdatePath returns at once, so map movement leaves the current line as it
        /// is.
        /// </summary>
        public bool canDrawPath = true;
        public bool isInListMode;

        #endregion

        #region Getters / Setters

        /// <summary>
        /// True once SetPoints has filled _renderPoints; UpdatePath empties the list first, so a
        /// path of fewer than two points reads as not drawn.
        /// </summary>
        public bool IsPathDrawn => _renderPoints.Count > 0;

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// Caches the map singletons and the Polyline on this object, then subscribes UpdatePath so
        /// the line follows every zoom and pan.
        /// </summary>
        private IEnumerator Start()
        {
            _map = OnlineMaps.instance;
            _control = OnlineMapsTileSetControl.instance;

            _polyline = GetComponent<Polyline>();

            OnlineMaps.instance.OnChangeZoom += UpdatePath;
            OnlineMaps.instance.OnChangePosition += UpdatePath;

            // The coroutine ends once SysalinAPI.IsInitialized becomes true; nothing runs after
            // the wait.
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);

        }

        #endregion

        #region Public methods
        public void InitPath()
        {
            InitPath("07ad6ff9f00a41d2abe36d603c76251a" , 1699556400000);
        }
        
        public void InitPath(string user, DateTime date)
        {
            // Formats the date with Helper.UsCulture so that Helper.GetMillisecondsDate receives
            // the string in that culture's layout.
            InitPath(user, Helper.GetMillisecondsDate(date.ToString(Helper.UsCulture)));
        }

        public void InitPath(string user, long date)
        {
            StartCoroutine(GetPathForUser(user, date));
        }

        #endregion

        #region Private methods

        private IEnumerator GetPathForUser(string user, long date)
        {
            // Clearing first keeps AddRange from appending the new points to the old path.
            ClearPath();

            // Yielding the fetch keeps SysalinListAPI.pathPoints from being read before FetchPath
            // finishes.
            yield return SysalinListAPI.FetchPath(user, date);

            _pathPoints.AddRange(SysalinListAPI.pathPoints);
            UpdatePath();
        }
        
        public void ClearPath()
        {
            // The markers are nulled after removal so that ShowMarkers creates new ones next time.
            if(_startMarker != null)
                OnlineMapsMarker3DManager.RemoveItem(_startMarker);
            _startMarker = null;
            if(_endMarker != null)
                OnlineMapsMarker3DManager.RemoveItem(_endMarker);
            _endMarker = null;
            
            _polyline.SetPoints(Array.Empty<Vector2>());
                
            // _renderPoints is not cleared here, so IsPathDrawn keeps its value until UpdatePath
            // next runs.
            _pathPoints.Clear();
            
            _polyline.points = new List<PolylinePoint>();
        }

        private void UpdatePath()
        {
            if (!canDrawPath)
                return;

            _renderPoints.Clear();

            if (_pathPoints.Count < 2)
            {
                return;
            }

            SetPoints(_pathPoints);

            // The markers are placed before RotateStartMarker because that method returns early
            // when the start marker is null.
            ShowMarkers(_pathPoints[0], _pathPoints[^1]);

            RotateStartMarker(_pathPoints);
        }

        /// <summary>
        /// Trims the path to a fraction of its length and redraws it. Example: points (0,0),
        /// (10,0), (10,10) at 0.75 give a total of 20 and a target of 15; (0,0) and (10,0) are kept
        /// with 10 accumulated, then the last segment overshoots by 5, so (10,5) ends the path.
        /// </summary>
        private void UpdatePathLength(List<Vector2> points, float percent)
        {
            var newPoints = new List<Vector2>();
            var pointCount = points.Count;

            if (pointCount < 2) return;

            if (percent < 1f)
            {
                var totalLength = CalculateTotalLength(points);
                var desiredLength = totalLength * percent;
                var accumulatedLength = 0f;

                for (var i = 0; i < pointCount; i++)
                {
                    // At i = 0 the point is measured against itself, so the distance is 0 and the
                    // first point is always kept.
                    var distance = Vector3.Distance(points[i], points[i > 0 ? i - 1 : 0]);

                    if (accumulatedLength + distance > desiredLength)
                    {
                        var extraDistance = accumulatedLength + distance - desiredLength;
                        // Unit vector from the current point back toward the previous one, so the
                        // cut point sits extraDistance short of points[i].
                        var direction = (points[i > 0 ? i - 1 : 0] - points[i]).normalized;
                        var newPoint = points[i] + direction * extraDistance;

                        newPoints.Add(newPoint);
                        break;
                    }

                    newPoints.Add(points[i]);
                    accumulatedLength += distance;
                }
            }
            else
            {
                // With percent 1 or more the caller's list is used without a copy.
                newPoints = points;
            }

            SetPoints(newPoints);

            ShowMarkers(newPoints[0], newPoints[^1]);

            RotateStartMarker(newPoints);
        }

        private void SetPoints(List<Vector2> points)
        {
            _renderPoints.Clear();
            for (var c = 0; c < points.Count; c++)
            {
                var position = points[c];
                // Normalised index used for the gradient; for three points t is 0, 0.5 and 1.
                var t = (float)c / (points.Count - 1);

                // Each coordinate is projected to world space and lifted 0.1 units along world up.
                _renderPoints.Add(new PolylinePoint(_control.GetWorldPosition(position) + Vector3.up * 0.1f,
                    _gradient.Evaluate(t), _lineThickness));
            }

            _polyline.SetPoints(_renderPoints);
            _polyline.Closed = _doClose;
        }

        /// <summary>
        /// Creates the marker at (0, 0); ShowMarkers moves it to its real position right
        /// afterwards.
        /// </summary>
        private void CreateMarkers(ref OnlineMapsMarker3D marker, GameObject markerPrefab)
        {
            marker = OnlineMapsMarker3DManager.CreateItem(0, 0, markerPrefab);
            marker.scale = _markerScale;
        }


        private void ShowMarkers(Vector3 startPosition, Vector3 endPosition)
        {
            if (_startMarker == null)
            {
                CreateMarkers(ref _startMarker, _startMarkerPrefab);
            }

            if (_endMarker == null)
            {
                CreateMarkers(ref _endMarker, _endMarkerPrefab);
            }

            _startMarker.SetPosition(startPosition.x, startPosition.y);
            _endMarker.SetPosition(endPosition.x, endPosition.y);
        }

        private void RotateStartMarker(List<Vector2> points)
        {
            // These checks return quietly if the path, the marker or its first child is missing,
            // because the rotation is applied to that child.
            if (!IsPathDrawn) return;
            if (points.Count < 2) return;
            if (_startMarker == null) return;
            if (!_startMarker.transform) return;
            if (_startMarker.transform.childCount == 0) return;

            // The direction runs from the second point toward the first, measured in world space
            // so that it matches the drawn line.
            var dir = (_control.GetWorldPosition(points[0]) - _control.GetWorldPosition(points[1])).normalized;
            // Heading on the map plane (x/z) in degrees; Euler y turns clockwise seen from above,
            // so the counter-clockwise Atan2 angle is negated before the 90 offset.
            float angleDeg = 90 - Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg;

            // Only the child's yaw changes; its local x and z rotation are kept.
            var target = _startMarker.transform.GetChild(0);
            var currentEuler = target.localRotation.eulerAngles;
            target.localRotation = Quaternion.Euler(currentEuler.x, angleDeg, currentEuler.z);
        }

        public void TakePathScreenshot()
        {
            if (!IsPathDrawn)
                return;

            // Ignores calls while a capture is pending, so overlapping coroutines never start.
            if (!_isTakingScreenshot)
            {
                _isTakingScreenshot = true;
                StartCoroutine(TakeScreenshotCO(1.5f));
            }
        }

        private IEnumerator TakeScreenshotCO(float screenshotDelay = 1)
        {
            // Focusing runs as its own coroutine and is not awaited; with the default 0.2 s it
            // ends well inside the 1.5 s delay.
            StartCoroutine(FocusOnPath());

            // Real-time waits are not affected by Time.timeScale.
            yield return new WaitForSecondsRealtime(screenshotDelay);
            
            _screenshotMaker.TakeScreenshot(true);
            
            yield return new WaitForSecondsRealtime(0.1f);
            _isTakingScreenshot = false;
        }

        public IEnumerator FocusOnPath(float duration = 0.2f)
        {
            if (!IsPathDrawn)
                yield break;

            // The box is computed from the world-space render points, so its x and z extents lie
            // on the map plane.
            var bounds = CalculateBoundingBox(_renderPoints);

            var center = bounds.center;
            var mainCamera = Camera.main;
            // Calc zoom based on camera.
            var rightTopPoint = new Vector3(0f, 0f, mainCamera.nearClipPlane);
            var leftTopPoint = new Vector3(Screen.width, 0f, mainCamera.nearClipPlane);
            var leftBottomPoint =
                new Vector3(0, Screen.height, mainCamera.nearClipPlane);
            var rightBottomPoint = new Vector3(0f, 0f, mainCamera.nearClipPlane);

            var pointX = mainCamera.ScreenToWorldPoint(rightTopPoint).x;
            var pointX2 = mainCamera.ScreenToWorldPoint(leftTopPoint).x;

            var pointY = mainCamera.ScreenToWorldPoint(leftBottomPoint).y;
            var pointY2 = mainCamera.ScreenToWorldPoint(rightBottomPoint).y;

            // The camera's visible width and height at the near clip plane, taken from the screen
            // corners projected into the world.
            var cameraBounds = new Bounds();
            cameraBounds.center = new Vector3((pointX + pointX2) / 2f, (pointY + pointY2) / 2f, 0);
            cameraBounds.size = new Vector3(Mathf.Abs(pointX2 - pointX), Mathf.Abs(pointY - pointY2), 0);
            var z = cameraBounds;

            // The zoom that fits the path's wider extent on the map plane into the camera's width,
            // from the map's current zoom as each level doubles the scale, clamped to 1..20.999,
            // then reduced by _zoomOffset, giving a range of -1 to 18.999.
            var fit = z.size.x / Mathf.Max(bounds.size.x, bounds.size.z);
            // Example: a camera width of 10 over a path extent of 40 gives fit 0.25 and log2 = -2;
            // at map zoom 15 that is 13, and 11 after the offset.
            var zoom = Mathf.Clamp(_map.floatZoom + Mathf.Log(fit, 2), 1, 20.999f) - _zoomOffset;

            // Final target coordinates, taken once from the path's centre before the animation
            // starts.
            _control.GetCoordsByWorldPosition(center, out var lng, out var lat);

            var time = 0f;
            while (time < duration)
            {
                // Eased progress; because each frame lerps from the map's current position and
                // zoom, the motion compounds toward the target.
                var dt = EaseOutQuart(time / duration);

                _map.GetPosition(out var currentLng, out var currentLat);
                Vector3 position = new Vector2((float)currentLat, (float)currentLng);
                var mapCenter = Vector3.Lerp(position, center, dt);
                _control.GetCoordsByWorldPosition(mapCenter, out double lng2, out double lat2);

                _map.SetPositionAndZoom(lng2, lat2, Mathf.Lerp((float)_map.zoom, zoom, dt));

                // Uses scaled frame time, so the animation follows Time.timeScale.
                time += Time.deltaTime;
                yield return null;
            }

            // The loop stops before progress reaches 1, so the exact target position and zoom are
            // set at the end.
            _map.SetPositionAndZoom(lng, lat, zoom);
        }

        private Bounds CalculateBoundingBox(List<PolylinePoint> vertices)
        {
            if (vertices.Count == 0)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }

            // Starting from the first vertex with zero size keeps the world origin out of the box
            // unless a point lies there.
            var bounds = new Bounds(vertices[0].point, Vector3.zero);

            foreach (var vertex in vertices)
            {
                bounds.Encapsulate(vertex.point);
            }

            return bounds;
        }

        /// <summary>
        /// Quartic ease-out: t = 0 gives 0, t = 0.5 gives 0.9375, t = 1 gives 1.
        /// </summary>
        private float EaseOutQuart(float t)
        {
            return 1f - Mathf.Pow(t - 1f, 4f);
        }

        /// <summary>
        /// Sum of straight-line distances in coordinate units; for fewer than two points the loop
        /// does not run and the result is 0.
        /// </summary>
        private float CalculateTotalLength(List<Vector2> points)
        {
            var totalLength = 0f;
            for (var i = 0; i < points.Count - 1; ++i)
            {
                totalLength += Vector2.Distance(points[i], points[i + 1]);
            }

            return totalLength;
        }

        /// <summary>
        /// Uses OnlineMapsUtils.DistanceBetweenPointsD for each segment, adds them up in double and
        /// casts the total to float only at the end.
        /// </summary>
        private float CalculateTotalLengthInKM(List<Vector2> points)
        {
            var totalLength = 0d;
            for (var i = 0; i < points.Count - 1; ++i)
            {
                totalLength += OnlineMapsUtils.DistanceBetweenPointsD(points[i], points[i + 1]);
            }

            return (float)totalLength;
        }

        #endregion
    }
}
