/*
 * Configures one metric tile. At Start its heading and color swatch are picked from
 * metricsDetailsType, and SetMetricsDetails later writes the current and goal amounts through
 * CanvasStatisticsManager's number formatter, optionally with a dollar sign. The goal text is
 * prefixed with a slash so the two labels read as current over goal.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MetricsDetailsTileManager : MonoBehaviour
{
    public GoalsWidgetManager.MetricsDetailsType metricsDetailsType;
    public TextMeshProUGUI currentAmountText;
    public TextMeshProUGUI goalAmountText;
    public Image metricColorImage;
    public TextMeshProUGUI metricHeadingText;

    [Header("Metric Type Color References")]
    public Color32 compensationColor;
    public Color32 appointmentsColor;
    public Color32 sitsColor;
    public Color32 salesColor;

    void Start()
    {
        SetInitialisationDetails();
    }

    private void SetInitialisationDetails()
    {
        // A type outside the four listed cases gets the Annual Compensation heading but reuses the
        // compensation color.
        switch (metricsDetailsType)
        {
            case GoalsWidgetManager.MetricsDetailsType.COMPENSATION:

                metricHeadingText.text = "Financial Goal";
                metricColorImage.color = compensationColor;

                break;
            case GoalsWidgetManager.MetricsDetailsType.APPOINTMENTS:

                metricHeadingText.text = "Appointments";
                metricColorImage.color = appointmentsColor;

                break;
            case GoalsWidgetManager.MetricsDetailsType.SITS:

                metricHeadingText.text = "Sits";
                metricColorImage.color = sitsColor;

                break;
            case GoalsWidgetManager.MetricsDetailsType.SALES:

                metricHeadingText.text = "Sales";
                metricColorImage.color = salesColor;

                break;
            default:

                metricHeadingText.text = "Annual Compensation";
                metricColorImage.color = compensationColor;

                break;
        }
    }

    public void SetMetricsDetails(float currentAmount, float goalAmount, bool currency)
    {
        // Requires CanvasStatisticsManager.Instance to exist when this is called.
        string currentAmountString =
            CanvasStatisticsManager.Instance.FormatNumber(currentAmount, true);
        currentAmountText.text = currency ? ($"$ {currentAmountString}") : currentAmountString;

        string goalAmountString =
            CanvasStatisticsManager.Instance.FormatNumber(goalAmount, true);
        // With currency on, the goal reads "/ $ " plus the formatted amount; with it off, "/ "
        // plus the amount.
        goalAmountText.text = currency ? ($"/ $ {goalAmountString}") : $"/ {goalAmountString}";
    }
}
