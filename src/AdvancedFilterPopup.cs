/*
 * Builds an advanced-search form from a server response and turns the user's choices into a filter
 * map that goes back to the job board. setData rebuilds the content area with one widget per
 * search item. Date pickers write into the shared filterMap as soon as a date is picked, while
 * user dropdowns and chip groups are read only when GetFilterData runs. OnSave passes that map to
 * the board through IFilterActions and hides the popup, and ResetFilters empties both the widgets
 * and the map. setData must run before OnSave, because it supplies the filter target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysalin;
using Sysalin.JobBoard;
using UI;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Sysalin.UI.Animations;
using UnityEngine.UI;

public class AdvancedFilterPopup : MonoBehaviour
{
    /// <summary>
    /// Plays the popup's open and close animation; Open and Close only delegate to it, while
    /// ClosePopup and OnSave deactivate the object directly.
    /// </summary>
    [SerializeField] private UIModalTweenerController _uiModalAnimationController;
    [SerializeField] private RectTransform ContentWindow;
    [SerializeField] private DateInput _dateInputPrefab;
    [SerializeField] private GameObject _userInputPrefab;
    [SerializeField] private ChipsContentPrefab _chipsContentPrefab;
    [SerializeField] private ScrollRect _parentScrollRect;
    private IFilterActions _filterActions;
    /// <summary>
    /// Maps each search item's Name to its selected value; it persists across saves, so a picked
    /// date stays in it until ResetFilters runs.
    /// </summary>
    private Dictionary<string, string> filterMap = new();

    public void Open()
    {
        _uiModalAnimationController.Open();
    }
    
    public void Close()
    {
        _uiModalAnimationController.Close();
    }


    public void ClosePopup()
    {
        gameObject.SetActive(false);
    }

    public void OnSave()
    {
           _filterActions.OnFilterApply(GetFilterData());
           // Hides the popup without the Close animation once the filter data has been sent.
           gameObject.SetActive(false);
    }

    public void OnClearFilter()
    {
        ResetFilters();
    }

    public void setData(JobsKanbanBoard jobsKanbanBoard,SimpleJSON.JSONNode response)
    {
        // Old widgets are destroyed first so that repeated calls don't stack duplicate fields.
        ClearDataInTransform(ContentWindow);
        _filterActions = jobsKanbanBoard;
        
        foreach (var adItem in response["advsearchitems"].AsArray.Values)
        {
            AdvSearchItem advSearchItem = AdvSearchItem.Parse(adItem);

           // Duplicate labels collapse to one entry keyed by label, and the last code wins:
           // lookups ("Open","1") and ("Open","2") give Open → "2".
           Dictionary<string, string> convertedLookupDeleted = advSearchItem.LookupItems 
                .GroupBy(item => item.Label) // Group by Label, keeping the last occurrence
                .ToDictionary(group => group.Key, group => group.Last().Code); 
            
            // Matching ignores case; types other than date, user and lookup produce no widget.
            switch (advSearchItem.Type.ToLower())
            {
                case "date":
                    DateInput dateInput = Instantiate(_dateInputPrefab, ContentWindow);
                    dateInput.GetComponent<LabelSetter>().SetLabel(advSearchItem.Label);
                    dateInput.onDatePicked += ((t) =>
                    {
                        // The date is stored as yyyy-MM-dd under the item Name; the lambda
                        // captures this iteration's item, so each picker writes its own key.
                        filterMap[advSearchItem.Name] = t.ToString("yyyy-MM-dd");
                    }); 
                    break;
                case "user":
                    GameObject dropdownObject = Instantiate(_userInputPrefab, ContentWindow );
                    UserDropdownInput user = dropdownObject.GetOrAddComponent<UserDropdownInput>();
                    
                    // The user prefab must have children named "Lable" and "Dropdown", since the
                    // result of Find is used without a check.
                    user._title =  dropdownObject.transform.Find("Lable").GetComponent<TMPro.TMP_Text>();
                    user._userDropdown =  dropdownObject.transform.Find("Dropdown").GetComponent<TMPro.TMP_Dropdown>();
                    user.SetTitle(advSearchItem.Label);
                    user.SetWidgetCode(advSearchItem.Name);
                    user.SetDropdown(convertedLookupDeleted);
                    break;
                case "lookup":
                    ChipsContentPrefab chips = Instantiate(_chipsContentPrefab, ContentWindow);
                    chips.SetTitle(advSearchItem.Label);
                    chips.SetWidgetCode(advSearchItem.Name);
                    chips.SetParentScrollRectToConflictManager(_parentScrollRect);
                    chips.SetChipsData(convertedLookupDeleted);
                    break;
                default:
                    break;
            }
        }
    }

    private static void ClearDataInTransform(Transform transform)
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Adds to the existing map; a dropdown or chip group with no selection removes its entry, and
    /// a dropdown value of "None" counts as no selection.
    /// </summary>
    public Dictionary<string, string> GetFilterData()
    {
        // A non-empty dropdown value other than "None" is stored under the widget code; otherwise
        // the key is removed, so clearing a dropdown also drops a value saved earlier.
        foreach (UserDropdownInput userDropdownInput in ContentWindow.gameObject.GetComponentsInChildren<UserDropdownInput>())
        {
            if (!string.IsNullOrEmpty(userDropdownInput.GetValue()) && userDropdownInput.GetValue() != "None" )
            {
                filterMap[userDropdownInput.GetWidgetCode()] = userDropdownInput.GetValue();

            }
            else
            {
                filterMap.Remove(userDropdownInput.GetWidgetCode());
            }
        }
        
        foreach (ChipsContentPrefab chipsContentPrefab in ContentWindow.gameObject.GetComponentsInChildren<ChipsContentPrefab>())
        {
            if (!string.IsNullOrEmpty(chipsContentPrefab.GetValue()))
            {
                filterMap[chipsContentPrefab.GetWidgetCode()] = chipsContentPrefab.GetValue();

            } 
            else
            {
                filterMap.Remove(chipsContentPrefab.GetWidgetCode());
            }
        }
     // Returns the field itself, not a copy, so the caller shares the live map.
     return filterMap;
    }

    private void ResetFilters()
    {
        foreach (DateInput dateInput in ContentWindow.gameObject.GetComponentsInChildren<DateInput>())
        {
            dateInput.Reset();
        }
        foreach (UserDropdownInput userDropdownInput in ContentWindow.gameObject.GetComponentsInChildren<UserDropdownInput>())
        {
            userDropdownInput.UnSelect();
        }
        foreach (ChipsContentPrefab chipsContentPrefab in ContentWindow.gameObject.GetComponentsInChildren<ChipsContentPrefab>())
        {
            chipsContentPrefab.UnselectAllChips();
        }
        // Clearing before replacing also empties any dictionary GetFilterData already returned,
        // because that was this same instance.
        filterMap.Clear();
        filterMap = new Dictionary<string, string>();
    }
}
