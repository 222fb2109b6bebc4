/*
 * Edits the main fields of a solar design request through dropdowns, a yes/no trenching toggle
 * pair and two text fields. SetDropdown fills the dropdowns from the lookup dictionaries in
 * SysalinSolarDesignRequestAPI. ResetUI then shows or hides the optional rows by what those
 * dictionaries hold and returns every control to its default. SetUI loads a DesignRequestData into
 * the controls, and GetData reads them back into it. Most dropdowns store a dictionary key,
 * matched through the option's display text, while expedited level and mounting store the option
 * index itself.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AdvancedInputFieldPlugin;
using API;

namespace Sysalin.SolarDesignRequest
{
    public class DesignRequestDetailsSection : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect _scrollRect = null;
        [SerializeField]
        private GameObject _blockInteractionCover = null;
        [SerializeField]
        private CanvasGroup _blockCanvasGroup = null;

        [Space(10)]
        [SerializeField]
        private GameObject _designCreatorObject = null;
        [SerializeField]
        private TMP_Dropdown _designCreatorDropdown = null;
        [SerializeField]
        private TMP_Dropdown _expenditureLevelDropdown = null;
        [SerializeField]
        private TMP_Dropdown _statusDropdown = null;
        [SerializeField]
        private GameObject _panelObject = null;
        [SerializeField]
        private TMP_Dropdown _panelDropdown = null;
        [SerializeField]
        private GameObject _invertorObject = null;
        [SerializeField]
        private TMP_Dropdown _invertorDropdown = null;
        [SerializeField]
        private TMP_Dropdown _mountingTypeDropdown = null;
        [SerializeField]
        private GameObject _ahjObject = null;
        [SerializeField]
        private TMP_Dropdown _ahjDropdown = null;

        [Space(10)]
        [SerializeField]
        private Toggle _isRequireTrenchingYes = null;
        [SerializeField]
        private Toggle _isRequireTrenchingNo = null;
        [SerializeField]
        private AdvancedInputField _basePriceField = null;
        [SerializeField]
        private AdvancedInputField _additionalNotesForDesignRequestField = null;

        /// <summary>
        /// Each non-empty dictionary replaces its dropdown's options with its values, in
        /// enumeration order; an empty one leaves that dropdown's options as they were. One list is
        /// reused and emptied before each dropdown is filled, so options never carry over from the
        /// dropdown before.
        /// </summary>
        public void SetDropdown()
        {
            List<TMP_Dropdown.OptionData> listOfOptions = new List<TMP_Dropdown.OptionData>();

            if (SysalinSolarDesignRequestAPI.DictOfDesignCompanies.Count != 0)
            {
                listOfOptions.Clear();
                foreach (KeyValuePair<string, string> pair in SysalinSolarDesignRequestAPI.DictOfDesignCompanies)
                {
                    listOfOptions.Add(new TMP_Dropdown.OptionData(pair.Value));
                }

                _designCreatorDropdown.ClearOptions();
                _designCreatorDropdown.AddOptions(listOfOptions);
            }

            if (SysalinSolarDesignRequestAPI.DictOfExpedidatedLevel.Count != 0)
            {
                listOfOptions.Clear();
                // The int keys are not read here or later. SetUI and GetData treat the option
                // index as the level, which equals a key only while the keys run 0, 1, 2… in
                // enumeration order.
                foreach (KeyValuePair<int, string> pair in SysalinSolarDesignRequestAPI.DictOfExpedidatedLevel)
                {
                    listOfOptions.Add(new TMP_Dropdown.OptionData(pair.Value));
                }

                _expenditureLevelDropdown.ClearOptions();
                _expenditureLevelDropdown.AddOptions(listOfOptions);
            }

            if (SysalinSolarDesignRequestAPI.DictOfStatusData.Count != 0)
            {
                listOfOptions.Clear();
                foreach (KeyValuePair<string, string> pair in SysalinSolarDesignRequestAPI.DictOfStatusData)
                {
                    listOfOptions.Add(new TMP_Dropdown.OptionData(pair.Value));
                }

                _statusDropdown.ClearOptions();
                _statusDropdown.AddOptions(listOfOptions);
            }
            
            if (SysalinSolarDesignRequestAPI.DictOfPanelsData.Count != 0)
            {
                listOfOptions.Clear();
                foreach (KeyValuePair<string, string> pair in SysalinSolarDesignRequestAPI.DictOfPanelsData)
                {
                    listOfOptions.Add(new TMP_Dropdown.OptionData(pair.Value));
                }

                _panelDropdown.ClearOptions();
                _panelDropdown.AddOptions(listOfOptions);
            }

            if (SysalinSolarDesignRequestAPI.DictOfInvertorData.Count != 0)
            {
                listOfOptions.Clear();
                foreach (KeyValuePair<string, string> pair in SysalinSolarDesignRequestAPI.DictOfInvertorData)
                {
                    listOfOptions.Add(new TMP_Dropdown.OptionData(pair.Value));
                }

                _invertorDropdown.ClearOptions();
                _invertorDropdown.AddOptions(listOfOptions);
            }

            if (SysalinSolarDesignRequestAPI.DictOfMountingData.Count != 0)
            {
                listOfOptions.Clear();
                // As with expedited level, mounting is stored as the option's position, not its
                // key.
                foreach (KeyValuePair<int, string> pair in SysalinSolarDesignRequestAPI.DictOfMountingData)
                {
                    listOfOptions.Add(new TMP_Dropdown.OptionData(pair.Value));
                }

                _mountingTypeDropdown.ClearOptions();
                _mountingTypeDropdown.AddOptions(listOfOptions);
            }
            
            if (SysalinSolarDesignRequestAPI.DictOfAhjData.Count != 0)
            {
                listOfOptions.Clear();
                foreach (KeyValuePair<string, string> pair in SysalinSolarDesignRequestAPI.DictOfAhjData)
                {
                    listOfOptions.Add(new TMP_Dropdown.OptionData(pair.Value));
                }

                _ahjDropdown.ClearOptions();
                _ahjDropdown.AddOptions(listOfOptions);
            }
        }

        /// <summary>
        /// True blocks input to this section and shows the cover; false restores input and hides
        /// the cover.
        /// </summary>
        public void SetBlockingLayerStatus(bool status)
        {
            _blockCanvasGroup.blocksRaycasts = !status;
            _blockCanvasGroup.interactable = !status;
            _blockInteractionCover.SetActive(status);
        }

        public void ResetUI()
        {
            _scrollRect.verticalNormalizedPosition = 1f;
            SetBlockingLayerStatus(false);

            // The panel, inverter and ahj rows are shown only when their dictionaries hold
            // entries. The design company row follows the API flag instead.
            _designCreatorObject.SetActive(SysalinSolarDesignRequestAPI.IsToShowDesignCompanyField);
            _panelObject.SetActive(SysalinSolarDesignRequestAPI.DictOfPanelsData.Count != 0);
            _invertorObject.SetActive(SysalinSolarDesignRequestAPI.DictOfInvertorData.Count != 0);
            _ahjObject.SetActive(SysalinSolarDesignRequestAPI.DictOfAhjData.Count != 0);

            _designCreatorDropdown.value = 0;
            _expenditureLevelDropdown.value = 0;
            _statusDropdown.value = 0;
            _panelDropdown.value = 0;
            _invertorDropdown.value = 0;
            _mountingTypeDropdown.value = 0;
            _ahjDropdown.value = 0;
            // Ends with No on and Yes off, the default of no trenching.
            _isRequireTrenchingYes.isOn = _isRequireTrenchingNo.isOn = false;
            _isRequireTrenchingNo.isOn = true;
            _basePriceField.Text = "";
            _additionalNotesForDesignRequestField.Text = "";
        }

        public void SetUI(DesignRequestData data)
        {
            // When the company field is hidden, the dropdown keeps its reset value and GetData
            // writes an empty company.
            if (SysalinSolarDesignRequestAPI.IsToShowDesignCompanyField)
            {
                _designCreatorDropdown.value = SysalinSolarDesignRequestAPI.GetIndexByKey(_designCreatorDropdown, SysalinSolarDesignRequestAPI.DictOfDesignCompanies, data.designCompany);
            }
            // The stored number is used directly as the option index, with no key lookup.
            _expenditureLevelDropdown.value = data.expedidatedLevel;
            _statusDropdown.value = SysalinSolarDesignRequestAPI.GetIndexByKey(_statusDropdown, SysalinSolarDesignRequestAPI.DictOfStatusData, data.status);
            _panelDropdown.value = SysalinSolarDesignRequestAPI.GetIndexByKey(_panelDropdown, SysalinSolarDesignRequestAPI.DictOfPanelsData, data.panel);
            _invertorDropdown.value = SysalinSolarDesignRequestAPI.GetIndexByKey(_invertorDropdown, SysalinSolarDesignRequestAPI.DictOfInvertorData, data.inverter);
            _mountingTypeDropdown.value = data.mounting;
            _ahjDropdown.value = SysalinSolarDesignRequestAPI.GetIndexByKey(_ahjDropdown, SysalinSolarDesignRequestAPI.DictOfAhjData, data.ahj);
            // Both toggles are set from the one bool, so exactly one of them is on after loading.
            _isRequireTrenchingYes.isOn = data.trench;
            _isRequireTrenchingNo.isOn = !data.trench;
            _basePriceField.Text = data.ppw.ToString() ?? "";
            _additionalNotesForDesignRequestField.Text = data.notes ?? "";
        }

        public void GetData(ref DesignRequestData data)
        {
            // The key for the chosen company name is escaped here, as is the status below. The
            // panel, inverter and ahj keys are stored as they are.
            if (SysalinSolarDesignRequestAPI.IsToShowDesignCompanyField)
            {
                data.designCompany = System.Uri.EscapeDataString(SysalinSolarDesignRequestAPI.DictOfDesignCompanies.FirstOrDefault(x => x.Value == _designCreatorDropdown.options[_designCreatorDropdown.value].text).Key);
            }
            else
            {
                data.designCompany = "";
            }
            
            // The dropdown index is stored as the level, mirroring SetUI.
            data.expedidatedLevel = _expenditureLevelDropdown.value;

            if (SysalinSolarDesignRequestAPI.DictOfStatusData.Count != 0)
            {
                data.status = System.Uri.EscapeDataString(SysalinSolarDesignRequestAPI.DictOfStatusData.FirstOrDefault(x => x.Value == _statusDropdown.options[_statusDropdown.value].text).Key);
            }
            else
            {
                data.status = "";
            }
            
            if (SysalinSolarDesignRequestAPI.DictOfPanelsData.Count != 0)
            {
                // Display text back to key: the first entry whose value equals the selected
                // option's text wins, so duplicate texts always resolve to the earlier key.
                data.panel = SysalinSolarDesignRequestAPI.DictOfPanelsData.FirstOrDefault(x => x.Value == _panelDropdown.options[_panelDropdown.value].text).Key;
            }
            else
            {
                data.panel = "";
            }

            if (SysalinSolarDesignRequestAPI.DictOfInvertorData.Count != 0)
            {
                data.inverter = SysalinSolarDesignRequestAPI.DictOfInvertorData.FirstOrDefault(x => x.Value == _invertorDropdown.options[_invertorDropdown.value].text).Key;
            }
            else
            {
                data.inverter = "";
            }

            // The index is stored as the mounting value, mirroring SetUI.
            data.mounting = _mountingTypeDropdown.value;

            if (SysalinSolarDesignRequestAPI.DictOfAhjData.Count != 0)
            {
                data.ahj = SysalinSolarDesignRequestAPI.DictOfAhjData.FirstOrDefault(x => x.Value == _ahjDropdown.options[_ahjDropdown.value].text).Key;
            }
            else
            {
                data.ahj = "";
            }
            
            // Only the Yes toggle is read; No just mirrors it on screen.
            data.trench = _isRequireTrenchingYes.isOn;
            // An empty field is read as "0". Other text goes to float.Parse with the current
            // culture, e.g. "0.35" gives 0.35 where the culture uses a dot for decimals. Text that
            // is not a number, including spaces alone, throws FormatException.
            data.ppw = float.Parse(_basePriceField.Text == "" ? "0" : _basePriceField.Text);
            // Left unescaped: ToQuery escapes the notes when it builds the request.
            data.notes = string.IsNullOrWhiteSpace(_additionalNotesForDesignRequestField.Text) ? "" : _additionalNotesForDesignRequestField.Text;
        }
    }
}
