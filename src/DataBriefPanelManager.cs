/*
 * Writes dataList entries into briefTextsList in order; dataList needs at least as many entries as
 * there are texts.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DataBriefPanelManager : MonoBehaviour
{
    public List<TextMeshProUGUI> briefTextsList;

    public void SetData(List<string> dataList)
    {
        int dataIter = 0;

        foreach(var briefText in briefTextsList)
        {
            briefText.text = dataList[dataIter];
            dataIter++;
        }
    }
}
