/*
 * Copies derived graph values from the GraphValuesDerivationManager singleton into every graph
 * tile, then raises that manager's graphDataCalculated flag. Each tile holds three graphs in a
 * fixed slot order: index 0 receives daily series, 1 weekly and 2 monthly. RefreshGraphsData
 * writes headings first, then vertical axis values, bar values, the monthly horizontal labels and
 * the brief panel texts. It sets the flag last because BarsManager.FillData coroutines wait on it
 * before reading their dataList. Tiles are paired with derived series by list position, so tile i
 * draws from entry i of each derived list.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarGraphsManager : MonoBehaviour
{
    public enum GraphTileType
    {
        TIME_IN_FIELD,
        DOORS_KNOCKED,
        DECISION_MAKERS,
        APPOINTMENTS,
        SITS,
        SALES,
        TOTAL_COMPENSATION,
    }

    /// <summary>
    /// Set in Awake, so when several instances exist the last one to wake is the one kept.
    /// </summary>
    public static BarGraphsManager Instance;
    /// <summary>
    /// Position matters: tile i is paired with entry i of every derived daily, weekly and monthly
    /// list, and each tile's graphsList needs at least three graphs for slots 0 to 2.
    /// </summary>
    public List<GraphTileManager> graphTilesList;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Rebuilds all tiles from the current derived data. Each non-empty derived list must hold at
    /// least as many entries as graphTilesList, or indexing by i throws. An empty derived list
    /// skips that period, leaving the graph's previous values in place.
    /// </summary>
    public void RefreshGraphsData()
    {
        SetGraphsHeadingData();

        //Assigning vertical data
        if (graphTilesList.Count > 0)
        {
            // A graph's BarsManager scales its bars against index 5 of its VerticalDataManager's
            // list. Where that is this same manager, these lists need at least six values.
            for (int i = 0; i < graphTilesList.Count; i++)
            {
                if(GraphValuesDerivationManager.Instance.dailyDerivedDataVerticalObject.Count > 0)
                {
                    graphTilesList[i].graphsList[0].verticalDataManager.dataList = GraphValuesDerivationManager.Instance.dailyDerivedDataVerticalObject[i].listOfValues;
                }

                if (GraphValuesDerivationManager.Instance.weeklyDerivedDataVerticalObject.Count > 0)
                {
                    graphTilesList[i].graphsList[1].verticalDataManager.dataList = GraphValuesDerivationManager.Instance.weeklyDerivedDataVerticalObject[i].listOfValues;
                }

                if (GraphValuesDerivationManager.Instance.monthlyDerivedDataVerticalObject.Count > 0)
                {
                    graphTilesList[i].graphsList[2].verticalDataManager.dataList = GraphValuesDerivationManager.Instance.monthlyDerivedDataVerticalObject[i].listOfValues;
                }
            }
        }

        //Assigning bars data
        if (graphTilesList.Count > 0)
        {
            for (int i = 0; i < graphTilesList.Count; i++)
            {
                if (GraphValuesDerivationManager.Instance.dailyDerivedDataBarsObject.Count > 0)
                {
                    graphTilesList[i].graphsList[0].barsManager.dataList = GraphValuesDerivationManager.Instance.dailyDerivedDataBarsObject[i].listOfValues;
                }

                if (GraphValuesDerivationManager.Instance.weeklyDerivedDataBarsObject.Count > 0)
                {
                    graphTilesList[i].graphsList[1].barsManager.dataList = GraphValuesDerivationManager.Instance.weeklyDerivedDataBarsObject[i].listOfValues;
                }

                if (GraphValuesDerivationManager.Instance.monthlyDerivedDataBarsObject.Count > 0)
                {
                    graphTilesList[i].graphsList[2].barsManager.dataList = GraphValuesDerivationManager.Instance.monthlyDerivedDataBarsObject[i].listOfValues;
                }

                // More than four monthly horizontal labels switch the monthly graph to its
                // five-week layout: 5 labels give week5 = true, 4 give false. BarsManager reads
                // this flag to choose which bar set to animate.
                if(GraphValuesDerivationManager.Instance.monthlyDerivedDataHorizontalList.Count > 4)
                {
                    graphTilesList[i].graphsList[2].week5 = true;
                }
                else
                {
                    graphTilesList[i].graphsList[2].week5 = false;
                }
            }
        }

        //Assigning horizontal data
        if (graphTilesList.Count > 0)
        {
            for (int i = 0; i < graphTilesList.Count; i++)
            {
                // Only the monthly slot gets horizontal labels here. Every tile is handed the same
                // list object rather than its own copy, so changing that list changes the labels
                // of all tiles.
                graphTilesList[i].graphsList[2].horizontalDataManager.dataList = GraphValuesDerivationManager.Instance.monthlyDerivedDataHorizontalList;
            }
        }

        //Assigning data brief panel texts
        if (graphTilesList.Count > 0)
        {
            for (int i = 0; i < graphTilesList.Count; i++)
            {
                // SetData writes listOfDataBriefs into the panel's texts in order.
                if(GraphValuesDerivationManager.Instance.dailyDerivedDataBriefObjects.Count > 0)
                {
                    graphTilesList[i].graphsList[0].dataBriefPanelManager.SetData(GraphValuesDerivationManager.Instance.dailyDerivedDataBriefObjects[i].listOfDataBriefs);
                }

                if (GraphValuesDerivationManager.Instance.weeklyDerivedDataBriefObjects.Count > 0)
                {
                    graphTilesList[i].graphsList[1].dataBriefPanelManager.SetData(GraphValuesDerivationManager.Instance.weeklyDerivedDataBriefObjects[i].listOfDataBriefs);
                }

                if (GraphValuesDerivationManager.Instance.monthlyDerivedDataBriefObjects.Count > 0)
                {
                    graphTilesList[i].graphsList[2].dataBriefPanelManager.SetData(GraphValuesDerivationManager.Instance.monthlyDerivedDataBriefObjects[i].listOfDataBriefs);
                }
            }
        }

        // Set only after every assignment above, so waiting FillData coroutines read complete
        // data. Setting it earlier would let bars normalize against stale or missing values.
        GraphValuesDerivationManager.Instance.graphDataCalculated = true;
    }

    /// <summary>
    /// Gives all graphs of a tile the same title, so its daily, weekly and monthly views share one
    /// heading. A tile type outside the listed cases keeps its existing headings.
    /// </summary>
    public void SetGraphsHeadingData()
    {
        foreach(GraphTileManager graphTile in graphTilesList)
        {
            switch (graphTile.graphTileType)
            {
                case GraphTileType.TIME_IN_FIELD:
                    foreach(GraphManager graph in graphTile.graphsList)
                    {
                        graph.headingText.text = "Time in Field (hours)";
                    }
                    break;
                case GraphTileType.DOORS_KNOCKED:
                    foreach (GraphManager graph in graphTile.graphsList)
                    {
                        graph.headingText.text = "Doors Knocked";
                    }
                    break;
                case GraphTileType.DECISION_MAKERS:
                    foreach (GraphManager graph in graphTile.graphsList)
                    {
                        graph.headingText.text = "Decision Makers";
                    }
                    break;
                case GraphTileType.APPOINTMENTS:
                    foreach (GraphManager graph in graphTile.graphsList)
                    {
                        graph.headingText.text = "Appointments";
                    }
                    break;
                case GraphTileType.SITS:
                    foreach (GraphManager graph in graphTile.graphsList)
                    {
                        graph.headingText.text = "Sits";
                    }
                    break;
                case GraphTileType.SALES:
                    foreach (GraphManager graph in graphTile.graphsList)
                    {
                        graph.headingText.text = "Sales";
                    }
                    break;
                case GraphTileType.TOTAL_COMPENSATION:
                    foreach (GraphManager graph in graphTile.graphsList)
                    {
                        graph.headingText.text = "Annual Compensation";
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
