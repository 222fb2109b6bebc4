/*
 * Draws one editable map area as an outline, a filled polygon and a label, built from a list of
 * AreaPoint objects, and keeps those points in step with the pins of the SysalinArea it holds.
 * SetData loads the record and picks a color. It then calls UpdateData to rebuild the on-screen
 * shape and ApplyChanges to recompute the area, center, zoom and bounds, writing the bounds back
 * into the record. AddPoint, InsertPoint, RemoveSoft and ResetPoints change points and data.pins
 * together, so their order stays matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using Shapes;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Markers
{
    public class Area3d : MonoBehaviour
    {
        [SerializeField] private Polyline outline;
        [SerializeField] private TextMeshProUGUI label;

        [SerializeField] private Polygon poly;
        [SerializeField] private Color[] colors;
        [SerializeField] private Color selectColor, editColor;

        /// <summary>
        /// Kept in the same order as data.pins; every add, insert and remove below changes both
        /// lists.
        /// </summary>
        public List<AreaPoint> points;

        private Color _color;

        private List<Vector2> _linePoints = new();
        private bool _randomColors = true;

        /// <summary>
        /// Pin positions as (longitude, latitude), refreshed by CalculateArea. If the pins become
        /// empty, CalculateArea returns early and this list keeps its previous value.
        /// </summary>
        private List<Vector2> _markerPositions;
        public List<Vector2> markerPositions => _markerPositions;

        [field: SerializeField] public SysalinArea data { get; private set; }

        public Dictionary<string, SysalinMarker> markers { get; set; } = new();

        public Vector2 center;
        public float zoom;
        public double Area { get; private set; }
        public bool InEditMode { get; set; }

        public Map.MapBounds Bounds = new(new OnlineMapsVector2d(0, 0), new OnlineMapsVector2d(0, 0));

        private void Awake()
        {
            points ??= new List<AreaPoint>();
        }

        public void Select()
        {
            poly.Color = selectColor;
            label.gameObject.SetActive(false);
        }

        public void Deselect()
        {
            poly.Color = _color;
            label.gameObject.SetActive(true);
        }

        public void TogglePin(bool enable)
        {
            label.gameObject.SetActive(!enable);
        }

        /// <summary>
        /// CloseEditMode undoes this but leaves the polygon in the selection color, not the base
        /// color.
        /// </summary>
        public void SetEditMode()
        {
            InEditMode = true;
            poly.Color = editColor;
            foreach (var p in points)
            {
                p.BeginEdit();
            }
        }

        public void CloseEditMode()
        {
            InEditMode = false;
            poly.Color = selectColor;
            foreach (var p in points)
            {
                p.EndEdit();
            }
        }

        /// <summary>
        /// When _randomColors is set, a random palette entry is used and the method returns before
        /// the darkening step. Otherwise the color is the creator's pin color, found by
        /// createUserUuid. A missing record, a missing user or a black pin color gives gray.
        /// </summary>
        public void UpdateBgColor()
        {
            if (_randomColors)
            {
                var idx = UnityEngine.Random.Range(0, colors.Length);
                _color = colors[idx];
                return;
            }

            if (data != null && !string.IsNullOrWhiteSpace(data.createUserUuid))
            {
                if (SysalinAPI.users.TryGetValue(data.createUserUuid, out var user))
                {
                    _color = user.pinColor == Color.black ? Color.gray : user.pinColor;
                }
                else
                {
                    _color = Color.gray;
                }
            }
            else
            {
                _color = Color.gray;
            }

            // Very light colors are darkened: white (1, 1, 1) becomes (0.6, 0.6, 0.6), while (0.7,
            // 0.5, 0.9) is unchanged because green is not above 0.6.
            if (_color.r > 0.6f && _color.g > 0.6f && _color.b > 0.6f)
            {
                _color.r -= 0.4f;
                _color.g -= 0.4f;
                _color.b -= 0.4f;
            }
        }

        public void SetData(SysalinArea newData)
        {
            Bounds = new Map.MapBounds(new OnlineMapsVector2d(newData.longitude, newData.latitude),
                new OnlineMapsVector2d(newData.longitude2, newData.latitude2));
            data = newData;

            // Clear, white and black count as no color set, so UpdateBgColor picks one instead.
            if (newData.color == Color.clear || newData.color == Color.white || newData.color == Color.black)
            {
                UpdateBgColor();
            }
            else
            {
                _color = newData.color;
            }

            // _endColor is the color Complete applies, so it starts as the base color.
            _endColor = _color;

            SetColors(false, _color);
            IsEnabled = true;

            // ApplyChanges recomputes the bounds from the points and overwrites the corner
            // coordinates just read from newData.
            UpdateData();
            ApplyChanges();
        }

        /// <summary>
        /// The pins supply _markerPositions, while the area value is taken from the corners of the
        /// AreaPoint list.
        /// </summary>
        private void CalculateArea()
        {
            if (data.pins == null || data.pins.Count == 0)
            {
                Area = 0;
                return;
            }

            _markerPositions = data.pins.Select(p => new Vector2((float)p.longitude, (float)p.latitude)).ToList();
            var polygonCorners = points.Select(p => new OnlineMapsVector2d(p.data.longitude, p.data.latitude)).ToArray();


            Area = JobsHelper.PolygonArea(polygonCorners);
        }

        /// <summary>
        /// Duplicates are dropped first. Fewer than three distinct positions, or none computed yet,
        /// give false. Coordinates are cast to float.
        /// </summary>
        public bool IsPointInside(double longitude, double latitude)
        {
            var positions = _markerPositions?.Distinct().ToList();
            return positions is { Count: > 2 } &&
                   JobsHelper.IsPointInside(positions, new Vector2((float)longitude, (float)latitude));
        }

        /// <summary>
        /// After copying the edits, SetData runs on the same record so color, bounds and shape are
        /// refreshed.
        /// </summary>
        public void UpdateData(AreaScroll areaScroll)
        {
            data.label = areaScroll.label;
            data.descript = areaScroll.descript;

            foreach (var userUuid in areaScroll.userId)
            {
                data.TryAddUser(userUuid);
            }

            SetData(data);
            UpdateData();
        }

        /// <summary>
        /// Skips any point within 0.01 of a point already kept: points at (0,0), (0.005,0) and
        /// (1,0) keep only (0,0) and (1,0).
        /// </summary>
        public void UpdateData()
        {
            _linePoints.Clear();
            var mean = Vector3.zero;
            var pCount = points.Count;

            // The first point is always kept, so the division below is never by zero.
            if (pCount > 0)
            {
                foreach (var point in points)
                {
                    var add = false;
                    var localPosition = point.rectTransform.localPosition;

                    foreach (var p in _linePoints)
                    {
                        if (Vector2.Distance(p, localPosition) > 0.01f) continue;
                        add = true;
                        break;
                    }

                    if (add) continue;

                    _linePoints.Add(localPosition);
                    mean += localPosition;
                }

                // The label sits at the mean of the kept points.
                mean /= _linePoints.Count;

                label.transform.localPosition = mean;
            }

            // Fewer than three distinct points cannot form a shape, so the outline and fill are
            // cleared.
            if (_linePoints.Count > 2)
            {
                outline.SetPoints(_linePoints);
                poly.SetPoints(_linePoints);
            }
            else
            {
                outline.SetPoints(Array.Empty<Vector2>());
                poly.SetPoints(Array.Empty<Vector2>());
            }

            label.text = data.label;
        }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Does nothing when the state is unchanged unless forced. Otherwise it switches the points
        /// and this object on or off, then sets the alpha.
        /// </summary>
        public void SetActive(bool enable, bool forced, bool toggle)
        {
            if (IsEnabled == enable && !forced) return;

            IsEnabled = enable;
            EnableInternal(IsEnabled);

            UpdateMax(toggle);
        }

        public void UpdateMax(bool toggle)
        {
            SetInternal(IsEnabled, toggle);
        }

        /// <summary>
        /// Sets the target alpha at once, with no fade: 0.3 when toggled, 0.9 otherwise, and 0 when
        /// disabled. The toggled flag is passed as the toggled argument to SetColors.
        /// </summary>
        private void SetInternal(bool enable, bool toggled)
        {
            var maxVal = toggled ? 0.3f : 0.9f;
            var a = enable ? maxVal : 0;
            var startColor = outline.Color;
            startColor.a = Mathf.Min(maxVal, startColor.a);
            _endColor = outline.Color;
            _endColor.a = a;

            _enable = enable;
            _toggled = toggled;
            SetColors(_toggled, _endColor);
        }

        
        private void EnableInternal(bool enable)
        {
            foreach (var p in points)
            {
                if (p.gameObject.activeSelf != enable)
                {
                    p.gameObject.SetActive(enable);
                }
            }

            if (gameObject.activeSelf != enable)
            {
                gameObject.SetActive(enable);
            }
        }
        private bool _enable;
        private bool _toggled;

        /// <summary>
        /// Fades from the current outline color, with its alpha capped at the target maximum,
        /// toward _endColor. The step grows by three times the frame time, so at 60 frames per
        /// second it gains 0.05 per frame and a maximum of 0.9 is reached after about 18 frames.
        /// Complete then snaps to _endColor.
        /// </summary>
        private System.Collections.IEnumerator Fade(bool enable, bool toggled)
        {
            _isRunning = true;
            var maxVal = toggled ? 0.3f : 0.9f;
            var a = enable ? maxVal : 0;
            var startColor = outline.Color;
            startColor.a = Mathf.Min(maxVal, startColor.a);
            _endColor = outline.Color;
            _endColor.a = a;

            var deltaVal = 0.0f;

            _enable = enable;
            _toggled = toggled;
            while (deltaVal < maxVal - 0.001f)
            {
                deltaVal += Time.deltaTime * 3f;
                var current = Color.Lerp(startColor, _endColor, deltaVal);
                SetColors(toggled, current);
                yield return null;
            }

            Complete();
        }

        private bool _isRunning;
        private Color _endColor;

        /// <summary>
        /// Acts only while a fade is marked running: it stops coroutines, applies the final color
        /// and deactivates the area after a fade out.
        /// </summary>
        private void Complete()
        {
            if (!_isRunning)
            {
                return;
            }

            _isRunning = false;
            StopAllCoroutines();
            SetColors(_toggled, _endColor);
            if (!_enable)
            {
                EnableInternal(false);
            }
        }

        /// <summary>
        /// The outline, label and points share the full color, while the fill gets a fraction of
        /// its alpha: a non-toggled alpha of 0.9 becomes 0.3, and a toggled 0.3 becomes 0.06.
        /// </summary>
        private void SetColors(bool toggled, Color current)
        {
            outline.Color = current;
            label.color = current;
            foreach (var p in points)
            {
                p.SetColor(current);
            }

            current.a /= toggled ? 5f : 3f;
            poly.Color = current;
        }

        /// <summary>
        /// Tests all 16 pairs of edges from the two bounds, using float coordinates, and returns at
        /// the first reported crossing.
        /// </summary>
        public bool Intersects(Map.MapBounds otherBounds)
        {
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                {
                    if (OnlineMapsUtils.LineIntersection((float)Bounds.edges[i, 0].x, (float)Bounds.edges[i, 0].y,
                            (float)Bounds.edges[i, 1].x, (float)Bounds.edges[i, 1].y,
                            (float)otherBounds.edges[j, 0].x, (float)otherBounds.edges[j, 0].y,
                            (float)otherBounds.edges[j, 1].x, (float)otherBounds.edges[j, 1].y,
                            out _, out _))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void ApplyChanges()
        {
            Area = 0;
            CalculateArea();

            var zoomAmount = OnlineMaps.instance.zoom;
            // The center and zoom fit the pin positions, or fall back to the current map center
            // and zoom when there are none.
            if (_markerPositions != null && _markerPositions.Count > 0)
            {
                OnlineMapsUtils.GetCenterPointAndZoom(_markerPositions.ToArray(), out center, out zoomAmount);
            }
            else
            {
                center = OnlineMaps.instance.position;
            }

            // Backs off by 0.7 with a floor of 13: a fit zoom of 16 gives 15.3, and 13.5 gives 13.
            zoom = Mathf.Max(zoomAmount - 0.7f, 13);
            // The bounds start inverted so the first point sets every side; with no points they
            // stay inverted.
            Bounds.left = 180;
            Bounds.right = -180;
            Bounds.top = -90;
            Bounds.bottom = 90;
            foreach (var point in points)
            {
                if (point.data.longitude < Bounds.left)
                {
                    Bounds.left = point.data.longitude;
                }

                if (point.data.longitude > Bounds.right)
                {
                    Bounds.right = point.data.longitude;
                }

                if (point.data.latitude > Bounds.top)
                {
                    Bounds.top = point.data.latitude;
                }

                if (point.data.latitude < Bounds.bottom)
                {
                    Bounds.bottom = point.data.latitude;
                }
            }

            // The bounds are rebuilt from their own corners, and those corners are then copied
            // into the record.
            Bounds = new Map.MapBounds(Bounds.SouthWest, Bounds.NorthEast);

            data.longitude = Bounds.SouthWest.x;
            data.latitude = Bounds.SouthWest.y;
            data.longitude2 = Bounds.NorthEast.x;
            data.latitude2 = Bounds.NorthEast.y;
        }

        /// <summary>
        /// Numbers the point from one by the new count; data.pins must exist.
        /// </summary>
        public void AddPoint(AreaPoint areaPoint)
        {
            points.Add(areaPoint);
            data.pins.Add(areaPoint.data);
            areaPoint.data.orderNo = points.Count;
            areaPoint.SetColor(_color);
        }

        /// <summary>
        /// Inserts at the edge whose midpoint is nearest. For A(0,0), B(2,0), C(2,2) and a pin at
        /// (1,-0.1), edge A-B has its midpoint (1,0) at distance 0.1, so the pin goes at index 1,
        /// between A and B, with orderNo 2. With no points it goes first.
        /// </summary>
        public void InsertPoint(AreaPoint areaPoint)
        {
            var pinCoord = new Vector2((float)areaPoint.data.longitude, (float)areaPoint.data.latitude);
            float minDist = float.MaxValue;
            var firstIndex = 0;

            for (var i = 0; i < points.Count; i++)
            {
                var next = i + 1;
                if (next == points.Count)
                {
                    // The closing edge wraps to the first point, so a pin nearest to it is
                    // inserted at index 0, which on the ring lies between the last and first
                    // points.
                    next = 0;
                }

                var firstCoord = new Vector2((float)points[i].data.longitude, (float)points[i].data.latitude);
                var nextCoord = new Vector2((float)points[next].data.longitude, (float)points[next].data.latitude);
                var mid = (firstCoord + nextCoord) / 2;

                var sum = Vector2.Distance(pinCoord, mid);

                // Ties go to the later edge, since only a strictly larger distance is skipped.
                if (sum > minDist)
                    continue;
                
                minDist = sum;
                firstIndex = next;
            }

            points.Insert(firstIndex, areaPoint);
            data.pins.Insert(firstIndex, areaPoint.data);
            areaPoint.data.orderNo = firstIndex + 1;
            areaPoint.SetColor(_color);
        }


        public void RemovePoint(AreaPoint areaPoint)
        {
            RemoveSoft(areaPoint);
            Destroy(areaPoint.gameObject);
        }

        /// <summary>
        /// Detaches the point without destroying it. UpdateData runs even when the point was not in
        /// the list.
        /// </summary>
        public void RemoveSoft(AreaPoint areaPoint)
        {
            if (points.Contains(areaPoint))
            {
                data.pins.Remove(areaPoint.data);
                points.Remove(areaPoint);
            }

            UpdateData();
        }

        public void RemoveAllPoints()
        {
            while (points.Count > 0)
            {
                RemovePoint(points[0]);
            }
        }

        /// <summary>
        /// basePoints must be a different list from points, because points is cleared before
        /// basePoints is read; AddPoint renumbers each point from one.
        /// </summary>
        public void ResetPoints(List<AreaPoint> basePoints)
        {
            data.pins.Clear();
            points.Clear();
            foreach (var item in basePoints)
            {
                AddPoint(item);
            }

            UpdateData();
            ApplyChanges();
        }


        public void EnableRaycast()
        {
            foreach (var point in points)
            {
                point.EnableRaycastTarget(true);
            }
        }
    }
}
