/*
 * Runs a UI panel that opens fully, stops partway, shrinks to its header, or hides. A Fixed drawer
 * does this by resizing and a SlideBased one by moving its anchored position, along the axis given
 * by swipeDirection. Input comes from Unity drag events on the panel, an optional one-finger swipe
 * recognizer registered with FingersScript, optional corner-gesture events, and the inner scroll
 * rect. OnEnable subscribes these and OnDisable unsubscribes them. Start caches the RectTransform,
 * canvas, size and start position, and moves the pivot to the edge the drawer grows from; later
 * methods read these cached values. All input paths end in SetFullScreen, SetPercentageScreen,
 * ShowHeaderAreaOnly or HideCompletely, which tween with DOTween and switch the hide and expand
 * buttons.
 */
using DG.Tweening;
using DigitalRubyShared;
using Sysalin.GesturesSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Start fetches the CanvasGroup with GetComponent, so the attribute makes sure one is present.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class UIAdvanceDrawer : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        // Serialized Fields
        [SerializeField] private float animationDuration = 0.15f;
        /// <summary>
        /// Selects how every state change is applied: resizing sizeDelta (Fixed) or tweening
        /// anchoredPosition (SlideBased).
        /// </summary>
        [SerializeField] private DrawerType drawerType;
        /// <summary>
        /// TillPointAndFullScreen allows the header-only and mid-point stops when a drag ends;
        /// OpenClose only snaps to full screen or hidden.
        /// </summary>
        [SerializeField] private DrawerFunctionType drawerFunctionType;
        /// <summary>
        /// Sets the axis (Up/Down is vertical), whether drag deltas are inverted (Down/Left), which
        /// edge the pivot moves to, where the closed position lies, and which direction a finger or
        /// corner gesture must end in to open the drawer.
        /// </summary>
        [SerializeField] private SwipeGestureRecognizerDirection swipeDirection;

        /// <summary>
        /// Default percentage for SetPercentageScreen. For Fixed this is 40% of the canvas along
        /// the axis; for SlideBased it is 40% of the way from the closed to the open position.
        /// </summary>
        private const int MidPointFill = 40;
        /// <summary>
        /// Minimum last-frame pointer movement, in raw screen pixels along the drawer axis, that
        /// OnEndDrag treats as a fast swipe.
        /// </summary>
        private const int SwipeThreshold = 80;

        [SerializeField] private bool hideOnStart;

        [Tooltip(
            "it is an effect works, when user move the internal main scroll rect way fast, so it will closes the drawer with it")]
        [SerializeField]
        private bool scrollingEffect;

        [Tooltip(
            "Enter the amount in % of screen that you want to use as full screen"
        )]
        [Space(10)]
        [SerializeField]
        private float fullScreenOverride = -1;

        [Tooltip("If user will swipe to hide drawer, the last step will conside to show header also")] [Space(10)] [SerializeField]
        private bool showHeaderAtEnd;

        [Tooltip("If user will swipe header to hide it is will completely close the drawer,")] [SerializeField]
        private bool forceCloseHeader;

        /// <summary>
        /// Read only by Fixed drawers when fullScreenOverride is below 1: its extent along the axis
        /// is taken off the full-screen size.
        /// </summary>
        [SerializeField] private RectTransform fullScreenExcludeElement;

        [Header("Gestures")] [SerializeField] private bool fingerGestures;
        [SerializeField] private bool cornerGestures;
        /// <summary>
        /// When false, OnDrag and OnEndDrag ignore drags; OnEndDrag still clears isSelected first.
        /// </summary>
        [SerializeField] private bool _isDragEffectEnabled;

        /// <summary>
        /// Its sizeDelta sets the collapsed size in ShowHeaderAreaOnly, so it has to be assigned
        /// whenever that state can be reached.
        /// </summary>
        [Header("UI")] [SerializeField] private RectTransform header;
        [SerializeField] private ScrollRect headerScrollRect;
        [SerializeField] private GameObject hideButton;
        [SerializeField] private GameObject expandButton;
        [SerializeField] private ScrollRect mainScrollRect;

        /// <summary>
        /// Raised at the start of SetFullScreen, before any tween runs.
        /// </summary>
        [Header("Events")] public UnityEvent OnDrawerOpenFullScreen;
        /// <summary>
        /// Raised only when a SetPercentageScreen tween completes.
        /// </summary>
        public UnityEvent OnScreenChange;
        /// <summary>
        /// Raised by Hide before the state flags change. HideCompletely called directly from
        /// OnScrollUpdate does not raise it.
        /// </summary>
        public UnityEvent OnDrawerClose;

        private RectTransform rectTransform;
        /// <summary>
        /// True from OnBeginDrag to OnEndDrag. SwipeGestureExecuted uses it to leave
        /// pointer-over-UI gestures to the drag handlers.
        /// </summary>
        private bool isSelected;
        private bool isVerticle;
        private bool isInverted;
        /// <summary>
        /// Armed by OnGestureStart when a gesture begins near the panel edge, and consumed by
        /// OnGestureEnd.
        /// </summary>
        private bool isSwipeStarted;
        /// <summary>
        /// Recomputed on every OnDrag so changes to the screen size or to fullScreenOverride are
        /// picked up.
        /// </summary>
        private Vector2 maxScreenSize;
        /// <summary>
        /// sizeDelta at Start. It keeps the cross-axis size fixed and is the travel distance
        /// between the open and closed positions.
        /// </summary>
        private Vector2 originalSize;
        private Vector2 _defaultAnchorPosition;

        private SwipeGestureRecognizer swipe;
        private Canvas canvas;
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Set by the full-screen paths and cleared by Hide.
        /// </summary>
        private bool _isFullScreen;
        /// <summary>
        /// Set only by Hide and cleared by Show. ToggleUp reads it.
        /// </summary>
        private bool _isHidden;

        private void OnEnable()
        {
            // A new recognizer is built on each enable and discarded on disable.
            if (fingerGestures)
            {
                swipe = new SwipeGestureRecognizer();
                swipe.Direction = swipeDirection;
                swipe.StateUpdated += SwipeGestureExecuted;
                // Tracks exactly one touch, and a zero direction threshold lets the end direction
                // be reported without extra filtering.
                swipe.DirectionThreshold = 0;
                swipe.MinimumNumberOfTouchesToTrack = swipe.MaximumNumberOfTouchesToTrack = 1;
                swipe.PlatformSpecificView = null;
                swipe.ThresholdSeconds = 1.5f;
                // From here FingersScript calls SwipeGestureExecuted on each state update.
                FingersScript.Instance.AddGesture(swipe);
            }

            if (cornerGestures)
            {
                CornerGesturesManager.OnGestureStarted += OnGestureStart;
                CornerGesturesManager.OnGestureCompleted += OnGestureEnd;
            }
        }

        private void OnDisable()
        {
            if (fingerGestures)
            {
                // Unregisters the recognizer so a disabled drawer gets no more callbacks.
                FingersScript.Instance.RemoveGesture(swipe);
                swipe = null;
            }

            if (cornerGestures)
            {
                // Unsubscribing from the static events stops a disabled drawer from reacting and
                // keeps the manager from holding this instance.
                CornerGesturesManager.OnGestureStarted -= OnGestureStart;
                CornerGesturesManager.OnGestureCompleted -= OnGestureEnd;
            }
        }

        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            canvas = GetComponentInParent<Canvas>();
            canvasGroup = GetComponent<CanvasGroup>();

            // Both flags come from swipeDirection once; every later method reads them instead of
            // rechecking the enum.
            isVerticle = swipeDirection is SwipeGestureRecognizerDirection.Up or SwipeGestureRecognizerDirection.Down;
            isInverted = swipeDirection is SwipeGestureRecognizerDirection.Down or SwipeGestureRecognizerDirection.Left;

            originalSize = rectTransform.sizeDelta;
            // Captured before SetPivotPoint, which shifts anchoredPosition to make up for the
            // pivot change. This value therefore describes the pre-pivot anchored position that
            // GetOpenPosition and GetClosePosition build on.
            _defaultAnchorPosition = rectTransform.anchoredPosition;

            // The pivot goes to the edge the drawer grows from: Up gives y=0, Down gives y=1, Left
            // gives x=1, Right gives x=0. Resizing then extends away from that edge while the edge
            // stays put.
            SetPivotPoint(swipeDirection);
            // The scroll listener drives the scrollingEffect behaviour in OnScrollUpdate.
            mainScrollRect?.onValueChanged.AddListener(OnScrollUpdate);
            if (hideOnStart)
            {
                Hide();
            }
        }

        /// <summary>
        /// From hidden it opens to the mid point; in any other state it goes to full screen.
        /// </summary>
        public void ToggleUp()
        {
            if (_isHidden)
            {
                Show(false);
                return;
            }

            Show(true);
        }

        /// <summary>
        /// From full screen it steps down to the mid point; otherwise it hides.
        /// </summary>
        public void ToggleDown()
        {
            if (_isFullScreen)
            {
                Show(false);
                return;
            }

            Hide();
        }

        private Vector2 GetPivotPoint()
        {
            return rectTransform.pivot;
        }

        /// <summary>
        /// Reused buffer for GetWorldCorners so no array is allocated per call; element 0 is the
        /// bottom-left corner.
        /// </summary>
        private readonly Vector3[] s_Corners = new Vector3[4];

        private void SetPivotPoint(Vector2 newPivot)
        {
            // Applies x and then y, each through SetPivotSmart so the rect does not jump.
            SetPivotSmart(newPivot.x, 0);
            SetPivotSmart(newPivot.y, 1);
        }

        private void SetPivotPoint(SwipeGestureRecognizerDirection direction)
        {
            // A direction value not handled below leaves the pivot centred.
            var newPoint = Vector2.one * .5f;
            switch (direction)
            {
                case SwipeGestureRecognizerDirection.Up:
                    newPoint = new Vector2(rectTransform. pivot.x, 0);
                    break;
                case SwipeGestureRecognizerDirection.Down:
                    newPoint = new Vector2(rectTransform. pivot.x, 1);
                    break;
                case SwipeGestureRecognizerDirection.Left:
                    newPoint = new Vector2(1, rectTransform. pivot.y);
                    break;
                case SwipeGestureRecognizerDirection.Right:
                    newPoint = new Vector2(0, rectTransform. pivot.y);
                    break;
            }

            SetPivotSmart(newPoint.x, 0);
            SetPivotSmart(newPoint.y, 1);
        }

        /// <summary>
        /// Changing only the pivot would move the rect on screen. This method measures the
        /// bottom-left corner in parent space before and after the change and subtracts the
        /// difference from anchoredPosition. Example: a 200-high rect whose pivot y goes from 0.5
        /// to 0 has its corner rise by 100, so anchoredPosition.y drops by 100 and the rect stays
        /// where it was.
        /// </summary>
        private void SetPivotSmart(float value, int axis)
        {
            var prePivotPos = GetRectReferenceCorner();
            var pivot = rectTransform.pivot;
            pivot[axis] = value;
            rectTransform.pivot = pivot;
            var postPivotPos = GetRectReferenceCorner();
            var deltaPivotPos = postPivotPos - prePivotPos;
            rectTransform.anchoredPosition -= (Vector2) deltaPivotPos;
            // The z part of the corner shift is taken off the world position, because
            // anchoredPosition carries only x and y.
            var posOffset = rectTransform. transform.position;
            posOffset.z -= deltaPivotPos.z;
            rectTransform. transform.position = posOffset;
        }

        /// <summary>
        /// Returns the bottom-left corner in the parent's local space, or in world space if there
        /// is no parent.
        /// </summary>
        private Vector3 GetRectReferenceCorner()
        {
            rectTransform.GetWorldCorners(s_Corners);
            if (rectTransform. parent)
            {
                return rectTransform. parent.InverseTransformPoint(s_Corners[0]);
            }

            return s_Corners[0];
        }

        /// <summary>
        /// Compares the gesture with the transform position, which is the pivot on the growing
        /// edge. The gesture must start within 50 units of it along the drawer axis and within 300
        /// across it. Example: a vertical drawer with its pivot at (540, 0) and a touch at (700,
        /// 30) gives dy=30 and dx=160, which arms the swipe.
        /// </summary>
        private void OnGestureStart(Vector2 gesturePosition)
        {
            var dx = Mathf.Abs(rectTransform. transform.position.x - gesturePosition.x);
            var dy = Mathf.Abs(rectTransform. transform.position.y - gesturePosition.y);

            if (swipeDirection is SwipeGestureRecognizerDirection.Up or SwipeGestureRecognizerDirection.Down)
            {
                if (dy <= 50 && dx <= 300)
                {
                    isSwipeStarted = true;
                }
            }
            else
            {
                if (dx <= 50 && dy <= 300)
                {
                    isSwipeStarted = true;
                }
            }
        }

        /// <summary>
        /// Opens only when the gesture was armed and ends in the configured direction;
        /// isSwipeStarted is cleared at the end of every gesture.
        /// </summary>
        private void OnGestureEnd(Vector2 gesturePosition, SwipeGestureRecognizerDirection direction)
        {
            var wasStarted = isSwipeStarted;
            isSwipeStarted = false;
            if (wasStarted && direction == swipeDirection)
            {
                // TillPointAndFullScreen drawers open only to MidPointFill from a gesture; other
                // function types go straight to full screen.
                if (drawerFunctionType == DrawerFunctionType.TillPointAndFullScreen)
                {
                    SetPercentageScreen(MidPointFill);
                    return;
                }

                SetFullScreen();
            }
        }


        /// <summary>
        /// The open position is the anchored position saved in Start.
        /// </summary>
        private Vector2 GetOpenPosition()
        {
            return new Vector2(_defaultAnchorPosition.x, _defaultAnchorPosition.y);
        }

        /// <summary>
        /// Offsets the open position by the original size along the axis, away from the open side.
        /// Example: an Up drawer at y=0 and 600 high closes at y=-600; a Down drawer closes at
        /// y=+600.
        /// </summary>
        private Vector2 GetClosePosition()
        {
            if (isVerticle)
            {
                float pos = 0;
                if (swipeDirection is SwipeGestureRecognizerDirection.Up)
                {
                    pos = _defaultAnchorPosition.y - originalSize.y;
                }
                else
                {
                    pos = _defaultAnchorPosition.y + originalSize.y;
                }

                return new Vector2(_defaultAnchorPosition.x, pos);
            }
            else
            {
                float pos = 0;
                if (swipeDirection is SwipeGestureRecognizerDirection.Right)
                {
                    pos = _defaultAnchorPosition.x - originalSize.x;
                }
                else
                {
                    pos = _defaultAnchorPosition.x + originalSize.x;
                }

                return new Vector2(pos, _defaultAnchorPosition.y);
            }
        }

        /// <summary>
        /// Converts screen pixels to canvas units and truncates the result to an int. Example: 1080
        /// / 1.5 = 720.
        /// </summary>
        private int GetActualWidth()
        {
            return (int) (Screen.width / canvas.scaleFactor);
        }

        private int GetActualHeight()
        {
            return (int) (Screen.height / canvas.scaleFactor);
        }

        /// <summary>
        /// Percentage of the canvas height, rounded. Example: 1920 / 2 = 960 canvas units, and 40%
        /// of that is 384.
        /// </summary>
        private int GetCanvasHeight(float percentageScreenArea)
        {
            return Mathf.RoundToInt(GetActualHeight() / 100f * percentageScreenArea);
        }

        private int GetCanvasWidth(float percentageScreenArea)
        {
            return Mathf.RoundToInt(GetActualWidth() / 100f * percentageScreenArea);
        }

        public void SwipeGestureExecuted(GestureRecognizer gesture)
        {
            // While this drawer is being dragged and the pointer is over UI, the finger gesture is
            // ignored and the drag handlers take over.
            if (EventSystem.current.IsPointerOverGameObject() && isSelected)
            {
                return;
            }

            // Callbacks can arrive before Start has cached the RectTransform.
            if (rectTransform == null)
            {
                return;
            }

            // Possible arms the swipe and Ended judges it; other states are ignored. The cast
            // holds because the gesture is the SwipeGestureRecognizer registered in OnEnable.
            if (gesture.State == GestureRecognizerState.Possible)
            {
                OnGestureStart(new Vector2(gesture.FocusX, gesture.FocusY));
            }
            else if (gesture.State == GestureRecognizerState.Ended)
            {
                OnGestureEnd(new Vector2(gesture.FocusX, gesture.FocusY),
                    (gesture as SwipeGestureRecognizer).EndDirection);
            }
        }


        /// <summary>
        /// Acts only when the inner scroll sits near its top (normalized y of 0.98 or more) and the
        /// content is flung downward.
        /// </summary>
        public void OnScrollUpdate(Vector2 changeVector)
        {
            if (scrollingEffect)
            {
                if (changeVector.y >= .98f)
                {
                    // A velocity of -4000 or faster closes the drawer completely without touching
                    // _isHidden or raising OnDrawerClose. A velocity between -2500 and -4000 drops
                    // it to the mid point.
                    if (mainScrollRect.velocity.y <= -4000f)
                    {
                        HideCompletely();
                        return;
                    }

                    if (mainScrollRect.velocity.y <= -2500)
                    {
                        SetPercentageScreen();
                    }
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            isSelected = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!_isDragEffectEnabled)
            {
                return;
            }

            // eventData.delta is in screen pixels; dividing by scaleFactor gives canvas units.
            Vector2 delta = eventData.delta / canvas.scaleFactor;

            if (drawerType == DrawerType.Fixed)
            {
                // Down and Left drawers grow the opposite way, so the delta is negated and
                // dragging away from the pivot still enlarges the drawer.
                delta = isInverted ? -delta : delta;
                Vector2 resize = rectTransform.sizeDelta + delta;
                maxScreenSize = new Vector2(
                    fullScreenOverride >= 1 ? GetCanvasWidth(fullScreenOverride) : GetActualWidth(),
                    fullScreenOverride >= 1 ? GetCanvasHeight(fullScreenOverride) : GetActualHeight());
                if (isVerticle)
                {
                    // Clamps the size along the axis between 0 and the maximum and resets the
                    // cross axis to the original size. Example: with a maximum of 960, a size of
                    // 900 and a delta of +100, the 1000 is clamped to 960.
                    resize = new Vector2(originalSize.x, Mathf.Clamp(resize.y, 0, maxScreenSize.y));
                }
                else
                {
                    resize = new Vector2(Mathf.Clamp(resize.x, 0, maxScreenSize.x), originalSize.y);
                }

                rectTransform.sizeDelta = resize;
            }
            else if (drawerType == DrawerType.SlideBased)
            {
                // The position is not clamped while dragging; OnEndDrag snaps it to a state.
                if (isVerticle)
                {
                    // Slide drawers move their anchored position by the canvas-unit delta, so the
                    // panel follows the pointer at any canvas scale.
                    var posY = rectTransform.anchoredPosition.y + delta.y;
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, posY);
                }
                else
                {
                    var posX = rectTransform.anchoredPosition.x + delta.x;
                    rectTransform.anchoredPosition = new Vector2(posX, rectTransform.anchoredPosition.y);
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            isSelected = false;
            if (!_isDragEffectEnabled)
            {
                return;
            }

            // The last frame's delta stands in for release speed.
            var isFast = isFastSwiped(eventData.delta);
            var direction = FastSwipeDirection(eventData.delta);
            float totalLength = 0;
            if (drawerType == DrawerType.Fixed)
            {
                if (isVerticle)
                {
                    // Drawer size as a percentage of the whole canvas along the axis.
                    totalLength = rectTransform.sizeDelta.y / GetActualHeight() * 100;
                }
                else
                {
                    totalLength = rectTransform.sizeDelta.x / GetActualWidth() * 100;
                }

                // A fast swipe decides by direction alone. Otherwise 50% or more opens fully,
                // below 5% hides, below 15% shows the header, and anything else goes to the mid
                // point. Example: 300 of 960 is 31.25%, so the drawer goes to the mid point.
                if (drawerFunctionType == DrawerFunctionType.TillPointAndFullScreen)
                {
                    if (isFast)
                    {
                        // FastSwipeDirection returns only Up (toward opening) or Down (toward
                        // closing), so one of these two branches always runs.
                        if (direction == SwipeGestureRecognizerDirection.Up)
                        {
                            SetFullScreen();
                        }
                        else if (direction == SwipeGestureRecognizerDirection.Down)
                        {
                            Hide();
                        }

                        return;
                    }

                    if (totalLength >= 50)
                    {
                        SetFullScreen();
                        return;
                    }

                    if (totalLength < 5)
                    {
                        Hide();
                        return;
                    }

                    if (totalLength < 15)
                    {
                        ShowHeaderAreaOnly();
                        return;
                    }

                    SetPercentageScreen();
                }
                else if (drawerFunctionType == DrawerFunctionType.OpenClose)
                {
                    if (totalLength >= 50)
                    {
                        SetFullScreen();
                    }
                    else
                    {
                        Hide();
                    }
                }
            }
            else if (drawerType == DrawerType.SlideBased)
            {
                var minVector = GetClosePosition();
                var maxVector = GetOpenPosition();

                if (isVerticle)
                {
                    // InverseLerp from open to closed makes 0 fully open and 100 fully closed, and
                    // positions beyond either end clamp to those values. The thresholds below are
                    // mirrored compared with Fixed.
                    totalLength =
                        Mathf.InverseLerp(maxVector.y, minVector.y, rectTransform.anchoredPosition.y) * 100;
                }
                else
                {
                    totalLength =
                        Mathf.InverseLerp(maxVector.x, minVector.x, rectTransform.anchoredPosition.x) * 100;
                }

                Debug.Log(maxVector);
                Debug.Log(minVector);
                Debug.Log(totalLength);

                if (drawerFunctionType == DrawerFunctionType.TillPointAndFullScreen)
                {
                    if (isFast)
                    {
                        if (direction == SwipeGestureRecognizerDirection.Up)
                        {
                            SetFullScreen();
                        }
                        else if (direction == SwipeGestureRecognizerDirection.Down)
                        {
                            Hide();
                        }

                        return;
                    }

                    // Example: an Up drawer open at y=0 and closed at -600, released at -300,
                    // measures 50. That fails every test below and goes to the mid point.
                    if (totalLength < 50)
                    {
                        SetFullScreen();
                        return;
                    }

                    if (totalLength >= 90)
                    {
                        Hide();
                        return;
                    }

                    if (totalLength >= 80)
                    {
                        ShowHeaderAreaOnly();
                        return;
                    }

                    SetPercentageScreen();
                }
                else if (drawerFunctionType == DrawerFunctionType.OpenClose)
                {
                    if (totalLength < 50)
                    {
                        SetFullScreen();
                    }
                    else
                    {
                        Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Compares the absolute last-frame delta along the drawer axis with SwipeThreshold, in
        /// unscaled pixels. Example: a vertical release that moved 95 pixels counts as fast.
        /// </summary>
        private bool isFastSwiped(Vector2 delta)
        {
            delta = new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
            if (swipeDirection is SwipeGestureRecognizerDirection.Up or SwipeGestureRecognizerDirection.Down)
            {
                return delta.y >= SwipeThreshold;
            }
            else
            {
                return delta.x >= SwipeThreshold;
            }
        }

        /// <summary>
        /// Maps the movement into opening terms: Up means toward opening for this drawer and Down
        /// means toward closing. For example, a Down drawer moving with negative y is opening and
        /// returns Up.
        /// </summary>
        private SwipeGestureRecognizerDirection FastSwipeDirection(Vector2 delta)
        {
            if (swipeDirection == SwipeGestureRecognizerDirection.Up)
            {
                return delta.y < 0
                    ? SwipeGestureRecognizerDirection.Down
                    : SwipeGestureRecognizerDirection.Up;
            }

            if (swipeDirection == SwipeGestureRecognizerDirection.Down)
            {
                return delta.y < 0
                    ? SwipeGestureRecognizerDirection.Up
                    : SwipeGestureRecognizerDirection.Down;
            }

            if (swipeDirection == SwipeGestureRecognizerDirection.Left)
            {
                return delta.x < 0
                    ? SwipeGestureRecognizerDirection.Up
                    : SwipeGestureRecognizerDirection.Down;
            }

            return delta.x < 0
                ? SwipeGestureRecognizerDirection.Down
                : SwipeGestureRecognizerDirection.Up;
        }


        /// <summary>
        /// Clears _isHidden, then opens fully or to the mid point.
        /// </summary>
        public void Show(bool isFullScreen = true)
        {
            _isHidden = false;
            if (isFullScreen)
            {
                SetFullScreen();
            }
            else
            {
                SetPercentageScreen();
            }
        }

        /// <summary>
        /// Collapses to the header when showHeaderAtEnd is set and forceCloseHeader is not;
        /// otherwise it closes fully.
        /// </summary>
        public void Hide()
        {
            OnDrawerClose?.Invoke();
            _isFullScreen = false;
            _isHidden = true;
            if (showHeaderAtEnd && !forceCloseHeader)
            {
                ShowHeaderAreaOnly();
            }
            else
            {
                HideCompletely();
            }
        }

        /// <summary>
        /// A Fixed drawer is resized to the percentage of the canvas; a SlideBased one is moved so
        /// that the percentage of the panel shows.
        /// hideButton and expandButton are only touched when assigned.
        /// </summary>
        private void SetPercentageScreen(float percentage = MidPointFill, bool showHideButton = true)
        {
            _isFullScreen = percentage < 0.8f;
            if (hideButton != null)
            {
                // Both buttons get the same visibility here; SetFullScreen afterwards hides
                // expandButton again.
                hideButton.SetActive(showHideButton);
            }

            if (expandButton != null)
            {
                expandButton.SetActive(showHideButton);
            }
            if (drawerType == DrawerType.SlideBased)
            {
                // Example: an Up drawer with open y=0 and close y=-600 at 40% tweens to y=-360.
                rectTransform.DOAnchorPos(Vector2.Lerp(GetClosePosition(), GetOpenPosition(), percentage / 100f), animationDuration)
                    .OnComplete(() => { OnScreenChange?.Invoke(); });
            }
            else if (isVerticle)
            {
                // Sets the size along the axis to the percentage of the canvas and keeps the
                // cross-axis size.
                rectTransform.DOSizeDelta(new Vector2(originalSize.x, GetCanvasHeight(percentage)), animationDuration)
                    .OnComplete(() => { OnScreenChange?.Invoke(); });
            }
            else
            {
                rectTransform.DOSizeDelta(new Vector2(GetCanvasWidth(percentage), originalSize.y), animationDuration)
                    .OnComplete(() => { OnScreenChange?.Invoke(); });
            }
        }

        private void SetFullScreen()
        {
            if (hideButton)
            {
                hideButton.SetActive(true);
            }

            if (expandButton)
            {
                expandButton.SetActive(false);
            }

            OnDrawerOpenFullScreen?.Invoke();
            if (drawerType == DrawerType.Fixed)
            {
                // Hands the work to SetPercentageScreen, then sets _isFullScreen again and hides
                // expandButton, because that call had just shown it.
                if (fullScreenOverride >= 1)
                {
                    SetPercentageScreen(fullScreenOverride);
                    _isFullScreen = true;
                    if (expandButton)
                    {
                        expandButton.SetActive(false);
                    }

                    return;
                }
                else if (fullScreenExcludeElement != null)
                {
                    // Full screen becomes the part of the canvas left after the element's extent.
                    // Example: a 960-high canvas and a 120-high element at anchored y=0 give 100 -
                    // 12.5 = 87.5. Storing this in fullScreenOverride makes later calls take the
                    // branch above and limits OnDrag to it.
                    if (isVerticle)
                    {
                        fullScreenOverride = 100 -
                                             (fullScreenExcludeElement.sizeDelta.y -
                                              fullScreenExcludeElement.anchoredPosition.y) /
                                             GetActualHeight() * 100;
                    }
                    else
                    {
                        fullScreenOverride = 100 -
                                             (fullScreenExcludeElement.sizeDelta.x -
                                              fullScreenExcludeElement.anchoredPosition.x) /
                                             GetActualWidth() * 100;
                    }

                    SetPercentageScreen(fullScreenOverride);
                    if (expandButton)
                    {
                        expandButton.SetActive(false);
                    }

                    _isFullScreen = true;
                    return;
                }


                // With no override the drawer fills the whole canvas along the axis. This tween
                // raises no OnScreenChange.
                if (isVerticle)
                {
                    rectTransform.DOSizeDelta(new Vector2(originalSize.x, GetActualHeight()), animationDuration);
                }
                else
                {
                    rectTransform.DOSizeDelta(new Vector2(GetActualWidth(), originalSize.y), animationDuration);
                }
            }
            else if (drawerType == DrawerType.SlideBased)
            {
                // Slides back to the start position on the moving axis only.
                if (isVerticle)
                {
                    rectTransform.DOAnchorPosY(GetOpenPosition().y, animationDuration);
                }
                else
                {
                    rectTransform.DOAnchorPosX(GetOpenPosition().x, animationDuration);
                }
            }

            _isFullScreen = true;
        }

        /// <summary>
        /// Fixed drawers shrink to the header's size along the axis. SlideBased drawers stop at the
        /// closed position shifted back by the header size so the header stays visible. Example: an
        /// Up drawer closing at -600 with a 100-high header stops at -500.
        /// </summary>
        private void ShowHeaderAreaOnly()
        {
            if (hideButton != null)
            {
                hideButton.SetActive(false);
            }

            if (expandButton != null)
            {
                expandButton.SetActive(true);
            }

            if (drawerType == DrawerType.Fixed)
            {
                if (isVerticle)
                {
                    rectTransform.DOSizeDelta(new Vector2(originalSize.x, header.sizeDelta.y), animationDuration);
                }
                else
                {
                    rectTransform.DOSizeDelta(new Vector2(header.sizeDelta.x, originalSize.y), animationDuration);
                }
            }
            else if (drawerType == DrawerType.SlideBased)
            {
                var posOffset = (isInverted ? -header.sizeDelta : header.sizeDelta);
                if (isVerticle)
                {
                    // Slide tweens here use a fixed 0.2 seconds instead of animationDuration.
                    rectTransform.DOAnchorPosY(posOffset.y + GetClosePosition().y, .2f);
                }
                else
                {
                    rectTransform.DOAnchorPosX(posOffset.x + GetClosePosition().x, .2f);
                }
            }
        }

        /// <summary>
        /// Only moves the panel and switches the buttons. _isHidden and OnDrawerClose are handled
        /// by Hide, not here.
        /// </summary>
        private void HideCompletely()
        {
            if (hideButton != null)
            {
                hideButton.SetActive(false);
            }

            if (expandButton != null)
            {
                expandButton.SetActive(true);
            }

            if (drawerType == DrawerType.Fixed)
            {
                if (isVerticle)
                {
                    // Fixed drawers collapse to zero along the axis; SlideBased ones move to
                    // GetClosePosition.
                    rectTransform.DOSizeDelta(new Vector2(originalSize.x, 0), animationDuration);
                }
                else
                {
                    rectTransform.DOSizeDelta(new Vector2(0, originalSize.y), animationDuration);
                }
            }
            else if (drawerType == DrawerType.SlideBased)
            {
                if (isVerticle)
                {
                    rectTransform.DOAnchorPosY(GetClosePosition().y, .2f);
                }
                else
                {
                    rectTransform.DOAnchorPosX(GetClosePosition().x, .2f);
                }
            }
        }
    }
}
