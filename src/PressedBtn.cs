/*
 * Enlarges a button's first child to 1.2 times its size while the pointer is over it or pressing
 * it, and restores unit scale when the pointer leaves. A button without children still works but
 * shows no scaling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
[RequireComponent(typeof(Button))]
public class PressedBtn : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    Button btn;
    Transform myIcon;
    void Start()
    {
        btn = GetComponent<Button>();
        if (transform.childCount > 0)
        {
            myIcon = transform.GetChild(0);
        }
    }
    public void OnClick()
    {
        if (myIcon != null)
        {
            // Sets scale to exactly one, whatever scale the icon had before.
            myIcon.localScale = Vector3.one;
        }
    }
    public void OnPressed()
    {
        if (myIcon != null)
        {
            myIcon.localScale = Vector3.one * 1.2f;
        }
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        OnPressed();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPressed();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnClick();
    }
}
