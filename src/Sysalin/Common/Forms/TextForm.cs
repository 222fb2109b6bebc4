/*
 * Backs a form field with an AdvancedInputField. A non-blank placeholder from the data is applied
 * first, then base.SetData writes data.value into the input through SetValue. GetValue returns the
 * input's text unchanged.
 */
using AdvancedInputFieldPlugin;
using API;
using TMPro;
using UI;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public class TextForm : FormBase
    {
        [SerializeField] protected AdvancedInputField input;

        public override void SetData(SysalinSimpleForm data)
        {
            if (!string.IsNullOrWhiteSpace(data.placehoder))
            {
                input.PlaceHolderText = data.placehoder;
            }
            
            
            base.SetData(data);
        }

        public override void SetValue(string value)
        {
            input.Text = value;
        }

        public override string GetValue()
        {
            return input.Text;
        }
    }
}
