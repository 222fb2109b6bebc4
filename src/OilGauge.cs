/*
 * Animates a gauge whose fill and needle angle advance together with time, then wrap back to the
 * start.
 */
using UnityEngine;
using UnityEngine.UI;

public class OilGauge : MonoBehaviour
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
            // Maps time into 0.1 to 0.9 of the fill, e.g. time 0.5 gives 0.5.
            image.fillAmount = time*0.8f+0.1f;
            // The needle swings from 128 to -128 degrees; time 0.5 gives 0.
            oilOilGaugePivot.localEulerAngles = Vector3.forward * (128 - 256 * (time));
            if (progress)
            {
                progress.text = ((int)(image.fillAmount * 100)).ToString()+"%";
            }
            if (time > 1)
            {
                time = 0;
            }
        }
    }
}
