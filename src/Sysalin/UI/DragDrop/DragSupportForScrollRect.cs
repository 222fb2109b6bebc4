/*
 * Watches the sibling ScrollRect through ScrollRectData to report when scrolling starts and
 * settles, and handles edge auto-scroll during drags. Start binds the ScrollRect, so each value
 * change stamps the time and raises OnStartScrolling once per run. IsStopScrolling then reports
 * when no change has arrived for EndScrollDelay seconds, and EndScrolling clears the run and
 * updates the centering state. Outside scripts call AutoScrollStart as the pointer moves and
 * AutoScrollStop when they finish.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Sysalin.UI.DragDrop
{
    [RequireComponent(typeof(ScrollRect))]
    public class DragSupportForScrollRect : MonoBehaviour, IAutoScroll
    {
        [SerializeField]
        ScrollRectData _scrollRectData;
        [SerializeField, Tooltip("Distance from the ScrollRect borders where auto scroll enabled.")]
        public float AutoScrollArea = 40.0f;
        [SerializeField]
        public float AutoScrollSpeed = 200.0f;

        protected Coroutine AutoScrollCoroutine;
        /// <summary>
        /// -1 for the left or top band, 1 for the right or bottom band, 0 when idle.
        /// </summary>
        protected int AutoScrollDirection;
        protected PointerEventData AutoScrollEventData;
        protected Action<PointerEventData> AutoScrollCallback;

        private enum ScrollCenterState
        {
            None,
            Active,
            Disable
        }

        /// <summary>
        /// None means no centering is pending; EndScrolling moves it to Active and turns Disable
        /// back into None.
        /// </summary>
        private ScrollCenterState ScrollCenter = ScrollCenterState.None;

        public UnityEvent OnStartScrolling = new UnityEvent();
        public UnityEvent OnEndScrolling = new UnityEvent();

        public float EndScrollDelay = 0.3f;

        public bool ScrollInertiaUntilItemCenter
        {
            get { return _scrollInertiaUntilItemCenter; }
            set
            {
                // Turning this on saves the ScrollRect's inertia and switches it off; turning it
                // off restores the saved value. Without a bound ScrollRect, only the flag changes.
                if (_scrollInertiaUntilItemCenter != value)
                {
                    _scrollInertiaUntilItemCenter = value;

                    if (_scrollRectData.ScrollRect == null)
                        return;

                    if (_scrollInertiaUntilItemCenter == true)
                    {
                        _defaultInertiaStatus = _scrollRectData.ScrollRect.inertia;
                        _scrollRectData.ScrollRect.inertia = false;
                    }
                    else
                        _scrollRectData.ScrollRect.inertia = _defaultInertiaStatus;
                }
            }
        }

        bool _defaultInertiaStatus = false;
        bool _scrollInertiaUntilItemCenter = false;
        bool _isScrolling = false;
        protected float LastScrollingTime;

        private void Start()
        {
            // Binding uses the serialized instance, or a new one when none is set.
            if (_scrollRectData == null)
                _scrollRectData = new ScrollRectData();
            SetScrollRect(GetComponent<ScrollRect>());
        }

        public static float DefaultGetTime(bool unscaledTime)
        {
            return unscaledTime ? Time.unscaledTime : Time.time;
        }

        void SetScrollRect(ScrollRect newScrollRect)
        {
            _scrollRectData.SetScrollRect(newScrollRect,
                SelectableCheck,
                SelectableSet,
                OnScrollRectUpdate);
        }

        void SelectableCheck(Vector2 position)
        {

        }
        void SelectableSet(Vector2 position)
        {

        }
        void OnScrollRectUpdate(Vector2 position)
        {
            StartScrolling();
        }

        void StartScrolling()
        {
            // The unscaled time is refreshed on every update, even mid-run, so the end delay
            // counts from the last movement.
            LastScrollingTime = DefaultGetTime(true);
            if (_isScrolling == true)
                return;
            _isScrolling = true;
            OnStartScrolling?.Invoke();
        }
        bool IsStopScrolling()
        {
            if (_isScrolling == false)
                return false;
            // Example: a last update at 10.0 s with a 0.3 s delay reports true from 10.3 s onward;
            // the result is false whenever no run is active.
            return (LastScrollingTime + EndScrollDelay <= DefaultGetTime(true));
        }

        protected virtual void EndScrolling()
        {
            _isScrolling = false;
            OnEndScrolling?.Invoke();

            // Centering activates only when inertia-until-center is on, nothing is already
            // pending, and no auto-scroll coroutine is stored.
            if (ScrollInertiaUntilItemCenter == true
                && ScrollCenter == ScrollCenterState.None && AutoScrollCoroutine == null)
            {
                ScrollCenter = ScrollCenterState.Active;
            }

            // A Disable state lasts for one end of scrolling and then resets to None.
            if (ScrollCenter == ScrollCenterState.Disable)
                ScrollCenter = ScrollCenterState.None;
        }

        //Called from outer scripts to start auto scroll if needed
        public bool AutoScrollStart(PointerEventData eventData, Action<PointerEventData> callback)
        {
            RectTransform scrollRectTransform = _scrollRectData.ScrollRect.transform as RectTransform;
            #region Left / Top side
            Vector2 localPointerPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(scrollRectTransform, eventData.position, eventData.pressEventCamera, out localPointerPosition);

            // Both copies start as the full rect and are cut down to edge bands AutoScrollArea
            // deep.
            Rect firstHalfRect = scrollRectTransform.rect;
            Rect secondHalfRect = scrollRectTransform.rect;

            if (_scrollRectData.IsHorizontal() == true)
            {
                firstHalfRect.width = AutoScrollArea;
                // Example: a width of 300 starting at x -150 with an area of 40 gives a left band
                // from -150 to -110 and a right band from 110 to 150.
                secondHalfRect.position = new Vector2(secondHalfRect.position.x + secondHalfRect.width - AutoScrollArea, secondHalfRect.position.y);
                secondHalfRect.width = AutoScrollArea;
            }
            else
            {
                // Local rect y grows upward, so the first band is the top strip and the second,
                // which keeps the rect's origin, is the bottom strip.
                firstHalfRect.position = new Vector2(firstHalfRect.position.x, firstHalfRect.position.y + firstHalfRect.height - AutoScrollArea);
                firstHalfRect.height = AutoScrollArea;

                secondHalfRect.height = AutoScrollArea;
            }

            int scrollDirection = 0;
            // The first band is tested first, so when the rect is narrower than two bands, the
            // overlap scrolls in the negative direction.
            if (firstHalfRect.Contains(localPointerPosition))
            {
                scrollDirection = -1;
            }
            #endregion Left / Top side
            #region Right / Bottom side
            else if (secondHalfRect.Contains(localPointerPosition))
            {
                scrollDirection = 1;
            }
            #endregion Right / Bottom side

            // Nothing changes while the direction stays the same, so the stored event data and
            // callback remain those from when this direction began.
            if (scrollDirection != AutoScrollDirection)
            {
                AutoScrollStop();

                if (scrollDirection != 0)
                {
                    AutoScrollDirection = scrollDirection;
                    AutoScrollEventData = eventData;
                    AutoScrollCallback = callback;
                    AutoScrollCoroutine = StartCoroutine(AutoScroll());
                }
            }

            // Returns true while any auto-scroll direction is held after this update.
            return AutoScrollDirection != 0;
        }

        public void AutoScrollStop()
        {
            if (AutoScrollCoroutine == null)
                return;

            AutoScrollDirection = 0;
            StopCoroutine(AutoScrollCoroutine);
            AutoScrollCoroutine = null;
            AutoScrollCallback = null;
            AutoScrollEventData = null;
        }

        public IEnumerator AutoScroll()
        {
            // Waits one frame and then ends; the stored coroutine reference stays set until
            // AutoScrollStop clears it.
            yield return null;
        }
    }
}
