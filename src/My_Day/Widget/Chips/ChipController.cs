using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace My_Day.Widget.Chips
{
    /// <summary>
    /// Controlls the chip ui.
    /// </summary>
    public class ChipController : MonoBehaviour
    {
        [SerializeField] private TMP_Text chipText;
        [SerializeField] private Button chipSelectButton;
        public TabButton chipTabButton;

        /// <summary>
        /// Sets the data to this chip.
        /// </summary>
        /// <param name="chipData">Text and click action of the chip.</param>
        public void SetChip(ChipData chipData)
        {
            chipText.text = chipData.chipText;
            // Listeners are only added, so calling this again on the same chip stacks click
            // actions.
            chipSelectButton.onClick.AddListener(()=> { chipData.onClick.Invoke(); });
        }
    }
}
