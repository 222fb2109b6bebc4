/*
 * Sets the Text to highlightColor on OnEnter and restores the color captured in Start on OnExit.
 * Start overwrites any normalColor set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextChangeMyColor : MonoBehaviour
{
    public void Start()
    {
        this.normalColor = base.GetComponent<Text>().color;
    }

    public void OnEnter()
    {
        base.GetComponent<Text>().color = this.highlightColor;
    }

    public void OnExit()
    {
        base.GetComponent<Text>().color = this.normalColor;
    }

    public Color normalColor;

    public Color highlightColor;
}
