/*
 * Draws one weather area on the map as an outline polyline and a translucent filled polygon, both
 * built from a list of geographic coordinates. The caller supplies the camera, the container, the
 * coordinates and the color, then calls UpdateVisuals. UpdateVisuals maps each coordinate to a map
 * world position, then to the camera viewport, then to a point in the container centred on its
 * middle. The same point list is given to both shapes. After drawing, the object is moved back to
 * its local origin and the geographic coordinate of that spot is recorded.
 */
using System.Collections;
using System.Collections.Generic;
using Shapes;
using UnityEngine;

public class WeatherData : MonoBehaviour
{
    [SerializeField] private Polyline polyline;
    [SerializeField] private Polygon polygon;

    private int uuid;
    public int Uuid => uuid;
    private Camera worldCamera;
    private RectTransform container;
    private List<HailTrace.Coordinates> coordinates;
    private List<Vector2> completeScreenPoints = new List<Vector2>();
    private OnlineMapsTileSetControl control;
    private string weatherType;
    private Color color;
    private Vector3 lastPosition;
    private Vector2 objCoordinate;

    private const int POINTS_PER_FRAME = 250;
    private float lastZoom = -1;
    private Coroutine updateVisualsCoroutine;

    private void Awake()
    {
        control = OnlineMapsTileSetControl.instance;
        // The component's hash code serves as the id; nothing here checks that ids are unique.
        uuid = GetHashCode();
    }

    public event System.Action OnOutOfBounds;

    public void SetWorldCamera(Camera camera)
    {
        worldCamera = camera;
    }

    public void SetContainer(RectTransform rectTransform)
    {
        container = rectTransform;
    }

    public void SetCoordinates(List<HailTrace.Coordinates> coords)
    {
        coordinates = coords;
    }

    public void SetSortingOrder(int order)
    {
        polyline.SortingOrder = order;
        polygon.SortingOrder = order;
    }

    public void SetColor(Color color)
    {
        this.color = color;
        if (polyline != null)
        {
            polyline.Color = color;
        }

        if (polygon != null)
        {
            // The color parameter is a copy, so only the polygon gets alpha 0.2. The polyline and
            // the stored field keep the caller's alpha.
            color.a = 0.2f;
            polygon.Color = color;
        }
    }

    public void SetWeatherType(string type) => weatherType = type;
    public string GetWeatherType() => weatherType;
    public List<HailTrace.Coordinates> GetCoordinates() => coordinates;

    public void ResetData()
    {
        coordinates = null;
        if (polyline != null)
        {
            polyline.SetPoints(new List<Vector2>());
        }

        if (polygon != null)
        {
            polygon.SetPoints(new List<Vector2>());
        }
    }

    public void UpdateVisuals()
    {
        // Does nothing for an inactive object or before SetCoordinates has been called.
        if (!gameObject.activeSelf || coordinates == null)
            return;

        // Stopping the previous run leaves at most one conversion running at a time.
        if (updateVisualsCoroutine != null)
        {
            StopCoroutine(updateVisualsCoroutine);
        }

        updateVisualsCoroutine = StartCoroutine(UpdateVisualsCoroutine());
    }

    private IEnumerator UpdateVisualsCoroutine()
    {
        if (polygon != null && polyline != null)
        {
            completeScreenPoints.Clear();
            foreach (HailTrace.Coordinates coordinate in coordinates)
            {
                var worldPoint = control.GetWorldPositionLight(coordinate.x, coordinate.y);
                var viewportPoint = worldCamera.WorldToViewportPoint(worldPoint);
                // Viewport values from 0 to 1 are shifted to run from minus half to plus half the
                // container size. With a width of 800, a viewport x of 0.25 gives 200 - 400 =
                // -200.
                var screenPoint = new Vector2(
                    viewportPoint.x * container.sizeDelta.x - container.sizeDelta.x * 0.5f,
                    viewportPoint.y * container.sizeDelta.y - container.sizeDelta.y * 0.5f
                );

                completeScreenPoints.Add(screenPoint);
            }

            polyline.SetPoints(completeScreenPoints);
            polygon.SetPoints(completeScreenPoints);
            lastZoom = control.map.floatZoom;

            transform.localPosition = Vector3.zero;

            CalculateObjectCoordinates();

            // All conversion happens before this yield, so the whole point list is built within
            // one frame.
            yield return null;
        }
        // Clearing the handle stops UpdateVisuals from stopping a coroutine that has already
        // finished. When either shape is missing, nothing is drawn.
        updateVisualsCoroutine = null;
    }

    private void CalculateObjectCoordinates()
    {
        lastPosition = transform.localPosition;
        // Passes the local x and y to control.GetCoords. Because this runs right after the
        // position is zeroed, it records the coordinate for the local origin.
        objCoordinate = control.GetCoords(new Vector2(lastPosition.x, lastPosition.y));
    }

    public void SetLocalPos(Vector2 pos)
    {
        // Does not update objCoordinate, so GetObjCoords keeps returning the value from the last
        // UpdateVisuals.
        transform.localPosition = pos;
    }

    public Vector2 GetObjCoords() => objCoordinate;

    public void ToggleVisibility(bool value)
    {
        gameObject.SetActive(value);
    }
}
