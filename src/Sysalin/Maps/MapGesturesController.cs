/*
 * Turns touch and mouse gestures from the Fingers gesture library into movement of an Online Maps
 * map: panning, pinch zoom, rotating the orbit camera, plus tap, double-tap and long-press events.
 * Gesture callbacks only record state such as focus points, the pending zoom amount, the rotation
 * delta and flags. Update applies that state once per frame and, while fingers are down, keeps
 * short rolling averages of pan, zoom and rotate velocity. When no gesture was seen and nothing is
 * touched, Update spends those velocities as inertia that decays each frame. Start needs
 * OnlineMaps.instance, its control, the orbit and smooth-zoom components and
 * FingersScript.Instance to exist already.
 */
using System;
using System.Collections.Generic;
using Core;
using DigitalRubyShared;
using InfinityCode.OnlineMapsDemos;
using Map;
using Markers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;


namespace Sysalin.Maps
{
    public class MapGesturesController : MonoBehaviour
    {

        /// <summary>
        /// Set only by the first instance to reach Awake; later instances leave it pointing at the
        /// first.
        /// </summary>
        public static MapGesturesController Instance;


        private FingersScript fingersScript;
        [Tooltip("This will enable inertia effect on zoom, pan and rotate based on velocity")]
        [SerializeField]
        private bool inertia;
        [Space(10)]

        [SerializeField]
        private bool blockTochesOverUI=true;

        /// <summary>
        /// True once pan inertia has decayed to zero or below epsilon; StopPanInertia sets the
        /// speed to zero.
        /// </summary>
        public bool IsPanStopped => _velocitySpeed < float.Epsilon;


        /// <summary>
        /// Each averaging count is the window length of a rolling average in Update: once a list
        /// holds more entries than this, its oldest entry is dropped. With 3, only the last three
        /// frames count.
        /// </summary>
        [FormerlySerializedAs("averagingCount")]
        [Header("Gestures")]
        [SerializeField]
        private int averagingRotateCount = 7;

        [SerializeField]
        private int averagingZoomCount = 7;

        [SerializeField]
        private int averagingPanCount = 3;

        /// <summary>
        /// Scales the pinch in ScaleGestureCallback: a ScaleMultiplier of 1.2 with 0.1 gives a zoom
        /// step of 0.02 for that frame.
        /// </summary>
        [SerializeField]
        private float zoomSpeed = 0.1f;

        /// <summary>
        /// Subtracted from the pan inertia speed per second of frame time, so the speed falls
        /// linearly.
        /// </summary>
        [SerializeField]
        private float panDumpening = 0.1f;

        /// <summary>
        /// An averaged pan delta shorter than this gives a zero inertia direction, so slow drags
        /// leave no glide.
        /// </summary>
        [SerializeField]
        private float panMinVelocity = 0.1f;
        
        [SerializeField]
        private float zoomDumpening = 0.1f;
        
        [SerializeField]
        private float rotateDumpening = 0.1f;

        /// <summary>
        /// Scales the per-frame pan speed before it is clamped to the range 0 to 1.
        /// </summary>
        [SerializeField]
        private float panMultiplierMax = 0.1f;

        /// <summary>
        /// Multiplies the measured zoom change, which has already been scaled by frame time, before
        /// the zoomMaxVelocity clamp.
        /// </summary>
        [SerializeField]
        private float zoomMultiplierMax = 0.1f;

        /// <summary>
        /// The recorded zoom velocity is clamped to plus or minus this value times the frame time.
        /// </summary>
        [SerializeField]
        private float zoomMaxVelocity = 0.1f;

        /// <summary>
        /// Scales each rotation delta before it is clamped to plus or minus 10 degrees and
        /// recorded.
        /// </summary>
        [SerializeField]
        private float rotateMultiplierMax = 1f;

        [SerializeField]
        private bool showTouches;

        [SerializeField]
        private Canvas pinCanvas;

        [Header("Map")]
        private OnlineMaps map;
        private OnlineMapsControlBase control;
        private OnlineMapsCameraOrbit cameraOrbit;
        private SmoothZoomOnMouseEvents mapSmoothZoom;

        /// <summary>
        /// During inertia, each curve turns the decaying velocity into the step applied that frame.
        /// </summary>
        [SerializeField]

        private AnimationCurve panPow, zoomPow, rotatePow;

        /// <summary>
        /// Set by the map control's OnMapDrag event, which MoveAt also raises. LateUpdate clears it
        /// one frame after the touch ends.
        /// </summary>
        public bool IsDragged { get; private set; }

        public bool IsMapDragged { get; private set; }

        /// <summary>
        /// Raw pan deltas, from which the inertia direction is averaged.
        /// </summary>
        private List<Vector2> _velocities = new List<Vector2>();
        /// <summary>
        /// Normalized pan speeds in 0 to 1, averaged into _velocitySpeed.
        /// </summary>
        private List<float> _velocitiesSpeeds = new List<float>();
        /// <summary>
        /// Recorded zoom changes; the sign of the average comes from a majority vote.
        /// </summary>
        private List<float> _zoomVelocities = new List<float>();
        /// <summary>
        /// Recorded rotation deltas, averaged the same way as the zoom changes.
        /// </summary>
        private List<float> _rotateVelocities = new List<float>();

        /// <summary>
        /// The value restored to control.allowZoom when a rotate gesture ends.
        /// </summary>
        private bool isMapAPIZoomAllowed;

        [Header("Events")]
        public UnityEvent<Vector2> OnMapTapped;
        public UnityEvent<Vector2> OnLongPress;
        public UnityEvent<Vector2> OnMapDoubleTapped;

        private TapGestureRecognizer tapGesture, doubleTapGesture;
        private PanGestureRecognizer panGesture;
        private ScaleGestureRecognizer scaleGesture;
        private RotateGestureRecognizer rotateGesture;
        private LongPressGestureRecognizer longPressGesture;

        /// <summary>
        /// Geographic coordinates under the pan focus at the last step. MoveAt measures the drag
        /// offset from them.
        /// </summary>
        private double lastPositionLng, lastPositionLat;

        /// <summary>
        /// Pending zoom for this frame. The scale callback overwrites it, so only the last callback
        /// in a frame counts; Update applies it and then resets it to 0.
        /// </summary>
        private float _zoom = 0;
        private Vector2 _zoomCenter = Vector2.zero;
        private Vector2 _moveCenter = Vector2.zero;
        /// <summary>
        /// Set by the pan and scale callbacks and cleared by Update after applying them. While it
        /// is false and nothing is touched, Update runs inertia instead.
        /// </summary>
        private bool _anyGestureActived = false;
        /// <summary>
        /// Marks a new pan focus that Update has not applied yet; Update consumes it once.
        /// </summary>
        private bool _isPanActive = false;
        /// <summary>
        /// Averaged pan direction in screen units, used with _velocitySpeed during inertia.
        /// </summary>
        private Vector2 _velocity;
        private float _velocitySpeed;
        private float _zoomVelocity;
        private float _rotateVelocity;
        /// <summary>
        /// Degrees from the latest rotate callback, applied once in Update and then zeroed.
        /// </summary>
        private float _rotateDelta;

        /// <summary>
        /// Keeps the map control's own dragging off when it exists, since panning is driven by the
        /// gesture code here.
        /// </summary>
        public bool CanDragMap
        {
            get => _canDragMap;
            set
            {
                _canDragMap = value;
                if (control)
                    control.isMapDrag = false;
            }
        }


        private void Awake()
        {
            if (!Instance)
                Instance = this;
        }

        private void Start()
        {
            map = OnlineMaps.instance;
            control = map.control;
            // The setter and the next line keep the map's own drag off, leaving panning to the
            // gesture code here while _canDragMap stays true.
            CanDragMap = true;
            control.isMapDrag = false;
            cameraOrbit = map.GetComponent<OnlineMapsCameraOrbit>();
            mapSmoothZoom = map.GetComponent<SmoothZoomOnMouseEvents>();

    
            // Subscribes the handler that runs before each map update.
            map.OnUpdateBefore += OnUpdateBefore;


            // Rotation is written straight to cameraOrbit.rotation by Update rather than taken
            // from the orbit component's own input.
            control.allowUserControl = true;
            isMapAPIZoomAllowed = true;
            control.allowZoom = isMapAPIZoomAllowed;
            cameraOrbit.skipInput = true;

            // The double-tap gesture is created first because CreateTapGesture makes the single
            // tap wait for doubleTapGesture to fail; in the other order that reference would still
            // be null.
            CreateDoubleTapGesture();
            CreateTapGesture();
            CreatePanGesture();
            CreateScaleGesture();
            CreateRotateGesture();
            CreateLongPressGesture();

            // Pan, scale and rotate may run together and alongside long-press, so one two-finger
            // gesture can pan, zoom and rotate at the same time.
            panGesture.AllowSimultaneousExecution(scaleGesture);
            panGesture.AllowSimultaneousExecution(longPressGesture);
            panGesture.AllowSimultaneousExecution(rotateGesture);

            scaleGesture.AllowSimultaneousExecution(rotateGesture);
            scaleGesture.AllowSimultaneousExecution(panGesture);

            rotateGesture.AllowSimultaneousExecution(panGesture);
            rotateGesture.AllowSimultaneousExecution(scaleGesture);
            scaleGesture.AllowSimultaneousExecution(longPressGesture);
            rotateGesture.AllowSimultaneousExecution(longPressGesture);

            fingersScript = FingersScript.Instance;
            fingersScript.CaptureGestureHandler = null;
            fingersScript.ShowTouches = showTouches;
            fingersScript.MouseDistanceInUnitsForScaleAndRotate = .01f;
            FingersScript.Instance.ComponentTypesToIgnorePassThrough.Add(typeof(Marker3d));
            FingersScript.Instance.ComponentTypesToIgnorePassThrough.Add(typeof(Area3d));
            FingersScript.Instance.ComponentTypesToIgnorePassThrough.Add(typeof(Cluster3d));
            FingersScript.Instance.ComponentTypesToIgnorePassThrough.Add(typeof(MapFollower));
            FingersScript.Instance.ComponentTypesToIgnorePassThrough.Add(typeof(Appt3d));
            FingersScript.Instance.ComponentTypesToIgnorePassThrough.Add(typeof(IgnoreUiTag));

            // Any drag reported by the control, including the one raised by MoveAt, marks
            // IsDragged.
            OnlineMaps.instance.control.OnMapDrag += SetDrag;
        }
        private void SetDrag()
        {
            IsDragged = true;
        }
        private bool _redraw;
        /// <summary>
        /// Defers the PositionChanged dispatch to LateUpdate, so several changes in one frame give
        /// one event.
        /// </summary>
        public void Redraw()
        {
            _redraw = true;
        }

        private void OnUpdateBefore()
        {
        }

        /// <summary>
        /// A single tap with one touch and a 0.2-second limit, recognized only after the double-tap
        /// gesture fails and never together with other gestures.
        /// </summary>
        private void CreateTapGesture()
        {
            tapGesture = new TapGestureRecognizer();
            tapGesture.StateUpdated += TapGestureCallback;
            tapGesture.NumberOfTapsRequired = 1;
            tapGesture.MaximumNumberOfTouchesToTrack = 1;
            tapGesture.ThresholdSeconds = 0.2f;
            tapGesture.DisallowSimultaneousExecutionWithAllGestures();
            tapGesture.RequireGestureRecognizerToFail = doubleTapGesture;
            FingersScript.Instance.AddGesture(tapGesture);
        }

        /// <summary>
        /// The tap is dropped while over UI or a menu, while MapMover zooms, when dragging is off,
        /// or when the touch began near a screen edge. Otherwise it reports the focus point on
        /// Ended.
        /// </summary>
        private void TapGestureCallback(GestureRecognizer gesture)
        {
            if (IsCursorOnUIElement() || MapMover.IsZooming || !CanDragMap ||
                MapWindowManager.Instance.IsCursorOverMenu() || _isNegative)
            {
                return;
            }

            if (gesture.State == GestureRecognizerState.Ended)
                OnMapTapped?.Invoke(new Vector2(gesture.FocusX, gesture.FocusY));
        }

        private void CreateLongPressGesture()
        {
            longPressGesture = new LongPressGestureRecognizer();
            longPressGesture.MinimumNumberOfTouchesToTrack = 1;
            longPressGesture.MaximumNumberOfTouchesToTrack = 1;
            // The minimum hold time comes from the settings controller, read once when the gesture
            // is created.
            longPressGesture.MinimumDurationSeconds = SettingsController.Instance.LongPress;
            longPressGesture.StateUpdated += LongPressGestureCallback;
            FingersScript.Instance.AddGesture(longPressGesture);
        }

        private void LongPressGestureCallback(GestureRecognizer gesture)
        {
            if (IsCursorOnUIElement() || !CanDragMap)
            {
                return;
            }

            if (gesture.State == GestureRecognizerState.Ended)
                OnLongPress?.Invoke(new Vector2(gesture.FocusX, gesture.FocusY));
        }

        private void CreateDoubleTapGesture()
        {
            doubleTapGesture = new TapGestureRecognizer();
            doubleTapGesture.NumberOfTapsRequired = 2;
            doubleTapGesture.DisallowSimultaneousExecutionWithAllGestures();
            doubleTapGesture.StateUpdated += DoubleTapGestureCallback;
            FingersScript.Instance.AddGesture(doubleTapGesture);
        }

        public bool DisableDoubleTap;

        /// <summary>
        /// On Ended, zooms by 2 at the tap point through the smooth-zoom animation and then raises
        /// OnMapDoubleTapped with the same point.
        /// </summary>
        private void DoubleTapGestureCallback(GestureRecognizer gesture)
        {
            if (IsCursorOnUIElement() || DisableDoubleTap)
            {
                return;
            }

            if (gesture.State == GestureRecognizerState.Ended)
            {
                Vector2 vector2 = new Vector2(gesture.FocusX, gesture.FocusY);
                ZoomInAt(vector2, 2);
                OnMapDoubleTapped?.Invoke(vector2);
            }
        }

        /// <summary>
        /// Tracks one or two touches and lets new touches join mid-gesture, so going from one
        /// finger to two continues the same pan.
        /// </summary>
        private void CreatePanGesture()
        {
            panGesture = new PanGestureRecognizer();
            panGesture.AllowNewTouchesOverTime = true;
            panGesture.ThresholdUnits = 0.05f;
            panGesture.MinimumNumberOfTouchesToTrack = 1;
            panGesture.MaximumNumberOfTouchesToTrack = 2;
            panGesture.StateUpdated += PanGestureCallback;
            FingersScript.Instance.AddGesture(panGesture);
        }


        /// <summary>
        /// Returns false when there is no control. With two or more touches it tests the midpoint
        /// of the first two: touches at (100,200) and (300,400) test (200,300).
        /// </summary>
        public bool IsCursorOnUIElement()
        {
            if (control == null)
            {
                return false;
            }

            Vector2 inputPosition = control.GetInputPosition();
            if (Input.touchSupported && Input.touchCount > 1)
            {
                Touch touch = Input.GetTouch(0);
                Vector2 position = touch.position;
                touch = Input.GetTouch(1);
                Vector2 position2 = touch.position;
                inputPosition = Vector2.Lerp(position, position2, 0.5f);
            }

            return control.IsCursorOnUIElement(inputPosition);
        }

        /// <summary>
        /// Only records state. On the first callback after a blocked or ended pan, or on Began, it
        /// re-anchors lastPositionLng/Lat under the current focus, so MoveAt measures from here and
        /// the map does not jump to catch up with an older point.
        /// </summary>
        private void PanGestureCallback(GestureRecognizer gesture)
        {
            if (!CanDragMap || IsCursorOnUIElement() || _lockPan || MapMover.IsZooming || !control || _isNegative)
            {

                // Clearing the flag when blocked means the next allowed callback re-anchors
                // instead of moving.
                _isMapDragged = false;
                return;
            }

            if (!_isMapDragged || (gesture.State == GestureRecognizerState.Began))
            {
                _isMapDragged = true;
                _velocitySpeed = 0;
                _moveCenter = new Vector2(gesture.FocusX, gesture.FocusY);
                _anyGestureActived = true;
                _isPanActive = true;
                control.GetCoordsInternal(_moveCenter, out lastPositionLng, out lastPositionLat);

            }
            else if (gesture.State == GestureRecognizerState.Executing)
            {
                if (!_isMapDragged) return;
                _anyGestureActived = true;
                _isPanActive = true;

                _moveCenter = new Vector2(gesture.FocusX, gesture.FocusY);

            }
           

            // Ending clears the flag so that the next pan starts with a fresh anchor.
            if (gesture.State == GestureRecognizerState.Ended)

            {
                _isMapDragged = false;

            }
        }

      

        /// <summary>
        /// Needs two touches, and a threshold of epsilon makes any change in finger spread start
        /// the gesture.
        /// </summary>
        private void CreateScaleGesture()
        {
            scaleGesture = new ScaleGestureRecognizer();
            scaleGesture.MinimumNumberOfTouchesToTrack = 2;
            scaleGesture.ThresholdUnits = float.Epsilon;
            scaleGesture.StateUpdated += ScaleGestureCallback;
            FingersScript.Instance.AddGesture(scaleGesture);
        }

        /// <summary>
        /// Only Executing callbacks count. Each one stores a zoom step and the pinch centre, which
        /// Update applies.
        /// </summary>
        private void ScaleGestureCallback(GestureRecognizer gesture)
        {
            if (!CanDragMap || MapMover.IsZooming) return;
            if (IsCursorOnUIElement()) return;
            if (gesture.State != GestureRecognizerState.Executing) return;
            _anyGestureActived = true;

            map.UpdateCorners();
            _zoom = (scaleGesture.ScaleMultiplier - 1) * zoomSpeed;
            _zoomCenter = new Vector2(gesture.FocusX, gesture.FocusY);
        }

        /// <summary>
        /// Clearing IsDragged takes two frames: the frame in which the touch ends sets
        /// _disableNextUpdate, and the next frame clears both. Code reading IsDragged in the frame
        /// of release therefore still sees true.
        /// </summary>
        private void LateUpdate()
        {
            if (_redraw)
            {
                OnlineMaps.instance.DispatchEvent(OnlineMapsEvents.PositionChanged);
                _redraw = false;
            }

            // A pan lock from LockPanUntilUp lasts until the touch ends.
            if (_lockPan && Controls.EndTouch())
            {
                UnlockPan();
            }

            if (!IsDragged) return;
            if (Controls.EndTouch())
            {
                _disableNextUpdate = true;
                return;
            }

            if (!_disableNextUpdate)
            {
                return;
            }

            IsDragged = false;
            _disableNextUpdate = false;


        }

        protected int lastTouchCount;


        private Vector2 _tapPosition;

        private bool _isMapDragged;
        private bool _lockPan;


        private bool _canDragMap;

        private bool _disableNextUpdate;

        /// <summary>
        /// Order per frame: edge check and inertia stop on a new touch, pan lock, MapMover zoom,
        /// then either the inertia branch or the live gesture branch.
        /// </summary>
        private void Update()
        {
            // A touch that starts within 5 pixels of any screen edge sets _isNegative, which
            // blocks tap and pan until the touch ends. On a screen 1080 wide, x above 1075 counts.
            if (Core.Controls.EndTouch())
            {
                _isNegative = false;
            }

            if (Core.Controls.StartTouch())
            {
                Vector2 vector2 = control.GetInputPosition();

                if (vector2.x < 5)
                {
                    _isNegative = true;
                }

                if (vector2.y < 5)
                {
                    _isNegative = true;
                }

                if (vector2.x > Screen.width - 5)
                {
                    _isNegative = true;

                }

                if (vector2.y > Screen.height - 5)
                {
                    _isNegative = true;

                }

                // Any new touch also stops all inertia, so a touch catches a gliding map.
                StopInertia();
            }
            // While pan is locked, nothing is applied and the recorded gesture state waits.
            if (_lockPan) return;



            // An animated zoom by MapMover cancels every kind of inertia.
            if (MapMover.IsZooming)
            {
                StopInertia();
                return;
            }

            
            // These counters count positive and negative samples for the sign votes in the rotate
            // and zoom averages.
            var positveRotate = 0;
            var negativeRotate = 0;


            // Inertia runs only when no callback marked a gesture and nothing is touched. A touch
            // count above zero or a held key stops it instead.
            if (!_anyGestureActived && !Core.Controls.IsTouching() )
            {
                if (Input.touchCount > 0 || Input.anyKey)
                {
                    StopInertia();
                    return;
                }
                // Zoom inertia shrinks toward zero by zoomDumpening per second: at 0.05 with 0.1
                // and 0.02 s frames it becomes 0.048. When the sign flips it stops, and the return
                // skips rotation and pan for that frame.
                if (Mathf.Abs( _zoomVelocity)>float.Epsilon)
                {
                    StopPanInertia();
                    var zoomSign = Mathf.Sign(_zoomVelocity);
                    _zoomVelocity -= zoomSign * Time.deltaTime* zoomDumpening;
                    if(zoomSign * Mathf.Sign(_zoomVelocity)<0)
                    {
                        StopZoomInertia();
                        return;
                    }
                    var zoomStep = zoomPow.Evaluate(_zoomVelocity);
                    control.ZoomOnPoint(zoomStep, _zoomCenter);
                }

                // Rotation inertia decays the same way and adds the curve value to the orbit
                // camera's y angle.
                if (Mathf.Abs(_rotateVelocity) > float.Epsilon)
                {
                    StopPanInertia();

                    var rotSign = Mathf.Sign(_rotateVelocity);

                    _rotateVelocity -= rotSign * Time.deltaTime * rotateDumpening;
                    if (rotSign * Mathf.Sign(_rotateVelocity) < 0)
                    {
                        StopRotateInertia();
                        return;
                    }
                    var rotateStep = rotatePow.Evaluate(_rotateVelocity);
                    cameraOrbit.rotation.y += rotateStep;
                    Redraw();


                }

                // Pan speed decays linearly. The map centre moves to the coordinates under the
                // screen centre minus _velocity times the curve step: with _velocity (10,0) and a
                // step of 0.5, that is 5 units left of centre.
                if (_velocitySpeed > 0)
                {
                    _velocitySpeed -= Time.deltaTime * panDumpening;
                    var panStep = panPow.Evaluate(_velocitySpeed);
                    if (_velocitySpeed < float.Epsilon
                        || _velocity.magnitude < float.Epsilon
                        || panStep<float.Epsilon)


                           {
                        StopPanInertia();

                        return;

                    }

                    control.GetCoordsInternal(
                        new Vector2(Screen.width, Screen.height) / 2 -
                        _velocity * panStep, out var positionX, out var positionY);

                    map.SetPosition(positionX, positionY);
                }
            }
            else
            {
                // Applies the recorded pan once through MoveAt, then adds this frame's raw delta
                // to the window. The averaged delta becomes the inertia direction.
                if (_isPanActive)
                {
                    _isPanActive = false;
                    MoveAt(_moveCenter);

                    Vector2 velocity = new Vector2(panGesture.DeltaX, panGesture.DeltaY);
                    _velocities.Add(velocity);

                    if (_velocities.Count > averagingPanCount)
                        _velocities.RemoveAt(0);

                    Vector2 len = Vector2.zero;
                    foreach (var v in _velocities)
                        len += v;

                    if (_velocities.Count == 0) _velocity = Vector2.zero;
                    else
                    {
                        len /= _velocities.Count;
                        if (len.magnitude < panMinVelocity) _velocity = Vector2.zero;
                        else _velocity = len;
                    }

                    // Speed is the delta divided component-wise by map.position, scaled and
                    // clamped to 0 to 1. Zero values are not recorded, so a finger holding still
                    // does not pull the average down.
                    var magnitude = (velocity / map.position).magnitude;
                    magnitude *= panMultiplierMax;
                    magnitude = Mathf.Clamp01(magnitude);
                    if (magnitude > float.Epsilon)
                    {

                        _velocitiesSpeeds.Add(magnitude);
                    }

                    if (_velocitiesSpeeds.Count > averagingPanCount) _velocitiesSpeeds.RemoveAt(0);

                    var magnitudeSpeeds = 0f;
                    foreach (var v in _velocitiesSpeeds)
                        magnitudeSpeeds += v;

                    if (_velocitiesSpeeds.Count == 0) _velocitySpeed = 0;
                    else
                    {
                        magnitudeSpeeds /= _velocitiesSpeeds.Count;
                        _velocitySpeed = magnitudeSpeeds;
                    }
                }


                // The rotation is applied directly and then recorded as a clamped sample. The
                // average magnitude takes its sign from a majority vote: samples 2, 3 and -1 give
                // a magnitude of 2 with two positives, so +2. A tie stays positive.
                if (Mathf.Abs(_rotateDelta) > float.Epsilon)
                {
                    cameraOrbit.rotation.y += _rotateDelta;

                    var magnitute = _rotateDelta;
                    magnitute *= rotateMultiplierMax;
                    magnitute = Mathf.Clamp(magnitute, -10, 10);
                    if (Mathf.Abs(magnitute) > float.Epsilon)
                    {
                        _rotateVelocities.Add(magnitute);
                    }

                    if (_rotateVelocities.Count > averagingRotateCount)
                        _rotateVelocities.RemoveAt(0);

                    var magnitudeRotates = 0f;
                    foreach (var v in _rotateVelocities)
                    {
                        magnitudeRotates += Mathf.Abs(v);
                        if (Mathf.Sign(v) > 0)
                            positveRotate++;
                        else negativeRotate++;
                    }
                    if (_rotateVelocities.Count == 0) _rotateVelocity = 0;
                    else
                    {
                        magnitudeRotates /= _rotateVelocities.Count;
                        _rotateVelocity = magnitudeRotates;
                        if (negativeRotate > positveRotate) _rotateVelocity *= -1;
                    }
                    Redraw();
                    _rotateDelta = 0f;
                }

                // Runs on every live frame, even without a pinch, when _zoom is 0. The actual
                // floatZoom change is measured after zooming, scaled by frame time, clamped and
                // averaged with the same sign vote as rotation.
                var zoomChange = OnlineMaps.instance.floatZoom;
                control.ZoomOnPoint(_zoom, _zoomCenter);
                _anyGestureActived = false;
                _zoom = 0;
                zoomChange = OnlineMaps.instance.floatZoom - zoomChange;
                zoomChange *= Time.deltaTime;
                zoomChange *= zoomMultiplierMax;
                var t = zoomMaxVelocity * Time.deltaTime;
                zoomChange = Mathf.Clamp(zoomChange, -t, t);
                if (Mathf.Abs(zoomChange) > float.Epsilon) {
                    _zoomVelocities.Add(zoomChange);
                }

                if (_zoomVelocities.Count > averagingZoomCount)
                {
                    _zoomVelocities.RemoveAt(0);
                }

                    
                    float magnitudeZooms = 0f;
                positveRotate = 0;
                negativeRotate = 0;
                    foreach (var v in _zoomVelocities)
                    {
                        magnitudeZooms += Mathf.Abs(v);
                        if (Mathf.Sign(v) > 0)
                            positveRotate++;
                        else negativeRotate++;
                    }
                    if (_zoomVelocities.Count == 0) _zoomVelocity = 0;
                    else
                    {
                        magnitudeZooms /= _zoomVelocities.Count;
                        _zoomVelocity = magnitudeZooms;
                        if (negativeRotate > positveRotate) _zoomVelocity *= -1;
                    }
                }
        }

        /// <summary>
        /// Clears all three velocities and their histories, so the next gesture starts its averages
        /// from nothing.
        /// </summary>
        public void StopInertia()
        {
            StopPanInertia();
            StopZoomInertia();
            StopRotateInertia();

        }

        private void StopZoomInertia()
        {
            _zoomVelocity = 0;
            _zoomVelocities.Clear();
        }

        private void StopRotateInertia()
        {
            _rotateVelocity = 0;
            _rotateVelocities.Clear();
        }
        /// <summary>
        /// The direction in _velocity is left as it is; it has no effect while the speed is zero.
        /// </summary>
        private void StopPanInertia()
        {
            _velocitySpeed = 0;
            _velocities.Clear();
            _velocitiesSpeeds.Clear();
        }

        /// <summary>
        /// Registers the rotate gesture, whose callback stores the per-frame angle change.
        /// </summary>
        private void CreateRotateGesture()
        {
            rotateGesture = new RotateGestureRecognizer();
            scaleGesture.MinimumNumberOfTouchesToTrack = 2;

            rotateGesture.StateUpdated += RotateGestureCallback;

            FingersScript.Instance.AddGesture(rotateGesture);
        }

        bool _isNegative;

        /// <summary>
        /// The map control's own zoom is turned off while rotating and restored from
        /// isMapAPIZoomAllowed on Ended.
        /// </summary>
        private void RotateGestureCallback(GestureRecognizer gesture)
        {
            if (!CanDragMap || MapMover.IsZooming) return;
            if (IsCursorOnUIElement()) return;


            if (gesture.State == GestureRecognizerState.Began)
            {
                control.allowZoom = false;
            }
            else if (gesture.State == GestureRecognizerState.Ended)
            {
                control.allowZoom = isMapAPIZoomAllowed;
            }
            else if (gesture.State == GestureRecognizerState.Executing)
            {
                _rotateDelta = rotateGesture.RotationDegreesDelta;
            }
        }

        /// <summary>
        /// Starts the smooth-zoom animation at the given screen point with the zoom value passed
        /// through unchanged.
        /// </summary>
        public void ZoomInAt(Vector2 location, float zoom = 2) =>

            mapSmoothZoom.StartAnim(zoom, new Vector2(location.x, location.y));

        /// <summary>
        /// Compares the coordinates under the finger with the last anchor. If the point is not on
        /// the map, nothing moves and the anchor is kept. Crossing the antimeridian from 179 to
        /// -179 gives -358, which wraps to +2.
        /// </summary>
        private void MoveAt(Vector2 currentInputPosition)
        {
            if (!control.GetCoordsInternal(currentInputPosition, out var currentPositionLng,
                    out var currentPositionLat)) return;

            var offsetX = currentPositionLng - lastPositionLng;
            var offsetY = currentPositionLat - lastPositionLat;

            if (offsetX > 270)
            {
                offsetX -= 360;
            }
            else if (offsetX < -270)
            {
                offsetX += 360;
            }

            if (Math.Abs(offsetX) < double.Epsilon && Math.Abs(offsetY) < double.Epsilon)
                return;

            MoveCenterTowards(offsetX, offsetY);
            map.DispatchEvent(OnlineMapsEvents.PositionChanged);

            // The anchor is read again after the move, so the next offset is measured against the
            // map as it now stands.
            control.GetCoordsInternal(currentInputPosition, out lastPositionLng, out lastPositionLat);
            control.InvokeOnMapDrag();
        }

        /// <summary>
        /// Subtracting the offset moves the centre the opposite way, so the grabbed point follows
        /// the finger.
        /// </summary>
        private void MoveCenterTowards(double offsetX, double offsetY)
        {
            map.GetPosition(out var lng, out var lat);
            lng -= offsetX;
            lat -= offsetY;
            map.SetPosition(lng, lat);
            map.dispatchEvents = true;
            map.DispatchEvent(OnlineMapsEvents.PositionChanged);
        }

        /// <summary>
        /// Suspends panning and inertia until LateUpdate sees the touch end.
        /// </summary>
        public void LockPanUntilUp()
        {
            _lockPan = true;
            StopInertia();
        }

        public void UnlockPan()
        {
            _lockPan = false;
        }

        /// <summary>
        /// Zooms at the current mouse position.
        /// </summary>
        public void ZoomInAt(int zoom) =>
            ZoomInAt(Input.mousePosition, zoom);
    }
}
