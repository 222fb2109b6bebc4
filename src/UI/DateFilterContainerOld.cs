/*
 * A date filter that opens the shared date picker, shows the chosen date as MM/dd/yyyy in en-US
 * culture and reports that text as the filter value. The placeholder "mm/dd/yyyy" serves as both
 * the default and the marker for no date.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace UI
{
    public class DateFilterContainerOld : FilterContainerOld
    {
        [SerializeField] private TMP_Text dateDisplayText;

        public override void Initialize()
        {
            Initialize("mm/dd/yyyy");
        }

        public void OnOpenCalenderButtonClicked()
        {
            DateTimePicker.Instance.SelectDate(false, DateTime.Now, OnCalenderViewClose);
        }

        private void OnCalenderViewClose(DateTime data)
        {
            // The fixed en-US culture keeps the slashes and digit order the same whatever the
            // device locale is. For example, 5 March 2024 becomes "03/05/2024".
            var inputFormat = "MM/dd/yyyy";
            var inputCulture = new CultureInfo("en-US");
            var retrievedDate = data.ToString(inputFormat,inputCulture);
            dateDisplayText.text = retrievedDate;
            CallValueChange(retrievedDate);
        }
        
        public override void Reset()
        {
            dateDisplayText.text = "mm/dd/yyyy";
            CallResetEvent();
        }

        public override string GetValue()
        {
            // Returns empty when the stored value is blank or still contains the placeholder,
            // compared in lower case, so an unset date adds nothing to the combined search.
            return !string.IsNullOrWhiteSpace(DataOld.filerValue) && !DataOld.filerValue.ToLower().Contains("mm/dd/yyyy") ? DataOld.filerValue : string.Empty;
        }
    }
}
