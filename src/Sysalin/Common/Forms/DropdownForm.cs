/*
 * Fills a TMP dropdown from the form's options, with a leading "None" entry whose value is empty.
 * A parallel list lets dropdown indices map to option values. The list is rebuilt before
 * base.SetData, because that call applies the initial value by searching it.
 */
using System.Collections.Generic;
using API;
using TMPro;
using UnityEngine;
using Widgets;

namespace Sysalin.Common.Forms
{
    public class DropdownForm : FormBase
    {
        [SerializeField] private TMP_Dropdown dropdown;

        public override void SetData(SysalinSimpleForm data)
        {
            _options.Clear();
            var dropDownOptions = new List<string>();
            var defaulti = new DropDownOption(){label = "None", value = string.Empty};
            _options.Add(defaulti);
            dropDownOptions.Add(defaulti.label);
            
            foreach (var option in data.options)
            {
                _options.Add(option);
                dropDownOptions.Add(option.label);
            }
            
            dropdown.ClearOptions();
            dropdown.AddOptions(dropDownOptions);
            base.SetData(data);
        }

        public override void SetValue(string value)
        {
            // A blank value, or one that matches no option value, leaves the current selection as
            // it is.
            if (!string.IsNullOrWhiteSpace(value))
            {
                var index = _options.FindIndex(o => o.value == value);
                if (index > -1 && index < dropdown.options.Count)
                {
                    dropdown.value = index;
                }
            }
        }

        public override string GetValue()
        {
            // Index 0 returns the empty value of "None", which FormBase.IsValid counts as missing
            // for a required field.
            if (dropdown.value < _options.Count)
            {
                return _options[dropdown.value].value;
            }

            return string.Empty;
        }

        private List<DropDownOption> _options = new List<DropDownOption>();
    }
}
