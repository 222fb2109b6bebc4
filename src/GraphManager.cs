/*
 * Holds one graph's period and the parts that draw its axis values, bars, horizontal labels and
 * brief texts. On Start it shows either the four-week or the five-week bars and labels according
 * to week5, but only when both five-week objects are assigned.
 */
using TMPro;
using UnityEngine;

public class GraphManager : MonoBehaviour
{
    public GraphTileManager.GraphType graphType;
    public TextMeshProUGUI headingText;

    public VerticalDataManager verticalDataManager;
    public BarsManager barsManager;
    public HorizontalDataManager horizontalDataManager;
    public DataBriefPanelManager dataBriefPanelManager;

    public bool week5 = false;

    public GameObject fourWeeksBarsObject;
    public GameObject fourWeeksHorizontalObject;
    public GameObject fiveWeeksBarsObject;
    public GameObject fiveWeeksHorizontalObject;

    /// <summary>
    /// Unity runs Start once per object, so week5 must be set before this runs for the shown layout
    /// to match the flag.
    /// </summary>
    private void Start()
    {
        if(fiveWeeksBarsObject != null && fiveWeeksHorizontalObject != null)
        {
            fourWeeksBarsObject.SetActive(week5 == false ? true : false);
            fourWeeksHorizontalObject.SetActive(week5 == false ? true : false);

            fiveWeeksBarsObject.SetActive(week5 == false ? false : true);
            fiveWeeksHorizontalObject.SetActive(week5 == false ? false : true);
        }
    }
}
