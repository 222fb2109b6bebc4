/*
 * Runs the popup and radial menus for a selected map marker: it shows the marker's details and
 * handles deleting it, editing its data and changing its pin type or sub-disposition. ShowEditMenu
 * starts Show, which waits for the map window to hide, fills the popup, picks a button layout,
 * anchors the menu at the marker and raises onMarkerSelect. Every path shares _currentMarker,
 * _lastCurrentMarker and _showedId, and hiding the menus moves the current marker into
 * _lastCurrentMarker. Deletes are queued in ApiBuffer first. Markers created only locally are
 * removed without a server call; other markers wait for SysalinAPI and are restored if the delete
 * fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using API;
using Map;
using Markers;
using Sysalin.Maps;
using TMPro;
using UI.ActionsScreen;
using UI.Effects;
using UnityEngine;

namespace UI
{
    public class MarkerEdit : MarkerWheelBase
    {
        public event Action<Marker3d> onMarkerSelect;
        /// <summary>
        /// Raised with the uuid once a server delete succeeds, or right away for a marker that was
        /// created only locally.
        /// </summary>
        public event Action<string> onMarkerDelete;
        [SerializeField] private MapMover mapMover;

        [SerializeField] private MarkerSpawner spawner;
        [SerializeField] private ActionScreen actionScreen;
        [SerializeField] private NotesController notesController;

        [SerializeField] private MarkerData _markerData;

        [SerializeField] private PinWizard _pinWizard;

        [SerializeField] private RadialMenu editMenu;
        [SerializeField] private GameObject moreButton;
        [SerializeField] private GameObject deleteButton;
        [SerializeField] private TextMeshProUGUI typeMarker;
        [SerializeField] private TextMeshProUGUI status2;
        [SerializeField] private TextMeshProUGUI addressMarker;
        [SerializeField] private TextMeshProUGUI nameMarker;
        [SerializeField] private TextMeshProUGUI lastnameMarker;
        [SerializeField] private TextMeshProUGUI canvasser;
        [SerializeField] private TextMeshProUGUI sales;
        [SerializeField] private TextMeshProUGUI info;

        /// <summary>
        /// Holds the uuid that is waiting for confirmation in the delete-by-uuid path. DeleteUuid
        /// reads it when the callback runs, so a later call to DeleteMarker overwrites it.
        /// </summary>
        private string _uuid;
        private Marker3d _currentMarker;
        public bool HasAnySelected => _currentMarker;

        public bool HasActiveMenu => editMenu.gameObject.activeSelf || radialMenu.gameObject.activeSelf || subDispositionMenu.gameObject.activeSelf;

        /// <summary>
        /// Falls back to the marker hidden last, so deletion still has a target after the menus
        /// have cleared _currentMarker.
        /// </summary>
        public Marker3d LastSelectedMarker => _currentMarker ? _currentMarker : _lastCurrentMarker;

        private Marker3d _lastCurrentMarker;
        /// <summary>
        /// Uuid of the marker whose popup is shown. It is cleared when the selection is reset, so
        /// the same marker can be opened again.
        /// </summary>
        private string _showedId;

        protected override IEnumerator Start()
        {
            editMenu.Init();
            // MarkerData.OnMarkerSave is static, so OnDestroy removes this handler to stop calls
            // reaching a destroyed menu.
            MarkerData.OnMarkerSave += SaveMarkerData;
            yield return base.Start();
        }

        private void OnDestroy()
        {
            MarkerData.OnMarkerSave -= SaveMarkerData;
        }

        /// <summary>
        /// Closes all three menus at once without waiting and keeps the marker as the last one
        /// selected. _showedId is left unchanged, but the same-marker check in ShowEditMenu also
        /// needs _currentMarker, which is null afterwards.
        /// </summary>
        public void HideEditMenu()
        {
            if (_currentMarker)
            {
                _currentMarker.Deactivate();
            }

            editMenu.Hide();
            subDispositionMenu.Hide();
            radialMenu.Hide();

            if (_currentMarker)
            {
                _lastCurrentMarker = _currentMarker;
            }
            _currentMarker = null;
        }

        /// <summary>
        /// Returns at once when no menu is open. Otherwise it hides the edit menu and waits until
        /// all three menus are inactive, then clears the selection and _showedId.
        /// </summary>
        public IEnumerator Hide()
        {
            if (!HasActiveMenu)
            {
                yield break;
            }

            if (_currentMarker)
            {
                _currentMarker.Deactivate();
            }

            editMenu.Hide();
            yield return new WaitUntil(() => !HasActiveMenu);
            if (_currentMarker)
            {
                _lastCurrentMarker = _currentMarker;
            }
            _currentMarker = null;
            _showedId = string.Empty;
        }

        public void ShowEditMenu(Marker3d marker)
        {
            // Blocked markers are ignored. A tap on a locked marker unlocks it and re-enables map
            // dragging without opening the menu, so a second tap is needed to open it.
            if (marker.data.block)
                return;
            if (marker.IsLocked)
            {
                marker.IsLocked = false;
                MapGesturesController.Instance.CanDragMap = true;
                return;
            }

            // Does nothing when the tapped marker is the one already shown.
            if(_currentMarker && marker.data != null && marker.data.uuid == _showedId)
            {
                return;
            }

            StartCoroutine(Show(marker));
        }

        public void ShowActionScreen()
        {
            actionScreen.Show(_currentMarker.data);
        }

        public void ShowNotesScreen()
        {
            notesController.Open(_currentMarker.data.uuid);
        }

        IEnumerator Show(Marker3d marker)
        {
            yield return mapWindowManager.HideRoutine();
            _currentMarker = marker;
            _showedId = marker.data.uuid;
            UpdatePopup(marker.data);

            bool eMoreButton = true;
            moreButton.SetActive(eMoreButton);

            // This runs after UpdatePopup because it reads whether the setter and sales-rep lines
            // were just made visible. The fade is on when any of first name, setter or sales rep
            // is shown.
            editMenu.showFade = (!string.IsNullOrWhiteSpace(marker.data.firstname) ||
                               canvasser.gameObject.activeSelf ||
                               sales.gameObject.activeSelf);

            // x is longitude and y is latitude, narrowed from double to float; for example,
            // longitude -73.98 and latitude 40.75 give (-73.98, 40.75).
            _coords = new Vector2((float)marker.data.longitude, (float)marker.data.latitude);
            editMenu.GetComponent<MapFollower>().SetCoordsPosition(_coords);

            var eDeleteButton = SysalinAPI.CanDelete;
            deleteButton.SetActive(eDeleteButton);
            // eMoreButton is true at this point, so mode is 0 when SysalinAPI.CanDelete is true
            // and 1 when it is false.
            int mode = 0;
            if (eMoreButton)
            {
                mode = eDeleteButton ? 0 : 1;
            }
            else
            {
                mode = eDeleteButton ? 2 : 3;
            }
            editMenu.SetMode(mode);

            editMenu.Show();
            _currentMarker.Activate();
            mapMover.MoveFromEdge(_coords);
            onMarkerSelect?.Invoke(_currentMarker);
        }

        void UpdatePopup(SysalinMarker marker)
        {
            typeMarker.text = string.IsNullOrWhiteSpace(marker.label) ? "No status" : marker.label.Replace("\n", "");
            // The sub-disposition is shown in parentheses, using its label when the pin type knows
            // the code and the raw code otherwise; for example, status2 "X" with no match shows
            // "(X)".
            status2.text = string.IsNullOrWhiteSpace(marker.status2) ? "" : "(" + (marker.pinType.GetSubDisposition(marker.status2)?.label ?? marker.status2) + ")";
            status2.gameObject.SetActive(!string.IsNullOrWhiteSpace(marker.status2));
            nameMarker.text = string.IsNullOrWhiteSpace(marker.firstname) ? "" : "First Name:" + marker.firstname;
            nameMarker.gameObject.SetActive(!string.IsNullOrWhiteSpace(marker.firstname));
            // The last-name text is blanked when it equals the first name, but its visibility
            // depends only on the last name, so in that case the line stays active with empty
            // text.
            lastnameMarker.text = (marker.firstname == marker.lastname) ? "" : "Last Name:" + marker.lastname;
            lastnameMarker.gameObject.SetActive(!string.IsNullOrWhiteSpace(marker.lastname));
            addressMarker.text = string.IsNullOrWhiteSpace(marker.address1) ? "No address" : "Address:" + marker.address1 + " " + marker.city + " " + marker.zip;
            addressMarker.gameObject.SetActive(!string.IsNullOrWhiteSpace(marker.address1));

            // The setter and sales-rep lines appear only when the uuid is set and found in
            // SysalinAPI.users. Otherwise they are hidden and keep their previous text.
            if (!string.IsNullOrWhiteSpace(marker.createUserUuid) && SysalinAPI.users.TryGetValue(marker.createUserUuid, out var user))
            {
                canvasser.text = $"Setter: {user.label}";
                canvasser.gameObject.SetActive(true);
            }
            else
            {
                canvasser.gameObject.SetActive(false);
            }

            if (!string.IsNullOrWhiteSpace(marker.assignedUuid) && SysalinAPI.users.TryGetValue(marker.assignedUuid, out var userAssigned))
            {
                sales.text = $"Sales Rep: {userAssigned.label}";
                sales.gameObject.SetActive(true);
            }
            else
            {
                sales.gameObject.SetActive(false);
            }

            info.text = string.IsNullOrWhiteSpace(marker.notes) ? "" : "Info: " + marker.notes;
            info.gameObject.SetActive(!string.IsNullOrWhiteSpace(marker.notes));
        }

        public void DeleteMarker()
        {
            Confirmation.Instance.CanConfirm("Delete selected pin?", Delete);
        }

        /// <summary>
        /// When the entry's marker is currently spawned, that 3D marker becomes current and goes
        /// through the animated delete. Otherwise only the uuid is deleted, since there is no scene
        /// object to hide.
        /// </summary>
        public void DeleteMarker(MarkerScroll marker)
        {
            if (marker.marker != null && spawner.EnabledMarkers.ContainsKey(marker.marker.uuid))
            {
                _currentMarker = spawner.EnabledMarkers[marker.marker.uuid];

                DeleteMarker();
                return;
            }
            _uuid = marker.uuid;
            Confirmation.Instance.CanConfirm("Delete selected pin?", DeleteUuid);
        }

        void DeleteUuid()
        {
            StartCoroutine(DeleteMaker(_uuid));
        }

        private IEnumerator DeleteMaker(string uuid)
        {
            // Read before the uuid is queued for deletion, so it reflects whether ApiBuffer held a
            // create entry beforehand.
            bool isLocallyCreated = ApiBuffer.HasCreateKey(uuid);
            ApiBuffer.AddMarkerToDelete(uuid);

            // A marker that exists only in the local buffer needs no server call. The buffer is
            // saved, and the coroutine polls the Task because it cannot await it.
            if (isLocallyCreated)
            {
                onMarkerDelete?.Invoke(uuid);
                Task task = ApiBuffer.Save();
                yield return new WaitUntil(() => task.IsCompleted);
                yield break;
            }

            yield return SysalinAPI.DeleteMaker(uuid, false);

            if (SysalinAPI.IsMarkerDeleted)
            {
                onMarkerDelete?.Invoke(uuid);
            }
        }

        public void EditMarkerData()
        {
            _markerData.ShowMarkerData(_currentMarker.data, false);
            _markerData.IsEdit = true;
        }

        public void SaveMarkerData(SysalinMarker currentMarker)
        {
            // Handles MarkerData.OnMarkerSave. It does nothing when no marker is selected;
            // otherwise the 3D marker and the open popup take the saved data.
            if (_currentMarker)
            {
                _currentMarker.SetData(currentMarker);
                UpdatePopup(currentMarker);
            }
        }

        void Delete()
        {
            StartCoroutine(DeleteMarkerAnim());
        }

        void DeleteMarker(Marker3d toDelete)
        {
            StartCoroutine(DeleteMarkerAnim());
        }

        IEnumerator DeleteMarkerAnim()
        {
            // Read before Hide clears _currentMarker; after that, LastSelectedMarker still returns
            // the marker hidden last.
            var toDelete = LastSelectedMarker;
            bool isLocallyCreated = ApiBuffer.HasCreateKey(toDelete.data.uuid);
            ApiBuffer.AddMarkerToDelete(toDelete.data.uuid);

            yield return Hide();
            mapWindowManager.ResetSkipTap();
            // The marker is switched off right away, before the result is known, and switched back
            // on below if the server delete fails.
            toDelete.SetActive(false);
            toDelete.TryEnable();
            _currentMarker = null;
            _showedId = string.Empty;

            if (isLocallyCreated)
            {
                if (toDelete.gameObject)
                {
                    yield return new WaitUntil(() => !toDelete || !toDelete.gameObject.activeSelf);
                }

                onMarkerDelete?.Invoke(toDelete.data.uuid);
                MarkerSpawner.Instance.DeleteMarker(toDelete);
                Task task = ApiBuffer.Save();
                yield return new WaitUntil(() => task.IsCompleted);
                yield break;
            }

            yield return SysalinAPI.DeleteMaker(toDelete.data.uuid, false);
            // The marker may have been destroyed during the server call; in that case the
            // coroutine stops and onMarkerDelete is not raised.
            if (!toDelete)
            {
                yield break;
            }

            if (SysalinAPI.IsMarkerDeleted)
            {
                if (toDelete.gameObject)
                {
                    yield return new WaitUntil(() => !toDelete || !toDelete.gameObject.activeSelf);
                }
                onMarkerDelete?.Invoke(toDelete.data.uuid);
                MarkerSpawner.Instance.DeleteMarker(toDelete);
            }
            else
            {
                toDelete.SetActive(true);
                toDelete.TryEnable();
            }
        }

        /// <summary>
        /// SetCurrent and ClearCurrent both clear _showedId so that the next ShowEditMenu for the
        /// same marker is not skipped.
        /// </summary>
        public void SetCurrent(Marker3d marker3d)
        {
            _currentMarker = marker3d;
            _showedId = string.Empty;
        }

        public void ClearCurrent()
        {
            _currentMarker = null;
            _showedId = string.Empty;
        }

        protected override void OnRadialButtonClick(string code)
        {
            base.OnRadialButtonClick(code);

            // A code that has its own sub-disposition menu stops here without changing the pin
            // type; the pin type is applied from OnSubRadialButtonClick once a sub-code is chosen.
            if (radialMenuDict.ContainsKey(code))
            {
                return;
            }

            var pinType = _pinTypes.FirstOrDefault(t => t.code == code);
            UpdatePinType(pinType);
            HideEditMenu();
        }

        void UpdatePinType(SysalinPinType pinType, string status2 = "")
        {
            if (pinType is null)
            {
                return;
            }

            if (_currentMarker == null)
            {
                return;
            }

            // Nothing changes when both the pin type and the sub-code already match; pin types are
            // compared by reference.
            if (_currentMarker.data.pinType == pinType && status2 == _currentMarker.data.status2)
            {
                return;
            }

            // Pin types with openFlag open the data form with the new type and sub-code preset,
            // instead of applying them here.
            if (pinType.openFlag)
            {
                _markerData.ShowMarkerData(_currentMarker.data, true);
                _markerData.SetPinType(pinType.code, status2);
            }
            else
            {
                // Otherwise the data is changed in place, redrawn, announced, passed to InvokeSave
                // and sent to the server in a coroutine that is not awaited.
                _currentMarker.data.pinType = pinType;
                _currentMarker.data.label = pinType.label;
                _currentMarker.data.code = pinType.code;
                _currentMarker.data.status2 = status2;
                _currentMarker.SetData(_currentMarker.data);
                _currentMarker.AnimateSelection();
                Notification.Instance.ShowMessage("Pin type updated");
                _markerData.InvokeSave(_currentMarker.data);

                StartCoroutine(SysalinAPI.UpdatePin(_currentMarker.data));
            }

            _currentMarker.AnimateSelection();
        }

        public void ShowWheel()
        {
            StartCoroutine(ShowMenuAtCoords());
        }

        protected override IEnumerator ShowMenuAtCoords()
        {
            var current = _currentMarker;
            radialMenu.ResetElements();

            // The option matching the current value is hidden. For a type with a sub-menu, that is
            // the current sub-code in the sub-menu; otherwise it is the current type in the main
            // menu.
            if (radialMenuDict.TryGetValue(current.data.pinType.code, out RadialMenu subMenu))
            {
                subMenu.ResetElements();
                subMenu.HideElementsWithCode(current.data.status2);
            }
            else
            {
                radialMenu.HideElementsWithCode(current.data.pinType.code);
            }

            yield return base.ShowMenuAtCoords();
            _currentMarker = current;
        }

        protected override void OnSubRadialButtonClick(string code)
        {
            base.OnSubRadialButtonClick(code);

            // The parent type is the dictionary key whose menu is subDispositionMenu. If no entry
            // matches, the key is null, no pin type is found and UpdatePinType does nothing.
            var parentPinTypeCode = radialMenuDict.FirstOrDefault(x => x.Value == subDispositionMenu).Key;
            var pinType = _pinTypes.FirstOrDefault(t => t.code == parentPinTypeCode);

            UpdatePinType(pinType, code);
            HideEditMenu();
        }
    }
}
