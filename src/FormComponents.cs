/*
 * Builds Unity UI objects for form fields described by JSON nodes and reads the entered values
 * back out of them. CreateComponent picks a builder from the node's "type", instantiates the
 * matching prefab, names it after the field "id" and tags it through ComponentIdentifier;
 * GetValueOfComponent later switches on that tag to find the control holding the value. Every
 * builder assumes the prefab layout where child 0 holds the label and child 1 holds the input
 * control. Switch and checkbox fields also append their initial conditional visibility to a
 * caller-owned list and report later changes through a HandleConditional callback. File fields
 * fetch preview images from the server asynchronously, both when built and whenever their refresh
 * button is pressed.
 */
using UnityEngine;
using TMPro;
using SimpleJSON;
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using UnityEngine.UI;
using UnityEngine.Events;
using static ComponentIdentifier;


/// <summary>
/// Holds the prefabs the builders clone and has no per-form state of its own, so one instance can
/// build any number of forms.
/// </summary>
public class FormComponents : MonoBehaviour
{
    /// <summary>
    /// Relative endpoint for file previews; it already carries a query string, so
    /// fetchPreviewImages appends its own parameters with '&amp;'.
    /// </summary>
    private static readonly string GET_PREVIEWS = "modules/common/simpleforms_cmd.jsp?cmd=fetch_preview";

    /// <summary>
    /// Prefab references assigned in the Inspector; each builder clones one of them with
    /// Instantiate.
    /// </summary>
    [SerializeField]
    private GameObject FileChooserPrefab;
    [SerializeField]
    private GameObject DropdownPrefab;
    [SerializeField]
    private GameObject TextPrefab;
    [SerializeField]
    private GameObject ParagraphPrefab;
    [SerializeField]
    private GameObject CheckboxPrefab;
    [SerializeField]
    private GameObject SwitchPrefab;
    [SerializeField]
    private GameObject ImagePrefab;
    [SerializeField]
    private GameObject RadioPrefab;
    [SerializeField]
    private GameObject DatePrefab;
    [SerializeField]
    private GameObject TogglePrefab;
    [SerializeField]
    private GameObject TimePrefab;

    /// <summary>
    /// ids is the raw comma-separated "conditional" string of the field, and currentValue is the
    /// toggle's new state.
    /// </summary>
    public delegate void HandleConditional(string ids, bool currentValue);
    /// <summary>
    /// Returns the new, unparented GameObject, or null when the type is not handled.
    /// defaultConditional is only appended to, and only by the "yesno" and "checkbox" builders;
    /// parentUuid is used only by "file" fields.
    /// </summary>
    public GameObject CreateComponent(JSONNode fieldData, ref List<(string ids, bool value)> defaultConditional, HandleConditional handleConditional, string parentUuid)
    {
        GameObject fieldComponent = null;
        // Both "p" and "text" go through CreateTextComponent; the type string passed in chooses
        // which extra settings are applied.
        switch (fieldData["type"].Value)
        {
            case "h1":
                fieldComponent = CreateH1Component(fieldData);
                break;
            case "p":
                fieldComponent = CreateTextComponent("p", fieldData);
                break;
            case "text":
                fieldComponent = CreateTextComponent("text", fieldData);
                break;
            case "number":
                fieldComponent = CreateTextComponent("number", fieldData);
                break;
            case "decimal":
                fieldComponent = CreateTextComponent("decimal", fieldData);
                break;
            case "textarea":
                fieldComponent = CreateParagraphComponent(fieldData);
                break;
            case "file":
                fieldComponent = CreateFileChooserComponent(fieldData,parentUuid);
                break;
            case "select":
                fieldComponent = CreateDropdownComponent(fieldData);
                break;
            case "yesno":
                fieldComponent = CreateSwitchComponent(fieldData, ref defaultConditional, handleConditional);
                break;
            case "checkbox":
                fieldComponent = CreateCheckboxComponent(fieldData, ref defaultConditional, handleConditional);
                break;
            case "radio":
                fieldComponent = CreateRadioComponent(fieldData);
                break;
            case "date":
                fieldComponent = CreateDateComponent(fieldData);
                break;
            case "time":
                fieldComponent = CreateTimeComponent(fieldData);
                break;
            // Any other type falls through with fieldComponent still null, so the caller gets null
            // back.
            default:
                break;
        }
        return fieldComponent;
    }
    /// <summary>
    /// Expects an object built by this class, since it reads the ComponentIdentifier tag and child
    /// 1. A tag that no case matches returns an empty string.
    /// </summary>
    public string GetValueOfComponent(GameObject prefab)
    {
        string fieldValue = "";
        // The tag is the string set by the builders through COMPONENT_IDs, so these case labels
        // have to match those constants.
        string fieldType = prefab.transform.GetComponent<ComponentIdentifier>().Get();
        switch (fieldType)
        {
            case "h1":
                fieldValue = prefab.transform.GetChild(1).GetComponent<AdvancedInputField>().Text;
                break;
            case "p":
                fieldValue = prefab.transform.GetChild(1).GetComponent<AdvancedInputField>().Text;
                break;
            case "text":
                fieldValue = prefab.transform.GetChild(1).GetComponent<AdvancedInputField>().Text;
                break;
            case "number":
                fieldValue = prefab.transform.GetChild(1).GetComponent<AdvancedInputField>().Text;
                break;
            case "decimal":
                fieldValue = prefab.transform.GetChild(1).GetComponent<AdvancedInputField>().Text;
                break;
            case "textarea":
                fieldValue = prefab.transform.GetChild(1).GetComponent<AdvancedInputField>().Text;
                break;
            case "select":
                // Returns the caption of the selected option, not its index.
                var Dropdown = prefab.transform.GetChild(1).GetComponent<UnityEngine.UI.Dropdown>();
                fieldValue = Dropdown.options[Dropdown.value].text;
                break;
            // Toggle-based fields come back as the literal strings "true" and "false".
            case "yesno":
                fieldValue = prefab.transform.GetChild(1).GetComponent<Toggle>().isOn == true ? "true" : "false";
                break;
            case "checkbox":
                fieldValue = prefab.transform.GetChild(1).GetComponent<Toggle>().isOn == true ? "true" : "false";
                break;
            // Returns the label of the first active toggle in the group; if nothing is selected
            // the loop never runs and the result stays "".
            case "radio":
                ToggleGroup group = prefab.transform.GetChild(1).GetComponent<ToggleGroup>();
                foreach (Toggle toggle in group.ActiveToggles())
                {
                    fieldValue = toggle.GetComponentInChildren<Text>().text;
                    break;
                }
                break;
            // Date and time fields keep their value as text in child 1's first child, where their
            // builders wrote the initial value.
            case "date":
                fieldValue = prefab.transform.GetChild(1).GetChild(0).GetComponent<Text>().text;
                break;
            case "time":
                fieldValue = prefab.transform.GetChild(1).GetChild(0).GetComponent<Text>().text;
                break;
        }
        return fieldValue;
    }
    /// <summary>
    /// Used for "p", "text", "number" and "decimal". Every call fills label, placeholder and value
    /// first; the switch then adjusts the result per type.
    /// </summary>
    private GameObject CreateTextComponent(string type, JSONNode data)
    {
        GameObject TextComponent = Instantiate(TextPrefab); ;
        TextComponent.name = data["id"].Value;
        // Tagged as text here; the switch below replaces the tag only for number and decimal, so
        // "p" keeps this tag.
        TextComponent.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.TEXT_ID);
        TextComponent.transform.GetChild(0).GetComponent<TMP_Text>().text = data["label"].Value;
        TextComponent.transform.GetChild(1).GetComponent<AdvancedInputField>().PlaceHolderText = data["placeholder"].Value;
        TextComponent.transform.GetChild(1).GetComponent<AdvancedInputField>().Text = data["value"].Value;
        // The "text" type has no case and keeps the default keyboard and tag.
        switch (type)
        {
            // A "p" field shows only its label, because its input object is deactivated.
            case "p":
                TextComponent.transform.GetChild(1).GetComponent<AdvancedInputField>().gameObject.SetActive(false);
                break;
            // Number and decimal differ only in their tag and in the on-screen keyboard; the input
            // itself is not validated here.
            case "number":
                TextComponent.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.NUMBER_ID);
                TextComponent.transform.GetChild(1).GetComponent<AdvancedInputField>().KeyboardType = KeyboardType.NUMBER_PAD;
                break;
            case "decimal":
                TextComponent.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.DECIMAL_ID);
                TextComponent.transform.GetChild(1).GetComponent<AdvancedInputField>().KeyboardType = KeyboardType.NUMBERS_AND_PUNCTUATION;
                break;
        }
        return TextComponent;
    }

    /// <summary>
    /// Shares the text prefab but shows only the label in bold, with the input hidden.
    /// </summary>
    private GameObject CreateH1Component(JSONNode data)
    {
        GameObject TextComponent = Instantiate(TextPrefab);
        TextComponent.name = data["id"].Value;
        TextComponent.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.H1_ID);
        TextComponent.transform.GetChild(0).GetComponent<TMP_Text>().text = data["label"].Value;
        TextComponent.transform.GetChild(0).GetComponent<TMP_Text>().fontStyle = FontStyles.Bold;
        TextComponent.transform.GetChild(1).GetComponent<AdvancedInputField>().gameObject.SetActive(false);
        return TextComponent;
    }

    /// <summary>
    /// Uses the separate paragraph prefab for multi-line input and reads the placeholder from the
    /// key "placehoder".
    /// </summary>
    private GameObject CreateParagraphComponent(JSONNode data)
    {
        GameObject ParagraphComponent = Instantiate(ParagraphPrefab);
        ParagraphComponent.name = data["id"].Value;
        ParagraphComponent.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.PARAGRAPH_ID);
        ParagraphComponent.transform.GetChild(0).GetComponent<TMP_Text>().text = data["label"].Value;
        ParagraphComponent.transform.GetChild(1).GetComponent<AdvancedInputField>().PlaceHolderText = data["placehoder"].Value;
        ParagraphComponent.transform.GetChild(1).GetComponent<AdvancedInputField>().Text = data["value"].Value;
        return ParagraphComponent;
    }

    /// <summary>
    /// parentUuid is sent with the field id so the server can return the previews for this field.
    /// </summary>
    private GameObject CreateFileChooserComponent(JSONNode data, string parentUuid)
    {
        GameObject FilePrefab = Instantiate(FileChooserPrefab);
        FilePrefab.name = data["id"].Value;
        FilePrefab.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.FILE_ID);
        // The preview grid sits three levels deep under child 1; new images are parented to it.
        ContentSizeFitter previewGrid = FilePrefab.transform.GetChild(1).GetChild(0).GetChild(0).GetComponent<ContentSizeFitter>();
        // Starts the first fetch without waiting, so the object is returned before any previews
        // exist.
        fetchPreviewImages(FilePrefab, previewGrid, data, parentUuid);
        // The button on child 3 runs the same fetch again; the lambda captures the same prefab,
        // grid and data.
        FilePrefab.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { fetchPreviewImages(FilePrefab, previewGrid, data, parentUuid); });
        return FilePrefab;
    }

    

    /// <summary>
    /// Options are taken in array order, and the "value" entry picks the initial selection by exact
    /// text match.
    /// </summary>
    private GameObject CreateDropdownComponent(JSONNode data)
    {
        GameObject DropdownPrefab2 = Instantiate(DropdownPrefab);
        DropdownPrefab2.name = data["id"].Value;
        DropdownPrefab2.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.DROPDOWN_ID);
        var Dropdown = DropdownPrefab2.transform.GetChild(1).GetComponent<UnityEngine.UI.Dropdown>();
        List<string> DropdownOptions = new List<string>();
        // Each option's Value string becomes a caption; for example ["Red","Blue"] gives captions
        // Red and Blue at indexes 0 and 1.
        foreach (JSONNode item in data["options"].AsArray.Values)
        {
            DropdownOptions.Add(item.Value);
        }
        Dropdown.AddOptions(DropdownOptions);
        // With no value or an empty one, the selection is left as the prefab sets it.
        if (data["value"] != null && data["value"].Value != "")
        {
            int i = DropdownOptions.IndexOf(data["value"].Value);
            if (i != -1)
            {
                // With value "Blue" in the example above, IndexOf gives 1 and Blue is selected; a
                // text with no match gives -1 and the selection is kept.
                Dropdown.value = i; //Load default value
                Dropdown.RefreshShownValue();
            }
        }
        return DropdownPrefab2;
    }


    /// <summary>
    /// Builds a yes/no switch that both records its initial conditional state and reports later
    /// changes.
    /// </summary>
    private GameObject CreateSwitchComponent(JSONNode data, ref List<(string, bool)> defaultConditional, HandleConditional callback)
    {
        GameObject SwitchPrefab2 = Instantiate(SwitchPrefab);
        SwitchPrefab2.name = data["id"].Value;
        SwitchPrefab2.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.SWITCH_ID);
        var toggle = SwitchPrefab2.transform.GetChild(1).GetComponent<Toggle>();
        // Only the exact string "yes" turns the switch on; any other value, including a missing
        // one, leaves it off.
        bool defaultState = data["value"].Value == "yes" ? true : false;
        toggle.isOn = defaultState;
        if (!string.IsNullOrEmpty(data["conditional"].Value))
        {
            // Empty entries are dropped, so "a,,b" yields two ids and a trailing comma adds
            // nothing.
            string[] conditional_ids = data["conditional"].Value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string toggle_id in conditional_ids)
            {
                // A plain id follows the switch state and an id starting with '!' gets the
                // opposite; for "a,!b" with the switch on this adds (a,true) and (b,false), and
                // with it off (a,false) and (b,true).
                if (toggle_id[0] != '!' && defaultState)
                    defaultConditional.Add((toggle_id, true));
                else if (toggle_id[0] != '!' && !defaultState)
                    defaultConditional.Add((toggle_id, false));
                else
                {
                    // The leading '!' is stripped so that only the bare id goes into the list.
                    if (toggle_id[0] == '!' && defaultState)
                        defaultConditional.Add((toggle_id.Substring(1, toggle_id.Length - 1), false));
                    else
                        defaultConditional.Add((toggle_id.Substring(1, toggle_id.Length - 1), true));
                }
            }
        }
        // Registered after isOn is set, so setting the default value does not call this callback.
        // The callback gets the whole conditional string, prefixes included, and has to apply the
        // '!' rule on its own.
        toggle.onValueChanged.AddListener((bool isOn) => callback(data["conditional"].Value, isOn));
        return SwitchPrefab2;
    }

    /// <summary>
    /// Works the same way as the switch builder, except that the checkbox is on only when the value
    /// is exactly "on".
    /// </summary>
    private GameObject CreateCheckboxComponent(JSONNode data, ref List<(string, bool)> defaultConditional, HandleConditional callback)
    {
        GameObject CheckboxPrefab2 = Instantiate(CheckboxPrefab);
        CheckboxPrefab2.name = data["id"].Value;
        CheckboxPrefab2.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.CHECKBOX_ID);
        var toggle = CheckboxPrefab2.transform.GetChild(1).GetComponent<Toggle>();
        bool defaultState = data["value"].Value == "on" ? true : false;
        toggle.isOn = defaultState;
        // A missing or empty "conditional" adds nothing to the list, but the listener below is
        // still registered.
        if (!string.IsNullOrEmpty(data["conditional"].Value))
        {
            string[] conditional_ids = data["conditional"].Value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string toggle_id in conditional_ids)
            {
                if (toggle_id[0] != '!' && defaultState)
                    defaultConditional.Add((toggle_id, true));
                else if (toggle_id[0] != '!' && !defaultState)
                    defaultConditional.Add((toggle_id, false));
                else
                {
                    if (toggle_id[0] == '!' && defaultState)
                        defaultConditional.Add((toggle_id.Substring(1, toggle_id.Length - 1), false));
                    else
                        defaultConditional.Add((toggle_id.Substring(1, toggle_id.Length - 1), true));
                }
            }
        }
        // As with the switch, the callback receives the raw conditional string and the new state.
        toggle.onValueChanged.AddListener((bool isOn) => callback(data["conditional"].Value, isOn));
        return CheckboxPrefab2;
    }
    /// <summary>
    /// Creates one toggle per option inside the ToggleGroup on child 1, so that selecting one
    /// clears the others.
    /// </summary>
    private GameObject CreateRadioComponent(JSONNode data)
    {
        // Updated only by the toggle listeners below; GetValueOfComponent reads the active toggle
        // instead of this variable.
        string RadioButtonValue = "";
        GameObject RadioPrefab2 = Instantiate(RadioPrefab);
        RadioPrefab2.name = data["id"].Value;
        RadioPrefab2.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.RADIO_ID);
        List<string> RadioButtonOptions = new List<string>();
        var contentHolder = RadioPrefab2.transform.GetChild(1);
        var toggleGroup = contentHolder.GetComponent<ToggleGroup>();
        // One toggle per entry of "options", as the dropdown field reads them.
        foreach (JSONNode item in data["options"].AsArray.Values)
        {
            RadioButtonOptions.Add(item.Value);
        }
        foreach (var item in RadioButtonOptions)
        {
            var name = item;
            var ToggleComponent = Instantiate(TogglePrefab);
            ToggleComponent.name = name;
            ToggleComponent.transform.GetChild(1).GetComponent<Text>().text = name;
            // Every option starts unselected, so the field reads as "" until the user picks one.
            ToggleComponent.GetComponent<Toggle>().isOn = false;
            ToggleComponent.GetComponent<Toggle>().group = toggleGroup;
            ToggleComponent.transform.SetParent(contentHolder);
            // Each listener captures its own option name, and the variable is set only when a
            // toggle turns on, so turning one off leaves it unchanged.
            ToggleComponent.GetComponent<Toggle>().onValueChanged.AddListener((bool isOn) =>
            {
                if (isOn)
                {
                    RadioButtonValue = name;
                }
                Debug.Log(RadioButtonValue);
            });

        }
        return RadioPrefab2;
    }
    /// <summary>
    /// Shows the "value" text as given, with no date parsing or formatting.
    /// </summary>
    private GameObject CreateDateComponent(JSONNode data)
    {
        GameObject DatePrefab2 = Instantiate(DatePrefab);
        DatePrefab2.name = data["id"].Value;
        DatePrefab2.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.DATE_ID);
        DatePrefab2.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = data["value"].Value;
        // The picker button gets an empty handler, so pressing it changes nothing here.
        DatePrefab2.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(
            () =>
            {
            });
        return DatePrefab2;
    }
    /// <summary>
    /// Built the same way as the date field: the value text goes into child 1's first child and the
    /// button on child 1's second child gets an empty handler.
    /// </summary>
    private GameObject CreateTimeComponent(JSONNode data)
    {
        GameObject TimePrefab2 = Instantiate(TimePrefab);
        TimePrefab2.name = data["id"].Value;
        TimePrefab2.transform.GetComponent<ComponentIdentifier>().Set(COMPONENT_IDs.TIME_ID);
        TimePrefab2.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = data["value"].Value;
        TimePrefab2.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(
            () =>
            {
            });

        return TimePrefab2;
    }

    /// <summary>
    /// Runs as async void, so callers cannot await it; each run replaces the grid's contents with
    /// the previews in the response.
    /// </summary>
    async void fetchPreviewImages(GameObject filePrefab, ContentSizeFitter previewGrid, JSONNode data, string parentUuid)
    {
        // The request sends parentUuid and the field id as fileCode.
        var preview_result = JSON.Parse(await APIcaller.GetJsonString($"{GET_PREVIEWS}&parentUuid={parentUuid}&fileCode={data["id"].Value}"));
        // The grid is cleared only after the response arrives, so the old previews stay visible
        // while the request runs.
        SysalinForms.ClearDataInTransform(previewGrid.transform);
        foreach (var file in preview_result["files"].AsArray.Values)
        {
            // Keeps only the entries whose filecode equals this field's id and skips the rest of
            // the response.
            if(file["filecode"].Value == data["id"].Value)
            {
                GameObject image = Instantiate(ImagePrefab, previewGrid.transform);
                // Each image is loaded from a URL made of a fixed base plus the entry's "download"
                // path.
                image.transform.GetChild(0).GetComponent<SetImage>().SetImagewithURL("https://server2.example/portal/" + file["download"].Value);
                // The layout of the whole file field is rebuilt after each image so the field
                // grows with the grid.
                LayoutRebuilder.ForceRebuildLayoutImmediate(filePrefab.transform as RectTransform);
            }
        }
    }
}
