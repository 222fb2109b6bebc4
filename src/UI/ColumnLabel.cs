/*
 * Shows a table column header with the given text, activating the object first. Can also center
 * the label.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    public class ColumnLabel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI label;

        public void SetColumnName(string columnKey)
        {
            gameObject.SetActive(true);
            label.text = columnKey;
        }

        public void AllignCenter()
        {
            label.alignment = TextAlignmentOptions.Center;
        }
    }
}
