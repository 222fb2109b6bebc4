/*
 * Holds app-wide settings as mutable static fields that other code reads and overwrites at
 * runtime, with Reset restoring the starting values.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AppConfig
{
    public static bool IsThemeSystemEnabled = false;
    /// <summary>
    /// 1800 seconds is 30 minutes.
    /// </summary>
    public static int TimeExclusionInSecond = 1800;
    public static bool ForceCalenderScheduler = false;
    public static bool ShowExtendedMenu = false;
    public static List<string> DisableMenuFeatures = new List<string>
    {
        "My day native", "Map", "CRM"
    };
    public static bool CanAssign = true;
    public static string DefaultAssigneeUuid = string.Empty;
    public static Dictionary<string, bool> FeatureStates = new Dictionary<string, bool>()
    {
        {"Design Request", true}, {"Solar", true}, {"Commercial", true}, {"Proposal", true},
    };

    /// <summary>
    /// Reset does not touch DisableMenuFeatures, so its contents carry over a reset.
    /// </summary>
    public static void Reset()
    {
        TimeExclusionInSecond = 1800;
        IsThemeSystemEnabled = false;
        ForceCalenderScheduler = false;
        ShowExtendedMenu = false;
        CanAssign = true;
        DefaultAssigneeUuid = string.Empty;
        // A new dictionary is assigned here rather than the old one being cleared, so code still
        // holding the previous instance keeps its old entries.
        FeatureStates = new Dictionary<string, bool>()
        {
            {"Design Request", true}, {"Solar", true}, {"Commercial", true}, {"Proposal", true},
        };
    }
}
