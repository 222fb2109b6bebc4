/*
 * Holds one tile's graphs and shows only those whose graphType matches the chosen daily, weekly or
 * monthly view.
 */
using System.Collections.Generic;
using UnityEngine;

public class GraphTileManager : MonoBehaviour
{
    public enum GraphType
    {
        DAILY,
        WEEKLY,
        MONTHLY
    }

    public BarGraphsManager.GraphTileType graphTileType;
    public GraphType currentGraphType;

    public List<GraphManager> graphsList;

    public void SwitchState(GraphType newGraphType)
    {
        currentGraphType = newGraphType;

        foreach (var _graphManager in graphsList)
        {
            // Every graph is toggled, so all graphs sharing the matching type are shown.
            _graphManager.gameObject.SetActive(_graphManager.graphType == currentGraphType);
        }
    }
}
