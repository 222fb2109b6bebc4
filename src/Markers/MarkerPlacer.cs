/*
 * Turns taps on the map into new pins and puts them through a confirm step. Update filters raw
 * taps by a long-press cooldown and then opens the radial menu inherited from MarkerWheelBase. A
 * chosen type or sub-option starts SpawnAinm, which builds a SysalinMarker at the tapped
 * coordinates and passes it to CreateMarker; that method shows the pin, waits on a form or a
 * cancel countdown, and then queues the pin in ApiBuffer. The pin in progress lives in
 * _newMarkerData: TrySaveCreatePin writes it to PlayerPrefs on exit or pause, and Start reads it
 * back. _currentData carries an owner's details from ShowMenuFromOwners into the next spawned pin.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using API;
using Core;
using Firebase.Crashlytics;
using Map;
using Offline;
using Owners;
using SimpleJSON;
using Sysalin.Common.Solar;
using Sysalin.Maps;
using UI;
using Unity.Mathematics;
using UnityEngine;
using Utils;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace Markers
{
    public class MarkerPlacer : MarkerWheelBase, IExitable
    {
        [SerializeField]
        private SunroofEstimator _estimator;

        [SerializeField]
        private MapMover mapMover;

        [SerializeField]
        private LocationController locaton;

        [SerializeField]
        private MarkerSpawner placer;

        [SerializeField]
        private AreaSpawner areaPlacer;

        [SerializeField]
        private MarkerData markerData;

        [SerializeField]
        private OwnerPopup owner;

        [SerializeField]
        private RadialMenu radialMenu2;

        [SerializeField]
        private PinWizard wizard;

        [SerializeField]
        private TimeoutButton cancelButton;

        /// <summary>
        /// Seconds handed to cancelButton.SetTimeout in Start.
        /// </summary>
        [SerializeField]
        private float timeToCancel = 10;

        private Camera _cam;

        /// <summary>
        /// Set by SetShowMenu; Update opens no menu while it is false.
        /// </summary>
        private bool _tryShowMenu;

        /// <summary>
        /// Unscaled time of the last recorded tap, or of the last HidePlaceMenu call; Update
        /// compares it with LongPress to tell a tap from a held press.
        /// </summary>
        private float _startTime;

        private bool _cancel;

        private string _option;
        /// <summary>
        /// Marker-under-pointer state captured when the tap was recorded; ShowMenuAtCoords opens
        /// nothing if it is set.
        /// </summary>
        private bool _isPointerOverMarker;

        /// <summary>
        /// Owner record whose name, phone and email go into the next spawned pin; set only by
        /// ShowMenuFromOwners and cleared by ShowMenu, HidePlaceMenu and CreateMarker.
        /// </summary>
        private SysalinHomeOwners _currentData;

        private bool _isDragged;

        /// <summary>
        /// Seconds since the last multi-touch or menu opening; taps are handled only once it
        /// reaches LongPress, so it works as a cooldown.
        /// </summary>
        private float _timer = 0;

        /// <summary>
        /// A tap waiting for Update, consumed once the cooldown has passed.
        /// </summary>
        private bool _clicked = false;

        /// <summary>
        /// True while the main menu, the pin-type submenu or the submenu currently selected as
        /// subDispositionMenu is open.
        /// </summary>
        public bool HasActiveMenu => radialMenu.gameObject.activeSelf || radialMenu2.gameObject.activeSelf || subDispositionMenu.gameObject.activeSelf;

        /// <summary>
        /// Pin being built or restored; GotAddress refreshes the edit window from it and
        /// TrySaveCreatePin persists it.
        /// </summary>
        private SysalinMarker _newMarkerData;

        /// <summary>
        /// Raised once for each kept pin, after the ApiBuffer save attempt has finished.
        /// </summary>
        public static event Action<SysalinMarker> OnPinCreated;

        protected override IEnumerator Start()
        {
            cancelButton.SetTimeout(timeToCancel);
            yield return base.Start();

            // The restore below runs one second after base.Start has waited for the API and built
            // the menus from its pin types.
            yield return new WaitForSeconds(1);

            if (SysalinAPI.CanSkipLogin)
            {
                if (PlayerPrefs.HasKey("newMarkerData"))
                {
                    string data = PlayerPrefs.GetString("newMarkerData");
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        JSONNode json = JSON.Parse(data);
                        _newMarkerData = SysalinMarker.ParsePinData(json);
                        // A restored entry without a uuid is dropped, but the stored key is still
                        // cleared below.
                        if (!string.IsNullOrWhiteSpace(_newMarkerData.uuid))
                        {
                            // With edit 1, an existing marker that was open in the edit window is
                            // reopened. With edit 0, a pin still in creation has its whole
                            // CreateMarker flow replayed, form included.
                            if (PlayerPrefs.GetInt("edit") == 1)
                            {
                                markerData.ShowMarkerData(_newMarkerData, true);
                            }
                            else
                            {
                                yield return CreateMarker(_newMarkerData);
                            }
                        }

                        // Clearing both the field and the key after the flow lets the restore run
                        // only once.
                        _newMarkerData = null;
                        PlayerPrefs.SetString("newMarkerData", string.Empty);
                    }
                }
            }
        }


        private void Update()
        {
            // Multi-touch restarts the cooldown and handles nothing.
            if (Input.touchCount > 1)
            {
                _timer = 0;
                return;
            }

            _timer += Time.deltaTime;
            // During the cooldown the per-tap flags are reset but _clicked is kept, so a tap made
            // then waits here and faces the age check below once the cooldown ends.
            if (_timer < SettingsController.Instance.LongPress)
            {
                _isDragged = false;
                _isPointerOverMarker = false;
                return;
            }

            if (!_clicked)
            {
                return;
            }

            // The tap is consumed whatever the checks below decide.
            _clicked = false;

            if (!_tryShowMenu)
            {
                _isDragged = false;
                _isPointerOverMarker = false;
                return;
            }

            // A tap recorded at least LongPress unscaled seconds ago is dropped. Example: with
            // LongPress 0.5 and a tap at 10.0, handling at 10.3 gives 0.3 and passes, while
            // handling at 10.6 gives 0.6 and is ignored.
            if (Time.unscaledTime - _startTime >= SettingsController.Instance.LongPress)
            {
                _isDragged = false;
                _isPointerOverMarker = false;
                return;
            }

            if (_isDragged)
            {
                _isDragged = false;
                _isPointerOverMarker = false;
                return;
            }

            // A tap whose map coordinates lie within 0.0001 (longitude/latitude distance) of the
            // current owner's location opens no menu.
            if (owner.CurrentOwner)
            {
                Vector2 ownerPos = new Vector2((float)owner.CurrentOwner.data.longitude,
                    (float)owner.CurrentOwner.data.latitude);
                if ((OnlineMaps.instance.control.GetCoords(_spawnPos) - ownerPos).magnitude < 0.0001f)
                {
                    _isDragged = false;
                    _isPointerOverMarker = false;
                    return;
                }
            }

            // ShowMenu clears _currentData, so a menu opened from a plain tap never copies owner
            // details.
            ShowMenu();
            _isDragged = false;
            _isPointerOverMarker = false;
        }

        protected override void ShowMenu()
        {
            _currentData = null;
            base.ShowMenu();
        }

        protected override void OnRadialButtonClick(string code)
        {
            // The base opens a submenu when the code has one. Only codes without one spawn a pin
            // right away, with the type looked up by code in _pinTypes.
            base.OnRadialButtonClick(code);

            if (radialMenuDict.ContainsKey(code))
            {
                return;
            }

            int indexOfMarker = _pinTypes.IndexOf(_pinTypes.FirstOrDefault(t => t.code == code));
            StartCoroutine(SpawnAinm(indexOfMarker));
        }

        protected override void OnSubRadialButtonClick(string code)
        {
            base.OnSubRadialButtonClick(code);

            // The sub-option code becomes the new pin's status2 in SpawnAinm.
            _option = code;
            // The parent type is the dictionary key whose menu is the one now open, because the
            // base set subDispositionMenu to that entry when it opened it.
            string keySub = radialMenuDict.FirstOrDefault(x => x.Value == subDispositionMenu).Key;
            int indexOfMarker = _pinTypes.IndexOf(_pinTypes.FirstOrDefault(t => t.code == keySub));
            StartCoroutine(SpawnAinm(indexOfMarker));
        }

        private void SetShowMenu()
        {
            // Records a tap for Update, capturing the marker-under-pointer state at this moment.
            _isPointerOverMarker = Marker3d.IsPointerOverMarker;
            _tryShowMenu = true;
            _isDragged = false;
            _startTime = Time.unscaledTime;
            _clicked = true;
        }

        public void HidePlaceMenu()
        {
            _currentData = null;
            _isPointerOverMarker = false;
            _isDragged = false;
            subDispositionMenu.Hide();
            radialMenu2.Hide();
            radialMenu.Hide();
            _startTime = Time.unscaledTime;
        }
        public IEnumerator Hide()
        {
            if (!HasActiveMenu)
            {
                yield break;
            }

            HidePlaceMenu();
            // Callers resume only after all three menus report inactive.
            yield return new WaitUntil(() => !HasActiveMenu);
        }

        public void ShowMenuFromOwners()
        {
            // The menu opens at the owner's coordinates rather than at the tap's. Calling
            // ShowMenuAtCoords directly skips ShowMenu's reset, so the _currentData set afterwards
            // reaches the spawned pin.
            _spawnPos = Input.mousePosition;
            _coords = new Vector2((float)owner.CurrentOwner.data.longitude,
                (float)owner.CurrentOwner.data.latitude);
            StartCoroutine(ShowMenuAtCoords());
            _currentData = owner.CurrentOwner.data;
        }

        public void CancelPin()
        {
            _cancel = true;
            // Hiding the button ends CreateMarker's wait on it; CreateMarker then sees _cancel set
            // and removes the pin.
            cancelButton.Hide();
        }

        public void RunEstimator()
        {
            _estimator.ShowEstimateForCoords(_coords);
        }

        private IEnumerator SpawnAinm(int markerId)
        {
            radialMenu.Hide();
            subDispositionMenu.Hide();
            yield return null;
            cancelButton.Hide();
            // Reset for each pin so that a cancel from an earlier pin does not remove this one.
            _cancel = false;

            _newMarkerData = new SysalinMarker();
            // markerId indexes _pinTypes, the same list the radial menu was built from.
            _newMarkerData.pinType = _pinTypes[markerId];
            _newMarkerData.uuid = Guid.NewGuid().ToString();
            _newMarkerData.longitude = _coords.x;
            _newMarkerData.latitude = _coords.y;
            _newMarkerData.ShowOnSpawn = true;
            _newMarkerData.status2 = _option;
            _newMarkerData.createUserUuid = SysalinAPI.defaultAssigneeUuid;
            // LastPosition holds longitude in x and latitude in y, the same layout as _coords.
            _newMarkerData.userLatitude = locaton.LastPosition.y;
            _newMarkerData.userLongitude = locaton.LastPosition.x;
            if (!string.IsNullOrEmpty(_option))
            {
                _newMarkerData.status2 = _option;
            }

            // Cleared so the next pin made without a submenu choice gets no status2.
            _option = string.Empty;
            _newMarkerData.createTime = DateTime.Now;
            if (_currentData != null)
            {
                _newMarkerData.firstname = _currentData.first;
                _newMarkerData.lastname = _currentData.last;
                _newMarkerData.phone = _currentData.phone;
                if (!string.IsNullOrWhiteSpace(_currentData.email))
                {

                    // The owner's email is stored under custom1 only when it is not blank.
                    _newMarkerData.customData["custom1"] = _currentData.email;
                }
            }
            
            
            yield return CreateMarker(_newMarkerData);
        }

        /// <summary>
        /// Shows the pin at once and then runs one of two flows. Open types, or codes listed in
        /// allData, force the details form and remove the pin if the form is not confirmed. Other
        /// types show a cancel countdown and remove the pin if it is cancelled. Only a kept pin
        /// goes to ApiBuffer and raises OnPinCreated. The pin's data is its own parameter, so a
        /// second drop during the countdown does not replace it.
        /// </summary>
        private IEnumerator CreateMarker(SysalinMarker _newMarkerData)
        {
            // Owner data is cleared at once so it cannot reach a later pin.
            _currentData = null;
            if(_newMarkerData == null ||_newMarkerData.pinType == null)
            {
                yield break;
            }

            // Code defaults to the pin type's code; a restored pin keeps its own.
            if( string.IsNullOrWhiteSpace(_newMarkerData.code))
            {
                _newMarkerData.code = _newMarkerData.pinType.code;
            }

            // The allData match ignores case, so a code "Sold" matches an entry "SOLD".
            bool hideMarkers = _newMarkerData.pinType.openFlag ||
                               SettingsController.Instance.allData.Any(t =>
                                   string.Equals(_newMarkerData.code, t,
                                       StringComparison.OrdinalIgnoreCase));

            placer.AddMarkerInstant(_newMarkerData);
            
            // The lookup can fail and leave marker null; removal then goes through
            // DeleteMarkerComplete by uuid.
            placer.EnabledMarkers.TryGetValue(_newMarkerData.uuid, out Marker3d marker);

            if (string.IsNullOrWhiteSpace(_newMarkerData.address1))
            {
                // Geocoding runs alongside the form, and GotAddress fills whichever form is open
                // when the result arrives.
                GetAddress(_newMarkerData);
            }

            MapGesturesController.Instance.Redraw();
            yield return null;
            if (hideMarkers)
            {
                // Pins made through the form are assigned to the default assignee, both in custom6
                // and in assignedUuid.
                _newMarkerData.customData["custom6"] = SysalinAPI.defaultAssigneeUuid;
                _newMarkerData.assignedUuid = SysalinAPI.defaultAssigneeUuid;
                bool flagEdit;
                if (SettingsController.Instance.UseEditWindow)
                {
                    markerData.InsertMarkerData(_newMarkerData);
                    yield return new WaitUntil(() => !markerData.IsActive);
                    // IsCreated is read only after the window has closed.
                    flagEdit= markerData.IsCreated;
                }
                else
                {
                    yield return wizard.Activate(_newMarkerData);
                    flagEdit = wizard.IsCreated;
                }

                if (!flagEdit)
                {
                    yield return null;
                    if (marker)
                    {
                        placer.DeleteMarker(marker);
                    }
                    else
                    {
                        placer.DeleteMarkerComplete(_newMarkerData.uuid);
                    }

                    yield return null;
                    // Markers are shown again before leaving, as on the kept-pin path below.
                    placer.ShowMarkers();
                    yield break;
                }
            }
            else
            {
                // The countdown appears one second after the pin does.
                yield return new WaitForSeconds(1);
                cancelButton.Show();
                yield return new WaitUntil(() => !cancelButton.IsActive);
                if (_cancel)
                {
                    yield return null;
                    if (marker)
                    {
                        // The marker is disabled, and deletion waits until its GameObject is
                        // actually inactive.
                        marker.SetActive(false);
                        marker.TryEnable();
                        yield return new WaitUntil(() => !marker.gameObject.activeSelf);
                    }

                    if (marker)
                    {
                        placer.DeleteMarker(marker);
                    }
                    else
                    {
                        placer.DeleteMarkerComplete(_newMarkerData.uuid);
                    }

                    yield break;
                }
            }

            if (marker)
            {
                marker.AnimateSelection();
            }
            // The spawner call is keyed by uuid and runs even when no instance was found.
            placer.SetAnimate(_newMarkerData.uuid);
            
            
            // Saving runs only when ApiBuffer accepts the pin.
            if(ApiBuffer.AddMarkerToCreate(_newMarkerData))
            {
                Task tSave = ApiBuffer.Save();
                // The coroutine checks the task once per frame instead of blocking the main
                // thread.
                yield return new WaitUntil(() => tSave.IsCompleted || tSave.IsFaulted || tSave.IsCanceled);
                if (tSave.IsFaulted && tSave.Exception != null)
                {
                    // A failed save is only logged; the pin stays on the map and OnPinCreated is
                    // still raised.
                    Crashlytics.Log($"{nameof(MarkerPlacer)}: fail{tSave.Exception.Message}");
                }   
            }

            yield return null;
            OnPinCreated?.Invoke(_newMarkerData);

            if (hideMarkers)
            {
                placer.ShowMarkers();
            }
        }

        protected override IEnumerator ShowMenuAtCoords()
        {
            // No menu opens while the pointer is or was over a marker, or while markers are hidden
            // and no area is active.
            if (Marker3d.IsPointerOverMarker || _isPointerOverMarker || (placer.IsMarkersHidden && !placer.ActiveArea))
            {
                yield break;
            }

            // With an active area, taps outside it are ignored.
            if (placer.ActiveArea && !placer.ActiveArea.IsPointInside(_coords.x, _coords.y))
            {
                yield break;
            }

            // When drops are limited to areas, the point must lie inside one of the assigned
            // areas; otherwise a message is shown and no menu opens.
            if (SysalinAPI.OnlyDropInArea)
            {
                bool inside = areaPlacer.IsPinInsideAnyAssignedArea(_coords.x, _coords.y);
                if (!inside)
                {
                    Notification.Instance.ShowMessage("You can place pins only in your areas");
                    yield break;
                }
            }
            
            yield return base.ShowMenuAtCoords();

            // Restarts the cooldown in Update, so taps shortly after the menu opens are not
            // handled.
            _timer = 0;
            _option = string.Empty;
            mapMover.MoveFromEdge(_coords);
        }

        private void GetAddress(SysalinMarker marker)
        {
            // The wizard's address is reset to an empty one before the lookup, so an earlier pin's
            // address is not kept.
            wizard.SetAddress(new GeocodeAddress());
            GeocodeAPI.UpdateAddressForMarker(marker, GotAddress);
        }

        /// <summary>
        /// Callback of the geocode lookup; a null result changes nothing.
        /// </summary>
        private void GotAddress(GeocodeAddress address)
        {
            if (address == null)
            {
                return;
            }

            if (wizard.IsActive)
            {
                wizard.SetAddress(address);
            }

            // The edit window is refreshed from the _newMarkerData field rather than from the
            // address object.
            if (markerData.IsActive)
            {
                if (_newMarkerData!= null)
                {
                    markerData.Set(_newMarkerData);
                }
            }
        }
        
         public void OnExit()
        {
            TrySaveCreatePin();
        }

        public void OnPause()
        {
            TrySaveCreatePin();
        }

        /// <summary>
        /// Resuming in the same session discards the saved pin, so only a fresh Start replays it.
        /// </summary>
        public void OnUnPause()
        {
            PlayerPrefs.SetString("newMarkerData", string.Empty);
        }

        /// <summary>
        /// Stores the open form's state in PlayerPrefs for Start to restore. edit 0 means a new pin
        /// still in its form, and edit 1 means the edit window was open in edit mode. With neither
        /// form open, the key is cleared.
        /// </summary>
        private void TrySaveCreatePin()
        {
            if (_newMarkerData != null)
            {
                // A pin counts as still in creation when the edit window is open and not in edit
                // mode or, without the edit window, when the wizard is open.
                if ((SettingsController.Instance.UseEditWindow && markerData.IsActive && !markerData.IsEdit) ||
                    (!SettingsController.Instance.UseEditWindow && wizard.IsActive))
                {
                    PlayerPrefs.SetInt("edit", 0);
                    JSONObject json = new JSONObject();
                    if (SettingsController.Instance.UseEditWindow)
                    {
                        _newMarkerData = markerData.GetSave();
                    }
                    else
                    {
                        _newMarkerData = wizard.GetSave();
                    }

                    // FillJson writes the marker under its uuid key, and only that entry is
                    // stored.
                    DbMarkerSaver.FillJson(json, _newMarkerData.uuid, _newMarkerData);
                    PlayerPrefs.SetString("newMarkerData", json[_newMarkerData.uuid].ToString());
                    return;
                }
            }

            if (markerData.IsActive)
            {
                JSONObject json = new JSONObject();
                _newMarkerData = markerData.GetSave();
                PlayerPrefs.SetInt("edit", 1);
                DbMarkerSaver.FillJson(json, _newMarkerData.uuid, _newMarkerData);
                PlayerPrefs.SetString("newMarkerData", json[_newMarkerData.uuid].ToString());
                return;
            }

            PlayerPrefs.SetString("newMarkerData", string.Empty);
        }
    }
}
