/*
 * Holds a custom field's name, label, type, mode and raw JSON data.
 */
using SimpleJSON;

namespace API
{
    public class SysalinCustomField
    {
        public string field;
        public string custom_label;
        public string type;
        public JSONNode data;
        public FieldType mode;
    }
}
