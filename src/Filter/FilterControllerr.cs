/*
 * Builds a filter form from a JSON model fetched at start and turns what the user enters into a
 * query-string fragment. Start clears the content window, awaits the model, then
 * LoadComponentstoUI creates a text-field prefab for each item without a "lookup" array and a
 * dropdown prefab for each item with one. Each control's change event goes to OnValueChange.
 * Dropdown items keep their lookup label/code pairs in _data, so a selected index can be mapped to
 * its code; text items store the raw text. The resulting _selectedParams map is what ExportString
 * serialises, while the show and hide methods slide the panel by its own height.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using SimpleJSON;
using TMPro;
using UI.Filter;
using UnityEngine;
using UnityEngine.UI;

namespace Filter
{
    public class FilterControllerr : MonoBehaviour
    {
        /// <summary>
        /// Relative endpoint whose JSON must hold an "advsearchitems" array; each entry has "name"
        /// and "label" and optionally a "lookup" array of label/code objects.
        /// </summary>
        const String FILTER_MODEL_URL = "modules/crm/lead_cmd.jsp?cmd=mobile_model";

        [SerializeField] private GameObject ContentWindowReference;
        [SerializeField] private GameObject FilterDropDownPrefab;
        [SerializeField] private GameObject FilterTextPrefab;

        /// <summary>
        /// Per dropdown name, the lookup entries in the same order as the options added to that
        /// dropdown, so a dropdown index indexes this list directly.
        /// </summary>
        private Dictionary<string, List<LookupItem>> _data = new();
        /// <summary>
        /// Maps a parameter name to its current value; a key appears only after its control has
        /// changed at least once.
        /// </summary>
        private Dictionary<string, string> _selectedParams = new();

        public void ToggleFilters()
        {
            // Visibility is read from activeSelf, so the panel counts as shown from the moment
            // ShowFilters activates it until HideFilters' tween completes.
            if (!gameObject.activeSelf)
            {
                ShowFilters();
            }
            else
            {
                HideFilters();
            }
        }

        public void ShowFilters()
        {
            RectTransform rt = (RectTransform) transform;
            Debug.Log(rt.rect.height);
            // The object is activated before the tween so the slide is visible; the move is
            // relative to the current position, e.g. a panel 400 units tall at y = -400 ends at y
            // = 0.
            gameObject.SetActive(true);

            transform.DOMoveY(transform.position.y + rt.rect.height, 0.2f)
                .SetEase(Ease.InOutSine);
        }

        public void HideFilters()
        {
            RectTransform rt = (RectTransform) transform;
            Debug.Log(rt.rect.height);
            // Deactivation waits for the 0.2 second tween to complete, so the panel stays visible
            // while it slides away.
            transform.DOMoveY(transform.position.y - rt.rect.height, 0.2f)
                .SetEase(Ease.InOutSine)
                .OnComplete(() => { gameObject.SetActive(false); });
        }

        public string ExportString()
        {
            string str = "";
            // Each pair is prefixed with '&', so a single pair city=Rome gives "&city=Rome";
            // values are appended as stored, and an empty map gives an empty string.
            foreach (var selectedParam in _selectedParams)
            {
                str = str + "&" + selectedParam.Key + "=" + selectedParam.Value;
            }

            Debug.Log(str);
            return str;
        }

        async void Start()
        {
            // Children left from an earlier build are destroyed before the fetch, so only the
            // newly loaded form remains.
            DeleteExistingForm();
            var filterModel = await APIcaller.GetJsonString(FILTER_MODEL_URL);
            LoadComponentstoUI(ref filterModel);
        }

        void LoadComponentstoUI(ref string filterModel)
        {
            var masterNode = JSON.Parse(filterModel);
            var resultSet = masterNode["advsearchitems"].AsArray.Values;

            //Check what kind of filter to create
            foreach (var item in resultSet)
            {
                // The item's name becomes the GameObject name, the key in _selectedParams and, for
                // dropdowns, the key in _data.
                string nameId = item["name"].Value;
                if (!item.HasKey("lookup"))
                {
                    //Create a input text here
                    var filterText = Instantiate(FilterTextPrefab);
                    filterText.name = nameId;
                    filterText.transform.SetParent(ContentWindowReference.transform);
                    // SetParent keeps the world transform by default, so the local scale is reset
                    // to 1 after reparenting under the content window.
                    filterText.transform.localScale = new Vector3(1, 1, 1);

                    // The prefab layout is required here: child 0 is the caption Text, and child 1
                    // holds the InputField, whose first child is a Text that gets the label
                    // appended to its existing text.
                    filterText.transform.GetChild(0).GetComponent<Text>().text = item["label"].Value;
                    filterText.transform
                        .GetChild(1).GetChild(0)
                        .GetComponent<Text>().text += item["label"].Value;
                    filterText.transform
                        .GetChild(1)
                        .GetComponent<InputField>().onValueChanged
                        .AddListener(delegate(String value)
                        {
                            // nameId is declared inside the loop, so each listener captures its
                            // own item's name.
                            OnValueChange(TypeOfItem.TEXT, nameId, value);
                        });
                }
                else
                {
                    //Create a dropdown here
                    var filterDropDown = Instantiate(FilterDropDownPrefab);
                    filterDropDown.name = nameId;
                    filterDropDown.transform.SetParent(ContentWindowReference.transform);
                    filterDropDown.transform.localScale = new Vector3(1, 1, 1);

                    filterDropDown.transform.GetChild(0).GetComponent<Text>().text = item["label"].Value;
                    var dropDown = filterDropDown.transform.GetChild(1).GetComponent<Dropdown>();

                    List<String> optionList = new List<String>();
                    List<LookupItem> lookupItems = new List<LookupItem>();
                    // optionList and lookupItems are filled in step, so dropdown option i matches
                    // lookupItems[i].
                    foreach (var lookUp in item["lookup"].AsArray.Values)
                    {
                        optionList.Add(lookUp["label"].Value);
                        lookupItems.Add(new LookupItem()
                        {
                            label = lookUp["label"].Value,
                            code = lookUp["code"].Value
                        });
                    }

                    // Dictionary.Add throws if two items share a name, which stops the rest of the
                    // form from being built.
                    _data.Add(nameId, lookupItems);

                    dropDown.AddOptions(optionList);
                    //define callback on value change
                    dropDown.onValueChanged.AddListener(delegate(int id)
                    {
                        // The index is passed as a string and parsed back in OnValueChange to look
                        // up the code.
                        OnValueChange(TypeOfItem.DROPDOWN, nameId, id.ToString());
                    });
                }
            }
        }

        private void OnValueChange(TypeOfItem type, string nameId, string valueId)
        {
            // Both branches store the same value: the text as typed, or for a dropdown the code of
            // the chosen entry, e.g. index 2 stores _data[nameId][2].code; the indexer replaces
            // existing keys and Add inserts new ones.
            if (_selectedParams.ContainsKey(nameId))
            {
                switch (type)
                {
                    case TypeOfItem.TEXT:
                        _selectedParams[nameId] = valueId;
                        break;

                    case TypeOfItem.DROPDOWN:
                        _selectedParams[nameId] = _data[nameId][int.Parse(valueId)].code;
                        break;
                }
            }
            else
            {
                switch (type)
                {
                    case TypeOfItem.TEXT:
                        _selectedParams.Add(nameId, valueId);
                        break;

                    case TypeOfItem.DROPDOWN:
                        _selectedParams.Add(nameId, _data[nameId][int.Parse(valueId)].code);

                        break;
                }
            }
        }

        void DeleteExistingForm()
        {
            // Destroy takes effect at the end of the frame, so destroying children while iterating
            // them does not disturb the loop.
            foreach (Transform child in ContentWindowReference.transform)
            {
                Destroy(child.gameObject);
            }

        }

        private enum TypeOfItem
        {
            TEXT,
            DROPDOWN
        }

        private class LookupItem
        {
            public string label;
            public string code;
        }
    }
}
