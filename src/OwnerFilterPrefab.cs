/*
 * A multi-select filter element in which AddOption creates one toggle per option. Toggle changes
 * edit tempSelectedOptions, the pending set. OnSave copies the pending set into selectedOptions,
 * the committed set. OnCancel resets the toggles from the committed set and rebuilds the pending
 * one. GetSelectedOptions exposes the committed list under the filter id, and the grid's column
 * count follows the orientation.
 */
using UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Orientation;

public class OwnerFilterPrefab : IOwnerFilterPrefab
{
    [SerializeField]
    private TextMeshProUGUI filterName;
    [SerializeField]
    private TextMeshProUGUI filterDescription;
    [SerializeField]
    private LabelSetter selectOptionPrefab;
    [SerializeField]
    private Transform content;
    [SerializeField]
    private GridLayoutGroup grid;
    [SerializeField]
    private Image filterIcon;

    /// <summary>
    /// GetSelectedOptions hands out this same list instance, so a caller holding it sees later
    /// OnSave and ClearOptions changes.
    /// </summary>
    private readonly List<string> selectedOptions = new();
    private string filterType;
    private string filterId;

    private List<Toggle> toggles = new();
    /// <summary>
    /// OnCancel replaces this list, which still works because the toggle listeners read the field
    /// each time they fire.
    /// </summary>
    private List<string> tempSelectedOptions = new();

    public override string FilterId => filterId;
    public override string FilterType => filterType;

    private void Start()
    {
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

    /// <summary>
    /// key is the option id stored in selections, and value is the label shown.
    /// </summary>
    public void AddOption(string key, string value)
    {
        var prefab = Instantiate(selectOptionPrefab, content);

        prefab.SetId(key);
        prefab.SetLabel(value);

        // Toggle fires this only on a real state change, so each key is added once when turned on
        // and removed when turned off.
        prefab.GetComponent<Toggle>().onValueChanged.AddListener((isOn) =>
        {
            if (isOn)
            {
                tempSelectedOptions.Add(key);
            }
            else
            {
                tempSelectedOptions.Remove(key);
            }
        });

        // OnCancel later reads the option id through a LabelSetter on the same object as this
        // Toggle.
        toggles.Add(prefab.GetComponent<Toggle>());
    }

    public override void OnSave()
    {
        selectedOptions.Clear();
        selectedOptions.AddRange(tempSelectedOptions);
    }

    /// <summary>
    /// Setting isOn fires the listeners, which edit tempSelectedOptions. The copy at the end then
    /// overwrites the pending set so it exactly equals the committed set.
    /// </summary>
    public override void OnCancel()
    {
        foreach (Toggle toggle in toggles)
        {
            var labelSetter = toggle.GetComponent<LabelSetter>();
            string key = labelSetter.Id;

            if (selectedOptions.Contains(key))
            {
                toggle.isOn = true;
            }
            else
            {
                toggle.isOn = false;
            }
        }

        tempSelectedOptions = new List<string>(selectedOptions);
    }

    public override Dictionary<string, List<string>> GetSelectedOptions()
    {
        // Returning null makes OwnerFilterController.Save skip this filter entirely.
        if (selectedOptions.Count == 0)
        {
            return null;
        }

        Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
        dict.Add(filterId, selectedOptions);

        return dict;
    }

    public override void ClearOptions()
    {
        // Turning each toggle off first lets its listener remove the key, and then both lists are
        // emptied outright.
        toggles.ForEach(toggle => toggle.isOn = false);
        selectedOptions.Clear();
        tempSelectedOptions.Clear();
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
        // Portrait uses a constraint count of 1 centred, and landscape uses 2 aligned right.
        grid.constraintCount = 1;
        grid.childAlignment = TextAnchor.MiddleCenter;
    }

    private void LandscapeLayout()
    {
        grid.constraintCount = 2;
        grid.childAlignment = TextAnchor.MiddleRight;
    }
}
