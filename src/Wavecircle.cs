/*
 * Each frame moves wave along the line from s to e by no1 percent and shows that percent as
 * rounded text, so a value of 50 puts it midway.
 */
using UnityEngine;
using UnityEngine.UI;

public class Wavecircle : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
        this.UpdatePercent(this.no1);
    }

    private void UpdatePercent(float f)
    {
        this.wave.position = this.s.position + (this.e.position - this.s.position) * f / 100f;
        this.theText.text = Mathf.RoundToInt(f).ToString() + "%";
    }

    [Range(0f, 100f)]
    public float no1;

    public Transform wave;

    public Transform s;

    public Transform e;

    public Text theText;
}
