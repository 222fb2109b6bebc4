/*
 * Shows the message that matches the active toggle in the group. The active toggle's sibling index
 * under its parent picks the entry in messages, so messages must follow the toggles' hierarchy
 * order.
 */
using TMPro;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class ProgressSpeed : MonoBehaviour
    {
        [SerializeField] private Toggle[] toggles;
        [SerializeField] private ToggleGroup group;
        [SerializeField] private string[] messages;
        [SerializeField] private TextMeshProUGUI result;

        private void Awake()
        {
            foreach (var toggle in toggles)
            {
                toggle.onValueChanged.AddListener(ToggleSelected);
            }
        }

        private void ToggleSelected(bool isOn)
        {
            // Switching toggles in a group fires one off and one on event, and only the on event
            // updates the text.
            if (!isOn)
                return;

            // If the group has no active toggle, the current text is left as it is.
            if (!group.GetFirstActiveToggle())
                return;

            result.text = messages[group.GetFirstActiveToggle().transform.GetSiblingIndex()];
        }
    }
}
