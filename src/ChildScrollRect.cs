/*
 * Lets a nested ScrollRect share pointer input with an enclosing ScrollRect. Every drag and scroll
 * event goes first to the inner _scrollRect. When a _parentScroll is set, the part of the movement
 * the inner view cannot use is passed on to the parent: the inner view does not scroll on that
 * axis, is already at an end, or its content fits the viewport. m_bDraggingParent ties OnDrag and
 * OnEndDrag together, so OnDrag begins the parent's drag once when forwarded movement starts and
 * ends it when that movement stops or the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChildScrollRect : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IInitializePotentialDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    [SerializeField]
    private ScrollRect _parentScroll;
    [SerializeField]
    private ScrollRect _scrollRect;

    /// <summary>
    /// True from the moment OnDrag begins the parent's drag until OnDrag or OnEndDrag ends it; this
    /// guards against sending those calls more than once.
    /// </summary>
    private bool m_bDraggingParent;

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        _scrollRect.OnInitializePotentialDrag(eventData);
        if (_parentScroll != null)
            _parentScroll.OnInitializePotentialDrag(eventData);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _scrollRect.OnBeginDrag(eventData);
        if (_parentScroll != null)
            _parentScroll.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        _scrollRect.OnDrag(eventData);

        if (_parentScroll != null)
        {
            Vector2 delta = Vector2.zero;
            // Keep the x movement for the parent only in two cases: the horizontal scrollbar is
            // within 0.01 of an end and the pointer moves the way that would scroll past it, or
            // the content is no wider than the viewport. For example, value 0.995 with delta.x -12
            // passes -12, while value 0.5 passes 0.
            if (_scrollRect.horizontal)
            {
                var isScrollThrough = _scrollRect.horizontalScrollbar.value > 0.99f && eventData.delta.x < 0f ||
                                      _scrollRect.horizontalScrollbar.value < 0.01f && eventData.delta.x > 0f ||
                                      _scrollRect.content.rect.width <= _scrollRect.viewport.rect.width;
                
                delta.x = isScrollThrough ? eventData.delta.x : 0;
            }
            else
                delta.x = eventData.delta.x;

            // Same rule on y; an axis the inner view does not scroll on passes its full movement
            // to the parent.
            if (_scrollRect.vertical)
            {
                var isScrollThrough = _scrollRect.verticalScrollbar.value > 0.99f && eventData.delta.y < 0f ||
                                      _scrollRect.verticalScrollbar.value < 0.01f && eventData.delta.y > 0f ||
                                      _scrollRect.content.rect.height <= _scrollRect.viewport.rect.height;
                
                delta.y = isScrollThrough ? eventData.delta.y : 0;
            }
            else
                delta.y = eventData.delta.y;


            // The inner view already used the unfiltered delta above, so the filtered value only
            // feeds the parent's calls below.
            eventData.delta = delta;

            if (delta != Vector2.zero)
            {
                // Begin the parent's drag the first time movement is forwarded, so it is started
                // once per stretch of forwarded movement.
                if (!m_bDraggingParent)
                {
                    _parentScroll.OnInitializePotentialDrag(eventData);
                    _parentScroll.OnBeginDrag(eventData);
                    m_bDraggingParent = true;
                }

                _parentScroll.OnDrag(eventData);
                return;
            }

            // Nothing was forwarded this time, so end a running parent drag; the next forwarded
            // movement begins a new one.
            if (m_bDraggingParent)
            {
                _parentScroll.OnEndDrag(eventData);
                m_bDraggingParent = false;
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _scrollRect.OnEndDrag(eventData);
        if (_parentScroll != null)
        {
            if (m_bDraggingParent)
            {
                _parentScroll.OnEndDrag(eventData);
                m_bDraggingParent = false;
            }
        }
    }

    public void OnScroll(PointerEventData data)
    {
        // Without a parent, the wheel event goes to the inner view unchanged.
        if (_parentScroll == null)
        {
            _scrollRect.OnScroll(data);
            return;
        }

        // dragDeltaX holds the wheel's y and dragDeltaY its x; the checks below read them that
        // way.
        var dragDeltaX = data.scrollDelta.y;
        var dragDeltaY = data.scrollDelta.x;

        var horizontalScrollDetla = Vector2.zero;
        var originalScrollDelta = data.scrollDelta;

        // Vertical-only: the inner view keeps the full delta, and the parent gets x plus y only at
        // an end or when the content fits. For example, scrollbar 0.995 with scroll y 1 also
        // passes y to the parent.
        if (_scrollRect.vertical && !_scrollRect.horizontal)
        {
            var isScrollThrough = _scrollRect.verticalScrollbar.value > 0.99f && dragDeltaX > 0f ||
                                  _scrollRect.verticalScrollbar.value < 0.01f && dragDeltaX < 0f ||
                                  _scrollRect.content.rect.height <= _scrollRect.viewport.rect.height;
            horizontalScrollDetla = new Vector2(data.scrollDelta.x, isScrollThrough ? data.scrollDelta.y : 0);
        }
        else if (!_scrollRect.vertical && _scrollRect.horizontal)
        {
            // Horizontal-only: the parent gets y plus x only at an end or when the content fits,
            // and the inner view keeps just x.
            var isScrollThrough = _scrollRect.horizontalScrollbar.value > 0.99f && dragDeltaY > 0f ||
                                  _scrollRect.horizontalScrollbar.value < 0.01f && dragDeltaY < 0f ||
                                  _scrollRect.content.rect.width <= _scrollRect.viewport.rect.width;
            horizontalScrollDetla = new Vector2(isScrollThrough ? data.scrollDelta.x : 0, data.scrollDelta.y);

            originalScrollDelta = new Vector2(data.scrollDelta.x, 0);
        }

        // New event objects carry only the split deltas. When the view scrolls both ways or
        // neither, horizontalScrollDetla stays zero, so the parent gets nothing and the inner view
        // gets the full delta.
        _scrollRect.OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = originalScrollDelta });
        _parentScroll.OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = horizontalScrollDetla });
    }
}
