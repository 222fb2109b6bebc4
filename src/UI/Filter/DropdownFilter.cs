/*
 * Turns a TMP dropdown into a filter whose first entry means no filter. Choosing that entry raises
 * the reset event, and any other entry raises a value change carrying that entry's text.
 */
using TMPro;
using UnityEngine;

namespace UI.Filter
{
    public class DropdownFilter : FilterBase
    {
        private const int DefaultValueIndex = 0;

        [SerializeField] private TMP_Dropdown dropdown = default!;

        private void Start()
        {
            // The first option's text becomes the default value, so the dropdown needs at least
            // one option.
            Initialize(dropdown.options[0].text);
            dropdown.onValueChanged.AddListener(
                (int indexValue) =>
                {
                    OnDropDownValueChange(indexValue);
                }
            );
        }

        private void OnDropDownValueChange(int indexValue)
        {
            if (indexValue == DefaultValueIndex)
            {
                CallResetEvent();
            }
            else
            {
                CallValueChange(dropdown.options[indexValue].text ?? "");
            }
        }

        public override void Reset()
        {
            // Setting the value raises onValueChanged when the index actually changes, which then
            // reports the reset through OnDropDownValueChange.
            dropdown.value = DefaultValueIndex;
        }
    }
}
