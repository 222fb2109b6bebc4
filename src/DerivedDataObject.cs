/*
 * Serializable data shapes for graph metrics: a flat record of float totals and compensation, plus
 * per-tile lists of vertical values, horizontal labels with values, bar values, and text briefs,
 * each tagged with a BarGraphsManager.GraphTileType.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DerivedDataObject
{
    /// <summary>
    /// Every metric is a float, including counts such as doors knocked and sales.
    /// </summary>
    public float timeInField;
    public float doorsKnocked;

    public float decisionMakers;
    public float appointments;
    public float sits;
    public float sales;

    public float totalCompensation;
}

[System.Serializable]
public class DerivedDataVerticalObject
{
    public BarGraphsManager.GraphTileType graphTileType;
    public List<float> listOfValues;
}

[System.Serializable]
public class DerivedDataHorizontalAndBarsObject
{
    public List<string> listOfHorizontalValues;
    public BarGraphsManager.GraphTileType graphTileType;
    public List<float> listOfValues;
}

[System.Serializable]
public class DerivedDataBarsObject
{
    public BarGraphsManager.GraphTileType graphTileType;
    public List<float> listOfValues;
}

[System.Serializable]
public class DerivedDataBriefObject
{
    public BarGraphsManager.GraphTileType graphTileType;
    public List<string> listOfDataBriefs;
}
