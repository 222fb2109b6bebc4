/*
 * Builds the filter modal for a list view and collects the user's choices into a shared
 * name-to-value dictionary. On open it either rebuilds the controls from the list's model data,
 * or, when the same title is opened again, keeps the existing controls and sets them from the
 * stored dictionary. Each generated dropdown or date control writes its own filter key, and the
 * quick-filter and sorting dropdowns write the "filter" and "sortname" keys. Apply joins the
 * dictionary into a string of "&key=value" pairs, raises OnAdvanceFiltersApplied with it and
 * closes the modal. ResetUI runs before GenerateUI, so old controls are destroyed and their map
 * entries are cleared before new ones are added.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using TMPro;
using System;
using System.Globalization;
using System.Linq;

namespace Sysalin.NavigationMenu
{
    public class AdvanceFilterPopup : MonoBehaviour
    {
        [SerializeField]
        private Sysalin.UI.Animations.UIModalTweenerController _uiModalTweenerController = null;

        [SerializeField, Space(10)]
        private GameObject _fixedFilterContainerObject = null;
        [SerializeField]
        private GameObject _quickFiltersObject = null;
        [SerializeField]
        private TMP_Dropdown _quickFiltersDropdown = null;
        [SerializeField]
        private GameObject _sortingObject = null;
        [SerializeField]
        private TMP_Dropdown _sortingDropdown = null;

        [SerializeField, Space(10)] 
        private GameObject _dropdownPrefab = null;
        
        [SerializeField] 
        private GameObject _dateTimePrefab = null;
      
        [SerializeField] 
        private RectTransform _filterContent = null;

        /// <summary>
        /// Model currently shown. It is replaced on every Open and read later by the dropdown
        /// handlers, SetUI and the setup methods.
        /// </summary>
        private ListViewModelData _data = null;
        /// <summary>
        /// Every control instantiated under _filterContent, kept so that ResetUI can destroy it on
        /// the next rebuild.
        /// </summary>
        private List<GameObject> _listOfGeneratedUI = new List<GameObject>();
        /// <summary>
        /// Filter name to value, already in the form Apply writes: an escaped lookup code, a date
        /// as MM/dd/yyyy, or "" for none. It survives Cancel and reopening, which is how SetUI
        /// restores choices.
        /// </summary>
        private Dictionary<string, string> _query = new Dictionary<string, string>();
        /// <summary>
        /// Keys are "&lt;name&gt;,dropdown" or "&lt;name&gt;,date". SetUI splits each key on the
        /// comma to get the query key and the restore path.
        /// </summary>
        private Dictionary<string, GameObject> _generatedUIObjects = new Dictionary<string, GameObject>();
        
        /// <summary>
        /// Title of the model whose controls are built now. Open compares it with the new title.
        /// ResetFilters sets it to "", so the next Open with a non-empty title rebuilds.
        /// </summary>
        private string _lastOpenFeatureName = null;
        public event Action<string> OnAdvanceFiltersApplied;

        /// <summary>
        /// Opening the same model twice: the first call clears the query and builds the controls;
        /// the second keeps them and only sets them from _query.
        /// </summary>
        public void Open(ListViewModelData data)
        {
            _data = data;
            _uiModalTweenerController.Open();
         
            // Two models with the same title share controls and query state here, because only the
            // title is compared.
            if (_lastOpenFeatureName == _data.title)
            {
                SetUI();
            }
            else
            {
                // Cleared before ResetUI, which then seeds the "filter" and "sortname" keys again
                // with "".
                _query.Clear();

                _lastOpenFeatureName = _data.title;
                ResetUI();
                GenerateUI();
            }
        }

        private void GenerateUI()
        {
            SetupQuickFilterDropdown();
            SetupSortingDropdown();

            // Both setup calls above set activeSelf first, so this line must follow them; the
            // container is hidden only when both rows are hidden.
            _fixedFilterContainerObject.SetActive(_sortingObject.activeSelf || _quickFiltersObject.activeSelf);

            foreach (AdvancedSearchItemData filterItemData in _data.advsearchitems)
            {
                if (filterItemData.IsDropdownType())
                {
                    //handle dropdown case
                    List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();
                    // "None" sits at option 0, so option i maps to labelled lookup i-1. Example:
                    // lookup labels [A, blank, B] give options None, A, B, and picking option 2
                    // gives LabelledLookup()[1], which is B.
                    optionData.Add(new TMP_Dropdown.OptionData("None"));
                    foreach (AdvancedSearchItemData.LookupItemData item in filterItemData.lookup)
                    {
                        if (!string.IsNullOrWhiteSpace(item.Label))
                        {
                            optionData.Add(new TMP_Dropdown.OptionData(item.Label));
                        }
                    }

                    // A dropdown with no labelled entries is skipped; later filters are still built.
                    if (optionData.Count == 1)
                    {
                        continue;
                    }
                    else
                    {
                        GameObject dropDown = Instantiate(_dropdownPrefab, _filterContent);
                        dropDown.GetComponent<global::UI.LabelSetter>().SetLabel(filterItemData.Label);
                        
                        _listOfGeneratedUI.Add(dropDown);

                        TMP_Dropdown dropdown = dropDown.GetComponentInChildren<TMP_Dropdown>();
                        dropdown.ClearOptions();
                        dropdown.AddOptions(optionData);

                        // The lambda captures this loop-body local, so each listener writes under
                        // its own filter's name.
                        string currentFilterItemName = filterItemData.Name;
                        _generatedUIObjects[currentFilterItemName + ",dropdown"] = dropdown.gameObject;

                        dropdown.onValueChanged.AddListener((int index) =>
                        {
                            // Choosing "None" stores "" rather than removing the key, so Apply
                            // still emits "name=" for this filter.
                            if (index == 0)
                            {
                                _query[currentFilterItemName] = "";
                            }
                            else
                            {
                                if (filterItemData != null)
                                {
                                    // Option index minus one is used as an index into the lookup
                                    // entries that have a label, matching how the options were built.
                                    _query[currentFilterItemName] =
                                        Uri.EscapeDataString(filterItemData.LabelledLookup()[index - 1].Code);
                                }
                            }
                        });
                    }
                }
                else
                {
                    //handle date case
                    GameObject dateTime = Instantiate(_dateTimePrefab, _filterContent);
                    dateTime.GetComponent<global::UI.LabelSetter>().SetLabel(filterItemData.Label);
                    _listOfGeneratedUI.Add(dateTime);

                    string currentFilterItemName = filterItemData.Name;

                    global::UI.DateInput dateInput = dateTime.GetComponent<global::UI.DateInput>();
                    _generatedUIObjects[currentFilterItemName + ",date"] = dateInput.gameObject;
                    // The invariant culture keeps the month/day/year order and digits fixed
                    // whatever the device locale is.
                    dateInput.onDatePicked += (x) => { _query[currentFilterItemName] = x.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture); };
                }
            }
        }

        /// <summary>
        /// Seeds the two fixed keys with "", so Apply always sends them even if neither fixed
        /// dropdown was touched. It then empties the fixed dropdowns and destroys the generated
        /// controls.
        /// </summary>
        private void ResetUI()
        {
            _query["filter"] = "";
            _query["sortname"] = "";
            // The setup methods only append options, so without this clear the options would
            // double on each rebuild.
            _quickFiltersDropdown.ClearOptions();
            _sortingDropdown.ClearOptions();
            _generatedUIObjects.Clear();

            foreach (GameObject item in _listOfGeneratedUI)
            {
                Destroy(item);
            }

            _listOfGeneratedUI.Clear();
        }

        /// <summary>
        /// Sets each generated control from _query. For a dropdown, the stored escaped code is
        /// matched back to its option index.
        /// </summary>
        private void SetUI()
        {
            if (_data == null)
            {
                return;
            }

            foreach (var fieldPair in _generatedUIObjects)
            {
                // Part [0] is the filter name, which is also the _query key; part [1] is "date" or
                // "dropdown".
                string[] fieldPairKeys = fieldPair.Key.Split(',');
                
                string fieldName = fieldPairKeys[0];

                // A control with no stored value is skipped; the rest are still restored.
                if (_query.ContainsKey(fieldName) == false)
                {
                    continue;
                }

                if (fieldPairKeys[1] == "date")
                {
                    fieldPair.Value.GetComponent<global::UI.DateInput>().SetValue(_query[fieldName]);
                }
                else
                {
                    AdvancedSearchItemData data = _data.GetAdvanceSearchItem(fieldName);
                    string label = _query[data.Name];
                    int index = 0;
                    // The stored value is the escaped code, so each code is escaped before
                    // comparing. Only entries with a label have an option. With no match the
                    // control falls back to index 0, "None".
                    var lookup = data.LabelledLookup();
                    for (int i = 0; i < lookup.Count; i++)
                    {
                        if (Uri.EscapeDataString(lookup[i].Code) == label)
                        {
                            index = i + 1;
                            break;
                        }
                    }

                    fieldPair.Value.GetComponent<TMP_Dropdown>().value = index;
                }
            }
        }

        /// <summary>
        /// Hides the quick-filter row when the list is empty. Otherwise it offers one option per
        /// labelled entry, in list order, and selects the first. _query["filter"] is written only
        /// by OnQuickFilterValueChange.
        /// </summary>
        private void SetupQuickFilterDropdown()
        {
            if (_data.quickfilter.Count == 0)
            {
                _quickFiltersObject.SetActive(false);
                return;
            }
            
            _quickFiltersObject.SetActive(true);

            List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();

            foreach (QuickFilterItemData item in _data.quickfilter)
            {
                if (!string.IsNullOrWhiteSpace(item.Label))
                {
                    optionData.Add(new TMP_Dropdown.OptionData(item.Label));
                }
            }

            _quickFiltersDropdown.AddOptions(optionData);
            _quickFiltersDropdown.value = 0;
        }

        /// <summary>
        /// Hides the sorting row when there is no orderby entry. Otherwise it offers one option per
        /// entry with a title.
        /// </summary>
        private void SetupSortingDropdown()
        {
            if (_data.orderby.Count == 0)
            {
                _sortingObject.SetActive(false);
                return;
            }
            
            _sortingObject.SetActive(true);

            List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();

            foreach (OrderByItemData item in _data.orderby)
            {
                if (!string.IsNullOrWhiteSpace(item.Title))
                {
                    optionData.Add(new TMP_Dropdown.OptionData(item.Title));
                }
            }

            _sortingDropdown.AddOptions(optionData);

            // With no model sortname the first option is selected. Otherwise the index of the
            // orderby entry whose Name equals sortname is used, and FindIndex gives -1 when none
            // matches.
            if (string.IsNullOrWhiteSpace(_data.sortname))
            {
                _sortingDropdown.value = 0;
            }
            else
            {
                _sortingDropdown.value = _data.orderby.FindIndex(x => x.Name == _data.sortname);
            }
        }

        public void OnQuickFilterValueChange(int index)
        {
            // The dropdown index is used into the quick filters that have a label, matching how
            // the options were built.
            _query["filter"] = _data.quickfilter.Where(q => !string.IsNullOrWhiteSpace(q.Label)).ElementAt(index).Name;
        }

        public void OnSortingValueChange(int index)
        {
            // The index is used directly into the full orderby list.
            _query["sortname"] = _data.orderby[index].Name;
        }

        /// <summary>
        /// Example: a query of {filter:"open", sortname:"", status:"A%20B"} gives
        /// "&amp;filter=open&amp;sortname=&amp;status=A%20B". Only keys are escaped here, and
        /// values are written as stored. The pair order follows the dictionary, and an empty query
        /// gives "".
        /// </summary>
        public void Apply()
        {
            string resultStr = "";

            foreach (var queryPair in _query)
            {
                resultStr = resultStr + "&" + Uri.EscapeDataString(queryPair.Key) + "=" + (queryPair.Value);
            }
            
            Debug.Log(resultStr);
            OnAdvanceFiltersApplied?.Invoke(resultStr);
            _uiModalTweenerController.Close();
        }

        /// <summary>
        /// Returns every control to its default and then applies at once. Listeners get the reset
        /// query and the modal closes, with no separate Apply press.
        /// </summary>
        public void ResetFilters()
        {
            _lastOpenFeatureName = "";
            _query.Clear();
            // ResetUI destroys the controls already generated and seeds the fixed keys before the
            // controls are built again.
            ResetUI();
            GenerateUI();
            Apply();
        }

        /// <summary>
        /// Closes without raising OnAdvanceFiltersApplied. Choices already written to _query stay,
        /// and SetUI shows them when the same title is opened again.
        /// </summary>
        public void Cancel()
        {
            _uiModalTweenerController.Close();
        }
    }
}
