/*
 * Shows one current figure and its target, then the percent difference from that target. The total
 * flag chooses whether the plain total text or the trend panel is visible.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameplanDataTileManager : MonoBehaviour
{
    public bool total;
    public TextMeshProUGUI totalText;
    public GameObject trendPanel;
    public TextMeshProUGUI trendText;
    public Image trendImage;
    public TextMeshProUGUI trendPercentageText;
    public Color32 positiveTrendColor;
    public Color32 negativeTrendColor;

    public void SetDetails(float currentData, float maximumData)
    {
        totalText.gameObject.SetActive(total);
        trendPanel.gameObject.SetActive(!total);
        if (currentData > 0 && maximumData > 0)
        {
            totalText.text = currentData.ToString();
            trendText.text = maximumData.ToString();
            var percentage = (currentData * 100) / maximumData;
            SetTrend(percentage);
        }
        else
        {
            totalText.text = 0.ToString();
            trendText.text = 0.ToString();
            var percentage = 0;
            SetTrend(percentage);
        }
    }

    public void SetTrend(float percentage)
    {
        // 30 of 40 gives 75, so the trend is -25 and takes the negative colour. A zero or negative
        // input sends 0 here and shows -100 %. Reaching the target exactly counts as positive.
        var trend = percentage - 100;
        trendPercentageText.text = Math.Round(trend) + " %";
        if (trend >= 0)
        {
            trendImage.transform.localRotation = new Quaternion(0, 0, 180, 0);
            trendImage.color = positiveTrendColor;
            trendPercentageText.color = positiveTrendColor;
        }
        else
        {
            trendImage.transform.localRotation = Quaternion.identity;
            trendImage.color = negativeTrendColor;
            trendPercentageText.color = negativeTrendColor;
        }       
    }
}
