/*
 * Shows the current goal metrics as four radial fills and on each metrics details tile.
 * InitializeMetricsData pulls the current and maximum values that GoalsWidgetManager.UpdateData
 * stored in its public fields, so it must run after those fields are written for the chosen
 * period. SetUpdatedData then tweens each ring over one second and hands the same value pairs to
 * the tiles of matching metric type.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoreDataManager : MonoBehaviour
{
    public Image totalCompensationRadialImage;
    public Image appointmentsRadialImage;
    public Image sitsRadialImage;
    public Image salesRadialImage;

    [Header("Metric Tiles References")]
    public List<MetricsDetailsTileManager> listOfMetricsDetailsTiles;

    public void InitializeMetricsData()
    {
        SetUpdatedData(
            GoalsWidgetManager.Instance.compensationCurrentData,
            GoalsWidgetManager.Instance.compensationMaxData,
            GoalsWidgetManager.Instance.appointmentsCurrentData,
            GoalsWidgetManager.Instance.appointmentsMaxData,
            GoalsWidgetManager.Instance.sitsCurrentData,
            GoalsWidgetManager.Instance.sitsMaxData,
            GoalsWidgetManager.Instance.salesCurrentData,
            GoalsWidgetManager.Instance.salesMaxData);
    }

    private void SetUpdatedData(
        float compensationNewData,
        float compensationMaxData,
        float appointmentsNewData,
        float appointmentsMaxData,
        float sitsNewData,
        float sitsMaxData,
        float salesNewData,
        float salesMaxData)
    {
        // Each ring fills to current divided by maximum: 30 of 40 gives 0.75. Because Lerp clamps,
        // 50 of 40 fills the ring to 1.
        totalCompensationRadialImage.DOFillAmount(ReturnNormalizedValue(compensationNewData, 0, compensationMaxData), 1f);
        appointmentsRadialImage.DOFillAmount(ReturnNormalizedValue(appointmentsNewData, 0, appointmentsMaxData), 1f);
        sitsRadialImage.DOFillAmount(ReturnNormalizedValue(sitsNewData, 0, sitsMaxData), 1f);
        salesRadialImage.DOFillAmount(ReturnNormalizedValue(salesNewData, 0, salesMaxData), 1f);

        //Setting up metric data for the tiles as well :D
        foreach(MetricsDetailsTileManager tileManager in listOfMetricsDetailsTiles)
        {
            // Tiles are matched by type, so several tiles of one type all receive the same pair.
            // Only compensation tiles get true as the third argument.
            switch (tileManager.metricsDetailsType)
            {
                case GoalsWidgetManager.MetricsDetailsType.COMPENSATION:
                    tileManager.SetMetricsDetails(compensationNewData, compensationMaxData, true);
                    break;
                case GoalsWidgetManager.MetricsDetailsType.APPOINTMENTS:
                    tileManager.SetMetricsDetails(appointmentsNewData, appointmentsMaxData, false);
                    break;
                case GoalsWidgetManager.MetricsDetailsType.SITS:
                    tileManager.SetMetricsDetails(sitsNewData, sitsMaxData, false);
                    break;
                case GoalsWidgetManager.MetricsDetailsType.SALES:
                    tileManager.SetMetricsDetails(salesNewData, salesMaxData, false);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Every call here passes 0 as the start value, so the result reduces to current divided by
    /// end, clamped to the range 0 to 1.
    /// </summary>
    private float ReturnNormalizedValue(float currentValue, float startValue, float endValue)
    {
        return Mathf.Lerp(0, 1, (currentValue - startValue) / (endValue - startValue));
    }
}
