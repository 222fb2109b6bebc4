/*
 * Draws a draggable disc marker on the map whose on-screen size matches a search radius in miles.
 * In pin mode, a map click or a drag moves it to the cursor's map coordinates through SetPosition.
 * SetPosition also closes map windows, moves the follower, resizes the disc and raises
 * onPositionChange. The radius is recomputed on every zoom change, because the same distance
 * covers a different number of pixels at each zoom.
 */
using Map;
using Shapes;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HailTrace
{
    public class WeatherDataPoint : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField]
        private Disc disc;
        [SerializeField]
        private Disc borderDisc;

        [SerializeField]
        private MapFollower mapFollower;

        [SerializeField]
        private MapWindowManager mapWindowManager;

        public RectTransform rectTransform;
        private Canvas canvas;

        [SerializeField]
        private float longitude;
        [SerializeField]
        private float latitude;

        /// <summary>
        /// Set only through SetRadius; UpdateRadius converts it to screen units.
        /// </summary>
        private float radiusMiles;

        /// <summary>
        /// Map coordinates, with x as longitude and y as latitude.
        /// </summary>
        private Vector2 currentPos;

        /// <summary>
        /// Static events shared by every instance; each passes itself as the argument.
        /// </summary>
        public static event Action<WeatherDataPoint> onBeginDrag;
        public static event Action<WeatherDataPoint> onEndDrag;
        public static event Action<WeatherDataPoint> onPositionChange;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvas = GetComponentInParent<Canvas>();
        }

        private void Start()
        {
            OnlineMaps.instance.control.OnMapClick += OnMapClick;
            OnlineMaps.instance.OnChangeZoom += UpdateRadius;
        }

        private void OnDestroy()
        {
            if (OnlineMaps.instance != null)
            {
                OnlineMaps.instance.control.OnMapClick -= OnMapClick;
                OnlineMaps.instance.OnChangeZoom -= UpdateRadius;
            }
        }

        private void OnMapClick()
        {
            if (!HailTraceController.DrawMode)
                return;

            SetPosition(OnlineMapsControlBase.instance.GetCoords());
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            onBeginDrag?.Invoke(this);
        }

        /// <summary>
        /// Windows are closed and the follower moved first; onPositionChange fires last, after the
        /// disc has its new radius.
        /// </summary>
        public void SetPosition(Vector2 position)
        {
            mapWindowManager.HideAll();
            mapWindowManager.SkipTap();
            mapFollower.SetCoordsPosition(position);
            currentPos = position;
            UpdateRadius();
            onPositionChange?.Invoke(this);
        }

        public Vector2 GetPosition()
        {
            return currentPos;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!HailTraceController.DrawMode)
                return;

            SetPosition(OnlineMapsControlBase.instance.GetCoords());
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            onEndDrag?.Invoke(this);
        }

        public void SetRadius(float radiusInMiles)
        {
            radiusMiles = radiusInMiles;

            UpdateRadius();
        }

        public void SetColor(Color color)
        {
            disc.Color = color;
            borderDisc.Color = color;
        }

        public void SetAlpha(float alpha)
        {
            disc.Color = new Color(disc.Color.r, disc.Color.g, disc.Color.b, alpha);
            borderDisc.Color = new Color(borderDisc.Color.r, borderDisc.Color.g, borderDisc.Color.b, alpha);
        }

        public void SetScale(float scale)
        {
            rectTransform.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Finds the point radiusKm due east (bearing 90) of the marker, projects both points to
        /// screen positions and uses their distance as the disc radius. One mile is added before
        /// conversion, so a radiusMiles of 3 gives 4 × 1.60934 = 6.43736 km. Returns early until
        /// both the map and its control exist.
        /// </summary>
        private void UpdateRadius()
        {
            if (OnlineMaps.instance == null || OnlineMapsControlBase.instance == null)
            {
                return;
            }

            float radiusKm = (radiusMiles + 1f) * 1.60934f;

            Vector2 currentCoordinates = currentPos;
            float lng = currentCoordinates.x;
            float lat = currentCoordinates.y;

            OnlineMapsUtils.GetCoordinateInDistance(lng, lat, radiusKm, 90, out double offsetLng, out double offsetLat);

            Vector2 tlScreenPosition = OnlineMapsControlBase.instance.GetPosition(currentCoordinates);
            Vector2 brScreenPosition = OnlineMapsControlBase.instance.GetPosition(new Vector2((float)offsetLng, (float)offsetLat));

            float radiusScreenDistance = Vector2.Distance(tlScreenPosition, brScreenPosition);

            disc.Radius = radiusScreenDistance;
            borderDisc.Radius = radiusScreenDistance;
        }
    }
}
