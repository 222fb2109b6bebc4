/*
 * Loops the attached Image's fill from empty to full at a random speed between 0.2 and 0.5 per
 * second, picked at Start, so one cycle takes about 2 to 5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleProgress : MonoBehaviour
{
    public bool b=true;
    public Image image;
    public float speed;
    float time;
    public void Start()
    {
        speed = Random.Range(0.2f, 0.5f);
        image = GetComponent<Image>();
    }
    void Update()
    {
        if (b)
        {
            time += Time.deltaTime * speed;
            image.fillAmount = time;
            if (time > 1)
            {
                time = 0;
            }
        }
    }
}
