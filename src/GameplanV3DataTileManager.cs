/*
 * Writes one GameplanDataObject into a tile that holds a heading, experience text and four
 * actual/goal pairs (total, day, week, month), colouring each actual value by whether it meets its
 * goal.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameplanV3DataTileManager : MonoBehaviour
{
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI experienceText;
    public TextMeshProUGUI totalActualText;
    public TextMeshProUGUI totalGoalText;
    public TextMeshProUGUI dayActualText;
    public TextMeshProUGUI dayGoalText;
    public TextMeshProUGUI weekActualText;
    public TextMeshProUGUI weekGoalText;
    public TextMeshProUGUI monthActualText;
    public TextMeshProUGUI monthGoalText;
    public Color32 positiveColor;
    public Color32 negativeColor;

    public void SetDetails(GameplanDataObject gameplanDataObject)
    {
        headingText.text = gameplanDataObject.headingData;
        experienceText.text = gameplanDataObject.experienceData;

        // "N0" with the invariant culture rounds to a whole number and groups thousands with
        // commas on any device locale, so 12345.6 shows as "12,346".
        totalActualText.text = gameplanDataObject.totalCurrent.ToString("N0", CultureInfo.InvariantCulture);
        totalGoalText.text = gameplanDataObject.totalMaximum.ToString("N0", CultureInfo.InvariantCulture);
        // The comparison uses >=, so an actual exactly equal to its goal already counts as
        // positive; the goal text's colour is left unchanged.
        totalActualText.color = gameplanDataObject.totalCurrent >= gameplanDataObject.totalMaximum ?
            positiveColor : negativeColor;

        dayActualText.text = gameplanDataObject.perDayCurrent.ToString("N0", CultureInfo.InvariantCulture);
        dayGoalText.text = gameplanDataObject.perDayMaximum.ToString("N0", CultureInfo.InvariantCulture);
        dayActualText.color = gameplanDataObject.perDayCurrent >= gameplanDataObject.perDayMaximum ?
            positiveColor : negativeColor;

        weekActualText.text = gameplanDataObject.perWeekCurrent.ToString("N0", CultureInfo.InvariantCulture);
        weekGoalText.text = gameplanDataObject.perWeekMaximum.ToString("N0", CultureInfo.InvariantCulture);
        weekActualText.color = gameplanDataObject.perWeekCurrent >= gameplanDataObject.perWeekMaximum ?
            positiveColor : negativeColor;

        monthActualText.text = gameplanDataObject.perMonthCurrent.ToString("N0", CultureInfo.InvariantCulture);
        monthGoalText.text = gameplanDataObject.perMonthMaximum.ToString("N0", CultureInfo.InvariantCulture);
        monthActualText.color = gameplanDataObject.perMonthCurrent >= gameplanDataObject.perMonthMaximum ?
            positiveColor : negativeColor;
    }
}
