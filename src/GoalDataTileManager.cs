/*
 * Shows one goal value in a tile, formatted by CanvasStatisticsManager's FormatNumber.
 */
using TMPro;
using UnityEngine;

public class GoalDataTileManager : MonoBehaviour
{
    public TextMeshProUGUI goalDataText;

    public void SetDetails(float data)
    {
        goalDataText.text = CanvasStatisticsManager.Instance.FormatNumber(data, true);
    }
}
