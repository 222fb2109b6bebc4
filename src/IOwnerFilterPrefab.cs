/*
 * Abstract MonoBehaviour contract for filter components: read-only id and type paired with
 * setters, display setters for name, description and color, save and cancel hooks, and a way to
 * clear and read back the chosen options.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class IOwnerFilterPrefab : MonoBehaviour
{
    public abstract string FilterId { get; }
    public abstract string FilterType { get; }

    public abstract void SetFilterId(string id);
    public abstract void SetFilterType(string type);
    public abstract void SetFilterName(string name);
    public abstract void SetFilterDescription(string description);
    public abstract void SetFilterColor(Color color);
    public abstract string GetFilterName();
    public abstract void OnSave();
    public abstract void OnCancel();
    public abstract void ClearOptions();
    /// <summary>
    /// Selected options come back grouped under string keys, each with a list of string values;
    /// what the keys mean is up to each implementer.
    /// </summary>
    public abstract Dictionary<string, List<string>> GetSelectedOptions();
}
