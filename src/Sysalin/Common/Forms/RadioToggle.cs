/*
 * One radio option: it shows a label and keeps the option's value. It joins the given ToggleGroup,
 * so turning it on turns off the group's other toggles.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Common.Forms
{
    public class RadioToggle : MonoBehaviour
    {
        [SerializeField] private TMP_Text label;
        [SerializeField] private Toggle toggle;
        public string Value { get; private set; }
        public bool IsOn => toggle.isOn;

        public void SetData(string label, string value, ToggleGroup radioToggleGroup)
        {
            this.label.text = label;
            Value = value;
            toggle.group = radioToggleGroup;
        }
    }
}
