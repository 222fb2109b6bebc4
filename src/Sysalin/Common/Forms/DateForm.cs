/*
 * Shows a form date through a DateInput. Text that fails to parse becomes DateTime's default,
 * 0001-01-01, and the value is read back formatted as yyyy-MM-dd.
 */
using System;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Common.Forms
{
    public class DateForm : FormBase
    {
        [SerializeField] private DateInput dateInput;
        private DateTime _date;
        
        
        public override void SetValue(string value)
        {
            if (!DateTime.TryParse(value, out _date))
                _date = default;
            
            dateInput.SetValue(_date);
        }
        
        public override string GetValue()
        {
            return dateInput.GetValue("yyyy-MM-dd");
        }
    }
}
