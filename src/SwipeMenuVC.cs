/*
 * Snaps a scroll of child items to evenly spaced positions and enlarges the centred one. Each
 * frame, Update rebuilds the snap points from the child count and records the scrollbar value
 * while the mouse button is held. Once the button is released, it eases the scrollbar toward the
 * matching point and scales that child toward 1 and the rest toward 0.8. GetSelectedItemIndex
 * reads the same points, so it relies on Update having run.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwipeMenuVC : MonoBehaviour
{
     public GameObject scrollbar;
    float scroll_pos = 0;
    float[] pos;
    private void Start()
    {
        Debug.Log("working");    
    }
    void Update()
    {
        // With n children the points are 1/(n-1) apart; e.g. 5 children give 0, 0.25, 0.5, 0.75
        // and 1, and each point owns a window of ±0.125.
        pos = new float[transform.childCount];
        float distance = 1f / (pos.Length - 1f);
        for (int i = 0; i < pos.Length; i++)
        {
            pos[i] = distance * i;
        }
        if (Input.GetMouseButton(0))
        {
            scroll_pos = scrollbar.GetComponent<Scrollbar>().value;

        }
        else
        {
            // Snapping uses the value recorded while dragging and moves the scrollbar 10% of the
            // remaining way each frame.
            for (int i = 0; i < pos.Length; i++)
            {
                if (scroll_pos < pos[i] + (distance / 2) && scroll_pos > pos[i] - (distance / 2))
                {
                    scrollbar.GetComponent<Scrollbar>().value = Mathf.Lerp(scrollbar.GetComponent<Scrollbar>().value, pos[i], 0.1f);
                }
            }
        }

        for (int i = 0; i < pos.Length; i++)
        {
            if (scroll_pos < pos[i] + (distance / 2) && scroll_pos > pos[i] - (distance / 2))
            {
                transform.GetChild(i).localScale = Vector2.Lerp(transform.GetChild(i).localScale, new Vector2(1f, 1f), 0.1f);
                for (int a = 0; a < pos.Length; a++)
                {
                    if (a != i)
                    {
                        transform.GetChild(a).localScale = Vector2.Lerp(transform.GetChild(a).localScale, new Vector2(0.8f, 0.8f), 0.1f);
                    }
                }
            }
        }
    }
    /// <summary>
    /// The bounds are strict, so a value exactly on a window edge, e.g. 0.125 with 5 children,
    /// matches no item and gives -1.
    /// </summary>
    public int GetSelectedItemIndex()
    {
        float distance = 1f / (pos.Length - 1f);
        for (int i = 0; i < pos.Length; i++)
        {
            if (scroll_pos < pos[i] + (distance / 2) && scroll_pos > pos[i] - (distance / 2))
            {
                return i;
            }
        }
        return -1; // Return an invalid index if no item is selected
    }
}
