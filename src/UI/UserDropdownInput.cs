/*
 * Fills a TMP dropdown from a label-to-value dictionary and maps the chosen label back to its
 * value, with a leading None entry as the empty choice.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UserDropdownInput : MonoBehaviour
    {
        public TMP_Text _title;
        public TMP_Dropdown _userDropdown;

        private string _selectedValue;
        private string _widgetCode;


        private Dictionary<string, string> _optionsDictionary;

        public void SetDropdown(Dictionary<string, string> keyValuePairs)
        {
            // Keeps the caller's dictionary object itself, so the None entry added below is
            // written into it as well.
            _optionsDictionary = keyValuePairs;

            _userDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> dropOptions = new List<TMP_Dropdown.OptionData>();
            // None takes index 0 and the keys follow in dictionary order, which is why UnSelect
            // resets the value to 0.
            dropOptions.Add(new TMP_Dropdown.OptionData("None")); // Add a "None" option by default.

            foreach (string key in _optionsDictionary.Select(item => item.Key))
            {
                dropOptions.Add(new TMP_Dropdown.OptionData(key));
            }

            _optionsDictionary["None"] = "None";
            _userDropdown.AddOptions(dropOptions);
        }

        public void SetTitle(string title)
        {
            _title.text = title;
        }

        public void SetWidgetCode(string code)
        {
            _widgetCode = code;
        }

        public string GetWidgetCode() => _widgetCode;

        public string GetDropdownSelectedTitle()
        {
            return _userDropdown.options[_userDropdown.value].text;
        }

        /// <summary>
        /// Looks up by the displayed text; choosing None returns the string None because of the
        /// entry SetDropdown adds.
        /// </summary>
        public string GetValue() => _optionsDictionary[GetDropdownSelectedTitle()];

        public void UnSelect()
        {
            _userDropdown.value = 0;
            _userDropdown.RefreshShownValue();
        }
    }
}
