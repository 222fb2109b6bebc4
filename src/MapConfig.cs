/*
 * Holds map provider switches and a Nearmaps bounding box as static state, with Reset restoring
 * the defaults. The box can be built from built-in coordinates, from one filled-in value, from
 * four values or from a JSON node.
 */
using System.Globalization;

using SimpleJSON;

#nullable enable
public static class MapConfig
{
    public static bool IsAppleMapsEnabled = true;
    public static bool IsNearMapsEnabled = true;
    public static bool IsHailTraceEnabled = false;
    /// <summary>
    /// default sets all four bounds to 0; it does not run the constructors below.
    /// </summary>
    public static NearmapsBoundingBox NearmapsBoundingBox = default;
    
    public static void Reset()
    {
        IsAppleMapsEnabled = true;
        IsNearMapsEnabled = true;
        IsHailTraceEnabled = false;
        NearmapsBoundingBox = default;
    }
}

public struct NearmapsBoundingBox
{
    public readonly float MinLat, MaxLat, MinLong, MaxLong;

    /// <summary>
    /// Passing -1, or no argument, uses the built-in bounds. Any other value is copied into all
    /// four fields.
    /// </summary>
    public NearmapsBoundingBox(float defaultValue = -1)
    {
        if (defaultValue == -1)
        {
            // InvariantCulture makes the '.' parse the same on every device culture.
            MinLat = float.Parse("38.7916", CultureInfo.InvariantCulture);
            MaxLat = float.Parse("38.9955", CultureInfo.InvariantCulture);
            MinLong = float.Parse("-77.1198", CultureInfo.InvariantCulture);
            MaxLong = float.Parse("-76.9094", CultureInfo.InvariantCulture);
        }
        else
        {
            MinLat = defaultValue;
            MaxLat = defaultValue;
            MinLong = defaultValue;
            MaxLong = defaultValue;
        }
    }

    public NearmapsBoundingBox(float minLat, float maxLat, float minLong, float maxLong)
    {
        MinLat = minLat;
        MaxLat = maxLat;
        MinLong = minLong;
        MaxLong = maxLong;
    }

    public NearmapsBoundingBox(JSONNode node)
    {
        // The JSON keys use "Lon", not "Long". A missing key gives 0 for that bound.
        if (node.HasKey("nearmaps_minLat")) MinLat = node["nearmaps_minLat"].AsFloat;
        else MinLat = 0f;
        if (node.HasKey("nearmaps_maxLat")) MaxLat = node["nearmaps_maxLat"].AsFloat;
        else MaxLat = 0f;
        if (node.HasKey("nearmaps_minLon")) MinLong = node["nearmaps_minLon"].AsFloat;
        else MinLong = 0f;
        if (node.HasKey("nearmaps_maxLon")) MaxLong = node["nearmaps_maxLon"].AsFloat;
        else MaxLong = 0f;
    }
}
