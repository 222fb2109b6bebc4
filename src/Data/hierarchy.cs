/*
 * Turns JSON nodes read with SimpleJSON into value-type statistics records. CanvasStatistics.Parse
 * copies each known key into its matching field and leaves a field at its default when the key is
 * missing. The three summary lists are built by handing each array element to SummaryUnit.Parse,
 * which falls back to an empty label and a zero count. IsNull then tells whether parsing set
 * anything, by comparing the result with a default struct.
 */
namespace Data
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using SimpleJSON;


    /// <summary>
    /// A label with its count, one entry of a summary list. Label can only be set inside the
    /// struct, by the constructor or by Parse.
    /// </summary>
    public struct SummaryUnit
    {
        public string Label {
            get;
            private set;
        }
        public int Count;

        public SummaryUnit(string newLable, int newCount)
        {
            Label = newLable;
            Count = newCount;
        }

        /// <summary>
        /// A missing key gives an empty label or a zero count, so a partial entry still yields a
        /// usable unit.
        /// </summary>
        public static SummaryUnit Parse(JSONNode node)
        {
            return new SummaryUnit
            {
                Label = node.HasKey("label") ? node["label"].Value : "",
                Count = node.HasKey("count") ? node["count"].AsInt : 0
            };
        }
    }
#nullable enable
    /// <summary>
    /// A statistics record filled by Parse. Any field left unset keeps its default: null for
    /// strings and lists, zero for numbers, and TimeSpan.Zero for Time.
    /// </summary>
    public struct CanvasStatistics
    {
        /// <summary>
        /// A null list means the key was absent from the JSON. A present but empty array gives an
        /// empty list instead.
        /// </summary>
        public List<SummaryUnit>? CanvasSummary;
        public List<SummaryUnit>? DecisionSummary;
        public List<SummaryUnit>? LoopingSummary;

        public string Uuid { get; private set; }
        public string V;
        public string Feature;
        public TimeSpan Time;
        public int Appointments;
        public int Sales;
        public int AssistedSales;
        public int TotalSales;
        public int Sits;
        public int AssistedSits;
        public int TotalSits;
        public int Cancels;
        public int AssistedCancels;
        public int TotalCancels;
        public string PullThru;
        public int Looping;
        public int Dq;
        public int Knocked;
        public int Decision;
        public int Total;

        /// <summary>
        /// Compares the struct field by field with a default struct, and lists are compared by
        /// reference. So any non-null list, even an empty one, makes the result false. A node whose
        /// keys are all absent or zero makes it true.
        /// </summary>
        public bool IsNull()
        {
            CanvasStatistics finalObject = default;

            return Equals(finalObject);
        }
        
         /// <summary>
         /// Hours and minutes, whole days counted in the hours: 26 hours 5 minutes prints
         /// "26h : 05m".
         /// </summary>
         public string GetFormattedTime() =>$"{(int)Time.TotalHours:D2}h : {Time.Minutes:D2}m";
        

        /// <summary>
        /// Each known key is read on its own and in no required order. Keys not listed here are
        /// ignored.
        /// </summary>
        public static CanvasStatistics Parse(JSONNode node)
        {
            var finalObject = new CanvasStatistics();
            
            if (node.HasKey("canvasSummary"))
            {
                finalObject.CanvasSummary = new List<SummaryUnit>();
                foreach (var each in node["canvasSummary"].AsArray)
                {
                    finalObject.CanvasSummary.Add(SummaryUnit.Parse(each.Value));
                }
            }

            if (node.HasKey("decisionSummary"))
            {
                finalObject.DecisionSummary = new List<SummaryUnit>();
                foreach (var each in node["decisionSummary"].AsArray)
                {
                    finalObject.DecisionSummary.Add(SummaryUnit.Parse(each.Value));
                }
            }

            if (node.HasKey("loopingSummary"))
            {
                finalObject.LoopingSummary  = new List<SummaryUnit>();
                foreach (var each in node["loopingSummary"].AsArray)
                {
                    finalObject.LoopingSummary.Add(SummaryUnit.Parse(each.Value));
                }
            }
            
            if (node.HasKey("uuid"))
            {
                finalObject.Uuid = node["uuid"].Value;
            }
            
            if (node.HasKey("v"))
            {
                finalObject.V = node["v"].Value;
            }

            if (node.HasKey("feature"))
            {
                finalObject.Feature = node["feature"].Value;
            }


            // Time arrives as hours and minutes separated by one colon, so "26:05" gives 26 hours
            // 5 minutes. Each half is parsed on its own, so "3:xx" keeps 3 hours. Minutes above 59
            // roll over: "1:90" gives 2 hours 30 minutes, which prints as "02h : 30m". Text
            // without exactly one colon, such as "90" or "1:2:3", leaves Time at zero.
            if (node.HasKey("time"))
            {
                string hhmm = node["time"].Value;
                TimeSpan result = TimeSpan.Zero;

                if (hhmm.Contains(":"))
                {
                    string[] parts = hhmm.Split(':');
                    if (parts.Length == 2)
                    {
                        if (int.TryParse(parts[0], out int hours))
                        {
                            result += TimeSpan.FromHours(hours);
                        }

                        if (int.TryParse(parts[1], out int minutes))
                        {
                            result += TimeSpan.FromMinutes(minutes);
                        }
                    }
                }

                finalObject.Time = result;
            }
            

            if (node.HasKey("appointments"))
            {
                finalObject.Appointments = node["appointments"].AsInt;
            }

            if (node.HasKey("sales"))
            {
                finalObject.Sales = node["sales"].AsInt;
            }

            if (node.HasKey("assistedSales"))
            {
                finalObject.AssistedSales = node["assistedSales"].AsInt;
            }

            if (node.HasKey("totalSales"))
            {
                finalObject.TotalSales = node["totalSales"].AsInt;
            }

            if (node.HasKey("sits"))
            {
                finalObject.Sits = node["sits"].AsInt;
            }

            if (node.HasKey("assistedSits"))
            {
                finalObject.AssistedSits = node["assistedSits"].AsInt;
            }

            if (node.HasKey("totalSits"))
            {
                finalObject.TotalSits = node["totalSits"].AsInt;
            }

            if (node.HasKey("cancels"))
            {
                finalObject.Cancels = node["cancels"].AsInt;
            }

            if (node.HasKey("assistedCancels"))
            {
                finalObject.AssistedCancels = node["assistedCancels"].AsInt;
            }

            if (node.HasKey("totalCancels"))
            {
                finalObject.TotalCancels = node["totalCancels"].AsInt;
            }

            // This key contains a space, and its value is kept as text rather than a number.
            if (node.HasKey("pull thru"))
            {
                finalObject.PullThru = node["pull thru"].Value;
            }

            if (node.HasKey("looping"))
            {
                finalObject.Looping = node["looping"].AsInt;
            }

            if (node.HasKey("dq"))
            {
                finalObject.Dq = node["dq"].AsInt;
            }

            if (node.HasKey("knocked"))
            {
                finalObject.Knocked = node["knocked"].AsInt;
            }

            if (node.HasKey("decision"))
            {
                finalObject.Decision = node["decision"].AsInt;
            }

            // Total is taken as sent and is not computed here from the other counts.
            if (node.HasKey("total"))
            {
                finalObject.Total = node["total"].AsInt;
            }
            
            return finalObject;
        }
    }
}
