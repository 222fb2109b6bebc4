/*
 * Maps a pointer position inside ContentArea to an insertion index among the items it tracks,
 * treating each item as cardSize units long on the layout axis. Subclasses add and remove items
 * through the protected helpers, which ignore duplicates and absent items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sysalin.UI.DragDrop
{
    public abstract class BaseDropContainer<T> : UIBehaviour
    {
        public RectTransform ContentArea;
        [SerializeField] private int cardSize = 240; 
        [Space(10)]
        [SerializeField] protected ContainerType _layoutType;
        [SerializeField] protected NearestType _nearestType;
        [SerializeField] private List<T> ListOfContainedDragItems = new List<T>();

        public bool IsHorizontal() => _layoutType == ContainerType.Horizontal;

        protected int GetNearestIndex(PointerEventData eventData)
        {
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                ContentArea,
                eventData.position,
                eventData.pressEventCamera,
                out localPoint
            );

            // A pointer outside the content rect yields Count, which means insert at the end.
            if(!ContentArea.rect.Contains(localPoint)) { return ListOfContainedDragItems.Count; }
        
            return CalculateNearestIndex(localPoint);
        }
    
    
        private int CalculateNearestIndex(Vector2 point)
        {
            var targetValue = IsHorizontal() ? point.x : point.y;
            var startPoint = 0f;

            var nearestIndex = 0;

            for(var i = 0; i < ListOfContainedDragItems.Count; i++)
            {
                // Slot i spans -(i+1)*cardSize to -i*cardSize with both ends excluded. With
                // cardSize 240, a value of -300 skips slot 0 (-240 to 0) and lands in slot 1.
                // Values on a boundary or above zero match no slot and keep index 0.
                var end = startPoint - i * cardSize;
                var start = end - cardSize;

                if(end <= targetValue || targetValue <= start) { continue; }
            
                nearestIndex = i;
            
                break;
            }
            // After moves the result one past the matched item, and the clamp keeps it between 0
            // and Count, so an empty list gives 0.
            return Mathf.Clamp(_nearestType == NearestType.After ? nearestIndex + 1 : nearestIndex, 0, ListOfContainedDragItems.Count);
        }

        protected void AddToContainer(T dragElement)
        {
            if(ListOfContainedDragItems.Contains(dragElement)) { return; }
        
            ListOfContainedDragItems.Add(dragElement);
        }

        protected void RemoveFromContainer(T dragElement)
        {
            if(ListOfContainedDragItems.Contains(dragElement) == false) { return; }
        
            ListOfContainedDragItems.Remove(dragElement);

        }
    }
}
