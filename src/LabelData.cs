using UnityEngine;


/// <summary>
/// Sample of Info Data for any labels to display
/// </summary>
public struct LabelData
{
    /// <summary>
    /// Label is fixed at construction. Value is mutable, but only on that struct copy.
    /// </summary>
    public readonly string Label;
    public string Value;
    public LabelData(string label, string value)
    {
        Label = label;
        Value = value;
    }
}
