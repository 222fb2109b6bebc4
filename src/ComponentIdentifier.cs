/*
 * Tags a spawned form field with a type string so the value reader can later pick how to read that
 * field back; the nested constants are those type strings.
 */
using UnityEngine;

public class ComponentIdentifier : MonoBehaviour
{
    private string _componentType;

    public void Set(string componenttype)
    {
        _componentType = componenttype;
    }

    public string Get() {
        return _componentType;
    }

    /// <summary>
    /// Each value equals a "type" string from the field JSON, and the matching Create method in
    /// FormComponents writes it into the tag.
    /// </summary>
    public static class COMPONENT_IDs
    {
        public const string H1_ID = "h1";
        public const string P_ID = "p";
        public const string TEXT_ID = "text";
        public const string NUMBER_ID = "number";
        public const string DECIMAL_ID = "decimal";
        public const string PARAGRAPH_ID = "textarea";
        public const string FILE_ID = "file";
        public const string DROPDOWN_ID = "select";
        public const string SWITCH_ID = "yesno";
        public const string CHECKBOX_ID = "checkbox";
        public const string RADIO_ID = "radio";
        public const string DATE_ID = "date";
        public const string TIME_ID = "time";
    }
}
