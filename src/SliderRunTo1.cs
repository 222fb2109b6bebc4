/*
 * Animates a Slider once: while b is true, time grows by speed per second and drives slider.value.
 * After passing 1, b turns off and the sweep stops.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderRunTo1 : MonoBehaviour
{
    private void Start()
    {
        this.slider = base.GetComponent<Slider>();
    }

    private void Update()
    {
        if (this.b)
        {
            this.time += Time.deltaTime * this.speed;
            this.slider.value = this.time;
            if (this.time > 1f)
            {
                this.b = false;
                this.time = 0f;
            }
        }
    }

    public bool b = true;

    public float speed = 0.5f;

    public Slider slider;

    private float time;
}
