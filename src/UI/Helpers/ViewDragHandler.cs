/*
 * Turns the ScrollRect off for the length of a drag on this object, so the view does not scroll
 * along with it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Helpers
{
    public class ViewDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private ScrollRect scrollRect = default!;

        public void OnBeginDrag(PointerEventData eventData)
        {
            scrollRect.enabled = false;
        }

        /// <summary>
        /// Left empty, but Unity only delivers begin and end drag events to handlers that also
        /// implement IDragHandler.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        { }

        public void OnEndDrag(PointerEventData eventData)
        {
            scrollRect.enabled = true;
        }
    }
}
