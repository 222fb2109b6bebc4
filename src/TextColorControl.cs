/*
 * Highlights this Text while the pointer is over it, using EventSystem enter and exit events. The
 * color the Text has at Start becomes normalColor, replacing any inspector value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextColorControl : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    public void Start()
    {
        this.normalColor = base.GetComponent<Text>().color;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        base.GetComponent<Text>().color = this.highlightColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        base.GetComponent<Text>().color = this.normalColor;
    }

    public Color normalColor;

    public Color highlightColor;
}
