/*
 * Lets a UI list item be dragged to a new position among its siblings. During a drag, an empty
 * placeholder with the item's layout size holds a slot in the original parent, and the item itself
 * floats under the root canvas. The placeholder's index follows the pointer. On release the item
 * takes that index, and the IntroCardController above it is asked to update its list order.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableSectionItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Transform originalParent;
    private int originalSiblingIndex;
    private GameObject placeholder;
    private Canvas canvas;
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        // A CanvasGroup is needed so raycast blocking can be switched off while dragging, so one
        // is added when none exists.
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        canvas = GetComponentInParent<Canvas>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        originalParent = transform.parent;
        originalSiblingIndex = transform.GetSiblingIndex();
        placeholder = new GameObject("Placeholder");
        placeholder.transform.SetParent(originalParent);
        LayoutElement placeholderLayout = placeholder.AddComponent<LayoutElement>();

        // The placeholder copies the item's LayoutElement sizes when it has one; otherwise it uses
        // the item's current rect size, so the gap matches the item.
        LayoutElement layoutElement = GetComponent<LayoutElement>();
        if (layoutElement != null)
        {
            placeholderLayout.preferredWidth = layoutElement.preferredWidth;
            placeholderLayout.preferredHeight = layoutElement.preferredHeight;
            placeholderLayout.flexibleWidth = layoutElement.flexibleWidth;
            placeholderLayout.flexibleHeight = layoutElement.flexibleHeight;
        }
        else
        {
            placeholderLayout.preferredWidth = rectTransform.rect.width;
            placeholderLayout.preferredHeight = rectTransform.rect.height;
        }

        placeholder.transform.SetSiblingIndex(originalSiblingIndex);

        // Moving under the canvas takes the item out of the parent's layout and draws it above its
        // former siblings.
        transform.SetParent(canvas.transform);

        // Raycasts pass through the dragged item, so it does not block pointer hits on what lies
        // beneath it.
        canvasGroup.blocksRaycasts = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        rectTransform.position += (Vector3)eventData.delta / canvas.scaleFactor;

        // The target is the first sibling that the item sits above; if there is none, the
        // placeholder goes to the end. When the placeholder comes before that sibling, the index
        // drops by one. For example, with the placeholder at 0 and the item above the child at 3,
        // the index becomes 2.
        int newSiblingIndex = originalParent.childCount;
        for (int i = 0; i < originalParent.childCount; i++)
        {
            Transform child = originalParent.GetChild(i);
            if (child == placeholder.transform) continue;

            if (rectTransform.position.y > child.position.y)
            {
                newSiblingIndex = i;
                if (placeholder.transform.GetSiblingIndex() < newSiblingIndex)
                    newSiblingIndex--;
                break;
            }
        }

        placeholder.transform.SetSiblingIndex(newSiblingIndex);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Reparenting happens before the placeholder is destroyed, so its sibling index can still
        // be read here.
        transform.SetParent(originalParent);
        transform.SetSiblingIndex(placeholder.transform.GetSiblingIndex());

        canvasGroup.blocksRaycasts = true;

        Destroy(placeholder);

        GetComponentInParent<IntroCardController>().UpdateListSequence();
    }
}
