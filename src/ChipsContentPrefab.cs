/*
 * Builds a single-choice chip group from a title-to-value dictionary and reports the value of the
 * chosen chip. Each chip's callback toggles the stored selected title, and GetValue maps that
 * title back through the dictionary. UnselectAllChips clears both this state and the chip
 * manager's.
 */
using My_Day.Widget.Chips;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ChipsContentPrefab : MonoBehaviour
{
    [SerializeField]
    private TMP_Text widgetTitle;

    [SerializeField]
    private ChipManager _chipManager;

    [SerializeField]
    private ScrollConflictManager _conflictManager;

    private string _widgetTitle;
    private string _widgetCode;

    private string _selectedChipTitle;
    private Dictionary<string, string> _optionsDictionary;
    public void SetChipsData(Dictionary<string, string> keyValuePairs)
    {
        _optionsDictionary = keyValuePairs;

        // Create chips for chip manager
        List<ChipData> chipList = new List<ChipData>();
        foreach (var title in _optionsDictionary.Select(item => item.Key).ToList())
        {
            // Clicking the chip that is already selected clears the selection, and any other chip
            // replaces it, so at most one title is held.
            chipList.Add(new ChipData(title, () =>
            {
                if (title.Equals(_selectedChipTitle))
                {
                    _selectedChipTitle = "";
                    return;
                }
                _selectedChipTitle = title;
            }));
        }

        _chipManager.CreateChips(chipList);
    }

    public void SetTitle(string title)
    {
        widgetTitle.text = title;
    }

    public void SetWidgetCode(string code)
    { 
        _widgetCode = code;
    }

    public void SetParentScrollRectToConflictManager(ScrollRect parentScrollRect)
    {
        _conflictManager.setParentScrollRect(parentScrollRect);
    }

    public string GetWidgetCode()
    {
        return _widgetCode;
    }

    public string GetValue()
    {
        // Returns empty when nothing is selected. Otherwise it returns the dictionary value for
        // the selected title; for example, title "Yes" mapped to "1" returns "1".
        if (string.IsNullOrEmpty(_selectedChipTitle))
            return "";

        return _optionsDictionary[_selectedChipTitle];
    }

    public void UnselectAllChips()
    {
        _selectedChipTitle = "";
        _chipManager.UnselectAllChips();
    }
}
