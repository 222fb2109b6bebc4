/*
 * A dropdown filter whose options are the keys of a dictionary; its search value is the dictionary
 * value for the chosen key. Index 0 is the default: choosing it resets the filter, and any other
 * index reports that option's text. An optional second dropdown mirrors the first. A change made
 * on the second dropdown also raises the reload event. Its presence sets skipBar, so the filter
 * bar makes no chip for this filter.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using TMPro;
using UnityEngine;

namespace UI
{
    public class DropdownFilterContainerOld : FilterContainerOld
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private TMP_Dropdown dropdown2;
        private const int DefaultValueIndex = 0;
        private Dictionary<string, string> _data;

        public override void SetMode(ListMode mode)
        {
            if (dropdown2)
            {
                // The second dropdown's grandparent object is shown only when every flag in mode
                // is among the filter's supported types.
                dropdown2.transform.parent.parent.gameObject.SetActive((DataOld.supportedType & mode) == mode);
            }
            
            base.SetMode(mode);
        }

        public override void Initialize()
        {
            // The first option's text becomes the default value, so the dropdown needs at least
            // one option before Initialize runs.
            Initialize(dropdown.options[DefaultValueIndex].text);
            dropdown.onValueChanged.AddListener(indexValue =>
            {
                OnDropDownValueChange(indexValue);
            });
            if (dropdown2)
            {
                dropdown2.onValueChanged.AddListener(indexValue =>
                {
                    OnDropDownValueChangeReload(indexValue);
                });
                DataOld.skipBar = true;
            }
        }

        private void OnDropDownValueChange(int indexValue)
        {
            if (dropdown2)
            {
                // SetValueWithoutNotify updates the mirror without firing its own listener, so the
                // two dropdowns do not call each other in a loop.
                dropdown2.SetValueWithoutNotify(indexValue);
            }
            if (indexValue == DefaultValueIndex)
            {
                CallResetEvent();
            }
            else
            {
                CallValueChange(dropdown.options[indexValue].text ?? string.Empty);
            }
        }

        private void OnDropDownValueChangeReload(int indexValue)
        {
            dropdown.SetValueWithoutNotify(indexValue);
            OnDropDownValueChange(indexValue);
            // The reload event runs after the value or reset event, so a listener that searches at
            // once sees the new value.
            CallResetReloadEvent();
        }


        public override void Reset()
        {
            // Assigning through the value property notifies listeners when the index actually
            // changes, which runs OnDropDownValueChange with 0 and raises the reset event.
            dropdown.value = DefaultValueIndex;
            if (dropdown2)
            {
                dropdown2.SetValueWithoutNotify(DefaultValueIndex);
            }
        }

        public override void SetData(Dictionary<string, string> data)
        {
            _data = data;
            dropdown.ClearOptions();
            // Options follow the dictionary's key order, and the text shown is the key that
            // GetValue later maps back.
            dropdown.AddOptions(data.Keys.ToList());
            if (dropdown2)
            {
                dropdown2.ClearOptions();
                dropdown2.AddOptions(data.Keys.ToList());
            }

            // Reset returns the selection to index 0 because the old index may not match the new
            // option list.
            Reset();
        }
        public override string GetValue()
        {
            if (DataOld == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(DataOld.filerValue))
            {
                return string.Empty;
            }

            // Maps the chosen key to its value. For example, with data {"Open": "x"} and "Open"
            // chosen, the result is "x". A key not in the map, or no data, gives an empty string.
            return _data == null ? string.Empty : _data.TryGetValue(DataOld.filerValue, out var data) ? data : string.Empty;
        }

        public override void Deactivate()
        {
            Reset();
            dropdown.interactable = false;
        }

        public override void Activate()
        {
            dropdown.interactable = true;
        }
    }
}
