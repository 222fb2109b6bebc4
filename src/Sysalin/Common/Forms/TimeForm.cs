/*
 * Shows a time through a TimeInput. Text that fails DateTime.TryParse becomes 1000-01-01 00:00,
 * and the value is read back in whatever form TimeInput.GetValue returns.
 */
using System;
using AdvancedInputFieldPlugin;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Common.Forms
{
    public class TimeForm : FormBase
    {
        [SerializeField] private TimeInput timeInput;

        private DateTime _time;

        public override void SetValue(string value)
        {
            if (!DateTime.TryParse(value, out _time))
                _time = new DateTime(1000, 1, 1, 0, 0, 0);

            

            timeInput.SetValue(_time);
        }

        public override string GetValue()
        {
            return timeInput.GetValue();
        }
    }
}
