/*
 * Tracks the player's walk for the map. It records GPS fixes into a path, sums the distance, reads
 * the hardware step counter and moves the map to the player. Start is a staged coroutine: it
 * restores the saved map view, hooks location and compass events, waits for API initialisation and
 * GPS, and then starts tracking through GetLocationData, which sets IsInited. The snap methods
 * share the _started flag, which turns true at the first usable position and ends automatic
 * snapping from the tracking loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Map;
using Offline;
using UI.Effects;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace Core
{
    public class LocationController : MonoBehaviour
    {
        public bool IsInited { get; private set; }
        public bool IsHideForced { get; private set; }
        public float TotalDistance { get; private set; }
        /// <summary>
        /// TotalDistance is in kilometres; 0.621371 converts it to miles, so 5 km reads as about
        /// 3.11.
        /// </summary>
        public float TotalDistanceInMiles { get { return TotalDistance * 0.621371f; } }
        public IReadOnlyList<Vector2> Path { get { return walkedPath; } }
        public Vector2 LastPosition { get { return location.position; } }

        public int CurrentSteps
        {
            get
            {
                if (_currentSteps <= 0)
                {
                    // Without a positive step-counter value, steps are estimated at 0.7 m each:
                    // 1.4 km gives 1400 / 0.7 = 2000.
                    return Mathf.RoundToInt(TotalDistance * 1000 / 0.7f);
                }

                return _currentSteps;
            }
        }

        /// <summary>
        /// For example, 2000 steps give 2000 × 0.03817 = 76.34, rounded to 76.
        /// </summary>
        public int Calories { get { return Mathf.RoundToInt(CurrentSteps * 0.03817f); } }

        [SerializeField] private UiFadeAlpha locationButton;
        [SerializeField] private OnlineMapsLocationService location;
        [SerializeField] private MapMover mapMover;

        [SerializeField] private float accuracy = 5;
        [SerializeField] private float accuracyDist = 20;
        [SerializeField] private float updateTimeLocation = 5;
        [SerializeField] private float updateTimeStep = 1;
        [SerializeField] private float autoSnapDistanceKm = 500;
        [SerializeField] private int waitForGps = 60;
        [SerializeField] private int waitForGpsMin = 5;
        [SerializeField] private int waitForStep = 60;
        
        private List<Vector2> walkedPath;
        private bool _started;
        private Vector2 _lastPoint;
        private int _currentSteps;

        public Action<float> onCompassChanged;

        private IEnumerator Start()
        {
            walkedPath = new List<Vector2>();
            
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            
            UI.LoadingScreenManager.Instance.OnLoadingScreenHidden += () =>
            {
                if (Input.location.status == LocationServiceStatus.Running)
                {
                    SnapToPositionAuto();
                }
            };
            
            yield return null;
            
            location.requestPermissionRuntime = true;
            
            location.desiredAccuracy = accuracy;
            location.updateDistance = accuracy;

            if (locationButton)
            {
                locationButton.Hide();
            }

            yield return null;
            
            if (PlayerPrefs.HasKey("Zoom"))
            {
                // The saved view is applied only when a zoom was saved, with longitude as x and
                // latitude as y.
                OnlineMaps.instance.position = new Vector2(PlayerPrefs.GetFloat("Longitude"), PlayerPrefs.GetFloat("Latitude"));
                OnlineMaps.instance.zoom = PlayerPrefs.GetInt("Zoom");   
            }
            
            yield return null;
            yield return null;

            location.OnFindLocationByIPComplete += SnapToPositionAuto;
            location.OnLocationInited += SnapToPositionAuto;
            location.TryStartLocationService();

            // The login check below reads SysalinAPI, so it must wait for initialisation.
            yield return new WaitUntil(() => { return API.SysalinAPI.IsInitialized; });

            if (!API.SysalinAPI.CanSkipLogin)
            {
                UI.LoadingScreenManager.Instance.SetLoadingText("Launching location service...");
            }
            
            location.OnCompassChanged += UpdateCompass;
            
            yield return null;

            if (StepCounter.current != null)
            {
                InputSystem.EnableDevice(StepCounter.current);
                StartCoroutine(TryCountSteps());
            }
            
            // A distance saved on an earlier day is ignored, so the total restarts each day.
            if (!TimeController.Instance.IsNotSameDay && PlayerPrefs.HasKey("TotalDistance"))
            {
                TotalDistance = PlayerPrefs.GetFloat("TotalDistance");
            }
            
            yield return new WaitForSeconds(1);
            
            // Waits while the service is still initialising. IsHideForced turns true once count
            // passes waitForGpsMin, which also ends the loop, so with the defaults 5 and 60 the
            // wait stops after six passes.
            int count = 0;
            while(count < waitForGps && Input.location.status == LocationServiceStatus.Initializing && !IsHideForced)
            {
                count++;
                IsHideForced = count > waitForGpsMin;
                yield return new WaitForSeconds(1);
            }

            // A failed or stopped service also forces the hidden state, yet tracking still starts
            // below.
            if (Input.location.status == LocationServiceStatus.Failed || Input.location.status == LocationServiceStatus.Stopped)
            {
                IsHideForced = true;
            }
            
            GetLocationData();
        }

        private void UpdateCompass(float rotation)
        {
            onCompassChanged?.Invoke(rotation);
        }

        private void GetLocationData()
        {
            IsInited = true;
            StartCoroutine(TryRunningGps());
        }

        public void MoveToMyPosition()
        {
            var pos = walkedPath.Count > 0 ? walkedPath[walkedPath.Count - 1] : location.position;
            // Positions within 1 of (0, 0) count as no fix here and in the tracking loop.
            if (pos.magnitude > 1 && mapMover)
            {
                mapMover.ZoomToCluster(pos, 18);
            }
        }

        private IEnumerator TryCountSteps()
        {
            var updateTimeWait = new WaitForSeconds(updateTimeStep);
            yield return updateTimeWait;

            int startValue = 0;
            int maxWait = waitForGps;
            // Waits up to waitForGps seconds for the device to report enabled; if it never does, a
            // message is shown and step counting stops for good.
            while (!StepCounter.current.enabled && maxWait > 0)
            {
                yield return new WaitForSeconds(1);
                maxWait--;
            }

            if (maxWait < 1)
            {
                Notification.Instance.ShowMessage("Can't enable steps counter");
                yield break;
            }
            
            if (StepCounter.current.enabled)
            {
                // The baseline is kept per day: on a new day or the first run, the current
                // hardware total becomes the start value; otherwise the saved one is reused.
                if (TimeController.Instance.IsNotSameDay || !PlayerPrefs.HasKey("StartStepValue"))
                {
                    startValue = StepCounter.current.stepCounter.ReadValue();
                    PlayerPrefs.SetInt("StartStepValue", startValue);
                }
                else
                {
                    startValue = PlayerPrefs.GetInt("StartStepValue");
                }
            }

            while (true)
            {
                if (StepCounter.current.enabled)
                {
                    // Example: a hardware total of 12500 with a start of 10000 gives 2500 steps; a
                    // reading at or below the start makes CurrentSteps fall back to the distance
                    // estimate.
                    _currentSteps = StepCounter.current.stepCounter.ReadValue() - startValue;
                }

                yield return updateTimeWait;
            }
        }

        private IEnumerator TryRunningGps()
        {
            var updateTimeWait = new WaitForSeconds(updateTimeLocation);
            while (true) 
            {
                var position = location.position;
                
                if (position.magnitude > 1)
                {
                    if (walkedPath.Count == 0)
                    {
                        _lastPoint = position;
                        walkedPath.Add(position);
                    }
                    else
                    {
                        var dist = OnlineMapsUtils.DistanceBetweenPoints(position, _lastPoint).magnitude;
                        // The distance is in kilometres, hence the factor 1000: with accuracyDist
                        // 20, a 0.015 km gap is skipped and a 0.025 km gap is added. Because
                        // _lastPoint stays put, small moves add up until the gap passes the
                        // threshold.
                        if (dist * 1000 > accuracyDist)
                        {
                            TotalDistance += dist;
                            walkedPath.Add(position);
                            _lastPoint = position;
                        }
                    }
                }

                // Retries the automatic snap every tick until SnapLight marks the controller
                // started.
                if (!_started && walkedPath.Count > 0)
                {
                    SnapToPositionAuto();
                }
                
                yield return updateTimeWait;
            }
        }
        
        public void SnapToPositionAuto()
        {
            // When login can be skipped, only the button and the started flag are updated;
            // otherwise the map also zooms to the player.
            if (API.SysalinAPI.CanSkipLogin)
            {
                SnapLight();
            }
            else
            {
                SnapToPosition();
            }
        }
        
        public void SnapToPosition()
        {
            SnapLight();
            MoveToMyPosition();
        }

        private void SnapLight()
        {
            if (locationButton && !locationButton.gameObject.activeSelf)
            {
                locationButton.Show();
            }

            if (_started)
            {
                return;
            }

            // _started turns true, and then stays true, once there is a usable live position or
            // any recorded point.
            _started = location.position.magnitude > 1 || walkedPath.Count > 0;
        }
    }
}
