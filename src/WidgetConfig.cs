/*
 * Holds widget switches as mutable static state that Reset returns to all-off.
 */
using System.Collections.Generic;

public static class WidgetConfig
{
    public static bool IsWebBasedSalesMetricsEnabled = false;

    public static Dictionary<string, bool> WidgetStates = new Dictionary<string, bool>()
    {
        {"SalesMetrics", false},
    };
    
    public static void Reset()
    {
        IsWebBasedSalesMetricsEnabled = false;
        // A fresh dictionary is assigned, so references held to the old one are not reset.
        WidgetStates = new Dictionary<string, bool>()
        {
            {"SalesMetrics", false},
        };
    }
}
