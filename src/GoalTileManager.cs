/*
 * Shows progress toward one goal as text, a percentage and an animated fill bar. SetDetails loads
 * the heading and target total for the tile's goal type from GamificationAlgorithmManager,
 * computes the percentage and stores the fill amount, but it does not animate. The fill tweens
 * when InitializeProgressBarFill is called, or when the object is enabled after data was set.
 * Disabling the object resets the bar to empty, so each re-enable animates from zero.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GoalTileManager : MonoBehaviour
{
    public enum GoalType
    {
        TIME_IN_FIELD,
        DOORS_KNOCKED,
        DECISION_MAKERS,
        APPOINTMENTS,
        SITS,
        SALES,
        COMPENSATION
    }

    /// <summary>
    /// Becomes true after the first SetDetails call and gates the fill animation in OnEnable.
    /// </summary>
    public bool dataFetched;

    public GoalTileManager.GoalType goalTileType;
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI progressDetailsText;
    public Image progressBarFillImage;
    public TextMeshProUGUI progressPercentageText;

    private float progressBarFillAmount = 0f;
    private float currentProgress = 0;
    private float total = 0;
    private float percentage = 0;

    private void OnEnable()
    {
        if (dataFetched)
        {
            InitializeProgressBarFill();
        }
    }

    private void OnDisable()
    {
        progressBarFillImage.fillAmount = 0f;
    }

    public void SetDetails(float progress)
    {
        SetConfigurationData();
        currentProgress = progress;
        progressDetailsText.text = currentProgress.ToString() + "/" + total.ToString();

        // Progress of zero or less shows 0% without dividing.
        if(progress > 0)
        {
            // Example: progress 3 of a total of 12 gives 25, shown as "25%" and stored as a fill
            // of 0.25.
            percentage = (currentProgress * 100) / total;
        }
        else
        {
            percentage = 0;
        }

        // Rounding to two decimals affects only the displayed text. The fill uses the unrounded
        // value, and Image.fillAmount clamps it to the range 0 to 1 even when progress passes
        // 100%.
        progressPercentageText.text = Math.Round(percentage, 2).ToString() + "%";
        progressBarFillAmount = ((percentage * 1) / 100);

        dataFetched = true;
    }

    public void InitializeProgressBarFill()
    {
        progressBarFillImage.DOFillAmount(progressBarFillAmount, 1f);
    }

    /// <summary>
    /// A goal type with no case keeps its previous heading text and the total from the previous
    /// call.
    /// </summary>
    public void SetConfigurationData()
    {
        //Reading and reinitialising data from main configuration script

        switch (goalTileType)
        {
            case GoalTileManager.GoalType.TIME_IN_FIELD:
                headingText.text = "Time In Field";
                total = GamificationAlgorithmManager.Instance.baseDistribution.timeInFieldHours.total; 
                break;
            case GoalTileManager.GoalType.DOORS_KNOCKED:
                headingText.text = "Doors Knocked";
                total = GamificationAlgorithmManager.Instance.baseDistribution.doorsKnocked.total;
                break;
            case GoalTileManager.GoalType.DECISION_MAKERS:
                headingText.text = "Decision Makers";
                total = GamificationAlgorithmManager.Instance.baseDistribution.decisionMakers.total;
                break;
            case GoalTileManager.GoalType.APPOINTMENTS:
                headingText.text = "Appointments";
                total = GamificationAlgorithmManager.Instance.baseDistribution.appointments.total;
                break;
            case GoalTileManager.GoalType.SITS:
                headingText.text = "Sits";
                total = GamificationAlgorithmManager.Instance.baseDistribution.sits.total;
                break;
            case GoalTileManager.GoalType.SALES:
                headingText.text = "Sales";
                total = GamificationAlgorithmManager.Instance.baseDistribution.sales.total;
                break;
            case GoalTileManager.GoalType.COMPENSATION:
                headingText.text = "Compensation";
                total = GamificationAlgorithmManager.Instance.baseDistribution.totalCompensation.total;
                break;
            default:
                break;
        }
    }
}
