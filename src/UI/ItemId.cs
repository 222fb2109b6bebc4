/*
 * Holds one wheel item's integer value and text label; the picker reads Value on snap and recolors
 * the label to mark the selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI
{
    public class ItemId : MonoBehaviour
    {
        [FormerlySerializedAs("itemId")]
        public int Value;
        public TMP_Text label;

        public void SetIdAndLabel(int newId, string newLabel)
        {
            this.Value = newId;
            if (label)
            {
                label.text = newLabel;
            }
        }

        public void SetColor(Color textColor)
        {
            label.color = textColor;
        }
    }
}
