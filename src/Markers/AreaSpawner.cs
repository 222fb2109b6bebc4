/*
 * Keeps one Area3d per area uuid, builds each from SysalinArea data together with its AreaPoint
 * pins, and decides which areas are shown. Map position and zoom events drive UpdateAreas, which
 * applies the zoom threshold, the quick filter and the selection state. UpdateArea then tests each
 * area against the screen bounds and places its pins on the canvas. HideOthers, ShowAreas and
 * ToggleAreas change the selection and toggle state and then rerun UpdateAreas. The first instance
 * to wake becomes Instance, which AreaPoint calls while dragging.
 */
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using Map;
using UI.Effects;
using UnityEngine;
using Widgets;

namespace Markers
{
    public class AreaSpawner : MonoBehaviour
    {
        public static AreaSpawner Instance;

        /// <summary>
        /// When the map zoom is below this value, UpdateAreas disables every area.
        /// </summary>
        [SerializeField] private float areaZoom = 15f;

        [SerializeField] private float areaMaxZoom = 12f;

        [SerializeField] private Area3d        area3d;
        [SerializeField] private AreaPoint     areaPin;
        [SerializeField] private AreaBuilder   builder;
        [SerializeField] private RectTransform container;

        [SerializeField] private OnlineMapsRawImageTouchForwarder forwarder;

        [SerializeField] private QuickFilter filter;
        private Dictionary<string, Area3d> _areas;
        private List<Area3d>        _filteredAreas;
        private OnlineMapsTileSetControl    control;
        private Canvas                      canvas;
        private Area3d                      _currentArea;
        /// <summary>
        /// HideOthers sets this and ShowAreas clears it. While it is set, areas other than
        /// _currentArea are hidden unless _areasToggled is true.
        /// </summary>
        private bool                        HideAreas;
        private MapBounds                   _bounds;
        private bool                        _areasToggled;

        public IReadOnlyDictionary<string, Area3d> Areas
        {
            get { return _areas; }
        }
        
        public IReadOnlyList<Area3d> EnabledAreas
        {
            get { return _filteredAreas; }
        }
        

        private void OnEnable()
        {
            canvas = container.GetComponentInParent<Canvas>();
        }
        
        private Camera worldCamera
        {
            get
            {
                if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return null;
                }

                return canvas.worldCamera;
            }
        }

        /// <summary>
        /// _areasToggled holds the stored preference. The reported value is also false in area
        /// mode, unless an area is selected and edit mode is on.
        /// </summary>
        public bool AreasToggled
        {
            get => (!AreaInteraction.IsAreaMode || (_currentArea && AreaInteraction.IsEditMode)) && _areasToggled;
            private set { _areasToggled = value; }
        }

        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }

            _areas = new Dictionary<string, Area3d>();
            _filteredAreas = new List<Area3d>();
            // The preference persists under the AreasToggled key. It defaults to on, and 1 is
            // written the first time.
            if (PlayerPrefs.HasKey("AreasToggled"))
            {
                AreasToggled = PlayerPrefs.GetInt("AreasToggled") == 1;
            }
            else
            {
                PlayerPrefs.SetInt("AreasToggled", 1);
                AreasToggled = true;
            }
        }

        private System.Collections.IEnumerator Start()
        {
            control = OnlineMapsTileSetControl.instance;
            // Bounds are read and map events subscribed only after 0.2 s, so map moves before then
            // do not trigger UpdateAreas.
            yield return new WaitForSeconds(0.2f);
            _bounds = SettingsController.Instance.ScreenBounds();

            OnlineMaps.instance.OnChangePosition += UpdateAreas;
            OnlineMaps.instance.OnChangeZoom += UpdateAreas;
        }

        public void SpawnNewArea(SysalinArea areaData)
        {
            // Skips areas already spawned under the same uuid, areas without pins, and areas with
            // a pending delete in ApiBuffer. SpawnArea does none of these checks itself, and its
            // Dictionary.Add throws on a repeated uuid.
            if (_areas.ContainsKey(areaData.uuid)
                || areaData.pins == null
                || ApiBuffer.HasAreaDeleteKey(areaData.uuid))
            {
                return;
            }

            SpawnArea(areaData);
        }

        public Area3d SpawnArea(SysalinArea areaData)
        {
            _bounds = SettingsController.Instance.ScreenBounds();
            var newArea = Instantiate(area3d, container);

            // A pin that IsCloseTo a point already on the new area is skipped, so coincident
            // vertices become one AreaPoint. Each pin is instantiated under container, not under
            // the area.
            foreach (SysalinAreaPin pinData in areaData.pins)
            {
                var add = false;
                foreach (AreaPoint a in newArea.points)
                {
                    if (a.IsCloseTo(pinData))
                    {
                        add = true;
                        break;
                    }
                }

                if (add)
                {
                    continue;
                }

                var spawnPin = Instantiate(areaPin, container);
                spawnPin.data = pinData;
                newArea.points.Add(spawnPin);
            }

            // Sorting by orderNo sets the order of the outline; pins that arrive with orderNo 2,
            // 0, 1 end up as 0, 1, 2.
            newArea.points = newArea.points.OrderBy(p => p.data.orderNo).ToList();

            newArea.SetData(areaData);
            _areas.Add(newArea.data.uuid, newArea);
            // A new area starts hidden only while HideOthers is in effect and AreasToggled is
            // false.
            if (HideAreas && !AreasToggled)
            {
                newArea.SetActive(false, false, AreasToggled);
            }
            else
            {
                newArea.SetActive(true, true, AreasToggled);
            }

            UpdateArea(newArea);
            return newArea;
        }

        public void UpdateAreas()
        {
            // Below areaZoom every area is disabled. The method returns before _filteredAreas is
            // rebuilt, so EnabledAreas keeps its previous contents.
            if (OnlineMaps.instance.floatZoom < areaZoom)
            {
                foreach (Area3d area in _areas.Values)
                {
                    if (area)
                    {
                        area.SetActive(false, true, false);
                    }
                }

                return;
            }

            _bounds = SettingsController.Instance.ScreenBounds();

            _filteredAreas.Clear();
            foreach (Area3d area in _areas.Values)
            {
                if (!area)
                {
                    continue;
                }

                // An area without a team is disabled and left out of EnabledAreas when the quick
                // filter returns true for its assigned users.
                if (string.IsNullOrEmpty(area.data.teamUuid) && filter.FilteredSetter(area.data.assignedUserUuids))
                {
                    if (area.IsEnabled)
                    {
                        area.SetActive(false, true, false);
                    }

                    continue;
                }

                // While an area is selected and the toggle is off, every other area is disabled,
                // and it is then skipped if its GameObject is inactive.
                if (HideAreas)
                {
                    if (area != _currentArea && !_areasToggled)
                    {
                        if (area.IsEnabled)
                        {
                            if (area == _currentArea)
                            {
                                continue;
                            }

                            area.SetActive(false, false, AreasToggled);
                        }

                        if (!area.gameObject.activeSelf)
                        {
                            continue;
                        }
                    }
                }

                // Areas that get this far are listed as enabled, checked again against the screen,
                // refreshed, and have their pin display updated.
                _filteredAreas.Add(area);
                UpdateArea(area);


                area.UpdateData();
                if (area.IsEnabled)
                {
                    area.TogglePin(OnlineMaps.instance.floatZoom < areaZoom);
                }
            }
        }

        private void UpdateArea(Area3d area)
        {
            bool shouldBeHidden;

            // The selected area is never hidden by the bounds test. Any other area counts as on
            // screen if the screen bounds intersect its bounds, its own shape intersects the
            // screen bounds, or its bounds intersect the screen bounds. Each check runs only if
            // the earlier ones failed.
            if (_currentArea)
            {
                if (area == _currentArea)
                {
                    shouldBeHidden = false;
                }
                else
                {
                    shouldBeHidden = !_bounds.Intersects(area.Bounds);
                    if (shouldBeHidden)
                    {
                        shouldBeHidden &= !area.Intersects(_bounds);
                    }

                    if (shouldBeHidden)
                    {
                        shouldBeHidden &= !area.Bounds.Intersects(_bounds);
                    }
                }
            }
            else
            {
                shouldBeHidden = !_bounds.Intersects(area.Bounds);
                if (shouldBeHidden)
                {
                    shouldBeHidden &= !area.Intersects(_bounds);
                }

                if (shouldBeHidden)
                {
                    shouldBeHidden &= !area.Bounds.Intersects(_bounds);
                }
            }

            // In area mode outside edit mode, a selected area hides all the others whatever their
            // bounds. SetActive is called only when the active state actually changes.
            if (shouldBeHidden
                || (AreaInteraction.IsAreaMode && !AreaInteraction.IsEditMode && _currentArea &&
                    area != _currentArea))
            {
                if (area.gameObject.activeSelf)
                {
                    area.SetActive(false, false, AreasToggled && area != _currentArea);
                }
            }
            else if (!area.gameObject.activeSelf || !area.IsEnabled)
            {
                area.SetActive(true, false, AreasToggled && area != _currentArea);
            }

            // Disabled areas leave their pins where they were. For an enabled area, each pin is
            // moved from its longitude and latitude to a screen position and then to a canvas
            // position.
            if (!area.IsEnabled)
            {
                return;
            }

            foreach (AreaPoint p in area.points)
            {
                Vector2 point = control.GetScreenPosition(p.data.longitude, p.data.latitude);
                MovePoint(p, point);
            }
        }

        public void MovePoint(AreaPoint areaPoint, Vector2 screenPosition, bool fromDrag = false)
        {
            RectTransform transform = areaPoint.rectTransform;

            if (!areaPoint.gameObject.activeSelf)
            {
                areaPoint.gameObject.SetActive(true);
            }

            MovePointInViewPort(transform, screenPosition, fromDrag);

        }

        public void MovePointInViewPort(RectTransform markerRectTransform, Vector2 screenPosition, bool fromDrag)
        {
            markerRectTransform.localPosition = GetCanvasLocalPosition(screenPosition);

            // Moves made by dragging refresh _currentArea so its outline follows the pin; callers
            // that pass true need an area to be selected.
            if (fromDrag)
            {
                _currentArea.UpdateData(); 
            }
            
        }

        /// <summary>
        /// Converts a screen point to viewport space (0 to 1) and then to container-local space
        /// with the origin at the container's centre. A 1000x2000 container with viewport (0.25,
        /// 0.5) gives (-250, 0).
        /// </summary>
        public Vector2 GetCanvasLocalPosition(Vector2 screenPosition)
        {
            Vector3 viewport = worldCamera.ScreenToViewportPoint(screenPosition);
            return new Vector2((viewport.x * container.sizeDelta.x) - (container.sizeDelta.x * 0.5f),
                               (viewport.y * container.sizeDelta.y) - (container.sizeDelta.y * 0.5f));
        }

        /// <summary>
        /// Selecting an area refreshes visibility with HideAreas set, then calls UpdateMax on every
        /// other area with the current toggle value.
        /// </summary>
        public void HideOthers(Area3d selected)
        {
            _currentArea = selected;
            HideAreas    = true;
            UpdateAreas();
            foreach (Area3d area3d in _areas.Values)
            {
                if (area3d == _currentArea)
                {
                    continue;
                }

                area3d.UpdateMax(AreasToggled);
            }
        }

        public void ShowAreas()
        {
            // The outgoing selection gets UpdateMax(true) only when the toggle is off. When the
            // toggle is on, every area, that one included, gets UpdateMax(false) after the
            // refresh.
            if (!_areasToggled && _currentArea)
            {
                _currentArea.UpdateMax(true);
            }

            _currentArea = null;
            HideAreas    = false;
            UpdateAreas();

            if (!_areasToggled)
            {
                return;
            }

            foreach (Area3d area3d in _areas.Values)
            {
                area3d.UpdateMax(false);
            }
        }

        public void ToggleAreas(bool enable)
        {
            AreasToggled = enable;

            // In area mode with no HideOthers in effect, the value is kept in memory only: neither
            // the areas nor PlayerPrefs are updated.
            if (AreaInteraction.IsAreaMode && !HideAreas)
            {
                return;
            }

            foreach (Area3d area3d in _areas.Values)
            {
                if (area3d == _currentArea)
                {
                    area3d.Select();
                }
                else
                {
                    area3d.UpdateMax(AreasToggled);
                }
            }
            
            UpdateAreas();

            PlayerPrefs.SetInt("AreasToggled", AreasToggled ? 1 : 0);
        }


        public void RemoveArea(Area3d selected)
        {
            _areas.Remove(selected.data.uuid);

            // Pins are children of container rather than of the area, so they are destroyed one by
            // one.
            foreach (AreaPoint areaPoint in selected.points)
            {
                Destroy(areaPoint.gameObject);
            }

            Destroy(selected.gameObject);
        }

        public bool IsPinInsideAnyAssignedArea(float coordsX, float coordsY)
        {
            // Only areas whose assignedUserUuid matches SysalinAPI.DefaultUser are tested.
            foreach (Area3d area3d in Areas.Values.Where(a => a.data.assignedUserUuid == SysalinAPI.DefaultUser.uuid))
            {
                if (area3d.IsPointInside(coordsX, coordsY))
                {
                    return true;
                }
            }

            return false;
        }

        public void RemoveArea(string areaUuid)
        {
            if (Areas.TryGetValue(areaUuid, out Area3d area))
            {
                RemoveArea(area);
            }
        }
    }
}
