/*
 * Shows one heading above four tiles that all receive the same current value but compare it with a
 * different target: total, per day, per week and per month. GameplanDataTileObject carries that
 * heading, the one current value and the four targets.
 */
using System;
using TMPro;
using UnityEngine;

public class GameplanDataTileParentManager : MonoBehaviour
{
    public TextMeshProUGUI headingText;
    public GameplanDataTileManager dataTileTotal;
    public GameplanDataTileManager dataTilePerDay;
    public GameplanDataTileManager dataTilePerWeek;
    public GameplanDataTileManager dataTilePerMonth;

    public void SetDetails(GameplanDataTileObject gameplanDataTileObject)
    {
        headingText.text = gameplanDataTileObject.headingData;
        dataTileTotal.SetDetails(gameplanDataTileObject.current, gameplanDataTileObject.totalMaximum);
        dataTilePerDay.SetDetails(gameplanDataTileObject.current, gameplanDataTileObject.perDayMaximum);
        dataTilePerWeek.SetDetails(gameplanDataTileObject.current, gameplanDataTileObject.perWeekMaximum);
        dataTilePerMonth.SetDetails(gameplanDataTileObject.current, gameplanDataTileObject.perMonthMaximum);
    }
}

[Serializable]
public class GameplanDataTileObject
{
    public string headingData;
    /// <summary>
    /// The single value that every tile in SetDetails compares against its own maximum.
    /// </summary>
    public float current;
    public float totalMaximum;
    public float perDayMaximum;
    public float perWeekMaximum;
    public float perMonthMaximum;
}
