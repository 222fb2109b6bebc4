/*
 * Forwards drags from an inner ScrollRect to the nearest ScrollRect above it, so a drag across the
 * inner list's axis scrolls the outer list. Init finds both ScrollRects and caches the outer one's
 * axis flags. OnDrag either locks one outer axis or restores the cached flags and forwards, and
 * OnEndDrag restores them. Every handler does nothing while no outer ScrollRect is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace UI.Scroll
{
    public class DragEventForward : MonoBehaviour,IInitializePotentialDragHandler,IBeginDragHandler,IDragHandler,IEndDragHandler
    {
        public ScrollRect parentScrollRect;
        [SerializeField] private ScrollRect scrollRect;
        /// <summary>
        /// When true, Start skips Init, so the outer ScrollRect and cached flags come from
        /// serialized values or a later Init call.
        /// </summary>
        public bool skipInit = false;
        [SerializeField] private bool  isParentHorizontal= false;
        [SerializeField] private bool  isParentVertical= false;
    
        /// <summary>
        /// Replaces the cached vertical flag that OnDrag and OnEndDrag write back to the outer
        /// ScrollRect.
        /// </summary>
        public void SetParentVarticalStatus(bool newParentVerticalStatus)
        {
            isParentVertical = newParentVerticalStatus;
        }
        
        protected virtual void Start()
        {
            if (!skipInit)
            {
                Init();
            }
        }

        public void Init()
        {
         
            scrollRect = GetComponent<ScrollRect>();
            if (parentScrollRect == null)
            {
                // The search starts at the parent because GetComponentInParent also checks this
                // object, which holds the inner ScrollRect.
                parentScrollRect = transform.parent.GetComponentInParent<ScrollRect>();
            }

            if (parentScrollRect != null)
            {
                isParentHorizontal = parentScrollRect.horizontal;
                isParentVertical = parentScrollRect.vertical;
            }
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (parentScrollRect == null)
            {
                return;
            }
            // Passing the press to the parent stops its current movement before any forwarded
            // drag.
            parentScrollRect.OnInitializePotentialDrag(eventData);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (parentScrollRect == null)
            {
                return;
            }
    
            parentScrollRect.OnBeginDrag(eventData);
        }
    
        public void OnDrag(PointerEventData eventData)
        {
            if (parentScrollRect == null)
            {
                return;
            }
            // This is the angle from straight up, 0 to 180 degrees; a delta of (10, 2) gives about
            // 79, which takes the mostly horizontal branch.
            float angle = Vector2.Angle(eventData.delta, Vector2.up);
            if (angle > 45 && angle<135)
            {
                if (scrollRect.horizontal)
                {
                    // The event is not forwarded here, and the outer list's vertical axis stays
                    // off until OnEndDrag restores it.
                    parentScrollRect.vertical = false;
                   
                }
                else
                {
                    parentScrollRect.horizontal =isParentHorizontal;
                    parentScrollRect.vertical =isParentVertical;
                    parentScrollRect.OnDrag(eventData);
                }
                
            }
            else
            {
                if (scrollRect.vertical)
                {
                    parentScrollRect.horizontal = false;
                }
                else
                {
                    parentScrollRect.horizontal =isParentHorizontal;
                    parentScrollRect.vertical =isParentVertical;
                    parentScrollRect.OnDrag(eventData);
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (parentScrollRect != null)
            {
                // Writing back the flags cached by Init undoes any axis lock set during OnDrag.
                parentScrollRect.horizontal = isParentHorizontal;
                parentScrollRect.vertical = isParentVertical;
                parentScrollRect.OnEndDrag(eventData);
            }
        }
       
    }
}
