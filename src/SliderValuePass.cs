/*
 * Shows a 0–1 value as a rounded percentage on this object's Text, so 0.456 becomes 46%.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderValuePass : MonoBehaviour
{
    private void Start()
    {
        this.progress = base.GetComponent<Text>();
    }

    public void UpdateProgress(float content)
    {
        this.progress.text = Mathf.Round(content * 100).ToString() + "%";
    }

    private Text progress;
}
