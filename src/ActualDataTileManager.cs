/*
 * Fills one tile with an actual value and its percentage difference from a goal, and sets the
 * colour and rotation of a trend image by the sign of that difference, using
 * CanvasStatisticsManager's shared FormatNumber.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ActualDataTileManager : MonoBehaviour
{
    public TextMeshProUGUI actualDataText;
    public Image trendImage;
    public TextMeshProUGUI percentageDataText;
    public Color32 positiveTrendColor;
    public Color32 negativeTrendColor;

    public void SetDetails(float actualData, float goalData)
    {
        actualDataText.text = CanvasStatisticsManager.Instance.FormatNumber(actualData, true);

        // Percent change from goal: actual 120 against goal 100 gives 20, shown as "20%" in the
        // positive colour with the image turned, while 80 gives -20, shown as "20%" in the
        // negative colour; exactly 0 also takes the negative branch.
        float trendData = ((actualData - goalData) / goalData) * 100;
        percentageDataText.text = CanvasStatisticsManager.Instance.FormatNumber(Mathf.Round(Mathf.Abs(trendData)), false)
            + "%";

        if (trendData > 0)
        {
            trendImage.color = positiveTrendColor;
            trendImage.transform.localRotation = new Quaternion(0f, 0f, 180f, 0f);
            percentageDataText.color = positiveTrendColor;
        }
        else
        {
            trendImage.color = negativeTrendColor;
            trendImage.transform.localRotation = Quaternion.identity;
            percentageDataText.color = negativeTrendColor;
        }
    }
}
