/*
 * Loops the attached Image's fill from empty to full at the inspector speed, one cycle per 1/speed
 * seconds; speed 0 leaves it empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleProgress1 : MonoBehaviour
{
    public bool b=true;
    public Image image;
    public float speed;
    float time;
    public void Start()
    {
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
