/*
 * Turns horizontal drags on rows of a LoopListView2 into swipe events and passes mostly vertical
 * drags on to the list's ScrollRect. DragEventHelperInit must be called for each row's
 * DragEventHelperScript to route that row's pointer callbacks here. A horizontal drag shows a
 * direction icon and moves the row along x with the pointer. On release it raises OnLeftSwipe or
 * OnRightSwipe if the row moved far enough, then puts the row back. startPos, isLeftSwipe and
 * mDragOffset hold the state of one drag at a time.
 */
using SuperScrollView;
using System;
using UI.Scroll;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SuperScrollView
{
    [RequireComponent(typeof(LoopListView2))]
    public class NotificationSwipeController : MonoBehaviour
    {
        public event Action<GameObject> OnLeftSwipe;
        public event Action<GameObject> OnRightSwipe;
        public event Action<GameObject> OnClick; 
        
        /// <summary>
        /// Fraction of the row's width it must travel to count as a swipe; with 0.5 and a 400-unit
        /// row, the row must move 200 units.
        /// </summary>
        [SerializeField, Range(0, 1)] private float swipeThreshold = 0.5f;

        private LoopListView2 loopListView;

        private Vector2 mDragOffset;
        private bool isLeftSwipe;
        private Vector3 startPos;

        void Start()
        {
            loopListView = GetComponent<LoopListView2>();
        }

        public void DragEventHelperInit(DragEventHelperScript dragEventHelper)
        {
            // The row passes itself as Param, so every handler below receives the row as its param
            // argument.
            dragEventHelper.Param = dragEventHelper.gameObject;
            dragEventHelper.mOnBeginDragHandler = OnBeginDragItem;
            dragEventHelper.mOnDragHandler = OnDragItem;
            dragEventHelper.mOnEndDragHandler = OnEndDragItem;
            dragEventHelper.mOnClickHandler = OnClickItem;
        }
        
        void OnClickItem(PointerEventData eventdata, object param)
        {
            var item = param as GameObject;
            if (item == null)
            {
                return;
            }
            
            var dragScript = item.GetComponent<DragEventHelperScript>();
            // A visible icon means a swipe drag is in progress on this row, so the click is
            // ignored.
            if (dragScript.leftIcon.activeSelf || dragScript.rightIcon.activeSelf)
            {
                return;
            }
            
            // A row more than 10 units from x = 0 is treated as mid-swipe, not clicked.
            if (Mathf.Abs(item.GetComponent<RectTransform>().localPosition.x) > 10)
            {
                return;
            }
            
            OnClick?.Invoke(item);
        }

        void OnBeginDragItem(PointerEventData eventData, object param)
        {
            // The angle is measured from straight up, so below 45 or above 135 degrees means the
            // drag is closer to vertical. A delta of (2, 10) gives about 11 degrees and goes to
            // the scroll view; (10, 2) gives about 79 degrees and becomes a swipe.
            var angle = Vector2.Angle(eventData.delta, Vector2.up);
            if (angle < 45 || angle > 135)
            {
                // Reassigning pointerDrag makes the EventSystem send the rest of this gesture's
                // drag events to the ScrollRect, so OnDragItem and OnEndDragItem are not called
                // for this row.
                eventData.pointerDrag = loopListView.ScrollRect.gameObject;
                loopListView.ScrollRect.OnBeginDrag(eventData);
                return;
            }

            var item = param as GameObject;
            if (item == null)
            {
                return;
            }

            startPos = item.transform.localPosition;
            loopListView.ScrollRect.StopMovement();
            // The direction is fixed by the first drag delta; reversing mid-drag does not change
            // which swipe event can fire.
            isLeftSwipe = eventData.delta.x < 0;
            SwitchIcon(item, true, isLeftSwipe);
            Vector2 v;
            // Stores where inside the row the pointer grabbed it, so SetDraggedPosition can keep
            // that point under the finger instead of jumping the row's pivot to it.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    item.GetComponent<RectTransform>(),
                    eventData.position,
                    eventData.pressEventCamera,
                    out v))
            {
                mDragOffset = v;
            }
        }

        void OnDragItem(PointerEventData eventData, object param)
        {
            var draggingItem = param as GameObject;
            SetDraggedPosition(eventData, draggingItem);
        }

        void OnEndDragItem(PointerEventData eventData, object param)
        {
            var item = param as GameObject;
            if (item == null)
            {
                return;
            }

            var rt = item.GetComponent<RectTransform>();
            var itemWidth = rt.rect.width;

            // Trace with width 400 and threshold 0.5: a left swipe needs localPosition.x at or
            // below -200, a right swipe at or above 200. A drag that ends short of that raises no
            // event.
            if (isLeftSwipe && -rt.localPosition.x >= itemWidth * swipeThreshold)
            {
                Debug.Log("Swiped Left!");
                OnLeftSwipe?.Invoke(item);
            }
            else if (!isLeftSwipe && rt.localPosition.x >= itemWidth * swipeThreshold)
            {
                Debug.Log("Swiped Right!");
                OnRightSwipe?.Invoke(item);
            }

            // Reset the item position
            SwitchIcon(item, false);
            // The row always returns to where the drag began, whether or not a swipe event fired.
            rt.localPosition = startPos;
        }

        /// <summary>
        /// Converts the pointer into viewport space and subtracts the grab offset; only x is
        /// changed, so the row cannot move vertically.
        /// </summary>
        private void SetDraggedPosition(PointerEventData eventData, GameObject draggingItem)
        {
            var rt = draggingItem.GetComponent<RectTransform>();
            Vector2 localPoint;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    loopListView.ViewPortTrans,
                    eventData.position,
                    eventData.pressEventCamera,
                    out localPoint))
            {
                var pos = rt.anchoredPosition;
                pos.x = localPoint.x - mDragOffset.x;
                rt.anchoredPosition = pos;
            }
        }

        /// <summary>
        /// The icon on the side opposite the motion is shown: rightIcon for a left swipe, leftIcon
        /// for a right swipe. Passing enabled = false hides both.
        /// </summary>
        private void SwitchIcon(GameObject item, bool enabled, bool isLeft = true)
        {
            var script = item.GetComponent<DragEventHelperScript>();
            script.leftIcon.gameObject.SetActive(enabled && !isLeft);
            script.rightIcon.gameObject.SetActive(enabled && isLeft);
        }
    }
}
