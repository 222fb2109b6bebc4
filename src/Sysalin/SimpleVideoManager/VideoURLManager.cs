/*
 * Plays a video from a URL inside a UI raw image and keeps the overlay controls, scrub bar and
 * time bar in step with playback. PlayVideo picks a source type from the URL and either prepares
 * the VideoPlayer or hands YouTube links to the YoutubePlayer. Playback then advances through
 * VideoPlayer events: PrepareComplete, SeekCompleted and started. Shared flags carry the
 * play/pause state across asynchronous prepares and seeks, and the sentinel time of -1 means no
 * position waits to be restored. Overlay events reach YouTube or the VideoPlayer according to
 * _currentVideoNetworkType.
 */
using UnityEngine;
using System;
using UnityEngine.Video;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Serialization;
using UnityEngine.Events;

namespace Sysalin.SimpleVideoManager
{
    public class VideoURLManager : MonoBehaviour {
        const string k_accessKey = "YOUR_ACCESS_KEY";
        const string k_authenticationKey = "YOUR_AUTHENTICATION_KEY";
        const string k_pullZone = "your-pull-zone";
        const string k_cdnHostname = "video-cdn.example";
            
        [SerializeField]
        private RawImage _rawImage;
        [SerializeField]

        private AspectRatioFitter _videoPlayerAspectFitter;
        [SerializeField]
        private VideoPlayer _videoPlayer;
        private RenderTexture _renderTexture;
        [SerializeField]
        private Vector2 _rtSize;
        [SpaceAttribute (10)]
        public LightShaft.Scripts.YoutubePlayer _youtubePlayer;

        [SpaceAttribute (10)]
        [SerializeField]
        private RectTransform _fullScreenParent;
        [HeaderAttribute("UI")]
        [SerializeField]
        private GameObject _loadingScreen;
        [SpaceAttribute (5)]
        [SerializeField]
        private ScrubBarTimer _scrubBarTimer;
        [SerializeField]
        private VideobarTimer _videobarTimer;
        [SpaceAttribute (5)]
        [SerializeField]
        private UIOverlayMenu _uiOverlay;
        [SerializeField]
        private GameObject _qualityDropDown;
        private RectTransform _rectTransform;
        private Transform _defaultParent;
        private int _defaultSiblingIndex;
        /// <summary>
        /// Holds either a plain URL or a format string whose {0} takes the quality label;
        /// OnQualityChange formats it again to reload at another quality.
        /// </summary>
        private string _currentVideoURL;
        /// <summary>
        /// A value of -1 means no position is waiting to be restored. Any other value is the time
        /// PrepareComplete seeks back to after a reload.
        /// </summary>
        private double _currentVideoTime = -1;
        private VideoNetworkType _currentVideoNetworkType;

        public UnityEvent OnVideoComplete;

        bool _isInit = false;
        /// <summary>
        /// Play state captured before a scrub or quality reload, so the overlay can resume or stay
        /// paused once the seek or prepare finishes.
        /// </summary>
        bool _lastPlayerIsPlaying = false;
        bool _isScrubChanged = false;
        /// <summary>
        /// Set by a completed seek so the next started event is consumed instead of restoring play
        /// state a second time.
        /// </summary>
        bool _isSeekCompleted = false;
        bool _isFirstTimeLoading = false;
        bool _isVideoCompleted = false;
        /// <summary>
        /// Sets the parent used by OnToggleFullScreen; it takes effect the next time full screen is
        /// switched on.
        /// </summary>
        public void SetFullScreenParent (RectTransform rt) {
            _fullScreenParent = rt;
        }

        /// <summary>
        /// Subscribes to player and UI events for as long as the component is enabled, and
        /// OnDisable removes the same handlers. Applying volume before mute lets a muted overlay
        /// end at volume 0.
        /// </summary>
        private void OnEnable () {
            _videoPlayer.started += OnVideoStartPlaying;
            _videoPlayer.prepareCompleted += PrepareComplete;
            _videoPlayer.loopPointReached += VideoComplete;
            _videoPlayer.clockResyncOccurred += OnClockSyncOccured;
            _videoPlayer.seekCompleted += SeekCompleted;

            _scrubBarTimer.OnSliderValueChange += OnScrubSliderValueChange;

            _uiOverlay.OnPlayVideo += OnPlayVideo;
            _uiOverlay.OnPauseVideo += OnPauseVideo;
            _uiOverlay.OnVolumeChange += OnVolumeChange;
            _uiOverlay.OnToggleMute += OnToggleMute;
            _uiOverlay.OnToggleLoop += OnToggleLoop;
            _uiOverlay.OnToggleFullScreen += OnToggleFullScreen;
            _uiOverlay.OnQualityChange += OnQualityChange;

            Core.RendererUpdater.LockFramerate = true;
            OnVolumeChange (_uiOverlay.GetCurrentVolum ());
            OnToggleMute (_uiOverlay.GetMuteStatus ());
        }

        private void OnDisable () {
            _videoPlayer.started -= OnVideoStartPlaying;
            _videoPlayer.prepareCompleted -= PrepareComplete;
            _videoPlayer.loopPointReached -= VideoComplete;
            _videoPlayer.clockResyncOccurred -= OnClockSyncOccured;
            _videoPlayer.seekCompleted -= SeekCompleted;

            _scrubBarTimer.OnSliderValueChange -= OnScrubSliderValueChange;

            _uiOverlay.OnPlayVideo -= OnPlayVideo;
            _uiOverlay.OnPauseVideo -= OnPauseVideo;
            _uiOverlay.OnVolumeChange -= OnVolumeChange;
            _uiOverlay.OnToggleMute -= OnToggleMute;
            _uiOverlay.OnToggleLoop -= OnToggleLoop;
            _uiOverlay.OnToggleFullScreen -= OnToggleFullScreen;
            _uiOverlay.OnQualityChange -= OnQualityChange;

            Core.RendererUpdater.LockFramerate = false;
            // The render texture is released but the field is kept, so later calls release it
            // again before building a new one.
            if (_renderTexture != null)
                _renderTexture.Release ();
        }
        private void Start () {
            Initialize ();
        }

        /// <summary>
        /// While the VideoPlayer plays, the time label shows whole seconds; for example, 12.9 s
        /// shows as 12.
        /// </summary>
        private void Update () {
            if (_videoPlayer.isPlaying) {
                _videobarTimer.SetCurrentTimeUI ((int) _videoPlayer.time);
                MovePlayHead ();
            }
        }

        /// <summary>
        /// Runs only once because of _isInit. Start and PlayVideo both call it, so PlayVideo works
        /// even before Start has run. The parent and sibling index recorded here are what leaving
        /// full screen restores.
        /// </summary>
        public void Initialize () {
            if (_isInit) return;
            _isInit = true;
            _rectTransform = GetComponent<RectTransform> ();
            _defaultParent = _rectTransform.parent;
            _defaultSiblingIndex = _rectTransform.GetSiblingIndex ();

            CreateNewRendererTexture ((int) _rtSize.x, (int) _rtSize.y);

            _uiOverlay.Init (_videoPlayer);
        }

        /// <summary>
        /// Returns the player to a loading state before a new URL. The overlay stays hidden and
        /// inactive until the first PrepareComplete, which _isFirstTimeLoading = true selects.
        /// </summary>
        void ResetPlayer () {
            if (_renderTexture != null)
                _renderTexture.Release ();
            ShowLoading ();
            _videoPlayer.playbackSpeed = 1;
            _videobarTimer.ResetSlider ();
            _scrubBarTimer.ResetSlider ();
            _qualityDropDown.SetActive (false);
            _currentVideoNetworkType = VideoNetworkType.None;
            _uiOverlay.IconOverlay.SetActive (false);
            _uiOverlay.gameObject.SetActive (false);
            _uiOverlay.Pause ();
            _uiOverlay.Interactable (false);
            _uiOverlay.MakeVisible (false);
            _currentVideoTime = -1;
            _isFirstTimeLoading = true;
            _lastPlayerIsPlaying = false;
            _isScrubChanged = false;
            _isVideoCompleted = false;
            _youtubePlayer.Stop ();
            _youtubePlayer.IsUseYTPlayer = false;
        }

        /// <summary>
        /// Releases any previous texture and gives the VideoPlayer and raw image a new one with a
        /// 16-bit depth buffer. It runs again on every completed prepare, sized from _rtSize.
        /// </summary>
        void CreateNewRendererTexture (int width, int height) {
            if (_renderTexture != null)
                _renderTexture.Release ();
            _renderTexture = new RenderTexture (width, height, 16);
            _renderTexture.Create ();
            _videoPlayer.targetTexture = _renderTexture;
            _rawImage.texture = _renderTexture;
        }

        /// <summary>
        /// After the clip has ended, play restarts from 0 through the scrub path and returns
        /// without calling Play. Resume then happens when the seek completes. This also undoes the
        /// speed cut made in VideoComplete.
        /// </summary>
        void OnPlayVideo () {
            if (_isVideoCompleted) {
                _isVideoCompleted = false;
                _videoPlayer.playbackSpeed = 1;
                _scrubBarTimer.ResetSlider ();
                OnScrubSliderValueChange (0);
                return;
            }
            if (_currentVideoNetworkType == VideoNetworkType.Youtube) {
                _youtubePlayer.Play ();
                return;
            }
            _videoPlayer.Play ();
            // The total-time label is refreshed from the clip length, truncated to whole seconds.
            _videobarTimer.SetTotalTimeUI ((int) _videoPlayer.length);
        }
        void OnPauseVideo () {
            if (_currentVideoNetworkType == VideoNetworkType.Youtube) {
                _youtubePlayer.Pause ();
                return;
            }
            _videoPlayer.Pause ();
        }
        void OnVolumeChange (float vol) {
            if (_currentVideoNetworkType == VideoNetworkType.Youtube) {
                _youtubePlayer.ChangeVolumeTo (vol);
                return;
            }
            // Only audio track 0 is set, through its target AudioSource.
            _videoPlayer.GetTargetAudioSource (0).volume = vol;
        }

        void OnToggleMute (bool isMute) {
            if (_currentVideoNetworkType == VideoNetworkType.Youtube) {
                // Unmuting restores the overlay's current volume, not a remembered value.
                _youtubePlayer.ChangeVolumeTo (isMute ? 0 : _uiOverlay.GetCurrentVolum ());
                return;
            }
            _videoPlayer.GetTargetAudioSource (0).volume = isMute ? 0 : _uiOverlay.GetCurrentVolum ();
        }

        void OnToggleLoop (bool isLoopActive) {
            _videoPlayer.isLooping = isLoopActive;
        }

        /// <summary>
        /// SetParent keeps the world transform by default, which changes local scale under a new
        /// parent, so scale is reset to one in both directions.
        /// </summary>
        void OnToggleFullScreen (bool isFullscreenActive) {
            if (isFullscreenActive) {
                _rectTransform.SetParent (_fullScreenParent);
                _rectTransform.localScale = Vector3.one;
            } else {
                _rectTransform.SetParent (_defaultParent);
                _rectTransform.SetSiblingIndex (_defaultSiblingIndex);
                _rectTransform.localScale = Vector3.one;
            }
        }
        void FullScreenRenderTexture () {
            int width = Screen.width;
            int height = Screen.height;

            _renderTexture = new RenderTexture (width, height, 0);
            _renderTexture.format = RenderTextureFormat.ARGB32;
            _videoPlayer.targetTexture = _renderTexture;
            _rawImage.texture = _renderTexture;
        }

        void FlipRenderTexture () {
            int width = (int) _rtSize.x;
            int height = (int) _rtSize.y;

            _renderTexture = new RenderTexture (width, height, 0);
            _renderTexture.format = RenderTextureFormat.ARGB32;
            _videoPlayer.targetTexture = _renderTexture;
            _rawImage.texture = _renderTexture;
        }

        /// <summary>
        /// Starts a seek. Loading shows and controls are locked, the current play state is
        /// remembered and the overlay is paused. For the VideoPlayer, setting time starts an
        /// asynchronous seek that SeekCompleted finishes.
        /// </summary>
        void OnScrubSliderValueChange (float val) {
            ShowLoading ();
            _videobarTimer.CurrentTimeSlider.value = val;
            _isScrubChanged = true;

            _lastPlayerIsPlaying = _uiOverlay.IsVideoPlaying;
            _uiOverlay.Pause ();
            _uiOverlay.IconOverlay.SetActive (false);

            if (_currentVideoNetworkType == VideoNetworkType.Youtube) {
                _youtubePlayer.SkipToTimeFrame (val, _scrubBarTimer.ScrubBarSlider);
                return;
            }
            _videoPlayer.time = val;
        }

        /// <summary>
        /// Remembers the current position and play state, then reloads the same clip with the new
        /// quality label put into {0]. PrepareComplete seeks back to the stored time.
        /// </summary>
        void OnQualityChange (string qualityVal) {
            ShowLoading ();
            _lastPlayerIsPlaying = _uiOverlay.IsVideoPlaying;
            _uiOverlay.Pause ();
            _currentVideoTime = _videoPlayer.time;
            LoadAndPlayVideo (string.Format (_currentVideoURL, qualityVal));
        }

        string _currentPlayingURL = "";
        /// <summary>
        /// Ignores a repeated URL or a blank one. The branches are tried in order, so a string
        /// without any dot is taken as a bare YouTube video id before the YouTube domain check
        /// runs.
        /// </summary>
        public void PlayVideo (string url) {
            if (_currentPlayingURL == url || string.IsNullOrWhiteSpace (url)) return; 
            Debug.Log ("current Playing Video URL: " + url);
            _currentPlayingURL = url;
            Initialize ();
            ResetPlayer ();
            if (url.ToLower ().Contains ("mediadelivery.net")) {
                _currentVideoNetworkType = VideoNetworkType.Bunny;
                _qualityDropDown.SetActive (true);
                _currentVideoURL = "https://" + k_cdnHostname + "/" + url.Split ('/') [5] + "/play_{0}.mp4";
                // The selected dropdown option's text fills {0} in the play_{0}.mp4 name.
                LoadAndPlayVideo (string.Format (_currentVideoURL, _uiOverlay.QualityDropdown.options[_uiOverlay.QualityDropdown.value].text));
            }
            else if (url.ToLower ().Contains ("b-cdn.net")) {
                _currentVideoNetworkType = VideoNetworkType.Bunny;
                if (url.Contains ("playlist")) {
                    string tempURL = "";
                    string[] urlSplit = url.Split ('/');
                    foreach (string s in urlSplit) {
                        if (!s.Contains ("playlist"))
                            tempURL += s + "/";
                    }
                    url = tempURL;
                }
                if (url[url.Length - 1] == '/') {
                    url = url.Remove (url.Length - 1);
                }
                // A direct .mp4 link plays as given with the quality selector hidden. Otherwise
                // the path becomes a quality format string.
                if (url.Contains (".mp4")) {
                    _qualityDropDown.SetActive (false);
                    _currentVideoURL = url;
                    LoadAndPlayVideo (_currentVideoURL);
                } else {
                    _qualityDropDown.SetActive (true);
                    _currentVideoURL = url + "/play_{0}.mp4";
                    LoadAndPlayVideo (string.Format (_currentVideoURL, _uiOverlay.QualityDropdown.options[_uiOverlay.QualityDropdown.value].text));
                }
            } else if (url.Contains ("dropbox")) {
                _currentVideoNetworkType = VideoNetworkType.Dropbox;
                url = url.Replace ("www.dropbox", "dl.dropboxusercontent");
                LoadAndPlayVideo (url);
            }
            else if (!url.Contains ("."))
            {
                _currentVideoNetworkType = VideoNetworkType.Youtube;
                _youtubePlayer.IsUseYTPlayer = true;
                ActiveSeperateAudioChannel(true);
                _youtubePlayer.Play ("https://www.youtube.com/watch?v=" + url);
            }
            else if (url.ToLower ().Contains ("youtube.com") || url.ToLower ().Contains ("youtu.be")) {

                _currentVideoNetworkType = VideoNetworkType.Youtube;
                _youtubePlayer.IsUseYTPlayer = true;
                // Everything from the first '&' onward is dropped, so only the part before it goes
                // to the YouTube player.
                if (url.Contains ("&")) {
                    string tempURL = url.Split ("&") [0];
                    ActiveSeperateAudioChannel (true);
                    _youtubePlayer.Play (tempURL);
                } else {
                    ActiveSeperateAudioChannel (true);
                    _youtubePlayer.Play (url);
                }
            } else {
                LoadAndPlayVideo (url);
            }
        }

        /// <summary>
        /// True sets audio output to None so the VideoPlayer makes no sound while the YouTube
        /// player is used. LoadAndPlayVideo always sets it back to AudioSource.
        /// </summary>
        void ActiveSeperateAudioChannel(bool acitve) {
            _videoPlayer.audioOutputMode = acitve ? VideoAudioOutputMode.None : VideoAudioOutputMode.AudioSource;
        }
        public void Resume () {
            _uiOverlay.Play ();
        }

        public void Pause () {
            _uiOverlay.Pause ();
        }

        /// <summary>
        /// Stops the current clip before changing the URL, then starts an asynchronous Prepare.
        /// Playback continues in PrepareComplete, not here.
        /// </summary>
        void LoadAndPlayVideo (string url) {
            ActiveSeperateAudioChannel (false);
            _videoPlayer.Stop ();
            _videoPlayer.waitForFirstFrame = true;
            _videoPlayer.skipOnDrop = false;
            _videoPlayer.source = VideoSource.Url;
            _videoPlayer.url = url;
            _videoPlayer.Prepare ();
            _loadingScreen.SetActive (true);
        }

        public UIOverlayMenu GetConnectedUIOverlay () {
            return _uiOverlay;
        }

        /// <summary>
        /// The maximum is refreshed each frame along with the value, so the slider follows the clip
        /// length.
        /// </summary>
        void MovePlayHead () {
            _videobarTimer.CurrentTimeSlider.value = (float) _videoPlayer.time;
            _videobarTimer.CurrentTimeSlider.maxValue = (float) _videoPlayer.length;
        }
        /// <summary>
        /// Takes a URL resolved elsewhere and plays it through the VideoPlayer. Setting the type to
        /// None routes the overlay controls to the VideoPlayer, while IsUseYTPlayer stays set from
        /// PlayVideo.
        /// </summary>
        public void OnYoutubeVideoLoaded (string url) {
            _currentVideoNetworkType = VideoNetworkType.None;
            LoadAndPlayVideo (url);

        }
        void SeekCompleted (VideoPlayer source) {
            StartCoroutine (SeekCoroutine ());
        }
        /// <summary>
        /// Hides loading and, only if a scrub started the seek, restores the remembered play state.
        /// When the YouTube player is in use, it waits one second first.
        /// </summary>
        IEnumerator SeekCoroutine () {
            Debug.Log ("On seeking completed");
            _isSeekCompleted = true;
            HideLoading ();
            if (_youtubePlayer.IsUseYTPlayer)
                yield return new WaitForSeconds (1f);
            if (_isScrubChanged) {
                if (_lastPlayerIsPlaying) {
                    _uiOverlay.Play ();
                } else {
                    _uiOverlay.Pause ();
                }
            }
            _isScrubChanged = false;
        }

        /// <summary>
        /// After a seek, SeekCoroutine has already restored state, so this only clears the flag.
        /// Otherwise, for example on the first start, it hides loading and restores state itself.
        /// </summary>
        void OnVideoStartPlaying(VideoPlayer source) {
            Debug.Log("On Video Start Playing");
            if (_isSeekCompleted) {
                _isSeekCompleted = false;
            } else {
                HideLoading();
                if (_isScrubChanged) {
                    if (_lastPlayerIsPlaying) {
                        _uiOverlay.Play();
                    } else {
                        _uiOverlay.Pause();
                    }
                }
                _isScrubChanged = false;
            }
        }
        /// <summary>
        /// On the first prepare after ResetPlayer, it shows and enables the overlay, starts
        /// playback and sizes both sliders to the clip length. On a reload it restores the
        /// remembered play state and, if a time was stored, seeks there as a scrub and pauses until
        /// SeekCompleted resumes.
        /// </summary>
        void PrepareComplete (VideoPlayer source) {
            Debug.Log ("Prepare complete");
            CreateNewRendererTexture ((int) _rtSize.x, (int) _rtSize.y);
            if (_isFirstTimeLoading) {
                _isFirstTimeLoading = false;
                _lastPlayerIsPlaying = true;
                _uiOverlay.gameObject.SetActive (true);
                _uiOverlay.Play ();
                _uiOverlay.Interactable (true);
                _uiOverlay.MakeVisible (true);
                float length = (float) _videoPlayer.length;
                _scrubBarTimer.ScrubBarSlider.maxValue = length;
                _videobarTimer.CurrentTimeSlider.maxValue = length;
                _videobarTimer.SetTotalTimeUI ((int) (_videoPlayer.length));
            } else {
                if (_lastPlayerIsPlaying) {
                    _uiOverlay.Play ();
                } else {
                    _uiOverlay.Pause ();
                }
                if (_currentVideoTime != -1) {
                    ShowLoading ();
                    _videoPlayer.time = _currentVideoTime;
                    _isScrubChanged = true;
                    _scrubBarTimer.ScrubBarSlider.value = (float) _currentVideoTime;
                    _uiOverlay.Pause ();
                }
                _currentVideoTime = -1;
            }
        }

        /// <summary>
        /// Runs at the clip end. It divides playback speed by ten, pauses and raises
        /// OnVideoComplete, and the next play restarts from 0 at speed 1.
        /// </summary>
        void VideoComplete (VideoPlayer vp) {
            Debug.Log ("Video complete");
            _isVideoCompleted = true;
            vp.playbackSpeed = vp.playbackSpeed / 10;
            _uiOverlay.Pause ();
            OnVideoComplete?.Invoke (); 
        }

        void OnClockSyncOccured (VideoPlayer source, double seconds) {
            Debug.Log ("Resink Occured");
        }

        /// <summary>
        /// Locks the scrub bar and play button while something loads; HideLoading unlocks them but
        /// does not turn the icon overlay back on.
        /// </summary>
        public void ShowLoading () {
            _loadingScreen.SetActive (true);
            _uiOverlay.IconOverlay.SetActive (false);
            _scrubBarTimer.Interactable (false);
            _uiOverlay.PlayButtonInteractable (false);
        }
        public void HideLoading () {
            _loadingScreen.SetActive (false);
            _scrubBarTimer.Interactable (true);
            _uiOverlay.PlayButtonInteractable (true);
        }
    }

}
