/*
 * Shows a metric either as a plain current total or as a maximum plus a trend percentage relative
 * to it, chosen by the total flag. SetTrend turns the arrow image and recolors it and the label by
 * the trend's sign.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class HolderGameplanManager : MonoBehaviour
{
    public bool total;

    public TextMeshProUGUI currentDataText;
    public TextMeshProUGUI maximumDataText;
    public TextMeshProUGUI trendText;
    public Image trendImage;

    public Color32 positiveTrendColor;
    public Color32 negativeTrendColor;

    public void SetDetails(float currentData, float maximumData)
    {
        if (total)
        {
            currentDataText.text = currentData.ToString();
        }
        else
        {
            maximumDataText.text = maximumData.ToString();

            // Current as a percentage of maximum, e.g. 45 of 60 gives 75.
            var calculatedTrend = (currentData * 100) / maximumData;

            SetTrend(calculatedTrend);
        }
    }

    public void SetTrend(float percentage)
    {
        // Subtracting 100 turns the ratio into a change: 75 becomes -25 % and 130 becomes 30 %.
        float percent = percentage - 100;

        trendText.text = Math.Round(percent) + " %";

        // A change of exactly zero is treated as positive.
        switch (percent >= 0)
        {
            case true:

                // Turns the arrow half a turn from the identity rotation used for negative trends.
                trendImage.transform.localRotation = new Quaternion(0, 0, 180, 0);
                trendImage.color = positiveTrendColor;
                trendText.color = positiveTrendColor;

                break;
            case false:

                trendImage.transform.localRotation = Quaternion.identity;
                trendImage.color = negativeTrendColor;
                trendText.color = negativeTrendColor;

                break;
        }
    }
}
