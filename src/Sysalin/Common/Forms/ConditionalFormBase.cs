/*
 * Holds a boolean form value and turns it into a map from other form ids to visibility flags,
 * which listeners receive through onValueChange. SetData keeps the data's conditional entries and
 * builds the map. Subclasses call UpdateContitions and then OnValueChange whenever the value
 * changes. An entry names a target id, and a leading '!' inverts its flag.
 */
using System;
using System.Collections.Generic;
using API;

namespace Sysalin.Common.Forms
{
    public class ConditionalFormBase : FormBase
    {
        /// <summary>
        /// Created only in SetData, so UpdateContitions and OnValueChange depend on SetData having
        /// run first.
        /// </summary>
        private Dictionary<string, bool> conditions;
        protected bool currentValue;
        public event Action<Dictionary<string, bool>> onValueChange;
        private string[] _conditionalData;

        protected virtual bool GetValueFromData(string value)
        {
            return value.Equals("true", System.StringComparison.InvariantCultureIgnoreCase);
        }

        public override void SetData(SysalinSimpleForm data)
        {
            base.SetData(data);
            conditions = new Dictionary<string, bool>();

            if (data.conditional != null)
            {
                _conditionalData = data.conditional;
                UpdateContitions();
            }
        }

        public override void SetValue(string value)
        {
            currentValue = GetValueFromData(value);
            SetView();
        }

        /// <summary>
        /// For currentValue true and entries {"a", "!b"}, the map becomes a→true, b→false; a
        /// repeated target id makes Dictionary.Add throw.
        /// </summary>
        protected void UpdateContitions()
        {
            conditions.Clear();
            if (_conditionalData == null)
            {
                return;
            }

            foreach (var condition in _conditionalData)
            {
                if (condition[0] == '!')
                {
                    conditions.Add(condition[1..], !currentValue);
                }
                else
                {
                    conditions.Add(condition, currentValue);
                }
            }
        }
        
        public virtual void OnValueChange()
        {
            onValueChange?.Invoke(conditions);
        }

        public override string GetValue()
        {
            // bool.ToString yields "True" or "False", lowered to "true" or "false", which
            // GetValueFromData reads back as the same value.
            return currentValue.ToString().ToLower();
        }

        public virtual void SetView() { }
    }
}
