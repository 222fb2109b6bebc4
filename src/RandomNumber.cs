/*
 * Shows a random digit from 0 to 9, redrawn at a fixed interval chosen between 0.2 and 0.5
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomNumber : MonoBehaviour
{
    public Text numText;
    public float interval;
    public float initInterval;
    void Start()
    {
        initInterval = Random.Range(0.2f, 0.5f);
        numText = GetComponent<Text>();
    }
    void Update()
    {
        interval -= Time.deltaTime;
        if (interval <= 0)
        {
            // Integer Random.Range excludes its maximum, so 10 never appears.
            numText.text = Random.Range(0, 10).ToString();
            interval = initInterval;
        }
    }
}
