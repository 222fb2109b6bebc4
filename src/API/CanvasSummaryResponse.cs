/*
 * Turns a parsed SimpleJSON response into plain objects. CanvasSummaryData reads the column names,
 * the rows as RecordData, the tooltips and the version string, and each RecordData stores its
 * ColumnValue cells keyed by label. Every constructor reads only the keys that are present, so a
 * missing key leaves that member at its default: null, 0 or an empty collection. ColumnValue keeps
 * the cell text as given and turns durations, percentages and plain numbers into one double only
 * when GetValue is called.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace API
{
    public sealed class RecordData
    {
        public string ParamName { get; set; }
        public string ParamParent { get; set; }
        public string ParamTeamCode { get; set; }
        public int ParamType { get; set; }
        public int ParamSelf { get; set; }
        
        /// <summary>
        /// Keyed by each cell's label. Dictionary.Add throws when two cells share a label or a cell
        /// has no label (a null key), so the constructor fails on such input.
        /// </summary>
        public Dictionary<string, ColumnValue> Values = new Dictionary<string, ColumnValue>();
        
        public RecordData(JSONNode node)
        {
            if (node.HasKey("PARAM_Name")) ParamName = node["PARAM_Name"];
            if (node.HasKey("PARAM_parent")) ParamParent = node["PARAM_parent"];
            if (node.HasKey("PARAM_teamCode")) ParamTeamCode = node["PARAM_teamCode"];
            if (node.HasKey("PARAM_type")) ParamType = node["PARAM_type"].AsInt;
            if (node.HasKey("PARAM_self")) ParamSelf = node["PARAM_self"].AsInt;
            if (node.HasKey("values"))
            {
                // Iterating a SimpleJSON array yields key/value pairs, so each element node is
                // read through .Value.
                foreach (var valueEntry in node["values"].AsArray)
                {
                    var val = new ColumnValue(valueEntry.Value);
                    Values.Add(val.Label, val);
                }
            }
        }
        
        public sealed class ColumnValue
        {
            public string Label;
            public string Value;

            public ColumnValue(JSONNode node)
            {
                if (node.HasKey("label")) Label = node["label"];
                if (node.HasKey("value")) Value = node["value"];
            }

            /// <summary>
            /// Durations come back as total seconds, percentages as the number without its sign,
            /// and plain numbers as themselves. Blank text gives 0.
            /// </summary>
            public double GetValue()
            {
                if (string.IsNullOrWhiteSpace(Value))
                    return 0;

                // Check if the value is in "hh:mm:ss" format
                if (Value.Contains(":"))
                {
                    // Stays zero when the text splits into neither two nor three parts, so
                    // "1:2:3:4" returns 0.
                    TimeSpan timeSpan = new TimeSpan();
                    
                    // Split the time component by ':'
                    string[] timeParts = Value.Split(':');
                    
                    // If it has two parts, read them as minutes and seconds
                    if (timeParts.Length == 2)
                    {
                        // Two parts are minutes and seconds: "5:30" gives 330. int.Parse throws on
                        // any part that is not a whole number, such as "5:3.5".
                        timeSpan = new TimeSpan(0, int.Parse(timeParts[0]), int.Parse(timeParts[1]));
                    }
                    
                    // If it's hh:mm:ss (standard format)
                    if (timeParts.Length == 3)
                    {
                        // "1:02:03" gives 3600 + 120 + 3 = 3723 seconds.
                        timeSpan = new TimeSpan(int.Parse(timeParts[0]), int.Parse(timeParts[1]), int.Parse(timeParts[2]));
                    }

                    return timeSpan.TotalSeconds;
                }
                else if (Value.Contains("%"))
                {
                    // Remove '%' and try to parse the value as an int, then as a float
                    if (int.TryParse(Value.Replace("%", "").Trim(), out int percentValue))
                    {
                        // "45 %" gives 45. A decimal such as "12.5%" fails the int parse and falls
                        // through to the float parse.
                        return percentValue;
                    }
                    else if (float.TryParse(Value.Replace("%", "").Trim(), out float percentValue2))
                    {
                        return percentValue2;
                    }
                }
                else
                {
                    // Plain values are read as whole numbers, then as decimals; other text gives
                    // 0.
                    if (int.TryParse(Value.Trim(), out int plainValue))
                    {
                        return plainValue;
                    }
                    else if (double.TryParse(Value.Trim(), out double plainValue2))
                    {
                        return plainValue2;
                    }
                }

                // Reached when a percent or plain value parses as neither an int nor a decimal
                // number.
                return 0;
            }            
        }
    }

    public sealed class Tooltip
    {
        public string Status;
        public string Value;

        /// <summary>
        /// Each field stays null when its key is absent.
        /// </summary>
        public Tooltip(JSONNode node)
        {
            if (node.HasKey("status")) Status = node["status"];
            if (node.HasKey("value")) Value = node["value"];
        }
    }

    public sealed class CanvasSummaryData
    {
        public string Version;
        public List<string> Columns = new List<string>();
        public List<RecordData> Data = new List<RecordData>();
        public List<Tooltip> Tooltips = new List<Tooltip>();

        /// <summary>
        /// Rows are built in array order, so Data[i] matches the i-th entry of "data".
        /// </summary>
        public CanvasSummaryData(JSONNode node)
        {
            if (node.HasKey("columns"))
            {
                foreach (var column in node["columns"].AsArray)
                {
                    Columns.Add(column.Value);
                }
            }

            if (node.HasKey("data"))
            {
                foreach (var column in node["data"].AsArray)
                {
                    Data.Add(new RecordData(column.Value));
                }
            }

            if (node.HasKey("tooltips"))
            {
                foreach (var column in node["tooltips"].AsArray)
                {
                    Tooltips.Add(new Tooltip(column.Value));
                }
            }

            if (node.HasKey("v")) Version = node["v"];
        }
    }
}
