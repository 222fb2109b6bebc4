/*
 * A label shown in a dropdown, paired with the value that code matches (such as "custom") or
 * sends.
 */
using SimpleJSON;

namespace Widgets
{
    [System.Serializable]
    public class DropDownOption
    {
        public string label;
        public string value;
    }
}
