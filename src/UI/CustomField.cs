/*
 * Drives one form field that becomes a text box, a dropdown or a checkbox, depending on the
 * definition passed to SetType. SetType must run first, because FieldType, FieldId, GetValue,
 * SetData and Reset all read that stored definition. Each control's own change event goes through
 * an InvokeChangeEvent overload into OnValueChange. OnValueChange always carries the string from
 * GetValue, not the control's raw argument. SetData and GetValue convert between that string and
 * the active control, and Reset returns it to empty, None or unchecked.
 */
using System;
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using API;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ContentType = AdvancedInputFieldPlugin.ContentType;
using CustomDropdown;

namespace UI
{
    public class CustomField : MonoBehaviour
    {
        [SerializeField] private TMP_Text[] labels;
        [SerializeField] public AdvancedInputField inputField;
        [SerializeField] private Toggle toggle;
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private TMP_Dropdown_Modified customDropdown;
        [SerializeField] private GameObject button;

        private SysalinCustomField _field;
        public UnityEvent<string> OnValueChange = new UnityEvent<string>();
        public event Action OnActionClick;

        public void Click()
        {
            Debug.Log("Click");
            OnActionClick?.Invoke();
        }

        public FieldType FieldType
            => _field.mode;

        public string FieldId => _field.field;
        public bool IsEmail { get; private set; }

        /// <summary>
        /// All three controls are set regardless of mode, so hidden controls change too; the
        /// dropdowns use their CanvasGroups instead of an interactable flag.
        /// </summary>
        public void SetInteractable(bool isInteractable)
        {
            inputField.interactable = isInteractable;
            toggle.interactable = isInteractable;
            SetDropdownInteractable(isInteractable);
        }

        /// <summary>
        /// A dropdown is only affected if it carries a CanvasGroup. Disabling also stops raycasts
        /// and dims it to 70% opacity.
        /// </summary>
        private void SetDropdownInteractable(bool isInteractable)
        {
            if (dropdown.TryGetComponent<CanvasGroup>(out var dropdownGroup))
            {
                dropdownGroup.interactable = isInteractable;
                dropdownGroup.blocksRaycasts = isInteractable;
                dropdownGroup.alpha = isInteractable ? 1f : 0.7f;
            }

            if (customDropdown.TryGetComponent<CanvasGroup>(out var customDropdownGroup))
            {
                customDropdownGroup.interactable = isInteractable;
                customDropdownGroup.blocksRaycasts = isInteractable;
                customDropdownGroup.alpha = isInteractable ? 1f : 0.7f;
            }
        }

        public void SetType(SysalinCustomField newField)
        {
            _field = newField;
            foreach (var label in labels)
            {
                label.text = _field.custom_label;
            }

            // A fresh event replaces the old one, so listeners added to OnValueChange before this
            // call stop receiving changes; subscribe after SetType.
            OnValueChange = new UnityEvent<string>();
            switch (_field.mode)
            {
                case FieldType.TextBox:
                    inputField.gameObject.SetActive(true);
                    inputField.transform.parent.parent.gameObject.SetActive(true);
                    // Email detection goes by label text: a label containing "email" in any letter
                    // case, such as "Work Email", switches keyboard and autofill to email and
                    // shows the action button.
                    IsEmail = _field.custom_label.Trim().Contains("email", StringComparison.InvariantCultureIgnoreCase);
                    if (IsEmail)
                    {
                        inputField.ContentType = ContentType.EmailAddress;
                        inputField.autofillType = AutofillType.EmailAddress;
                        button.gameObject.SetActive(true);
                    }

                    // The field starts empty with the label as placeholder; GetValue also treats
                    // text equal to the label as empty.
                    inputField.Text = string.Empty;
                    inputField.PlaceHolderText = _field.custom_label;
                    inputField.OnValueChanged.AddListener(InvokeChangeEvent);

                    break;
                case FieldType.DropDown:
                    customDropdown.transform.parent.gameObject.SetActive(true);
                    // A definition whose type is "user" uses the searchable custom dropdown with
                    // thumbnails; any other type uses the standard TMP dropdown.
                    var userDropDown = _field.type == "user";
                    if (!userDropDown)
                    {
                        dropdown.gameObject.SetActive(true);
                        customDropdown.gameObject.SetActive(false);
                    }
                    else
                    {
                        dropdown.gameObject.SetActive(false);
                        customDropdown.gameObject.SetActive(true);
                        customDropdown.isSearchable = true;
                    }

                    var options = new List<TMP_Dropdown.OptionData>();
                    dropdown.ClearOptions();
                    // Both dropdowns begin with a None entry at index 0, so data entry k sits at
                    // option index k + 1, which SetData relies on.
                    options.Add(new TMP_Dropdown.OptionData { text = "None" });

                    var ids = new List<string>();
                    customDropdown.ClearOptions();
                    customDropdown.CreateItemPrefab("None", "None", null, Color.gray, null, false);

                    // Color comes from the entry's "color" HTML string, or gray if it fails to
                    // parse, and the thumbnail URL joins the API base URL with "img". If the entry
                    // has "label", id becomes "uuid", or else "code". With only "name", that is
                    // the label and the key stays the id. Otherwise the key is both label and id.
                    foreach (var item in _field.data)
                    {
                        var option = new TMP_Dropdown.OptionData();
                        var color = !ColorUtility.TryParseHtmlString(item.Value["color"], out var col)
                            ? Color.gray
                            : col;
                        var thumbnailUrl = $"{SysalinAPI.BaseUrl}/{item.Value["img"].Value}";
                        var id = item.Key;
                        string label = "";
                        if (item.Value.HasKey("label"))
                        {
                            label = item.Value["label"];
                            if (item.Value.HasKey("uuid"))
                                id = item.Value["uuid"];
                            else
                                id = item.Value["code"];
                        }
                        else if (item.Value.HasKey("name"))
                            label = item.Value["name"];
                        else
                            label = item.Key;

                        // Only the user dropdown receives items inside the loop; standard options
                        // are collected and added in one batch afterwards.
                        if (userDropDown)
                            customDropdown.CreateItemPrefab(label, id, null, color, null, false, thumbnailUrl);
                        else
                            option.text = label;
                        ids.Add(id);
                        options.Add(option);
                    }

                    if (userDropDown)
                    {
                        SetDropdownInteractable(AppConfig.CanAssign);
                        customDropdown.onValueChanged.AddListener(InvokeChangeEvent);
                    }
                    else
                    {
                        dropdown.AddOptions(options);
                        dropdown.onValueChanged.AddListener(InvokeChangeEvent);
                    }

                    break;
                case FieldType.CheckBox:
                    toggle.gameObject.SetActive(true);
                    toggle.onValueChanged.AddListener(InvokeChangeEvent);
                    break;
            }
        }

        /// <summary>
        /// The bool, int and string overloads adapt the checkbox, dropdown and text box events to
        /// one handler, and each reports GetValue instead of its argument.
        /// </summary>
        private void InvokeChangeEvent(bool arg0)
        {
            InvokeChangeEvent(GetValue());
        }

        private void InvokeChangeEvent(int arg0)
        {
            InvokeChangeEvent(GetValue());
        }

        private void InvokeChangeEvent(string arg0)
        {
            OnValueChange?.Invoke(GetValue());
        }

        public string GetValue()
        {
            switch (_field.mode)
            {
                case FieldType.TextBox:
                    if (inputField.Text == _field.custom_label)
                        return string.Empty;
                    return inputField.Text;
                case FieldType.DropDown:
                    // The active dropdown is read. The value is the option's display text, not its
                    // id, and an index out of range gives an empty string.
                    var activeDropdown = customDropdown.gameObject.activeSelf ? customDropdown : dropdown;
                    if (activeDropdown.options.Count == 0 || activeDropdown.options.Count <= activeDropdown.value)
                        return string.Empty;

                    return activeDropdown.options[activeDropdown.value].text;
                case FieldType.CheckBox:
                    // Yields "True" or "False", which SetData reads back with bool.TryParse.
                    return toggle.isOn.ToString();
            }

            return string.Empty;
        }

        public void SetData(string fieldValue)
        {
            // Null, empty or whitespace input clears the field instead of being written.
            if (string.IsNullOrWhiteSpace(fieldValue))
            {
                Reset();
                return;
            }

            switch (_field.mode)
            {
                case FieldType.TextBox:
                    inputField.Text = fieldValue;
                    break;
                case FieldType.DropDown:

                    // The option index is found by scanning entries in order, adding one per entry
                    // passed plus one for None. A match is a child value of the entry or the entry
                    // itself. Example: with entries A, B, C and the value matching a field of B, A
                    // adds 1 and B matches and adds 1. That gives index 2, B's option.
                    int index = 0;
                    foreach (var item in _field.data)
                    {
                        var grp = false;
                        foreach (var grapItem in item.Value)
                        {
                            if (fieldValue != grapItem.Value)
                                continue;
                            grp = true;
                            index++;
                            break;
                        }

                        if (!grp && item.Value == fieldValue)
                            index++;
                        if (grp || item.Value == fieldValue)
                            break;
                        index++;
                    }

                    // The custom dropdown looks the value up itself, so the computed index is not
                    // applied to it.
                    if (customDropdown.gameObject.activeSelf)
                    {
                        customDropdown.SetValue(fieldValue);
                        return;
                    }

                    // An index at or past the option count falls back to 0, the None entry.
                    if (index >= dropdown.options.Count)
                        index = 0;
                    dropdown.value = index;
                    break;
                case FieldType.CheckBox:
                    // Unparsable text leaves resVal false, so the box ends unchecked.
                    bool.TryParse(fieldValue, out var resVal);
                    toggle.isOn = resVal;
                    break;
            }
        }

        public void Reset()
        {
            switch (_field.mode)
            {
                case FieldType.TextBox:
                    inputField.Text = string.Empty;
                    break;
                case FieldType.DropDown:
                    // Both dropdowns go to index 0, the None entry, whichever one is active.
                    customDropdown.SetValue(0);
                    dropdown.value = 0;
                    break;
                case FieldType.CheckBox:
                    toggle.isOn = false;
                    break;
            }
        }

        public void HideButton() => button.gameObject.SetActive(false);
    }
}
