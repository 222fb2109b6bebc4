/*
 * Overlays a transparent image exported from an ArcGIS MapServer onto the online map. It converts
 * the visible corner coordinates to Web Mercator, requests a PNG at the map's width and height,
 * copies the image into a render texture and shows it on a flat quad. Start builds the quad, the
 * material and the texture, and subscribes to the map's position, zoom and resolution events. Each
 * map change moves and rescales the current quad at once, then restarts a coroutine that fetches a
 * new image after panning stops, but only if the view moved or zoomed enough since the last
 * successful request.
 */
using System.Collections;
using System;
using System.Globalization;
using Sysalin.Maps;
using UnityEngine;
using UnityEngine.Networking;

public class UsdaMapLayerLoader : MonoBehaviour {
    [SerializeField]
    private Renderer mapRenderer;

    [SerializeField]
    private MeshFilter meshFilter;

    [SerializeField]
    private Shader mapShader;

    private Camera mainCamera;
    private OnlineMapsControlBase control;

    [SerializeField]
    private int requestWidth;
    [SerializeField]
    private int requestHeight;

    private Coroutine loadLayerCoroutine;

    // Constants for Web Mercator bounds
    private const double MIN_X = -18024650.461;
    /// <summary>
    /// Together with MIN_X and the Y limits, defines the box in meters that LoadLayer clamps each
    /// requested corner into.
    /// </summary>
    private const double MAX_X = 16846538.0298;
    private const double MIN_Y = -9041797.3399;
    private const double MAX_Y = 9609905.2172;

    // Constants for Web Mercator calculations
    private const double EARTH_RADIUS = 6378137.0;

    /// <summary>
    /// Half the quad's side in world units, so the quad spans 1024 units; Start also uses it for
    /// the initial placement.
    /// </summary>
    private float offset = 512f;
    private Vector2 lastPosition;
    private float prevZoom;
    /// <summary>
    /// A request is skipped only when the position change is below this value and the zoom change
    /// is below ZOOM_THRESHOLD.
    /// </summary>
    private const float PAN_THRESHOLD_DISTANCE = 0.00001f;
    /// <summary>
    /// Set only after a successful request; before the first one it is zero, so the first check
    /// almost always passes.
    /// </summary>
    private Vector2 lastRequestPosition;
    private float lastRequestZoom;
    /// <summary>
    /// A zoom change of one full level or more triggers a new request even without panning.
    /// </summary>
    private const float ZOOM_THRESHOLD = 1f;

    // Cache for mesh and material
    private Mesh cachedMesh;
    private Material cachedMaterial;
    private RenderTexture renderTexture;

    // Initialize components
    private void Start() {
        requestWidth = OnlineMaps.instance.width;
        requestHeight = OnlineMaps.instance.height;

        cachedMesh = new Mesh();
        cachedMesh.name = "DynamicMapMesh";

        this.cachedMaterial = new Material(mapShader);
        // The mesh is built once; every later image reuses the same quad and only swaps the
        // texture.
        CreateMesh(this.offset);

        this.renderTexture = new RenderTexture(
            requestWidth,
            requestHeight,
            0,
            RenderTextureFormat.ARGB32
        );
        this.renderTexture.Create();

        mainCamera = Camera.main;
        control = OnlineMaps.instance.control;
        prevZoom = OnlineMaps.instance.floatZoom;

        // Both events go to the same handler, so a pan and a zoom each reposition the quad and
        // restart the fetch.
        OnlineMaps.instance.OnChangePosition += OnMapUpdated;
        OnlineMaps.instance.OnChangeZoom += OnMapUpdated;

        // This is the initial placement only, because UpdateMarkerPosition overwrites the position
        // on every map update.
        transform.position = new Vector3(-this.offset, 0.1f, this.offset);
        transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        transform.localScale = new Vector3(1f, 1f, 1f);
        Core.SettingsController.Instance.OnMapResolutionChanged += UpdateResolution;
   }

    /// <summary>
    /// Showing the layer fetches at once, without the movement thresholds; hiding stops every
    /// coroutine on this component, including a pending TryLoadLayer, and hides the quad.
    /// </summary>
    public void ToggleLayer(bool show) {
        if (show) {
            StartCoroutine(LoadLayer());
        }
        else {
            StopAllCoroutines();
            mapRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Scales the quad by 2 raised to the zoom change since the last call: going from 10 to 11
    /// doubles it, and going from 11 to 9.5 multiplies it by about 0.354. Advancing prevZoom makes
    /// repeated calls compound, and LoadLayer resets the scale to 1 when a new image arrives.
    /// </summary>
    private void UpdateScaleOnZoom() {
        float currentZoom = OnlineMaps.instance.floatZoom;
        float scaleFactor = Mathf.Pow(2f, currentZoom - this.prevZoom);

        transform.localScale *= scaleFactor;

        prevZoom = currentZoom;
    }

    private void OnMapUpdated() {
        if (!Core.SettingsController.Instance.ShowUsdaLayer) {
            return;
        }

        // Keeps the last image pinned to the map center it was fetched for, so it pans and scales
        // with the map while a new one loads.
        UpdateMarkerPosition(this.lastPosition);

        // Restarting cancels an earlier wait or download still running inside the previous
        // coroutine, so only the latest change leads to a request.
        if (this.loadLayerCoroutine != null) {
            StopCoroutine(this.loadLayerCoroutine);
        }

        this.loadLayerCoroutine = StartCoroutine(this.TryLoadLayer());
    }

    private void UpdateLastPosition(Vector2 coords) {
        this.lastPosition = coords;
        UpdateMarkerPosition(this.lastPosition);
    }

    private void UpdateMarkerPosition(Vector2 coords) {
        // Geographic coordinates become a screen point and then a world point through the main
        // camera; y is fixed just above the map plane.
        Vector2 markerScreenPosition = control.GetScreenPosition(coords);

        Vector3 markerPosition = mainCamera.ScreenToWorldPoint(markerScreenPosition);

        markerPosition.y = 0.1f;
        transform.position = markerPosition;

        UpdateScaleOnZoom();
    }

    private IEnumerator TryLoadLayer() {
        float distanceMoved = Vector2.Distance(this.control.map.position, this.lastRequestPosition);
        float zoomDifference = Mathf.Abs(OnlineMaps.instance.floatZoom - this.lastRequestZoom);
        if (distanceMoved < PAN_THRESHOLD_DISTANCE && zoomDifference < ZOOM_THRESHOLD) {
            yield break;
        }

        // Holds the request until the gesture controller reports that panning has stopped, so no
        // image is fetched mid-drag.
        yield return new WaitUntil(() => MapGesturesController.Instance.IsPanStopped);
        yield return LoadLayer();
    }

    private IEnumerator LoadLayer() {
        Vector2 topLeft = this.control.map.topLeftPosition;
        Vector2 bottomRight = this.control.map.bottomRightPosition;

        // The corners store longitude in x and latitude in y, so y is passed first as the
        // latitude.
        Vector2 topLeftMercator = LatLongToWebMercator(topLeft.y, topLeft.x);
        Vector2 bottomRightMercator = LatLongToWebMercator(bottomRight.y, bottomRight.x);

        // Mercator values near 2e7 cast to float are spaced about 2 meters apart, which limits the
        // precision of the box.
        topLeftMercator.x = Mathf.Clamp((float)topLeftMercator.x, (float)MIN_X, (float)MAX_X);
        topLeftMercator.y = Mathf.Clamp((float)topLeftMercator.y, (float)MIN_Y, (float)MAX_Y);

        bottomRightMercator.x = Mathf.Clamp((float)bottomRightMercator.x, (float)MIN_X, (float)MAX_X);
        bottomRightMercator.y = Mathf.Clamp((float)bottomRightMercator.y, (float)MIN_Y, (float)MAX_Y);

        // The bbox order is minX, minY, maxX, maxY, which here is the top-left x, the bottom-right
        // y, the bottom-right x and the top-left y. The invariant culture keeps periods as the
        // decimal separators.
        string requestUrl = "https://rdgdwe.sc.egov.usda.gov/arcgis/rest/services/Eligibility/Eligibility/MapServer/export?" +
                            "dynamicLayers=%5B%7B%22id%22%3A0%2C%22name%22%3A%22BUS%22%2C%22source%22%3A%7B%22type%22%3A%22mapLayer%22%2C%22mapLayerId%22%3A0%7D%2C%22drawingInfo%22%3A%7B%22transparency%22%3A68%2C%22showLabels%22%3Afalse%7D%2C%22minScale%22%3A0%2C%22maxScale%22%3A0%7D%5D&" +
                            "dpi=96&transparent=true&format=png32&layers=show%3A0" +
                            string.Format(CultureInfo.InvariantCulture, "&bbox={0}%2C{1}%2C{2}%2C{3}", topLeftMercator.x, bottomRightMercator.y, bottomRightMercator.x, topLeftMercator.y) +
                            "&bboxSR=102100&imageSR=102100" +
                            string.Format("&size={0}%2C{1}&f=image", requestWidth, requestHeight);

        UnityWebRequest request = UnityWebRequestTexture.GetTexture(requestUrl);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success) {
            Texture2D layerTexture = ((DownloadHandlerTexture)request.downloadHandler).texture;

            // The download is copied into the persistent render texture and then destroyed, so no
            // Texture2D is kept per response.
            this.renderTexture.Release();
            Graphics.Blit(layerTexture, this.renderTexture);
            Destroy(layerTexture);

            this.meshFilter.sharedMesh = this.cachedMesh;
            this.mapRenderer.material = this.cachedMaterial;
            this.mapRenderer.material.mainTexture = this.renderTexture;

            this.mapRenderer.enabled = true;

            // The new image covers the current view, so the scale returns to 1 and prevZoom to the
            // current zoom. The UpdateScaleOnZoom call inside UpdateLastPosition then multiplies
            // by 2^0 = 1.
            prevZoom = OnlineMaps.instance.floatZoom;
            this.transform.localScale = new Vector3(1f, 1f, 1f);
            this.UpdateLastPosition(this.control.map.position);

            // Recorded only on success, so after a failure the next map update can try again.
            this.lastRequestPosition = this.control.map.position;
            this.lastRequestZoom = OnlineMaps.instance.floatZoom;
        }
        else {
            Debug.LogError("Map layer request failed: " + request.error);
            this.mapRenderer.enabled = false;
        }
    }

    // Create a quad within these bounds
    private void CreateMesh(float halfSize) {
        // A flat square in the XZ plane with sides of twice halfSize. The triangles wind clockwise
        // seen from above, so the face points up (+Y), and the UVs run from (0,0) at minus x,
        // minus z to (1,1) at plus x, plus z.
        Vector3[] vertices = new Vector3[]
        {
            new Vector3(-halfSize, 0, -halfSize),
            new Vector3(halfSize, 0, -halfSize),
            new Vector3(-halfSize, 0, halfSize),
            new Vector3(halfSize, 0, halfSize)
        };

        int[] triangles = new int[]
        {
            0, 2, 1,
            2, 3, 1
        };

        Vector2[] uv = new Vector2[]
        {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1)
        };

        this.cachedMesh.Clear();
        this.cachedMesh.vertices = vertices;
        this.cachedMesh.triangles = triangles;
        this.cachedMesh.uv = uv;
        this.cachedMesh.RecalculateNormals();
        this.cachedMesh.RecalculateBounds();
    }

    private Vector2 LatLongToWebMercator(double lat, double lon) {
        // Clamping to ±85.051129 degrees keeps the tangent finite at the Web Mercator pole limit.
        // For example, latitude 0 gives y = 0, and longitude 180 gives x = π times 6378137, about
        // 20037508.
        lat = Math.Max(Math.Min(lat, 85.051129), -85.051129);

        double x = lon * EARTH_RADIUS * Math.PI / 180.0;
        double y = EARTH_RADIUS * Math.Log(Math.Tan(Math.PI / 4.0 + lat * Math.PI / 360.0));

        return new Vector2((float)x, (float)y);
    }

    /// <summary>
    /// Recreates the render texture at the map's new size, then sends the change through
    /// OnMapUpdated, which still requires the layer setting to be on.
    /// </summary>
    private void UpdateResolution() {
        this.requestWidth = OnlineMaps.instance.width;
        this.requestHeight = OnlineMaps.instance.height;

        this.renderTexture = new RenderTexture(
            this.requestWidth,
            this.requestHeight,
            0,
            RenderTextureFormat.ARGB32
        );

        this.renderTexture.Create();

        OnMapUpdated();
    }
}
