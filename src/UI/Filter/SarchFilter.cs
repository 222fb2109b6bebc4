/*
 * A free-text search option: the typed text becomes the FilterID, and the option is selected again
 * when the keyboard reports Done or Next, or when the dropdown changes while text is present.
 */
using AdvancedInputFieldPlugin;
using TMPro;
using UnityEngine;

namespace UI.Filter
{
    public class SarchFilter : FilterOptionBase
    {
        [SerializeField] private AdvancedInputField search = default!;
        [SerializeField] private TMP_Dropdown options = default!;

        protected override void Start()
        {
            options.onValueChanged.AddListener(UpdateSearch);
            search.OnEndEdit.AddListener(SendSearch);
        }

        private void UpdateSearch(int arg0)
        {
            if (string.IsNullOrWhiteSpace(search.Text))
                return;
            Search();
        }

        private void SendSearch(string arg0, EndEditReason arg1)
        {
            if (arg1 is EndEditReason.KEYBOARD_DONE or EndEditReason.KEYBOARD_NEXT)
                Search();
        }

        public void Search()
        {
            // The base deselect raises OnValueDeselected for the previous text before the new text
            // is selected.
            base.Deselect();
            filterID = search.Text;
            Select();
        }

        /// <summary>
        /// Clears the text and ID without calling the base, so selection state, highlight and
        /// events are left as they are.
        /// </summary>
        public override void Deselect()
        {
            filterID = string.Empty;
            search.Text = filterID;
        }
    }
}
