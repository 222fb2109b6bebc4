using UnityEngine;
using UnityEngine.UI;

public class HillPercent: MonoBehaviour
{
    [Range(0,100)]
    public float no1=1;
    public Transform a;
    public Text t1;
    void Update()
    {
        UpdatePercent(no1);
    }
    /// <summary>
    /// For example, 42.6 gives a height scale of 0.426, and the text rounds that back to "43".
    /// </summary>
    public void UpdatePercent(float n1)
    {
        float tn1 = n1 / 100;
        a.localScale = new Vector3(1, tn1, 1);
        t1.text = (Mathf.Round(tn1 * 100)).ToString();
    }
}
