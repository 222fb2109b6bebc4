/*
 * Shows a random integer from min up to but excluding Max, redrawn at an interval chosen once at
 * Start between 0.1 and 0.5 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomNumberPro : MonoBehaviour
{
    public int min=1;
    public int Max=999;
    public Text numText;
    public float interval;
    public float initInterval;
    void Start()
    {
        initInterval = Random.Range(0.1f, 0.5f);
        numText = GetComponent<Text>();
    }
    void Update()
    {
        // interval starts at its inspector value, so the first draw waits that long.
        interval -= Time.deltaTime;
        if (interval <= 0)
        {
            numText.text =Random.Range(min, Max).ToString();
            interval = initInterval;
        }
    }
}
