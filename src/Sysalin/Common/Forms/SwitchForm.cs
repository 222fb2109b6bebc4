/*
 * CheckBox variant that reads "yes", "on" or "true" as checked and writes "yes" or "no", so its
 * value is never blank for the required check.
 */
namespace Sysalin.Common.Forms
{
    public class SwitchForm : CheckBoxForm
    {
        protected override bool GetValueFromData(string value)
        {
            return value.Equals("yes", System.StringComparison.InvariantCultureIgnoreCase) || base.GetValueFromData(value);
        }

        public override string GetValue()
        {
            return currentValue ? "yes" : "no";
        }
    }
}
