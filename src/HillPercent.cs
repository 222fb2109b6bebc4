/*
 * Each frame scales a transform vertically by a 0 to 100 percentage and prints it rounded.
 */
using UnityEngine;
using UnityEngine.UI;

public class HillPercent: MonoBehaviour
{
    [Range(0,100)]
    public float no1=1;
    public Transform a;
    public Text t1;
    void Update()
    {
        UpdatePercent(no1);
    }
    public void UpdatePercent(float percent)
    {
        float fraction = percent / 100;
        a.localScale = new Vector3(1, fraction, 1);
        // For example, 37.6 gives a y scale of 0.376 and the text 38.
        t1.text = (Mathf.Round(fraction * 100)).ToString();
    }
}
