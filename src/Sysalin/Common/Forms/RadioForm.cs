/*
 * Builds one RadioToggle per option under a ToggleGroup and reports the value of the first toggle
 * that is on. The toggles are created before base.SetData, which then applies the label, the
 * required suffix and the hidden state. Because the toggles share one group, at most one of them
 * is on when chosen through the UI.
 */
using System.Collections.Generic;
using API;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Common.Forms
{
    public class RadioForm : FormBase
    {
        [SerializeField] private RadioToggle radioTogglePrefab;
        [SerializeField] private ToggleGroup radioToggleGroup;
        private List<RadioToggle> options;

        public override void SetData(SysalinSimpleForm data)
        {
            options = new List<RadioToggle>();
            foreach (var option in data.options)
            {
                var t = Instantiate(radioTogglePrefab, radioToggleGroup.transform);
                t.SetData(option.label, option.value, radioToggleGroup);
                options.Add(t);
            }
            base.SetData(data);
        }

        public override string GetValue()
        {
            foreach (var option in options)
            {
                if (option.IsOn)
                {
                    return option.Value;
                }
            }

            // With none selected, or with no options, an empty value is returned.
            return string.Empty;
        }
    }
}
