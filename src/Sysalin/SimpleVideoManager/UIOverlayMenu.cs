/*
 * Backs the video control bar. Its button handlers update icons and toggle colours, then raise
 * events for play, pause, volume, mute, full screen, loop and quality so other code can act on
 * them. Mute and volume are kept in PlayerPrefs so they persist, and Init replays both stored
 * values to listeners. Toggle colours come from the active UIThemes theme and are re-applied
 * whenever it changes.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.Video;
using UnityEngine.UI;
using UIThemes;

namespace Sysalin.SimpleVideoManager
{
    public class UIOverlayMenu : MonoBehaviour
    {
        private const string k_VolumePlayerPrefName = "LMS_Mediaplayer_Volume";
        private const string k_MutePlayerPrefName = "LMS_Mediaplayer_Mute";

        public event Action OnPlayVideo;
        public event Action OnPauseVideo;
        public event Action<float> OnVolumeChange;
        public event Action<bool> OnToggleMute;
        public event Action<bool> OnToggleFullScreen;
        public event Action<bool> OnToggleLoop;
        public event Action<string> OnQualityChange;

        /// <summary>
        /// Reads the player's audio track 0 directly, not the PlayerPrefs mute flag, so Init must
        /// have supplied the player first.
        /// </summary>
        public bool IsMuteActive => _videoPlayer.GetDirectAudioMute(0);
        public bool IsLoopActive => isLoopOn;
        /// <summary>
        /// Set by Interactable(false); VideoAreaController stops auto-hiding the bar while this is
        /// true.
        /// </summary>
        public bool IsLocked => isLocked;

        [SerializeField]
        private Theme theme;
        [Space(10)]
        public GameObject IconOverlay;
        [SerializeField]
        private Image _playPauseIcon = default;

        [Space(10)]
        [SerializeField]
        private Image playPauseImage = default;
        [SerializeField]
        private Sprite playSprite = default;
        [SerializeField]
        private Sprite pauseSprite = default;
        [Space(5)]
        [SerializeField]
        private Image loopButtonImage = default;
        [SerializeField]
        private Image fullScreenButtonImage = default;
        /// <summary>
        /// These serialized defaults are overwritten by OnThemeChange on every enable.
        /// </summary>
        [SerializeField]
        private Color32 _toggleOptionEnableColor = default;
        [SerializeField]
        private Color32 _toggleOptionDisableColor = default;
        [Space(5)]
        [SerializeField]
        private Image soundImage = default;
        [SerializeField]
        private Slider volumeSlider = default;
        [SerializeField]
        private Sprite soundOnIcon = default;
        [SerializeField]
        private Sprite soundOffIcon = default;
        public TMP_Dropdown QualityDropdown = default;
        [SerializeField]
        private CanvasGroup _canvasGroup = default;

        private VideoPlayer _videoPlayer;

        private bool isFullScreen;
        private bool isLoopOn;
        private bool isLocked;

        [HideInInspector]
        public bool IsVideoPlaying;

        void OnEnable()
        {
            // Applies the current variation immediately rather than waiting for a change event.
            OnThemeChange(theme.ActiveVariationId);
            theme.OnChange += OnThemeChange;
        }

        void OnDisable()
        {
            theme.OnChange -= OnThemeChange;
        }

        void OnThemeChange(VariationId id)
        {
            Theme.ValuesWrapper<Color> v = theme.Colors;

            // Enabled toggles take the variation's outline colour, and disabled ones take its
            // normal icon colour.
            _toggleOptionEnableColor = v.Get(id, v.GetOption("UIElement.Outline").Id);
            _toggleOptionDisableColor = v.Get(id, v.GetOption("Icon.Normal").Id);

            // Re-applied using the current toggle states so a theme switch doesn't leave stale
            // colours.
            fullScreenButtonImage.color = isFullScreen ? _toggleOptionEnableColor : _toggleOptionDisableColor;
            loopButtonImage.color = isLoopOn ? _toggleOptionEnableColor : _toggleOptionDisableColor;
        }

        /// <summary>
        /// Resets full-screen and loop state without raising their events. It then re-sends the
        /// stored mute flag and the stored volume (default 1) through SetMute and VolumeSlider so
        /// listeners start in sync.
        /// </summary>
        public void Init(VideoPlayer videoPlayer)
        {
            _videoPlayer = videoPlayer;

            isFullScreen = false;
            isLoopOn = false;

            SetMute(GetMuteStatus());
            VolumeSlider(PlayerPrefs.GetFloat(k_VolumePlayerPrefName, 1));
        }

        public void Interactable(bool isInteractable)
        {
            // isLocked is the inverse of the interactable flag.
            isLocked = !isInteractable;
            _canvasGroup.interactable = isInteractable;
        }

        public void MakeVisible(bool visibleStatus)
        {
            _canvasGroup.alpha = visibleStatus ? 1 : 0;
        }

        public void PlayButtonInteractable(bool interactable)
        {
            playPauseImage.raycastTarget = interactable;
        }

        /// <summary>
        /// Chooses by IsVideoPlaying, the menu's own flag, not by the VideoPlayer's state.
        /// </summary>
        public void PlayAndPause()
        {
            if (IsVideoPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void Play()
        {
            IsVideoPlaying = true;
            // The overlay icon and the bar button get opposite sprites, and the overlay itself is
            // hidden while playing.
            _playPauseIcon.sprite = playSprite;
            IconOverlay.SetActive(false);
            playPauseImage.sprite = pauseSprite;
            OnPlayVideo?.Invoke();
        }

        public void Pause()
        {
            IsVideoPlaying = false;
            _playPauseIcon.sprite = pauseSprite;
            IconOverlay.SetActive(true);
            playPauseImage.sprite = playSprite;
            OnPauseVideo?.Invoke();
        }

        public void ToggleMute()
        {
            bool muteStatus = GetMuteStatus();
            muteStatus = !muteStatus;

            SetMute(muteStatus);
        }

        /// <summary>
        /// A stored 1 means muted; a missing key or any other value reads as not muted.
        /// </summary>
        public bool GetMuteStatus()
        {
            if (PlayerPrefs.GetInt(k_MutePlayerPrefName, 0) == 1)
            {
                return true;
            }
            return false;
        }

        public void SetMute(bool status)
        {
            soundImage.sprite = status ? soundOffIcon : soundOnIcon;
            // The volume slider is disabled while muted.
            volumeSlider.interactable = !status;

            PlayerPrefs.SetInt(k_MutePlayerPrefName, status ? 1 : 0);
            OnToggleMute?.Invoke(status);
        }

        public float GetCurrentVolum()
        {
            return PlayerPrefs.GetFloat(k_VolumePlayerPrefName, 1);
        }

        /// <summary>
        /// Stores the volume and forwards it to listeners; the slider's own value is not changed
        /// here.
        /// </summary>
        public void VolumeSlider(float vol)
        {
            PlayerPrefs.SetFloat(k_VolumePlayerPrefName, vol);
            OnVolumeChange?.Invoke(vol);
        }

        public void ToggleFullScreen()
        {
            isFullScreen = !isFullScreen;
            fullScreenButtonImage.color = isFullScreen ? _toggleOptionEnableColor : _toggleOptionDisableColor;
            OnToggleFullScreen?.Invoke(isFullScreen);
        }

        public void ToggleLoop()
        {
            isLoopOn = !isLoopOn;
            loopButtonImage.color = isLoopOn ? _toggleOptionEnableColor : _toggleOptionDisableColor;
            OnToggleLoop?.Invoke(isLoopOn);
        }

        public void ToggleQualityChange(int index)
        {
            // The option's text, not its index, is sent, and an index outside the options list
            // throws.
            OnQualityChange?.Invoke(QualityDropdown.options[index].text);
        }
    }
}
