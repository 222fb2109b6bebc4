/*
 * Draws weather polygons (hail, wind, tornado) as pooled WeatherData objects over an online map.
 * SetHailData turns each shape into a pooled object with simplified coordinates and a colour
 * picked from thresholds. It then files the object under its points in a spatial hash grid.
 * UpdateAllWeatherData runs on every map position change: it queries the grid with the screen
 * bounds, applies the zoom limit and the per-type filters, shows or hides objects, and moves the
 * visible ones through a transform job. Zoom and camera-rotation events only refresh the visuals
 * of the last filtered visible set, and only once the change passes a threshold.
 */
using System.Collections;
using System.Collections.Generic;
using HailTrace;
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;
using UnityEngine.Jobs;

public class WeatherManager : MonoBehaviour
{
    /// <summary>
    /// Number of objects made up front; the pool grows one at a time beyond this.
    /// </summary>
    [SerializeField] private int initialPoolSize = 10;
    /// <summary>
    /// Weather objects are hidden whenever the map zoom is below this value.
    /// </summary>
    [SerializeField] private int maxZoomLevel = 8;
    [SerializeField] private List<WeatherData> weatherDataList = new List<WeatherData>();

    [SerializeField] private Camera worldCamera;
    [SerializeField] private RectTransform mapContainer;
    [SerializeField] private WeatherData weatherDataPrefab;

    /// <summary>
    /// Holds the unfiltered grid query result from the last position update; used to hide objects
    /// that have dropped out of view.
    /// </summary>
    private HashSet<WeatherData> lastVisibleCells = new HashSet<WeatherData>();
    /// <summary>
    /// Holds the visible objects that passed the zoom and filter checks; zoom and rotation updates
    /// iterate this set.
    /// </summary>
    private HashSet<WeatherData> filteredVisibleCellsSet = new HashSet<WeatherData>();
    private Core.HashGrid<WeatherData> weatherDataGrid;
    /// <summary>
    /// Zoom and rotation changes smaller than these amounts are ignored. Setting the last values to
    /// -1 makes the next event almost always count as a change.
    /// </summary>
    private float _zoomThreshold = 0.02f;
    private float _rotationThreshold = 0.1f;
    private float _lastZoom = -1f;
    private float _lastRotation = -1f;
    private Queue<WeatherData> pooledWeatherData = new Queue<WeatherData>();
    /// <summary>
    /// The grid cell size; it must be set before Awake builds the grid.
    /// </summary>
    [SerializeField] private float gridCellSize = 20f;
    /// <summary>
    /// Polygons with more points than this are simplified.
    /// </summary>
    private int _simplifyLimit = 25;

    [SerializeField] private List<Color> meteorlogistHailSizeColors = new List<Color>();
    [SerializeField] private List<Color> algorithmHailSizeColors = new List<Color>();
    [SerializeField] private List<Color> meteorlogistWindSpeedColors = new List<Color>();
    [SerializeField] private List<Color> meteorlogistTornadoColors = new List<Color>();

    /// <summary>
    /// Upper bounds for each colour bucket, in the same order as the matching colour list. Each
    /// colour list needs at least as many entries as it has colours.
    /// </summary>
    List<float> meteorlogistHailSizeValues = new List<float> { 1f, 1.25f, 1.5f, 1.75f, 2.5f, 7f };
    List<float> algorithmHailSizeValues = new List<float> { 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2f, 2.25f, 2.5f, 2.75f, 3f, 3.25f, 3.5f, 3.75f, 7f };
    List<float> meteorlogistWindSpeedValues = new List<float> { 40f, 50f, 60f, 70f, 80f, 90f, 100f, 110f, 120f, 225f };
    List<float> meteorlogistTornadoValues = new List<float> { 1f, 3f, 5f };

    private Dictionary<string, List<Color>> weatherTypeColors;
    private OnlineMapsTileSetControl control;


    private void Awake()
    {
        // The map position, zoom and camera control events drive all later updates.
        control = OnlineMapsTileSetControl.instance;
        OnlineMaps.instance.OnChangePosition += UpdateAllWeatherData;
        OnlineMaps.instance.OnChangeZoom += OnZoom;
        OnlineMapsCameraOrbit.instance.OnCameraControl += OnRotation;


        weatherDataGrid = new Core.HashGrid<WeatherData>(gridCellSize);
        for (int i = 0; i < initialPoolSize; i++)
        {
            CreateWeatherDataObject();
        }
    }

    IEnumerator Start()
    {
        // The colour table is only built once the API has initialized. CreateWeatherData reads it,
        // so shapes must not be added before this completes.
        yield return new WaitUntil(() => API.SysalinAPI.IsInitialized);

        weatherTypeColors = new Dictionary<string, List<Color>>
        {
            { "METEOROLOGIST_HAIL_SIZE", meteorlogistHailSizeColors },
            { "ALGORITHM_HAIL_SIZE", algorithmHailSizeColors },
            { "METEOROLOGIST_WIND_SPEED", meteorlogistWindSpeedColors },
            { "METEOROLOGIST_TORNADO", meteorlogistTornadoColors }
        };
    }

    TransformAccessArray _transformAccessArray;
    NativeArray<Vector3> _positionsArray;

    /// <summary>
    /// The native arrays are normally disposed at the end of each update; this only releases any
    /// that are still allocated.
    /// </summary>
    private void OnDestroy()
    {
        if (_transformAccessArray.isCreated)
        {
            _transformAccessArray.Dispose();
        }

        if (_positionsArray.IsCreated)
        {
            _positionsArray.Dispose();
        }
    }

    public IEnumerator SetHailData(HailData hailData)
    {

        int count = 0;
        // Clearing the previous view and resetting the zoom and rotation marks makes the final
        // update and OnRotation redraw everything.
        lastVisibleCells.Clear();
        _lastZoom = -1;
        _lastRotation = -1;
        foreach (var shape in hailData.shapes)
        {
            CreateWeatherData(shape);

            // The coroutine yields one frame after every 10 shapes to spread the work across
            // frames.
            if (++count % 10 == 0)
            {
                yield return null;
            }
        }
        
        UpdateAllWeatherData();
        OnRotation();
    }

    private void CreateWeatherData(Shape shape)
    {
        List<Coordinates> screenCoordinates = new List<Coordinates>(shape.geometry.coordinates);

        // The first pass uses a 1/500 tolerance for the drawn outline. The second pass below uses
        // a coarser 1/5 tolerance, only for the points used as grid keys.
        if (shape.geometry.coordinates.Count > _simplifyLimit)
        {
            screenCoordinates = SimplifyPolygonUtil.SimplifyPolygon(shape.geometry.coordinates, 1f / 500f,
                coord => new Vector2((float)coord.x, (float)coord.y));
        }

        if (screenCoordinates is null || screenCoordinates.Count == 0)
        {
            return;
        }

        WeatherData weatherDataObj = GetWeatherDataObject();
        if (weatherDataObj != null)
        {
            weatherDataObj.SetCoordinates(screenCoordinates);

            var meta = shape.meta;
            if (meta != null)
            {
                string weatherType = shape.weather_type; // Get the weather_type (e.g., METEOROLOGIST_HAIL_SIZE)
                // Shapes whose type has no colour list keep the default colour and sorting order.
                if (weatherTypeColors.ContainsKey(weatherType))
                {
                    List<Color> colors = weatherTypeColors[weatherType];
                    int colorIndex = 0;
                    float value = 0;

                    switch (weatherType)
                    {
                        case "METEOROLOGIST_HAIL_SIZE":
                            value = meta.hail_size_inches;
                            colorIndex = GetColorIndex(value, colors, meteorlogistHailSizeValues);
                            break;
                        case "ALGORITHM_HAIL_SIZE":
                            value = meta.hail_size_inches;
                            colorIndex = GetColorIndex(value, colors, algorithmHailSizeValues);
                            break;
                        case "METEOROLOGIST_WIND_SPEED":
                            value = meta.wind_speed_mph;
                            colorIndex = GetColorIndex(value, colors, meteorlogistWindSpeedValues);
                            break;
                        case "METEOROLOGIST_TORNADO":
                            value = meta.tornado_ef_rank;
                            colorIndex = GetColorIndex(value, colors, meteorlogistTornadoValues);
                            break;
                    }

                    // The bucket index doubles as the sorting order, so higher-valued buckets draw
                    // above lower ones.
                    weatherDataObj.SetSortingOrder(colorIndex);
                    weatherDataObj.SetColor(colors[colorIndex]);
                    weatherDataObj.SetWeatherType(weatherType);
                }
            }

            List<Coordinates> simplifiedCoordinates = new List<Coordinates>(screenCoordinates);

            if (screenCoordinates.Count > _simplifyLimit)
            {
                simplifiedCoordinates = SimplifyPolygonUtil.SimplifyPolygon(screenCoordinates, 1 / 5f,
                coord => new Vector2((float)coord.x, (float)coord.y));
            }

            foreach (var coord in simplifiedCoordinates)
            {
                // The object is inserted once per simplified point, so a query over any area it
                // touches can find it.
                weatherDataGrid.InsertElement(new Vector2((float)coord.x, (float)coord.y), weatherDataObj);
            }
            weatherDataObj.UpdateVisuals();

            weatherDataObj.SetLocalPos(GetWorldScreenPos(weatherDataObj.GetObjCoords()));


            // New objects start hidden; UpdateAllWeatherData activates the ones in view.
            weatherDataObj.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Unable to create WeatherData object. Pool may be exhausted.");
        }
    }

    /// <summary>
    /// Returns the first bucket whose bound is at or above the value, or the last colour if none
    /// is. With the meteorologist hail bounds {1, 1.25, 1.5, 1.75, 2.5, 7}, a value of 1.6 gives
    /// index 3 and a value of 8 gives index 5.
    /// </summary>
    private int GetColorIndex(float value, List<Color> colors, List<float> valuesList)
    {
        for (int i = 0; i < colors.Count; i++)
        {
            if (value <= valuesList[i])
            {
                return i;
            }
        }

        return colors.Count - 1;
    }

    private void CreateWeatherDataObject()
    {
        WeatherData weatherDataObj = Instantiate(weatherDataPrefab, mapContainer);
        weatherDataObj.SetWorldCamera(worldCamera);
        weatherDataObj.SetContainer(mapContainer);
        weatherDataObj.gameObject.SetActive(false);
        pooledWeatherData.Enqueue(weatherDataObj);
    }

    /// <summary>
    /// When the pool is empty, one object is created and the call repeats, which then dequeues it.
    /// Handed-out objects are tracked in weatherDataList so they can all be returned.
    /// </summary>
    public WeatherData GetWeatherDataObject()
    {
        if (pooledWeatherData.Count > 0)
        {
            WeatherData weatherDataObj = pooledWeatherData.Dequeue();
            weatherDataList.Add(weatherDataObj);
            return weatherDataObj;
        }

        CreateWeatherDataObject();
        return GetWeatherDataObject();
    }

    /// <summary>
    /// Every handed-out object is hidden and re-queued, and the grid is emptied, so later queries
    /// find nothing until new data is set.
    /// </summary>
    public void ReturnAllWeatherDataObjects()
    {
        foreach (WeatherData weatherDataObj in weatherDataList)
        {
            weatherDataObj.gameObject.SetActive(false);
            pooledWeatherData.Enqueue(weatherDataObj);
        }
        weatherDataGrid.Clear();
        weatherDataList.Clear();
    }

    public void OnRotation()
    {
        // The check is skipped while OnZoom is running its refresh, or while the Y rotation is
        // within 0.1 of the last processed value.
        if (_isZooming || Mathf.Abs(OnlineMapsCameraOrbit.instance.rotation.y - _lastRotation) < _rotationThreshold)
        {
            return;
        }

        foreach (var cell in filteredVisibleCellsSet)
        {
            cell.UpdateVisuals();
        }

        _lastRotation = OnlineMapsCameraOrbit.instance.rotation.y;
    }

    bool _isZooming;

    /// <summary>
    /// The _isZooming flag is true only while this loop refreshes the visible set.
    /// </summary>
    public void OnZoom()
    {
        if (Mathf.Abs(control.map.floatZoom - _lastZoom) < _zoomThreshold)
        {
            return;
        }

        _isZooming = true;

        foreach (var cell in filteredVisibleCellsSet)
        {
            cell.UpdateVisuals();
        }

        _lastZoom = control.map.floatZoom;

        _isZooming = false;
    }

    public void UpdateAllWeatherData()
    {
        // The screen's geographic corners bound the grid query.
        var southWest = Core.SettingsController.Instance.ScreenBounds().SouthWest;
        var northEast = Core.SettingsController.Instance.ScreenBounds().NorthEast;

        HashSet<WeatherData> visibleCellsSet = new HashSet<WeatherData>(weatherDataGrid.GetDataInBounds(southWest, northEast));
        filteredVisibleCellsSet.Clear();

        foreach (var cell in visibleCellsSet)
        {
            // Below the zoom limit, every object found is hidden and none is added to the filtered
            // set.
            if (maxZoomLevel > OnlineMaps.instance.zoom
            )
            {
                if (cell.gameObject.activeSelf)
                {
                    cell.gameObject.SetActive(false);
                }

                continue;
            }

            // A type that is missing from the filter table, or switched off in it, stays out of
            // the filtered set.
            if (HailTrace.HailTraceController.Filters.TryGetValue(cell.GetWeatherType(), out bool isVisible) && isVisible)
            {
                filteredVisibleCellsSet.Add(cell);
            }
        }

        // Objects visible last time but no longer in the filtered set are hidden.
        foreach (var cell in lastVisibleCells)
        {
            if (cell.gameObject.activeSelf && !filteredVisibleCellsSet.Contains(cell))
            {
                cell.ToggleVisibility(false);
            }
        }

        // Both native arrays are sized to the filtered set and filled in step, so each position
        // index matches its transform's index.
        _transformAccessArray = new TransformAccessArray(filteredVisibleCellsSet.Count);

        _positionsArray = new NativeArray<Vector3>(filteredVisibleCellsSet.Count, Allocator.TempJob);

        if (filteredVisibleCellsSet.Count > 0)
        {
            int index = 0;
            foreach (var cell in filteredVisibleCellsSet)
            {
                if (!cell.gameObject.activeSelf)
                {
                    cell.ToggleVisibility(true);
                }

                _transformAccessArray.Add(cell.transform);


                // Positions are computed on the main thread because they need the map control and
                // the camera.
                _positionsArray[index] = GetWorldScreenPos(cell.GetObjCoords());
                index++;
            }
        }

        // The job is completed at once, so the arrays can be disposed before the method returns.
        UpdateObjectPosJob job = new UpdateObjectPosJob
        {
            positions = _positionsArray,
        };

        // Schedule the job
        JobHandle handle = job.Schedule(_transformAccessArray);

        // Wait for the job to complete
        handle.Complete();

        // Dispose arrays       
        _positionsArray.Dispose();
        _transformAccessArray.Dispose();

        // The unfiltered query result is stored, so the next update can hide anything from this
        // view that drops out.
        lastVisibleCells = visibleCellsSet;        
    }

    /// <summary>
    /// Maps a geographic point to local coordinates inside mapContainer. The point goes to screen
    /// space, then to viewport space (0 to 1), and is then scaled by the container size. The offset
    /// corrects for a pivot that is not centred. For example, with a centred pivot, a size of
    /// 1000×800 and a viewport point of (0.25, 0.75), the result is (250, 600).
    /// </summary>
    public Vector2 GetWorldScreenPos(Vector2 objCoordinates)
    {
        // Convert screen position to local position relative to the parent
        Vector2 convertedScreenPos = control.GetScreenPosition(objCoordinates);
        Vector3 viewportPoint = worldCamera.ScreenToViewportPoint(convertedScreenPos);

        float offsetX = (0.5f - mapContainer.pivot.x) * mapContainer.sizeDelta.x;  // Horizontal offset
        float offsetY = (0.5f - mapContainer.pivot.y) * mapContainer.sizeDelta.y;  // Vertical offset

        Vector2 localPos = new Vector2(
            viewportPoint.x * mapContainer.sizeDelta.x + offsetX,
            viewportPoint.y * mapContainer.sizeDelta.y + offsetY
        );

        return localPos;
    }
}
