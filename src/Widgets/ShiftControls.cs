/*
 * Tracks whether the working shift is running or paused, using the static IsPaused flag and two
 * static events that other code listens to. Awake sets the shift to paused, and creating a pin or
 * saving a marker resumes it through TryUnPause. Start waits for the API to initialise, then
 * refreshes the buttons. SwitchPlayback flips the state and ignores repeat presses for 0.5 s.
 * EndShift asks for confirmation, pauses a running shift, hides its buttons and raises
 * onShiftEnded.
 */
using System.Collections;
using Core;
using UnityEngine;
using UnityEngine.Events;

namespace Widgets {
    public class ShiftControls : MonoBehaviour {
        /// <summary>
        /// The event is static, so listeners stay attached across instances. It fires once per
        /// confirmed end, after the buttons start hiding.
        /// </summary>
        public static UnityEvent onShiftEnded = new UnityEvent();
        public static UnityEvent<bool> onPause = new UnityEvent<bool>();

        [SerializeField]
        private UI.Effects.UiShowUpEffectBase playButton;

        [SerializeField]
        private UI.Effects.UiShowUpEffectBase playButtonImage;

        [SerializeField]
        private UI.Effects.UiShowUpEffectBase endShiftButton;

        /// <summary>
        /// The flag is static and Awake sets it to true, so each new instance starts with the shift
        /// paused.
        /// </summary>
        public static bool IsPaused { get; set; }

        private void Awake() {
            IsPaused = true;
            // Both handlers are removed in OnDestroy so that destroyed instances are not called.
            Markers.MarkerPlacer.OnPinCreated += TryUnPause;
            MarkerData.OnMarkerSave += TryUnPause;
        }

        /// <summary>
        /// OnEnable also calls SetView before this runs. The extra 0.3 s wait comes after API
        /// initialisation and before the final refresh.
        /// </summary>
        private IEnumerator Start() {
            yield return new WaitUntil(() => API.SysalinAPI.IsInitialized);
            yield return new WaitForSeconds(0.3f);
            SetView();
        }

        private void TryUnPause(API.SysalinMarker obj) {
            TryUnPause();
        }

        /// <summary>
        /// When the shift is already running this returns at once. On a new day the timer and stats
        /// are reset before resuming, so the shift starts from zero.
        /// </summary>
        public void TryUnPause() {
            if(!IsPaused) { return;}
            if(TimeController.Instance.IsNotSameDay) {
                TimeController.Instance.ResetTimer();
                StatManager.Instance.ResetStats();
            }
            SwitchPlayback();
        }
        
        private void OnDestroy() {
            Markers.MarkerPlacer.OnPinCreated -= TryUnPause;
            MarkerData.OnMarkerSave -= TryUnPause;
        }

        private void OnEnable() {
            SetView();
        }

        /// <summary>
        /// The play button shows only while paused. The image and the end-shift button show only
        /// while the shift is running.
        /// </summary>
        private void SetView() {
            playButtonImage.gameObject.SetActive(!IsPaused);
            playButton.gameObject.SetActive(IsPaused);
            endShiftButton.gameObject.SetActive(!IsPaused);
        }

        public void EndShift() {
            UI.Confirmation.Instance.CanConfirm("End working shift?", EndShiftInternal, null);
        }

        private void EndShiftInternal() {
            // This calls SwitchInternal directly, so there is no debounce and no notification, and
            // onPause(true) fires before onShiftEnded.
            if(!IsPaused) { SwitchInternal(); }
            endShiftButton.Hide();
            playButtonImage.Hide();
            onShiftEnded?.Invoke();
        }

        private bool _isRunning = false;
        public void SwitchPlayback() {
            // _isRunning stays true for 0.5 s after a switch, so a double press toggles only once.
            if(_isRunning) { return; }
            // Coroutines cannot start on an inactive object, so when inactive the switch happens
            // without the debounce.
            if(gameObject.activeInHierarchy) {
                StartCoroutine(Delay());
            }
            SwitchInternal();
            // IsPaused is read after the switch. For example, when resuming from paused it is now
            // false, so the message is "Shift started".
            Notification.Instance.ShowMessage(IsPaused ? "Shift paused" : "Shift started");
        }

        private IEnumerator Delay() {
            _isRunning = true;
            yield return new WaitForSeconds(0.5f);
            _isRunning = false;
        }

        private void SwitchInternal() {
            playButtonImage.SwitchView();
            IsPaused = !IsPaused;
            // The end-shift button is shown on resume only when it is not already showing.
            // Listeners receive the new paused value.
            if(!IsPaused && !endShiftButton.IsShowed) {
                endShiftButton.Show();
            }
            onPause?.Invoke(IsPaused);
        }
    }
}
