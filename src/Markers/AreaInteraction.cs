/*
 * Runs the map's area mode: switching between marker and area views, picking an area by long
 * press, showing its details, and driving the create, edit, save, cancel and delete flows through
 * many show/hide UI pieces. The static IsAreaMode and IsEditMode flags hold the mode, _selected
 * holds the current Area3d, and IsNew marks an area spawned by AddAdrea that has not been saved
 * yet. The usual order is SelectArea, then SetEditMode, then ExitEditMode to save or Cancel to
 * discard; Deselect clears the selection and restores the buttons. Delete and edit controls appear
 * only when SysalinAPI.AreaManager is true. Start enters area mode, drops back to markers mode,
 * and then hooks long presses and fills the dropdowns after API initialization.
 */
namespace Markers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UI;
    using UI.Effects;
    using Core;
    using Map;
    using Utils;
    using API;
    using Data;
    using AdvancedInputFieldPlugin;
    using UnityEngine.UI;
    using System.Collections;
    using CustomDropdown;
    using HailTrace;

    public class AreaInteraction : MonoBehaviour
    {
        /// <summary>
        /// Static, so every instance shares one mode flag.
        /// </summary>
        public static bool IsAreaMode { get; set; }
        public static bool IsEditMode { get; set; }

        [SerializeField] Widgets.QuickFilter quickFilter = default;

        [SerializeField] UiShowUpEffectBase areaButton = default, markerButton = default;
        [SerializeField] UiShowUpMove sidebar = default, descrbar = default;
        [SerializeField] UiShowUpEffectBase showOptionsButton = default;
        [SerializeField] UiShowUpEffectBase _deselectBtn = default;
        [SerializeField] UiShowUpEffectBase _deselectBtn2 = default;
        [SerializeField] UiShowUpEffectBase _deleteBtn = default;
        [SerializeField] UiShowUpEffectBase _addBtn = default;
        [SerializeField] UiShowUpEffectBase _hideBtn = default;
        [SerializeField] UiShowUpEffectBase _saveBtn = default;
        [SerializeField] UiShowUpEffectBase _editBtn = default;
        [SerializeField] UiShowUpEffectBase _cancelBtn = default;

        [SerializeField] UiShowUpEffectBase uiFadeAlpha = default;
        [SerializeField] UiShowUpEffectBase areaLabelEditAlpha = default;
        [SerializeField] UiShowUpEffectBase areaSalesEditAlpha = default;
        [SerializeField] UiShowUpEffectBase teamEditAlpha = default;
        [SerializeField] UiShowUpEffectBase teamToggleAlpha = default;
        [SerializeField] UiShowUpEffectBase areaDescrEditAlpha = default;

        [SerializeField] Toggle teamToggle = default;

        [SerializeField] TMP_Dropdown_Modified salesRepEdit = default;
        [SerializeField] AdvancedInputField areaDescrEdit = default;
        [SerializeField] AdvancedInputField areaLabelName = default;
        [SerializeField] TMP_Dropdown_Modified teamEdit = default;

        [SerializeField] AreaStatistics areaStatistics = default;

        [Space(10)]
        [SerializeField] Sprite noneSprite;
        [SerializeField] Color noneColor;

        [SerializeField] AreaSpawner _spawner = default;
        [SerializeField] AreaBuilder _builder = default;
        [SerializeField] MapMover mapMover = default;
        [SerializeField] MarkerSpawner _markerSpawner = default;

        [SerializeField] Toggle areaToggle;
        [SerializeField] StatManager statManager = default;

        [SerializeField] MarkerSpawner markerSpawner = default;
        [SerializeField] ScrollRect keyboardScroll = default;
        [SerializeField] KeyboardScroller keyboardScroller = default;

        [SerializeField] HailTraceController hailTraceController;

        /// <summary>
        /// Currently selected area; checks use the Unity object bool conversion, which is false for
        /// null.
        /// </summary>
        private Area3d _selected;
        /// <summary>
        /// Description when editing began; ExitEditMode resends the description only if it differs
        /// from this.
        /// </summary>
        private string _areaStartDescription;
        /// <summary>
        /// Uuid awaiting confirmation in DeleteUuid when the list entry has no loaded Area3d.
        /// </summary>
        private string _uuid = default;

        /// <summary>
        /// Dropdown position to uuid; key 0 is the "None" item, so a found key of 0 means no match.
        /// </summary>
        private Dictionary<int, string> _users;
        private Dictionary<int, string> _teams;

        public event Action<string> onAreaDelete;

        private float _startZoom;
        private bool _areasIsOn = default;
        private Vector2 _startPosition;

        private IEnumerator Start()
        {
            areaToggle.onValueChanged.AddListener(ToggleAreas);
            // SetMarkersMode returns early unless area mode is on, so entering area mode first
            // lets the later switch run its teardown: deselect, show markers, hide the sidebar.
            SetAreaMode();
            yield return new WaitForSeconds(0.5f);
            SetMarkersMode();
            yield return null;
            // Long presses are hooked only after markers mode is set and a frame has passed.
            OnlineMaps.instance.control.OnMapLongPress += TrySelect;

            yield return new WaitUntil(() => API.SysalinAPI.IsInitialized);
            InitializeSalesRepDropdown();
            InitializeTeamDropdown();
            // The toggle mirrors the spawner's real state rather than keeping the value
            // SetAreaMode forced.
            areaToggle.isOn = _spawner.AreasToggled;
        }

        private void InitializeSalesRepDropdown()
        {
            _users = new Dictionary<int, string>();
            var value = 0;
            _users[value] = string.Empty;
            // "None" is created first so it sits at position 0, matching key 0 of _users; users
            // then take keys 1..n.
            salesRepEdit.CreateItemPrefab("None", "None",
                noneSprite, noneColor);
            foreach (var user in API.SysalinAPI.SalesAndSetterUsers)
            {
                salesRepEdit.CreateItemPrefab(user.label, user.uuid,
                    color: user.color,
                    imgUrl: user.imgLink);
                value++;
                _users[value] = user.uuid;
            }
            salesRepEdit.InitializeDropdownOptions(false);
        }

        private void InitializeTeamDropdown()
        {
            var i = 0;
            _teams = new Dictionary<int, string>
            {
                [i] = string.Empty,
            };
            // The team "None" item uses the value "none", which later SetValue("none") calls
            // match.
            teamEdit.CreateItemPrefab("None", "none",
                noneSprite, noneColor, isSelected: true);
            foreach (var team in API.SysalinAPI.teams)
            {
                teamEdit.CreateItemPrefab(team.label, team.uuid,
                    noneSprite, noneColor);
                i++;
                _teams[i] = team.uuid;
            }
            teamEdit.InitializeDropdownOptions(false);
            // Attached only after the dropdowns exist, because the handler switches their editor
            // panels.
            teamToggle.onValueChanged.AddListener(OnTeamToggle);
        }

        private void OnTeamToggle(bool isOn)
        {
            // Outside edit mode, toggle changes leave the editor panels alone.
            if (!IsEditMode)
            {
                return;
            }

            if (isOn)
            {
                teamEditAlpha.Show();
                areaSalesEditAlpha.Hide();
            }
            else
            {
                teamEditAlpha.Hide();
                areaSalesEditAlpha.Show();
            }
        }

        public void ToggleAreaView(bool isOn)
        {
            ToggleAreas(isOn);
            // Re-read from the spawner, since ToggleAreas may not end in the requested state.
            areaToggle.isOn = _spawner.AreasToggled;
        }

        private void ToggleAreas(bool isOn)
        {
            // Turning areas off in area mode drops back to markers mode, but not while an area is
            // being built.
            if (!isOn && IsAreaMode && !_builder.IsBuilding)
            {
                SetMarkersMode();
            }

            _spawner.ToggleAreas(isOn);
        }

        private void TrySelect()
        {
            // Ignores the press while an area is already selected, outside area mode, during a
            // drag, or with more than one touch.
            if (_selected || !IsAreaMode)
            {
                return;
            }

            if (Sysalin.Maps.MapGesturesController.Instance.IsDragged || Input.touchCount > 1)
            {
                return;
            }
            var clickPos = OnlineMaps.instance.control.GetCoords(Input.mousePosition);
            var areas = _spawner
                .Areas
                .Values
                .Where(a => a.IsPointInside(clickPos.x, clickPos.y))
                .ToList();

            // A press outside every area only shows all areas again.
            if (areas.Count == 0)
            {
                _spawner.ShowAreas();
                return;
            }

            _startZoom = OnlineMaps.instance.floatZoom;
            _startPosition = OnlineMaps.instance.position;
            uiFadeAlpha.Show();
            _selected = areas[0];
            // Keeps the smallest containing area: an area replaces the current pick when its Area
            // is not larger, e.g. areas of 50, 20 and 30 give 20, and on a tie the later one wins.
            foreach (var area in areas)
            {
                if (_selected.Area < area.Area)
                {
                    continue;
                }
                _selected = area;
            }
            SelectArea(_selected);
        }

        public void SelectArea(Area3d area, CanvasToScreenPosition offest = null)
        {
            // Switching directly to another area deselects the old one first, which also resets
            // the buttons.
            if (_selected && _selected != area)
            {
                Deselect();
            }
            if (!uiFadeAlpha.IsShowed)
            {
                uiFadeAlpha.Show();
            }

            _selected = area;
            SelectAreaInternal(_selected, offest);
        }

        private void SelectAreaInternal(Area3d area, CanvasToScreenPosition offest = default)
        {
            Sysalin.Maps.MapGesturesController.Instance.LockPanUntilUp();
            // If the API holds a local copy for this uuid, its data is loaded into the selected
            // area before anything is shown.
            if (API.SysalinAPI.currentAreas.TryGetValue(area.data.uuid, out var localArea))
            {
                _selected.SetData(localArea);
            }
            else
            {
                _selected = area;
            }
            area.Select();
            descrbar.Show();
            _spawner.HideOthers(area);
            if (offest)
            {
                mapMover.ZoomToCluster(area.center, area.zoom, offest);
            }
            else
            {
                mapMover.ZoomToCluster(area.center, area.zoom);
            }
            _markerSpawner.SetActiveArea(area);
            _addBtn.Hide();
            // Each change fires OnTeamToggle, which does nothing unless in edit mode; the second
            // assignment sets the real team state.
            teamToggle.isOn = false;
            var users = new List<SysalinUser>();
            var userids = new List<string>();
            teamToggle.isOn = !string.IsNullOrWhiteSpace(area.data.teamUuid);

            salesRepEdit.ResetAllOptions();
            // Both dropdowns start at their "None" items, and the area's assignment is applied
            // after this.
            teamEdit.SetValue("none");
            salesRepEdit.SetValue("None");

            // A team takes precedence: when the team uuid is set, assigned users are not shown.
            if (!string.IsNullOrWhiteSpace(area.data.teamUuid))
            {
                if (_teams != null)
                {
                    var team_uuid = 0;
                    foreach (var teamname in _teams)
                    {
                        if (teamname.Value == area.data.teamUuid)
                        {
                            team_uuid = teamname.Key;
                            break;
                        }
                    }
                    if (team_uuid != 0)
                    {
                        teamEdit.SetValue(team_uuid);
                    }
                    else
                    {
                        teamEdit.SetValue("none");
                    }
                }
                else
                {
                    teamEdit.SetValue("none");
                }
                areaStatistics.SetTeam(area.data.teamUuid);
            }
            else if (!string.IsNullOrWhiteSpace(area.data.assignedUserUuid))
            {
                // Only ids that resolve in SysalinAPI.users and whose uuid appears in _users are
                // selected and passed to the statistics.
                foreach (var userId in area.data.assignedUserUuids)
                {
                    if (API.SysalinAPI.users.TryGetValue(userId, out var user))
                    {
                        var user_uuid = 0;
                        foreach (var username in _users)
                        {
                            if (username.Value == user.uuid)
                            {
                                user_uuid = username.Key;
                                break;
                            }
                        }
                        if (user_uuid != 0)
                        {
                            users.Add(user);
                            userids.Add(user.uuid);
                        }
                    }
                }

                if (userids.Count > 0)
                {
                    salesRepEdit.SetValue(userids);
                }
                else
                {
                    salesRepEdit.SetValue("None");
                }
                areaStatistics.SetAssignedUsers(users);
            }
            else
            {
                areaStatistics.SetNone();
            }
            // A new, unsaved area has no details to show yet.
            if (!IsNew)
            {
                areaStatistics.ShowAreaDetails(area);
            }
            areaLabelName.Text = area.data.label;
            areaDescrEdit.Text = area.data.descript;
            // An area without points stops here, before any selection buttons appear.
            if (area.points.Count == 0)
            {
                return;
            }

            _deselectBtn.Show();
            _deselectBtn2.Show();
            // Managers get delete and edit buttons; other users get the read-only sidebar instead.
            if (API.SysalinAPI.AreaManager)
            {
                _deleteBtn.Show();
            }
            if (API.SysalinAPI.AreaManager)
            {
                _editBtn.Show();
            }

            if (!API.SysalinAPI.AreaManager)
            {
                sidebar.Show();
                _hideBtn.Hide();
            }
        }

        public void AddAdrea()
        {
            // Only one new area can exist at a time, and only in area mode.
            if (!IsAreaMode || IsNew)
            {
                return;
            }

            IsNew = true;
            var bounds = SettingsController.Instance.ScreenBounds();
            // The new area spans the visible screen, bottom-left to top-right, and gets a fresh
            // uuid.
            var newArea = new SysalinArea
            {
                uuid = Guid.NewGuid().ToString(),
                latitude = bounds.bottom,
                longitude = bounds.left,
                latitude2 = bounds.top,
                longitude2 = bounds.right,
                label = string.Empty,
                createTime = DateTime.Now,
                descript = string.Empty,
                pins = new List<SysalinAreaPin>()
            };
            _startZoom = OnlineMaps.instance.floatZoom;
            _startPosition = OnlineMaps.instance.position;
            _selected = _spawner.SpawnArea(newArea);
            _selected.ApplyChanges();
            // The new area is selected and put straight into edit mode, so the user shapes it
            // before any save.
            SelectAreaInternal(_selected);
            SetEditMode();

            salesRepEdit.ResetAllOptions();
            teamEdit.SetValue("none");
        }

        /// <summary>
        /// True from AddAdrea until the area is saved, cancelled or deleted; while true, deleting
        /// skips the server call.
        /// </summary>
        public bool IsNew { get; set; }

        public void DeleteWithConfirmation()
        {
            Confirmation.Instance.CanConfirm(ConfirmationMessages.DeleteArea, DeleteArea, null);
        }

        public void DeleteWithConfirmationUuid(AreaScroll area)
        {
            // An entry with a loaded Area3d goes through the normal selected-area delete;
            // otherwise it is deleted by uuid after confirmation.
            if (area.area)
            {
                _selected = area.area;
                DeleteWithConfirmation();
            }
            else
            {
                _uuid = area.uuid;
                Confirmation.Instance.CanConfirm(ConfirmationMessages.DeleteArea, DeleteUuid, null);
            }
        }

        private void DeleteUuid()
        {
            // If an area is selected when confirmation arrives, that area is deleted instead of
            // _uuid.
            if (_selected)
            {
                DeleteArea();
                return;
            }

            _spawner.RemoveArea(_uuid);
            // The server delete receives an area object that carries only the uuid.
            StartCoroutine(SysalinAPI.DeleteArea(new SysalinArea { uuid = _uuid }));
            onAreaDelete?.Invoke(_uuid);
        }

        public void DeleteArea()
        {
            if (!_selected || !IsAreaMode)
            {
                return;
            }

            // Kept in a local variable because Deselect clears _selected.
            var selectedArea = _selected;
            // An unsaved new area is removed locally only; it never reaches the server.
            if (!IsNew)
            {
                StartCoroutine(SysalinAPI.DeleteArea(selectedArea.data));
                onAreaDelete?.Invoke(selectedArea.data.uuid);
            }
            Deselect();
            _spawner.RemoveArea(selectedArea);
            IsNew = false;
        }

        public void SetEditMode()
        {
            if (!_selected || !IsAreaMode || !API.SysalinAPI.AreaManager)
            {
                return;
            }
            IsEditMode = true;
            keyboardScroll.enabled = true;
            keyboardScroller.enabled = true;
            // Markers are detached from the area while its shape is edited.
            _markerSpawner.SetActiveArea(null);
            _selected.SetEditMode();
            uiFadeAlpha.Hide();
            _deselectBtn.Hide();
            _deselectBtn2.Hide();
            _deleteBtn.Hide();
            _editBtn.Hide();
            _cancelBtn.Show();
            areaLabelEditAlpha.Show();
            areaDescrEditAlpha.Show();
            teamToggleAlpha.Show();
            areaStatistics.Hide(false);
            // Now that IsEditMode is true, the current toggle state picks the team or the sales
            // editor.
            OnTeamToggle(teamToggle.isOn);
            _saveBtn.Show();
            _builder.SetArea(_selected);
            // Snapshot compared in ExitEditMode to decide whether the description is resent.
            _areaStartDescription = _selected.data.descript;
        }

        public void Cancel()
        {
            // Requires a selected area, since _selected is dereferenced without a check.
            mapMover.ZoomToCluster(_selected.center, _selected.zoom);
            _saveBtn.Hide();
            _builder.Cancel();
            areaLabelEditAlpha.Hide();
            areaDescrEditAlpha.Hide();
            areaSalesEditAlpha.Hide();
            teamEditAlpha.Hide();
            teamToggleAlpha.Hide();
            if (!IsNew)
            {
                areaStatistics.ShowAreaDetails(_selected);
            }

            IsEditMode = false;
            // Cancelling a new area removes it; IsNew is still true here, so DeleteArea makes no
            // server call.
            if (IsNew)
            {
                DeleteArea();
            }
            else
            {
                _markerSpawner.SetActiveArea(_selected);
                _selected.CloseEditMode();
                _spawner.UpdateAreas();
                uiFadeAlpha.Show();
                _deselectBtn.Show();
                _deselectBtn2.Show();
                if (API.SysalinAPI.AreaManager)
                {
                    _deleteBtn.Show();
                }
                if (API.SysalinAPI.AreaManager)
                {
                    _editBtn.Show();
                }
            }

            if (!API.SysalinAPI.AreaManager)
            {
                sidebar.Hide();
                _hideBtn.Hide();
            }
            IsNew = false;
            _cancelBtn.Hide();
            _spawner.UpdateAreas();
        }

        public void TryHideEdit()
        {
            if (descrbar.IsShowed)
            {
                descrbar.Hide();
            }
        }

        public void TryShowEdit()
        {
            if (!descrbar.IsShowed)
            {
                descrbar.Show();
            }
        }

        public void ExitEditMode()
        {
            _cancelBtn.Hide();
            _saveBtn.Hide();
            _builder.FinishBuilding();
            areaLabelEditAlpha.Hide();
            areaDescrEditAlpha.Hide();
            areaSalesEditAlpha.Hide();
            teamEditAlpha.Hide();
            teamToggleAlpha.Hide();
            areaStatistics.Hide(true);
            keyboardScroll.enabled = false;
            keyboardScroller.enabled = false;
            mapMover.ZoomToCluster(_selected.center, _selected.zoom);
            IsEditMode = false;
            // Fewer than three points counts as invalid: the area is deleted, and for an existing
            // area (IsNew false) the deletion also goes to the server.
            if (_selected.points.Count < 3)
            {
                Notification.Instance.ShowError(NotificationMessages.Area3MinPoints);
                DeleteArea();
                _spawner.UpdateAreas();
                return;
            }
            var selectedOptions = salesRepEdit.SelectedOptions();
            var users = new List<SysalinUser>();
            // Assignment is rebuilt from the controls; the toggle decides whether users or the
            // team are kept.
            _selected.data.assignedUserUuids.Clear();
            _selected.data.teamUuid = string.Empty;

            if (!teamToggle.isOn && selectedOptions.Count > 0)
            {
                foreach (var so in selectedOptions)
                {
                    if (API.SysalinAPI.users.TryGetValue(so, out var value))
                    {
                        _selected.data.TryAddUser(value.uuid);
                        users.Add(value);
                    }
                }
                areaStatistics.SetAssignedUsers(users);
            }
            else if (teamToggle.isOn && teamEdit.value != 0)
            {
                if (_teams.TryGetValue(teamEdit.value, out var team))
                {
                    _selected.data.teamUuid = team;
                    areaStatistics.SetTeam(_selected.data.teamUuid);
                }
            }
            else
            {
                areaStatistics.SetNone();
            }
            // A blank label is saved as "New Area".
            _selected.data.label = string.IsNullOrWhiteSpace(areaLabelName.Text) ? "New Area" : areaLabelName.Text;
            _selected.data.descript = areaDescrEdit.Text;
            var area = _selected.data;
            // The description is sent separately only when it changed since SetEditMode.
            StartCoroutine(SaveArea(area, _areaStartDescription != areaDescrEdit.Text));
            IsNew = false;
            _markerSpawner.SetActiveArea(_selected);
            _selected.CloseEditMode();
            _spawner.UpdateAreas();
            uiFadeAlpha.Show();
            _deselectBtn.Show();
            _deselectBtn2.Show();
            if (API.SysalinAPI.AreaManager)
            {
                _deleteBtn.Show();
            }
            if (API.SysalinAPI.AreaManager)
            {
                _editBtn.Show();
            }
            descrbar.Show();
            areaStatistics.ShowAreaDetails(_selected);
        }

        private IEnumerator SaveArea(SysalinArea area, bool saveDescr)
        {
            yield return SysalinAPI.SaveArea(area);
            if (!saveDescr)
            {
                yield break;
            }
            yield return SysalinAPI.UpdateAreaDecr(area.uuid, area.descript);
        }

        /// <summary>
        /// Works when nothing is selected; it still clears markers and resets every button.
        /// </summary>
        public void Deselect()
        {
            if (_selected)
            {
                _selected.Deselect();
            }
            _selected = null;

            _markerSpawner.SetActiveArea(null);
            if (IsAreaMode)
            {
                _spawner.ShowAreas();
            }
            uiFadeAlpha.Hide();
            _deselectBtn.Hide();
            _deselectBtn2.Hide();
            _deleteBtn.Hide();
            _editBtn.Hide();
            areaStatistics.Hide(true);
            _cancelBtn.Hide();
            // Add and hide buttons return only in area mode and only for managers.
            if (IsAreaMode && API.SysalinAPI.AreaManager)
            {
                _addBtn.Show();
                _hideBtn.Show();
            }
            if (!API.SysalinAPI.AreaManager)
            {
                sidebar.Hide();
                _hideBtn.Hide();
            }
        }

        public void SetMarkersMode()
        {
            if (!IsAreaMode)
            {
                return;
            }
            // Leaving area mode while building saves the edits through ExitEditMode rather than
            // discarding them.
            if (_selected && _builder.IsBuilding)
            {
                ExitEditMode();
            }
            // Cleared before Deselect, so Deselect neither shows the areas nor the add button.
            IsAreaMode = false;
            Deselect();
            _markerSpawner.ShowMarkers();
            _spawner.HideOthers(null);
            sidebar.Hide();
            showOptionsButton.Hide();
            areaStatistics.Hide(true);
            quickFilter.SwitchAll(true);
        }

        public bool AreasIsOn => _spawner.AreasToggled;

        /// <summary>
        /// Unity object bool conversion: false when nothing is selected.
        /// </summary>
        public bool HasSelectedArea => _selected;

        public void SwitchMode()
        {
            if (IsAreaMode)
            {
                SetMarkersMode();
            }
            else
            {
                // Weather mode is switched off before area mode is entered.
                if(HailTraceController.IsInWeatherMode)
                {
                    hailTraceController.OnHailTraceModeToggle();
                }
                SetAreaMode();
            }
        }

        public void SetAreaMode()
        {
            if (IsAreaMode)
            {
                return;
            }
            // The previous toggle state is stored and the toggle forced on without firing
            // ToggleAreas.
            _areasIsOn = areaToggle.isOn;
            areaToggle.SetIsOnWithoutNotify(true);
            IsAreaMode = true;
            _spawner.ShowAreas();
            if (API.SysalinAPI.AreaManager)
            {
                _addBtn.Show();
                _hideBtn.Show();
            }
            if (API.SysalinAPI.AreaManager)
            {
                showOptionsButton.Show();
            }
        }

        public void UpdateSaveButton(bool enableSave)
        {
            // Show or Hide is called only when the visibility actually changes.
            if (enableSave)
            {
                if (_saveBtn.IsShowed == false)
                {
                    _saveBtn.Show();
                }
            }
            else
            {
                if (_saveBtn.IsShowed)
                {
                    _saveBtn.Hide();
                }
            }
        }

        public bool AnyFieldIsSelected() => areaDescrEdit.Selected || areaLabelName.Selected;
    }
}
