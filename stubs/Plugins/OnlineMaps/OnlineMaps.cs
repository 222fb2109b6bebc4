// Stand-in of Online Maps v3 (Infinity Code): the map component (position, zoom, map type, events), its tileset control
// (screen <-> coordinates <-> world with Web-Mercator math over a plain screen-sized view), camera orbit,
// 3D markers, utilities, tiles and the smooth-zoom demo component. No tiles are drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum OnlineMapsEvents { PositionChanged, ZoomChanged, ChangedAll }

public struct OnlineMapsVector2d
{
    public double x, y;
    public OnlineMapsVector2d(double x, double y) { this.x = x; this.y = y; }
    public double magnitude => Math.Sqrt(x * x + y * y);
    public static implicit operator OnlineMapsVector2d(Vector2 v) => new OnlineMapsVector2d(v.x, v.y);
    public static implicit operator Vector2(OnlineMapsVector2d v) => new Vector2((float)v.x, (float)v.y);
    public static OnlineMapsVector2d operator +(OnlineMapsVector2d a, OnlineMapsVector2d b) => new OnlineMapsVector2d(a.x + b.x, a.y + b.y);
    public static OnlineMapsVector2d operator -(OnlineMapsVector2d a, OnlineMapsVector2d b) => new OnlineMapsVector2d(a.x - b.x, a.y - b.y);
    public static OnlineMapsVector2d operator *(OnlineMapsVector2d a, double f) => new OnlineMapsVector2d(a.x * f, a.y * f);
    public static OnlineMapsVector2d operator /(OnlineMapsVector2d a, double f) => new OnlineMapsVector2d(a.x / f, a.y / f);
    public override string ToString() => $"({x}, {y})";
}

/// <summary>A rectangle of coordinates: left/right are longitudes, top/bottom latitudes.</summary>
public class OnlineMapsGeoRect
{
    public double left, right, top, bottom;
    public OnlineMapsGeoRect() { }
    public OnlineMapsGeoRect(double left, double top, double right, double bottom) { this.left = left; this.top = top; this.right = right; this.bottom = bottom; }
}

/// <summary>Web-Mercator projection (256-pixel tiles).</summary>
public class OnlineMapsProjection
{
    public void CoordinatesToTile(double lng, double lat, int zoom, out double tx, out double ty) => OnlineMapsUtils.LatLongToTile(lng, lat, zoom, out tx, out ty);
    public void TileToCoordinates(double tx, double ty, int zoom, out double lng, out double lat) => OnlineMapsUtils.TileToLatLong(tx, ty, zoom, out lng, out lat);
}

/// <summary>The map: position (x = longitude, y = latitude), zoom and change events.</summary>
public class OnlineMaps : MonoBehaviour
{
    public const int MAXZOOM = 20;
    /// <summary>The zoom limit beyond the tiles' own (the map scales the last tiles up).</summary>
    public const int MAXZOOM_EXT = 24;
    public static OnlineMaps instance;

    /// <summary>The view's size in pixels: the map fills the screen.</summary>
    public int width => Math.Max(1, Screen.width);
    /// <summary>
    /// Both sizes follow the screen here, so resizing the window changes the shown area and its
    /// corners. In Online Maps they are the map's own width and height in pixels, set on the
    /// component.
    /// </summary>
    public int height => Math.Max(1, Screen.height);
    public bool dispatchEvents = true;

    public Action OnChangePosition, OnChangeZoom, OnMapUpdated, OnUpdateBefore, OnUpdateLate;

    [SerializeField] private double longitude, latitude;
    [SerializeField] private float _floatZoom = 3;
    private readonly OnlineMapsProjection _projection = new OnlineMapsProjection();
    private OnlineMapsControlBase _control;
    private bool _needRedraw = true;

    public OnlineMapsProjection projection => _projection;
    public OnlineMapsControlBase control
    {
        get
        {
            if (_control == null) _control = GetComponent<OnlineMapsControlBase>();
            return _control;
        }
    }

    public Vector2 position
    {
        get => new Vector2((float)longitude, (float)latitude);
        set => SetPosition(value.x, value.y);
    }

    public float floatZoom
    {
        get => _floatZoom;
        set
        {
            float z = Mathf.Clamp(value, 1, MAXZOOM_EXT);
            if (Math.Abs(z - _floatZoom) < float.Epsilon) return;
            _floatZoom = z;
            _needRedraw = true;
            if (dispatchEvents) OnChangeZoom?.Invoke();
        }
    }

    public int zoom { get => (int)_floatZoom; set => floatZoom = value; }

    private string _mapType;
    /// <summary>The tiles' provider and type as "provider.type", kept as given; a change redraws the map.</summary>
    public string mapType { get => _mapType; set { _mapType = value; _needRedraw = true; } }

    public Vector2 topLeftPosition { get { GetCorners(out var tl, out _); return tl; } }
    public Vector2 bottomRightPosition { get { GetCorners(out _, out var br); return br; } }

    public void GetPosition(out double lng, out double lat) { lng = longitude; lat = latitude; }

    public void SetPosition(double lng, double lat, bool skipNormalize = false)
    {
        lat = Math.Max(-85.05112878, Math.Min(85.05112878, lat));
        if (!skipNormalize) { while (lng > 180) lng -= 360; while (lng < -180) lng += 360; }
        if (lng == longitude && lat == latitude) return;
        longitude = lng; latitude = lat;
        _needRedraw = true;
        if (dispatchEvents) OnChangePosition?.Invoke();
    }

    public void SetPositionAndZoom(double lng, double lat, float? zoom = null)
    {
        SetPosition(lng, lat);
        if (zoom.HasValue) floatZoom = zoom.Value;
    }

    public void DispatchEvent(params OnlineMapsEvents[] events)
    {
        foreach (var e in events)
        {
            if (e == OnlineMapsEvents.PositionChanged || e == OnlineMapsEvents.ChangedAll) OnChangePosition?.Invoke();
            if (e == OnlineMapsEvents.ZoomChanged || e == OnlineMapsEvents.ChangedAll) OnChangeZoom?.Invoke();
        }
    }

    public void Redraw() => _needRedraw = true;
    public void RedrawImmediately() { _needRedraw = true; UpdateView(); }
    /// <summary>
    /// Only sets the redraw flag. GetCorners works the corners out again on every call, so nothing
    /// stored needs refreshing. The library recalculates its stored corner coordinates here.
    /// </summary>
    public void UpdateCorners() => _needRedraw = true;

    /// <summary>Corners of the shown area from position, zoom and the map's pixel size.</summary>
    public void GetCorners(out Vector2 topLeft, out Vector2 bottomRight)
    {
        OnlineMapsUtils.LatLongToTileF(longitude, latitude, _floatZoom, out var cx, out var cy);
        double hw = width / 2.0 / OnlineMapsUtils.tileSize, hh = height / 2.0 / OnlineMapsUtils.tileSize;
        OnlineMapsUtils.TileToLatLongF(cx - hw, cy - hh, _floatZoom, out var l, out var t);
        OnlineMapsUtils.TileToLatLongF(cx + hw, cy + hh, _floatZoom, out var r, out var b);
        topLeft = new Vector2((float)l, (float)t);
        bottomRight = new Vector2((float)r, (float)b);
    }

    protected virtual void Awake() { instance = this; }
    protected virtual void OnEnable() { instance = this; }
    protected virtual void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>
    /// Raises both callbacks back to back with no map update between them. In the library,
    /// OnUpdateBefore comes before the map's own update and OnUpdateLate after it.
    /// </summary>
    private void Update()
    {
        OnUpdateBefore?.Invoke();
        OnUpdateLate?.Invoke();
    }

    private void LateUpdate() => UpdateView();

    private void UpdateView()
    {
        if (!_needRedraw) return;
        _needRedraw = false;
        OnlineMapsMarker3DManager.UpdateMarkers(this);
        OnMapUpdated?.Invoke();
    }
}

/// <summary>Base of map controls: converts screen positions (the view fills Screen.width x Screen.height) and raises the map's input events.</summary>
public class OnlineMapsControlBase : MonoBehaviour
{
    public static OnlineMapsControlBase instance;

    public bool allowUserControl = true;
    public bool allowZoom = true;
    public bool zoomInOnDoubleClick = true;
    public bool isMapDrag;
    public float longPressDelay = 1f;

    public Action OnMapClick, OnMapDoubleClick, OnMapDrag, OnMapLongPress, OnMapPress, OnMapRelease, OnMapZoom;

    private OnlineMaps _map;
    private Vector2 _pressPosition;
    private float _pressTime, _lastClickTime = -10;
    private bool _pressed, _longPressed, _moved;
    private double _dragLng, _dragLat;

    public OnlineMaps map
    {
        get
        {
            if (_map == null) _map = GetComponent<OnlineMaps>();
            return _map != null ? _map : OnlineMaps.instance;
        }
    }

    protected virtual void Awake() { instance = this; }
    protected virtual void OnEnable() { instance = this; }
    protected virtual void OnDestroy() { if (instance == this) instance = null; }

    static float ScreenW => Math.Max(1, Screen.width);
    static float ScreenH => Math.Max(1, Screen.height);

    public virtual Vector2 GetInputPosition() => new Vector2(Input.mousePosition.x, Input.mousePosition.y);
    public virtual bool IsCursorOnUIElement(Vector2 position) => UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();

    public bool GetCoordsInternal(Vector2 screenPosition, out double lng, out double lat)
    {
        var m = map;
        lng = lat = 0;
        if (m == null) return false;
        m.GetPosition(out var clng, out var clat);
        OnlineMapsUtils.LatLongToTileF(clng, clat, m.floatZoom, out var cx, out var cy);
        double fx = screenPosition.x / ScreenW - 0.5, fy = 0.5 - screenPosition.y / ScreenH;
        OnlineMapsUtils.TileToLatLongF(cx + fx * m.width / OnlineMapsUtils.tileSize, cy + fy * m.height / OnlineMapsUtils.tileSize, m.floatZoom, out lng, out lat);
        return true;
    }

    public Vector2 GetCoords() => GetCoords(GetInputPosition());
    public Vector2 GetCoords(Vector2 screenPosition)
    {
        GetCoordsInternal(screenPosition, out var lng, out var lat);
        return new Vector2((float)lng, (float)lat);
    }

    public Vector2 GetScreenPosition(Vector2 coords) => GetScreenPosition(coords.x, coords.y);
    public Vector2 GetScreenPosition(double lng, double lat)
    {
        var m = map;
        if (m == null) return Vector2.zero;
        m.GetPosition(out var clng, out var clat);
        OnlineMapsUtils.LatLongToTileF(clng, clat, m.floatZoom, out var cx, out var cy);
        OnlineMapsUtils.LatLongToTileF(lng, lat, m.floatZoom, out var px, out var py);
        double fx = (px - cx) * OnlineMapsUtils.tileSize / m.width + 0.5, fy = 0.5 - (py - cy) * OnlineMapsUtils.tileSize / m.height;
        return new Vector2((float)(fx * ScreenW), (float)(fy * ScreenH));
    }
    public Vector2 GetPosition(Vector2 coords) => GetScreenPosition(coords);

    /// <summary>Changes the zoom by delta keeping the coordinates under the screen point in place.</summary>
    public bool ZoomOnPoint(float delta, Vector2 inputPosition)
    {
        var m = map;
        if (m == null || !GetCoordsInternal(inputPosition, out var lng, out var lat)) return false;
        float old = m.floatZoom;
        bool de = m.dispatchEvents;
        m.dispatchEvents = false;
        m.floatZoom = old + delta;
        GetCoordsInternal(inputPosition, out var lng2, out var lat2);
        m.GetPosition(out var clng, out var clat);
        m.SetPosition(clng + (lng - lng2), clat + (lat - lat2));
        m.dispatchEvents = de;
        if (Math.Abs(m.floatZoom - old) < float.Epsilon) return false;
        m.DispatchEvent(OnlineMapsEvents.ChangedAll);
        OnMapZoom?.Invoke();
        return true;
    }

    public void InvokeOnMapDrag() => OnMapDrag?.Invoke();
    public void InvokeBaseRelease() { isMapDrag = false; OnMapRelease?.Invoke(); }

    // Mouse/touch input read from UnityEngine.Input each frame: press, drag, long press, release, click, double click, wheel zoom.
    // A press allows the map's drag (isMapDrag); code that clears isMapDrag during the press keeps the map still.
    protected virtual void Update()
    {
        if (map == null) return;
        Vector2 pos = GetInputPosition();
        if (Input.GetMouseButtonDown(0) && !IsCursorOnUIElement(pos))
        {
            _pressed = true; _longPressed = false; _moved = false; isMapDrag = allowUserControl;
            _pressPosition = pos; _pressTime = Time.time;
            GetCoordsInternal(pos, out _dragLng, out _dragLat);
            OnMapPress?.Invoke();
        }
        else if (_pressed && Input.GetMouseButton(0))
        {
            if (!_moved && (pos - _pressPosition).magnitude > 5) _moved = true;
            if (_moved && isMapDrag && allowUserControl)
            {
                GetCoordsInternal(pos, out var lng, out var lat);
                map.GetPosition(out var clng, out var clat);
                map.SetPosition(clng - (lng - _dragLng), clat - (lat - _dragLat));
                GetCoordsInternal(pos, out _dragLng, out _dragLat);
                OnMapDrag?.Invoke();
            }
            else if (!_moved && !_longPressed && Time.time - _pressTime >= longPressDelay)
            {
                _longPressed = true;
                OnMapLongPress?.Invoke();
            }
        }
        else if (_pressed && Input.GetMouseButtonUp(0))
        {
            _pressed = false;
            bool dragged = _moved;
            isMapDrag = false;
            OnMapRelease?.Invoke();
            if (!dragged && !_longPressed)
            {
                if (Time.time - _lastClickTime < 0.3f)
                {
                    _lastClickTime = -10;
                    OnMapDoubleClick?.Invoke();
                    if (zoomInOnDoubleClick && allowZoom) ZoomOnPoint(1, pos);
                }
                else
                {
                    _lastClickTime = Time.time;
                    OnMapClick?.Invoke();
                }
            }
        }
        float wheel = Input.mouseScrollDelta.y;
        if (allowZoom && allowUserControl && Math.Abs(wheel) > 0 && !IsCursorOnUIElement(pos)) ZoomOnPoint(wheel > 0 ? 1 : -1, pos);
    }
}

/// <summary>The tileset control: the map lies flat on the X-Z plane from the map transform's position, sizeInScene wide.</summary>
public class OnlineMapsTileSetControl : OnlineMapsControlBase
{
    public new static OnlineMapsTileSetControl instance;
    public Vector2 sizeInScene = new Vector2(1024, 1024);

    protected override void Awake() { base.Awake(); instance = this; }
    protected override void OnEnable() { base.OnEnable(); instance = this; }
    protected override void OnDestroy() { base.OnDestroy(); if (instance == this) instance = null; }

    public Vector3 GetWorldPosition(Vector2 coords) => GetWorldPosition(coords.x, coords.y);
    public Vector3 GetWorldPosition(OnlineMapsVector2d coords) => GetWorldPosition(coords.x, coords.y);
    public Vector3 GetWorldPosition(double lng, double lat)
    {
        var m = map;
        if (m == null) return Vector3.zero;
        m.GetPosition(out var clng, out var clat);
        OnlineMapsUtils.LatLongToTileF(clng, clat, m.floatZoom, out var cx, out var cy);
        OnlineMapsUtils.LatLongToTileF(lng, lat, m.floatZoom, out var px, out var py);
        double fx = (px - cx) * OnlineMapsUtils.tileSize / m.width + 0.5, fy = (py - cy) * OnlineMapsUtils.tileSize / m.height + 0.5;
        return transform.position + new Vector3((float)(fx * sizeInScene.x), 0, (float)(-fy * sizeInScene.y));
    }
    public Vector3 GetWorldPositionLight(double lng, double lat) => GetWorldPosition(lng, lat);

    public bool GetCoordsByWorldPosition(Vector3 position, out double lng, out double lat)
    {
        lng = lat = 0;
        var m = map;
        if (m == null) return false;
        var local = position - transform.position;
        double fx = local.x / sizeInScene.x - 0.5, fy = -local.z / sizeInScene.y - 0.5;
        m.GetPosition(out var clng, out var clat);
        OnlineMapsUtils.LatLongToTileF(clng, clat, m.floatZoom, out var cx, out var cy);
        OnlineMapsUtils.TileToLatLongF(cx + fx * m.width / OnlineMapsUtils.tileSize, cy + fy * m.height / OnlineMapsUtils.tileSize, m.floatZoom, out lng, out lat);
        return true;
    }
}

/// <summary>Camera orbiting the map: rotation.x = tilt, rotation.y = pan (degrees).</summary>
public class OnlineMapsCameraOrbit : MonoBehaviour
{
    public static OnlineMapsCameraOrbit instance;
    public Vector2 rotation;
    public bool skipInput;
    public Action OnCameraControl;
    private Vector2 _lastRotation;

    private void Awake() { instance = this; }
    private void OnEnable() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>
    /// Moves no camera. It only raises OnCameraControl in the frame after rotation changes. The
    /// library's orbit places the camera around the map from its rotation and distance.
    /// </summary>
    private void Update()
    {
        if (rotation == _lastRotation) return;
        _lastRotation = rotation;
        OnCameraControl?.Invoke();
    }
}

public static class OnlineMapsUtils
{
    public const int tileSize = 256;
    public const double R = 6371;
    const double Deg2Rad = Math.PI / 180;

    public static void LatLongToTileF(double lng, double lat, double zoom, out double tx, out double ty)
    {
        double n = Math.Pow(2, zoom);
        lat = Math.Max(-85.05112878, Math.Min(85.05112878, lat));
        double s = Math.Sin(lat * Deg2Rad);
        tx = (lng + 180) / 360 * n;
        ty = (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * n;
    }

    public static void TileToLatLongF(double tx, double ty, double zoom, out double lng, out double lat)
    {
        double n = Math.Pow(2, zoom);
        lng = tx / n * 360 - 180;
        lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * ty / n))) / Deg2Rad;
    }

    public static void LatLongToTile(double lng, double lat, int zoom, out double tx, out double ty) => LatLongToTileF(lng, lat, zoom, out tx, out ty);
    public static void TileToLatLong(double tx, double ty, int zoom, out double lng, out double lat) => TileToLatLongF(tx, ty, zoom, out lng, out lat);

    /// <summary>Great-circle distance in km.</summary>
    public static double DistanceBetweenPointsD(double lng1, double lat1, double lng2, double lat2)
    {
        double dLat = (lat2 - lat1) * Deg2Rad, dLng = (lng2 - lng1) * Deg2Rad;
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * Deg2Rad) * Math.Cos(lat2 * Deg2Rad) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
        return 2 * R * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }
    public static double DistanceBetweenPointsD(OnlineMapsVector2d p1, OnlineMapsVector2d p2) => DistanceBetweenPointsD(p1.x, p1.y, p2.x, p2.y);

    /// <summary>Distance in km along longitude (x) and latitude (y).</summary>
    public static Vector2 DistanceBetweenPoints(Vector2 p1, Vector2 p2)
    {
        double midLat = (p1.y + p2.y) / 2.0;
        double dx = DistanceBetweenPointsD(p1.x, midLat, p2.x, midLat);
        double dy = DistanceBetweenPointsD(p1.x, p1.y, p1.x, p2.y);
        return new Vector2((float)dx, (float)dy);
    }

    /// <summary>Point at distance km along a bearing (degrees) from lng/lat.</summary>
    public static void GetCoordinateInDistance(double lng, double lat, double distance, double bearing, out double lng2, out double lat2)
    {
        double d = distance / R, b = bearing * Deg2Rad, la1 = lat * Deg2Rad, lo1 = lng * Deg2Rad;
        double la2 = Math.Asin(Math.Sin(la1) * Math.Cos(d) + Math.Cos(la1) * Math.Sin(d) * Math.Cos(b));
        double lo2 = lo1 + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(la1), Math.Cos(d) - Math.Sin(la1) * Math.Sin(la2));
        lat2 = la2 / Deg2Rad;
        lng2 = lo2 / Deg2Rad;
    }

    /// <summary>Centre of the points and the largest whole zoom at which they all fit in the map view.</summary>
    public static void GetCenterPointAndZoom(Vector2[] positions, out Vector2 center, out int zoom)
    {
        center = Vector2.zero;
        zoom = 3;
        if (positions == null || positions.Length == 0) return;
        double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
        foreach (var p in positions)
        {
            minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
            minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
        }
        LatLongToTileF(minX, maxY, 0, out var x1, out var y1);
        LatLongToTileF(maxX, minY, 0, out var x2, out var y2);
        TileToLatLongF((x1 + x2) / 2, (y1 + y2) / 2, 0, out var clng, out var clat);
        center = new Vector2((float)clng, (float)clat);
        var m = OnlineMaps.instance;
        double w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
        zoom = 1;
        for (int z = OnlineMaps.MAXZOOM; z >= 1; z--)
        {
            double n = Math.Pow(2, z) * tileSize;
            if ((x2 - x1) * n <= w && (y2 - y1) * n <= h) { zoom = z; break; }
        }
    }

    /// <summary>Intersection of segments (x1,y1)-(x2,y2) and (x3,y3)-(x4,y4).</summary>
    public static bool LineIntersection(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, out float x, out float y)
    {
        x = y = 0;
        float d = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
        if (Math.Abs(d) < float.Epsilon) return false;
        float t = ((x1 - x3) * (y3 - y4) - (y1 - y3) * (x3 - x4)) / d;
        float u = -((x1 - x2) * (y1 - y3) - (y1 - y2) * (x1 - x3)) / d;
        if (t < 0 || t > 1 || u < 0 || u > 1) return false;
        x = x1 + t * (x2 - x1);
        y = y1 + t * (y2 - y1);
        return true;
    }
}

/// <summary>Base of all markers: coordinates, label, scale.</summary>
public abstract class OnlineMapsMarkerBase
{
    public double longitude, latitude;
    public float scale = 1;
    public virtual void SetPosition(double lng, double lat) { longitude = lng; latitude = lat; }
}

/// <summary>A 2D marker (plain state).</summary>
public class OnlineMapsMarker : OnlineMapsMarkerBase
{
}

/// <summary>A 3D marker: an instance of a prefab placed on the map at its coordinates.</summary>
public class OnlineMapsMarker3D : OnlineMapsMarkerBase
{
    public GameObject prefab;
    public GameObject instance;
    public Transform transform => instance != null ? instance.transform : null;

    public override void SetPosition(double lng, double lat)
    {
        base.SetPosition(lng, lat);
        Update();
    }

    internal void Update()
    {
        var control = OnlineMapsTileSetControl.instance;
        if (instance == null || control == null) return;
        instance.transform.position = control.GetWorldPosition(longitude, latitude);
        instance.transform.localScale = new Vector3(scale, scale, scale);
    }
}

/// <summary>Keeps the 3D markers: CreateItem instantiates the prefab under the map.</summary>
public class OnlineMapsMarker3DManager : MonoBehaviour
{
    public static readonly List<OnlineMapsMarker3D> items = new List<OnlineMapsMarker3D>();

    public static OnlineMapsMarker3D CreateItem(double lng, double lat, GameObject prefab)
    {
        var marker = new OnlineMapsMarker3D { prefab = prefab, longitude = lng, latitude = lat };
        if (prefab != null)
        {
            var parent = OnlineMaps.instance != null ? OnlineMaps.instance.transform : null;
            marker.instance = parent != null ? Instantiate(prefab, parent) : Instantiate(prefab);
            marker.instance.SetActive(true);
            var mi = marker.instance.GetComponent<OnlineMapsMarkerInstanceBase>();
            if (mi != null) mi.marker = marker;
        }
        items.Add(marker);
        marker.Update();
        return marker;
    }

    public static bool RemoveItem(OnlineMapsMarker3D marker, bool dispose = true)
    {
        if (marker == null || !items.Remove(marker)) return false;
        if (dispose && marker.instance != null) Destroy(marker.instance);
        return true;
    }

    internal static void UpdateMarkers(OnlineMaps map)
    {
        items.RemoveAll(m => m.instance == null && m.prefab != null);
        foreach (var m in items) m.Update();
    }
}

/// <summary>Component on a marker's instance pointing back at its marker.</summary>
public class OnlineMapsMarkerInstanceBase : MonoBehaviour
{
    public virtual OnlineMapsMarkerBase marker { get; set; }
}

/// <summary>
/// An empty component in this stub. The library's forwarder passes pointer input from a RawImage
/// that shows the map on to the map's control.
/// </summary>
public class OnlineMapsRawImageTouchForwarder : MonoBehaviour
{
}

public class OnlineMapsKeyManager : MonoBehaviour
{
    public static OnlineMapsKeyManager instance;
    public string googleMaps = "";
    private void Awake() { instance = this; }
    public static string GoogleMaps() => instance != null ? instance.googleMaps : "";
}

public class OnlineMapsProvider
{
    public string id;
    public OnlineMapsProvider(string id) { this.id = id; }
    public class MapType
    {
        public string id;
        public OnlineMapsProvider provider;
    }
}

/// <summary>A map tile (none are downloaded here).</summary>
public class OnlineMapsTile
{
    public static Action<OnlineMapsTile> OnTrafficDownloaded;
    public OnlineMaps map;
    public int x, y, zoom;
}

public class OnlineMapsRasterTile : OnlineMapsTile
{
    public OnlineMapsProvider.MapType mapType;
    public Texture2D trafficTexture;
    public OnlineMapsWWW trafficWWW;
}

public static class OnlineMapsTileManager
{
    public static Action<OnlineMapsTile> OnStartDownloadTrafficTile;
    /// <summary>
    /// Does nothing, so no traffic texture is requested and OnStartDownloadTrafficTile and
    /// OnTrafficDownloaded are never raised. The library starts downloading the tile's traffic
    /// texture.
    /// </summary>
    public static void StartLoadingTrafficTile(OnlineMapsTile tile) { }
}

namespace InfinityCode.OnlineMapsDemos
{
    /// <summary>Smooth zoom: StartAnim zooms by zoomDelta around a screen point over a short time.</summary>
    public class SmoothZoomOnMouseEvents : MonoBehaviour
    {
        public float duration = 0.3f;
        private float _left, _remaining;
        private Vector2 _point;

        public void StartAnim(float zoomDelta, Vector2 inputPosition)
        {
            _remaining = zoomDelta;
            _left = duration;
            _point = inputPosition;
        }

        private void Update()
        {
            if (Math.Abs(_remaining) < float.Epsilon) return;
            var control = OnlineMapsControlBase.instance;
            float step = _left <= Time.deltaTime ? _remaining : _remaining * Time.deltaTime / _left;
            _left -= Time.deltaTime;
            _remaining -= step;
            if (control != null) control.ZoomOnPoint(step, _point);
            if (_left <= 0) _remaining = 0;
        }
    }
}
