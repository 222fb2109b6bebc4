/*
 * Binds a Unity Toggle to the boolean kept by ConditionalFormBase. It reads "on" or "true" in any
 * case as checked, and writes back "on" or an empty string. SetData draws the view silently before
 * it subscribes, so applying data does not fire UpdateValue. Later user clicks update the value,
 * rebuild the condition map and raise the change event.
 */
using System.Collections;
using API;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Common.Forms
{
    public class CheckBoxForm : ConditionalFormBase
    {
        [SerializeField] private Toggle checkBox;

        private IEnumerator Start()
        {
            // The tint uses currentValue as it stands 0.2 seconds after Start, so a value applied
            // before then is shown.
            yield return new WaitForSeconds(0.2f);
            if (checkBox.TryGetComponent(out ColorToggle color))
            {
                color.ColorOther(currentValue);
            }
        }

        public override void SetData(SysalinSimpleForm data)
        {
            base.SetData(data);
            SetView();
            checkBox.onValueChanged.AddListener(UpdateValue);
        }

        public override void SetView()
        {
            checkBox.SetIsOnWithoutNotify(currentValue);
        }

        protected override bool GetValueFromData(string value)
        {
            return value.Equals("on", System.StringComparison.InvariantCultureIgnoreCase) || base.GetValueFromData(value);
        }

        public override string GetValue()
        {
            return currentValue ? "on" : "";
        }

        private void UpdateValue(bool isOn)
        {
            currentValue = isOn;
            UpdateContitions();
            OnValueChange();
        }
    }
}
