/*
 * Runs one editing session for an Area3d. SetArea snapshots its points, coordinates, label,
 * description, users and team, and _currentArea stays set until FinishBuilding clears it. Points
 * are added by double-clicking the map, which inserts at the nearest edge, or in lasso mode by
 * dragging, where Update fixes a trailing point each time the cursor gets far enough from all the
 * others. Dragging a point onto a delete zone removes it as long as three points remain.
 * FinishBuilding commits the shape, and Cancel restores the snapshot before finishing.
 */
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Markers
{
    public class AreaBuilder : MonoBehaviour
    {
        [SerializeField] private UiShowUpExpand doubleTapMessage;
        [SerializeField] private UiShowUpExpand lassoMessage;
        [SerializeField] private UiShowUpEffectBase leftWidget;
        [SerializeField] private UiShowUpEffectBase useLassoBtn;
        [SerializeField] private UiShowUpEffectBase claerBtn;
        [SerializeField] private UiShowUpEffectBase rightWidget;
        [SerializeField] private UiFadeAlpha deleteareaUi;
        [SerializeField] private IsMouseInsideRect deletearea;
        [SerializeField] private OnlineMapsTileSetControl smoothZoom;
        [SerializeField] private AreaPoint pointPrefab;
        [SerializeField] private AreaInteraction interaction;
        [SerializeField] private RectTransform container;
        [SerializeField] private IsMouseInsideRect drawArea;
        [SerializeField] private float minDistBetweenPointsAtZoom21;
        [SerializeField] private float minDistBetweenPointsAtZoom17;
        [SerializeField] private int maxPointsCount = 100;
        [SerializeField] private bool drawMode;

        private Area3d _currentArea;
        private AreaPoint _last;

        private bool _showLater;

        /// <summary>
        /// Uses Unity's object test, so a destroyed area also reads as not building.
        /// </summary>
        public bool IsBuilding => _currentArea;

        private OnlineMapsControlBase _control;

        /// <summary>
        /// Sets the lasso spacing, weighting the zoom 21 and zoom 17 settings by ((21 - zoom) / 4)
        /// squared. Zoom 21 gives the first setting, zoom 19 is a quarter of the way, zoom 17 gives
        /// the second, and zoom 13 extrapolates with a weight of 4.
        /// </summary>
        private float GetMinDist => Mathf.LerpUnclamped(minDistBetweenPointsAtZoom21, minDistBetweenPointsAtZoom17,
            Mathf.Pow((21f - OnlineMaps.instance.floatZoom) / 4, 2));

        private void Start()
        {
            _basePoints = new List<AreaPoint>();
            _basePointsCoords = new List<Vector2>();
            _control = OnlineMapsControlBase.instance;
            OnlineMaps.instance.control.OnMapDoubleClick += AddPoint;

            // These drag events belong to the AreaPoint type, so OnDestroy removes the handlers
            // again.
            AreaPoint.onBeginDrag += TryShowDeleteAreaa;
            AreaPoint.onEndDrag += TryDeletePoint;
        }

        private void OnDestroy()
        {
            AreaPoint.onBeginDrag -= TryShowDeleteAreaa;
            AreaPoint.onEndDrag -= TryDeletePoint;
        }

        /// <summary>
        /// Only records the request; Update deletes the point if the cursor was over the delete
        /// zone.
        /// </summary>
        private void TryDeletePoint(AreaPoint obj)
        {
            _pointTodelete = obj;
            _needTryDelete = true;
        }

        /// <summary>
        /// Requires at least four points so the area keeps three; the zone is hidden in every case.
        /// </summary>
        private void DeleteInternal(AreaPoint point)
        {
            _needTryDelete = false;
            deleteareaUi.gameObject.SetActive(false);
            if (!point || !_currentArea || _currentArea.points.Count < 4) return;

            _isMouseOver = false;
            point.EndEdit();
            _currentArea.RemoveSoft(point);
            interaction.UpdateSaveButton(_currentArea.points.Count > 2);
        }

        /// <summary>
        /// Shows the delete zone only when a point could be removed, which needs four or more
        /// points.
        /// </summary>
        private void TryShowDeleteAreaa(AreaPoint obj)
        {
            _needTryDelete = false;
            _isMouseOver = false;
            if (!obj || !_currentArea || _currentArea.points.Count < 4) return;
            deleteareaUi.gameObject.SetActive(true);
        }

        private bool _isMouseOver;
        private AreaPoint _pointTodelete;
        private bool _needTryDelete;

        private void Update()
        {
            // A pending delete is decided by the cursor test stored on an earlier frame. A drag
            // end seen while the cursor was outside is dropped, and the cursor is sampled again.
            if (deleteareaUi.gameObject.activeSelf)
            {
                if (_needTryDelete && _isMouseOver)
                {
                    DeleteInternal(_pointTodelete);
                    _isMouseOver = false;
                    return;
                }

                _needTryDelete = false;
                _isMouseOver = deletearea.IsMouseOver();
            }
            
            if (!drawMode) return;

            if (!_currentArea) return;

            // A touch that starts outside the drawing area or on a UI element sets _skipUntilUp.
            // The gesture is then ignored until release, when a shape of fewer than three points
            // is discarded.
            if (!drawArea.IsMouseOver() && !Controls.EndTouch())
            {
                if (Controls.StartTouch()) _skipUntilUp = true;
                return;
            }

            if (_skipUntilUp)
            {
                if (Controls.EndTouch())
                {
                    _skipUntilUp = false;
                    if (_currentArea.points.Count < 3)
                    {
                        RemovePointsSoft();
                    }
                }

                return;
            }

            if (_control.IsCursorOnUIElement(Input.mousePosition) && !Controls.EndTouch())
            {
                if (Controls.StartTouch())
                {
                    _skipUntilUp = true;
                }

                return;
            }

            // A new press starts a fresh lasso by removing the drawn points, unless a text field
            // has focus.
            if (Controls.StartTouch())
            {
                if (interaction.AnyFieldIsSelected()) return;
                RemovePointsSoft();
                interaction.TryHideEdit();
                return;
            }
            else if (Controls.IsTouching())
            {
                Sysalin.Maps.MapGesturesController.Instance.CanDragMap = false;

                // The first drag frame spawns two points at the cursor: the first stays as the
                // start, and the second becomes _last, which follows the cursor. Raycasts are off
                // on both so they do not catch the pointer.
                if (_currentArea.points.Count == 0)
                {
                    AddPointNext();
                    _currentArea.points[^1].EnableRaycastTarget(false);
                    AddPointNext();
                    _currentArea.points[^1].EnableRaycastTarget(false);
                    if (_currentArea.points.Count == 0) return;
                    _last = _currentArea.points[^1];
                    _last.BeginEdit();
                    Sysalin.Maps.MapGesturesController.Instance.Redraw();
                    return;
                }
                else
                {
                    _last.OnDrag();

                    if (_currentArea.points.Count >= maxPointsCount) return;

                    // Once _last is farther than GetMinDist from every other point, it is fixed
                    // and a new trailing point spawns, up to maxPointsCount points.
                    if (_currentArea.points.All(p => (p == _last) ||
                                                     OnlineMapsUtils.DistanceBetweenPointsD(p.data.coords,
                                                         _last.data.coords) > GetMinDist))
                    {
                        _last.EndEdit();
                        AddPointNext();
                        if (_currentArea.points.Count == 0) return;
                        _currentArea.points[^1].EnableRaycastTarget(false);
                        _last = _currentArea.points[^1];
                        _last.BeginEdit();

                        interaction.UpdateSaveButton(_currentArea.points.Count > 2);
                        Sysalin.Maps.MapGesturesController.Instance.Redraw();
                    }

                    // Repeats the spacing test for the current _last and stops at the first point
                    // that is too close.
                    var valid = true;
                    for (int i = 0; i < _currentArea.points.Count && valid; i++)
                    {
                        var p = _currentArea.points[i];
                        valid = valid && ((p == _last) || OnlineMapsUtils.DistanceBetweenPointsD(p.data.coords,
                            _last.data.coords) > GetMinDist);
                    }

                    if (valid)
                    {
                        _last.EndEdit();
                        AddPointNext();
                        if (_currentArea.points.Count == 0) return;
                        _currentArea.points[^1].EnableRaycastTarget(false);
                        _last = _currentArea.points[^1];
                        _last.BeginEdit();

                        interaction.UpdateSaveButton(_currentArea.points.Count > 2);
                        Sysalin.Maps.MapGesturesController.Instance.Redraw();
                    }
                }
            }

            if (Controls.EndTouch())
            {
                // Releasing with fewer than four points discards the lasso. Otherwise the trailing
                // point is dropped if it lies within half the spacing of the previous point, or
                // within the spacing of the first point, where it would close the ring.
                if (_currentArea.points.Count < 4)
                {
                    RemovePointsSoft();
                }
                else
                {
                    if (_last)
                    {
                        _last.EndEdit();

                        if (_currentArea.points.Count > 1 &&
                            (OnlineMapsUtils.DistanceBetweenPointsD(
                                 _currentArea.points[^2].data.coords,
                                 _last.data.coords) < GetMinDist / 2 ||
                             OnlineMapsUtils.DistanceBetweenPointsD(
                                 _currentArea.points[0].data.coords,
                                 _last.data.coords) < GetMinDist))
                        {
                            DeleteInternal(_last);
                        }
                    }
                }

                _currentArea.EnableRaycast();
                interaction.TryShowEdit();
                // The save button is enabled only when the shape has more than two points.
                interaction.UpdateSaveButton(_currentArea.points.Count > 2);
                Sysalin.Maps.MapGesturesController.Instance.Redraw();
            }
        }

        /// <summary>
        /// Walks backwards because each removal shifts the later indices. Snapshot points are only
        /// detached so Cancel can restore them; points added in this session are destroyed.
        /// </summary>
        public void RemovePointsSoft()
        {
            for (var i = _currentArea.points.Count - 1; i >= 0; i--)
            {
                if (_basePoints.Contains(_currentArea.points[i]))
                {
                    _currentArea.points[i].EndEdit();
                    _currentArea.RemoveSoft(_currentArea.points[i]);
                }
                else
                {
                    _currentArea.RemovePoint(_currentArea.points[i]);
                }
            }

            interaction.UpdateSaveButton(_currentArea.points.Count > 2);
        }

        /// <summary>
        /// SpawnPoint returns true when it created no point, so callers stop on true.
        /// </summary>
        private void AddPointNext()
        {
            if (SpawnPoint(out var point)) return;

            _currentArea.AddPoint(point);
        }

        /// <summary>
        /// Handles the map double click. It is ignored in lasso mode; otherwise the point is
        /// inserted at the nearest edge and put in edit mode.
        /// </summary>
        private void AddPoint()
        {
            if (drawMode) return;
            if (SpawnPoint(out var point)) return;

            _currentArea.InsertPoint(point);
            point.BeginEdit();
            interaction.UpdateSaveButton(_currentArea.points.Count > 2);
        }

        /// <summary>
        /// Creates a point at the geographic position under the cursor, with a new GUID and the
        /// area's uuid as its parent. Returns true, with no point, when no area is being built.
        /// </summary>
        private bool SpawnPoint(out AreaPoint pin)
        {
            pin = null;
            if (!_currentArea) return true;

            pin = Instantiate(pointPrefab, container);
            var mousePosition = OnlineMaps.instance.control.GetCoords(Input.mousePosition);
            var data = new SysalinAreaPin()
            {
                longitude = mousePosition.x, latitude = mousePosition.y, parentUuid = _currentArea.data.uuid,
                uuid = System.Guid.NewGuid().ToString()
            };
            pin.data = data;

            Sysalin.Maps.MapGesturesController.Instance.Redraw();

            return false;
        }

        private bool _skipUntilUp;
        private List<AreaPoint> _basePoints;
        private List<Vector2> _basePointsCoords;
        private string _label;
        private string _descript;
        private List<string> _userUuids;
        private string _teamUuid;

        /// <summary>
        /// Double-click zoom is turned off so a double click adds points instead. _showLater
        /// records whether the left widget was showing; if so, both side widgets are hidden now and
        /// shown again by FinishBuilding. The area view state is saved and forced on for the
        /// session.
        /// </summary>
        public void SetArea(Area3d area)
        {
            doubleTapMessage.Show();
            lassoMessage.Hide();

            smoothZoom.zoomInOnDoubleClick = false;

            _currentArea = area;
            _basePoints.Clear();
            _basePointsCoords.Clear();
            foreach (var point in _currentArea.points)
            {
                _basePoints.Add(point);
                _basePointsCoords.Add(point.data.coords);
            }

            _label = _currentArea.data.label;
            _descript = _currentArea.data.descript;
            _userUuids = _currentArea.data.assignedUserUuids?.ToList();
            _teamUuid = _currentArea.data.teamUuid;
            _showLater = leftWidget.IsShowed;
            useLassoBtn.Show();
            claerBtn.Show();
            interaction.UpdateSaveButton(_currentArea.points.Count > 2);
            drawMode = false;
            _isAreasOn = interaction.AreasIsOn;
            interaction.ToggleAreaView(true);

            Sysalin.Maps.MapGesturesController.Instance.CanDragMap = true;
            Sysalin.Maps.MapGesturesController.Instance.DisableDoubleTap = true;

            if (!_showLater) return;

            leftWidget.Hide();
            rightWidget.Hide();
        }

        /// <summary>
        /// Lasso mode stops map dragging so that drags draw points; double tap stays disabled in
        /// both modes.
        /// </summary>
        public void SwitchLasso()
        {
            drawMode = !drawMode;

            if (drawMode)
            {
                lassoMessage.Show();
                doubleTapMessage.Hide();
                Sysalin.Maps.MapGesturesController.Instance.CanDragMap = false;
                Sysalin.Maps.MapGesturesController.Instance.DisableDoubleTap = true;
                return;
            }

            Sysalin.Maps.MapGesturesController.Instance.CanDragMap = true;
            Sysalin.Maps.MapGesturesController.Instance.DisableDoubleTap = true;
            lassoMessage.Hide();
            doubleTapMessage.Show();
        }

        public void FinishBuilding()
        {
            deleteareaUi.gameObject.SetActive(false);
            Sysalin.Maps.MapGesturesController.Instance.CanDragMap = true;
            Sysalin.Maps.MapGesturesController.Instance.DisableDoubleTap = false;

            // Snapshot points removed during the session were kept alive for Cancel and are
            // destroyed only now.
            for (int i = _basePoints.Count - 1; i >= 0; i--)
            {
                if (!_currentArea.points.Contains(_basePoints[i]))
                {
                    Destroy(_basePoints[i].gameObject);
                }
            }

            useLassoBtn.Hide();
            claerBtn.Hide();
            lassoMessage.Hide();

            // Recomputes the area, center, zoom and bounds from the final points.
            _currentArea.ApplyChanges();

            doubleTapMessage.Hide();
            smoothZoom.zoomInOnDoubleClick = true;
            interaction.ToggleAreaView(_isAreasOn);
            // Clearing the area ends the session; Update and IsBuilding both check it.
            _currentArea = null;
            Sysalin.Maps.MapGesturesController.Instance.Redraw();

            if (!_showLater) return;

            leftWidget.Show();
            rightWidget.Show();
        }

        private bool _isAreasOn;

        /// <summary>
        /// Restores the original coordinates before ResetPoints, so the bounds are computed from
        /// the old shape. The users are cleared and added again through TryAddUsers.
        /// </summary>
        public void Cancel()
        {
            // Detaches all points and destroys those added in this session, leaving the snapshot
            // points to be added again.
            RemovePointsSoft();
            for (var i = 0; i < _basePoints.Count; i++)
            {
                _basePoints[i].data.longitude = _basePointsCoords[i].x;
                _basePoints[i].data.latitude = _basePointsCoords[i].y;
            }
            _currentArea.ResetPoints(_basePoints);
            _currentArea.data.label = _label;
            _currentArea.data.descript = _descript;
            _currentArea.data.assignedUserUuids?.Clear();
            _currentArea.data.TryAddUsers(_userUuids);
            _currentArea.data.teamUuid = _teamUuid;
            FinishBuilding();
        }
    }
}
