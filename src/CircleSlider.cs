/*
 * Animates a radial Image fill upward at speed units per second, showing it as a truncated whole
 * percent such as 0.437 to "43%", and wraps to empty after passing full.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleSlider : MonoBehaviour
{
    public bool b=true;
    public Image image;

    public float speed=0.5f;
    float time=0;
    public Text progress;
    void Update()
    {
        if (b)
        {
            time += Time.deltaTime * speed;
            image.fillAmount = time;
            if (progress)
            {
                progress.text = ((int)(image.fillAmount * 100)).ToString()+"%";
            }
            // The reset comes after fill was already set above 1, so one frame shows full.
            if (time > 1)
            {
                time = 0;
            }
        }
    }
}
