/*
 * A filter element for a from/to date pair. The two DateInput controls hold unsaved input, while
 * DateFrom and DateTo hold the committed range. OnSave copies input into the fields, and OnCancel
 * writes the fields back into the controls. GetSelectedOptions reports the committed pair under
 * the filter id as yyyy-MM-dd strings. The grid's cell width follows the orientation reported by
 * OrientationManager.
 */
using System;
using System.Collections.Generic;
using Orientation;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class OwnerFilterDateRangePrefab : IOwnerFilterPrefab
{
    [SerializeField]
    private TextMeshProUGUI filterName;
    [SerializeField]
    private TextMeshProUGUI filterDescription;
    [SerializeField]
    private Image filterIcon;
    [SerializeField]
    private GridLayoutGroup grid;
    [SerializeField]
    private DateInput dateInputFrom;
    [SerializeField]
    private DateInput dateInputTo;

    private string filterType;
    private string filterId;
    /// <summary>
    /// DateTime.MinValue, the default and the value ResetDate sets, marks a date as unset.
    /// </summary>
    private DateTime DateFrom;
    private DateTime DateTo;

    public override string FilterId => filterId;
    public override string FilterType => filterType;

    private void Start()
    {
        // The current orientation is applied at once, so the layout is right before the first
        // change event; OnDestroy unsubscribes from the static event.
        OrientationManager.OnOrientationChange += OnOrientationChange;
        OnOrientationChange(OrientationManager.CurrentOrientation);
    }

    private void OnDestroy()
    {
        OrientationManager.OnOrientationChange -= OnOrientationChange;
    }

    public override void SetFilterId(string id)
    {
        filterId = id;
    }

    public override void SetFilterType(string type)
    {
        filterType = type;
    }

    public override void SetFilterName(string name)
    {
        filterName.text = name;
    }

    public override void SetFilterDescription(string description)
    {
        filterDescription.text = description;
    }

    public override void SetFilterColor(Color color)
    {
        filterIcon.color = color;
    }

    public override string GetFilterName()
    {
        return filterName.text;
    }

    public override Dictionary<string, List<string>> GetSelectedOptions()
    {
        // Returns an empty list rather than null when either end is unset, so Save still records
        // the id, and OwnerFilterProp.ProcessDateRange ignores it because it needs exactly two
        // values.
        if (DateFrom == DateTime.MinValue || DateTo == DateTime.MinValue)
        {
            Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
            dict.Add(filterId, new List<string>());

            return dict;
        }

        Dictionary<string, List<string>> selectedOptions = new Dictionary<string, List<string>>();
        // The order is start then end, which ProcessDateRange reads as index 0 and index 1.
        selectedOptions.Add(filterId, new List<string> { DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd") });

        return selectedOptions;
    }

    public override void OnSave()
    {
        DateFrom = dateInputFrom.GetDate();
        DateTo = dateInputTo.GetDate();
    }

    /// <summary>
    /// After ClearOptions both fields are MinValue, so the controls receive MinValue here.
    /// </summary>
    public override void OnCancel()
    {
        dateInputFrom.SetValue(DateFrom);
        dateInputTo.SetValue(DateTo);
    }

    public override void ClearOptions()
    {
        ResetDate();
    }

    private void ResetDate()
    {
        dateInputFrom.Reset();
        dateInputTo.Reset();
        DateFrom = DateTime.MinValue;
        DateTo = DateTime.MinValue;
    }

    private void OnOrientationChange(OrientationType orientation)
    {
        if (orientation == OrientationType.Landscape)
        {
            LandscapeLayout();
        }
        else
        {
            PortraitLayout();
        }
    }

    private void PortraitLayout()
    {
        // Portrait cells are 190 wide and landscape cells 450, both 90 high.
        grid.cellSize = new Vector2(190, 90);
    }

    private void LandscapeLayout()
    {
        grid.cellSize = new Vector2(450, 90);
    }
}
