/*
 * Counts a number up toward targetNum over timeCost seconds in 0.1-second steps, then restarts
 * from zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class RunningNumber : MonoBehaviour
{
    public float targetNum=30;
    public float timeCost=3;

    public Text progress;
    float time;

    public float number;
    float timer1;
    void Start()
    {
    }
    void Update()
    {
        timer1 += Time.deltaTime;
        time += Time.deltaTime;
        if (timer1 > 0.1f)
        {
            // Each step adds a tenth-second share, e.g. 30 / 3 * 0.1 = 1, reaching about 30 after
            // 3 seconds.
            number += targetNum / timeCost * 0.1f;
            progress.text = Mathf.RoundToInt(number).ToString();
            timer1 = 0;
        }
        if (time>timeCost)
        {
            number = 0;
            time =0;
        }
    }
}
