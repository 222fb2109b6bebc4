/*
 * Serializable data shapes for a statistics payload: a root holding scalar metrics, identifiers
 * and three label-and-count summary lists. time, appointments, sales, sits and assistedSales are
 * strings, while looping, dq, knocked, decision and total are ints.
 */
using System.Collections.Generic;

[System.Serializable]
public class CanvasSummary
{
    public string label;
    public int count;

}

[System.Serializable]
public class DecisionSummary
{
    public string label;
    public int count;
}

[System.Serializable]
public class LoopingSummary
{
    public string label;
    public int count;
}

[System.Serializable]
public class StatisticsRoot
{
    public string time;
    public string appointments;
    public string sales;
    public string sits;
    public string assistedSales;
    public int looping;
    public int dq;
    public int knocked;
    public int decision;
    public int total;
    public string uuid;
    public string v;
    public string feature;
    public List<CanvasSummary> canvasSummary = new List<CanvasSummary>();
    public List<DecisionSummary> decisionSummary = new List<DecisionSummary>();
    /// <summary>
    /// All three lists start as empty instances, so a freshly constructed root never exposes a null
    /// list.
    /// </summary>
    public List<LoopingSummary> loopingSummary = new List<LoopingSummary>();
}
