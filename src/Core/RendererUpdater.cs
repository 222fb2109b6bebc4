/*
 * Saves power by lowering the frame rate while the user is idle. Each frame, input raises the rate
 * to the active value and restarts an idle timer of disableDelay seconds. Once the timer runs out,
 * the rate drops to the minimum, and while the battery is under 25% the active value is halved.
 * LockFramerate and the loading screen override all of this with the full target.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Core
{
    public class RendererUpdater : MonoBehaviour
    {
        [SerializeField] private float disableDelay = 2;
        [SerializeField] private int targetFps = 60;
        [FormerlySerializedAs("mintFps")] [SerializeField] private int minFps = 10;
        [SerializeField] private bool enableSleep = true;
        
        public static bool LockFramerate { get; set; }
        
        private float _delay;
        private int _frameInterval = 0;
        private int _minFps;

        private int _fps;
        private int _currentFps;

        private void Start()
        {
            // Devices reporting under 2049 MB of memory get half the target, but at least 30: 60
            // becomes 30 and 120 becomes 60.
            if (SystemInfo.systemMemorySize < 2049)
            {
                targetFps /= 2;
                targetFps = Mathf.Max(30, targetFps);
            }
            
            _minFps = minFps;
            _fps = targetFps;
            _frameInterval = targetFps / minFps;
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = targetFps;
            if (enableSleep)
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }
        }

        private void Update()
        {
            if (LockFramerate || (UI.LoadingScreenManager.Instance && UI.LoadingScreenManager.Instance.IsScreenEnabled && Application.targetFrameRate != 60))
            {
                Application.targetFrameRate = targetFps;

                return;
            }
            
            if (Controls.AnyAction() || Controls.HasKeyboardUp())
            {
                if (_currentFps != _fps)
                {
                    Application.targetFrameRate = _fps;
                }

                _currentFps = _fps;
                _delay = disableDelay;

                return;
            }

            if (_delay > 0)
            {
                _delay -= Time.deltaTime;
                return;
            }

            // batteryLevel is -1 when unknown, so this branch runs only on devices that report a
            // level.
            if (SystemInfo.batteryLevel > 0)
            {
                if (SystemInfo.batteryLevel < 0.25f)
                {
                    _fps = targetFps / 2;
                    _fps = Mathf.Max(30, _fps);
                }
                else
                {
                    _fps = targetFps;
                    _minFps = minFps;
                }

                _frameInterval = _fps / _minFps;
            }

            // targetFrameRate is written only when the applied rate changes; _currentFps tracks
            // the last value set.
            if (_currentFps != _minFps)
            {
                Application.targetFrameRate = _minFps;
            }

            _currentFps = _minFps;
        }
    }
}
