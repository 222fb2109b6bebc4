/*
 * Gauge variant where fill equals time, the needle follows the fill, and the label is a bare
 * number.
 */
using UnityEngine;
using UnityEngine.UI;

public class OilGauge1 : MonoBehaviour
{
    public bool b=true;
    public Image image;

    public float speed=0.5f;
    float time=0;
    public Text progress;
    public Transform oilOilGaugePivot;
    void Update()
    {
        if (b)
        {
            time += Time.deltaTime * speed;
            image.fillAmount = time;
            // Uses the clamped fill, so the needle stops at -90 degrees; fill 0.25 gives 45.
            oilOilGaugePivot.localEulerAngles=Vector3.forward * (90-180*(image.fillAmount));
            if (progress)
            {
                progress.text = ((int)(image.fillAmount * 100)).ToString();
            }
            if (time > 1)
            {
                time = 0;
            }
        }
    }
}
