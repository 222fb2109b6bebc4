/*
 * Drives video scrubbing from a slider whose value is a time in seconds. On the first move of a
 * scrub it pauses the VideoPlayer. Each move then seeks to the matching frame and shows an mm : ss
 * label. A half-second cooldown in Update hides the label and ends the scrub. _LastSeekFrame
 * tracks a seek that is still in flight and is cleared when the player raises frameReady. Playback
 * resumes only once no seek is pending.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.Video;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Sysalin.SimpleVideoManager
{
    public class ScrubBarTimer : MonoBehaviour, IPointerDownHandler , IPointerUpHandler
    {
        public event Action<float> OnSliderValueChange;
        /// <summary>
        /// Seconds without slider movement before the scrub ends and the label is hidden; each move
        /// restarts this countdown.
        /// </summary>
        private const float k_CooldownTime = .5f;
        public Slider ScrubBarSlider { get => _scrubBarSlider; }

        [SerializeField]
        private VideoPlayer _videoPlayer = default;

        [Space(10)]
        [SerializeField]
        private Slider _scrubBarSlider = default;
        [SerializeField]
        private CanvasGroup _scrubTimeHolder = default;
        [SerializeField]
        private TMP_Text _scrubTime = default;


        private float _currentTimer = 0;
        /// <summary>
        /// Frame index of the seek still waiting for a frameReady event, or -1 when none is
        /// pending.
        /// </summary>
        private float _LastSeekFrame = -1;
        /// <summary>
        /// True from BeginSeek until CleanupAfterSeek; keeps Update's cooldown running while the
        /// player is paused.
        /// </summary>
        private bool _IsInteracting = false;
        private float _startSliderValue;



        void OnEnable()
        {
            ResetSlider();
        }

        public void ResetSlider()
        {
            _IsInteracting = false;
            _scrubBarSlider.value = 0;
            _scrubTime.text = "";
            _scrubTimeHolder.alpha = 0;
        }

        public void Interactable(bool newStatus)
        {
            _scrubBarSlider.interactable = newStatus;
        }

        /// <summary>
        /// val is in seconds, e.g. 125.4 gives minutes Floor(2.09) → "02" and seconds 5.4 → "05",
        /// shown as "02 : 05".
        /// </summary>
        public void OnScrubBarSliderMove(float val)
        {
            float totalSeconds = val;
            string minutes = "" + Mathf.Floor(totalSeconds / 60).ToString("00");
            string seconds = "" + (totalSeconds % 60).ToString("00");

            if (!_IsInteracting)
            {
                // Only the first move of a scrub pauses the player and subscribes to frame events.
                BeginSeek();
            }

            Seek(val);

            _scrubTimeHolder.alpha = 1;
            _scrubTime.text = minutes + " : " + seconds;
            _currentTimer = k_CooldownTime;
            OnSliderValueChange?.Invoke(val);
        }

        void Update()
        {
            // The cooldown counts down while the player reports playing or a seek is in progress.
            if (!_videoPlayer.isPlaying && !_IsInteracting)
                return;

            if (_currentTimer > 0)
            {
                _currentTimer -= Time.deltaTime;
                if (_currentTimer <= 0)
                {
                    _scrubTime.text = "";
                    _scrubTimeHolder.alpha = 0;

                    // The label is hidden at once, but resuming playback may still wait for a
                    // pending seek to land.
                    EndSeek();
                }
            }
        }

        private void BeginSeek()
        {
            _IsInteracting = true;

            _videoPlayer.frameReady += ScrubNewFrameReceived;
            _videoPlayer.sendFrameReadyEvents = true;
            _videoPlayer.Pause();
        }

        public void Seek(float seekTime)
        {
            // reject seeks while one is pending & seeks to a nearby frame
            if (_LastSeekFrame >= 0) return;
            // For example, 10 s at 30 fps becomes frame 300, and if the player is already on any
            // frame from 298 to 302 the seek is skipped.
            seekTime = Mathf.Clamp(seekTime, 0, (float)_videoPlayer.length);
            int newFrame = Mathf.RoundToInt(seekTime * _videoPlayer.frameRate);
            if (Mathf.Abs(_videoPlayer.frame - newFrame) <= 2) return;
            // Marked pending before the frame is assigned, so further moves are dropped until
            // ScrubNewFrameReceived clears it.
            _LastSeekFrame = newFrame;
            _videoPlayer.frame = newFrame;
        }

        private void EndSeek()
        {
            // Both handlers are removed first so repeated calls never stack duplicate
            // subscriptions.
            _videoPlayer.frameReady -= DelayedEndSeek;
            _videoPlayer.frameReady -= ScrubNewFrameReceived;

            if (_LastSeekFrame >= 0)
            {
                // A seek is still pending, so resuming waits for the next decoded frame.
                _videoPlayer.frameReady += DelayedEndSeek;
                _videoPlayer.sendFrameReadyEvents = true;
            }
            else
                CleanupAfterSeek();
        }


        void CleanupAfterSeek()
        {
            _videoPlayer.sendFrameReadyEvents = false;
            _videoPlayer.frameReady -= DelayedEndSeek;
            _LastSeekFrame = -1;

            _IsInteracting = false;
            _videoPlayer.Play();
        }

        void DelayedEndSeek(VideoPlayer source, long frameIdx)
        {
            CleanupAfterSeek();
        }

        void ScrubNewFrameReceived(VideoPlayer source, long frameIdx)
        {
            _LastSeekFrame = -1;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _startSliderValue = _scrubBarSlider.value;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Releasing the pointer applies the final value once more, which also restarts the
            // cooldown.
            OnScrubBarSliderMove(_scrubBarSlider.value);
        }
    }
}
