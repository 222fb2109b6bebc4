/*
 * Serializable container grouping a bar graph's heading, axis labels, bar values and brief texts.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BarGraphDataObject
{
    public string headingText;
    public List<string> verticalDataList;
    public List<string> horizontalDataList;
    public List<float> barsDataList;
    public List<string> dataBriefDataList;
}
