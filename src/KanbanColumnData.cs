/*
 * Holds one kanban column's header data read from a JSON node: identifiers, labels and status, the
 * card count and two totals, and whether the column shows its detail panel. Parse reads each field
 * by key and maps the JSON key show_details to ShowDetails.
 */
using SimpleJSON;

public struct KanbanColumnData
{
    public string Uuid;
    public string Label;
    public string Subtitle;
    public string Status;
    public string Code;
    public int Total;
    public double TotalGross;
    public double TotalKwh;
    public bool ShowDetails;

    public static KanbanColumnData Parse(JSONNode node)
    {
        return new KanbanColumnData
        {
            Uuid = node["uuid"].Value,
            Label = node["label"].Value,
            Subtitle = node["subtitle"].Value,
            Status = node["status"].Value,
            Code = node["code"].Value,
            Total = node["total"].AsInt,
            TotalGross = node["totalGross"].AsDouble,
            TotalKwh = node["totalKwh"].AsDouble,
            ShowDetails = node["show_details"].AsBool
        };
    }
}
