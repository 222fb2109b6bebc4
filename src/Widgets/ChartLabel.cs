/*
 * One table cell: SetData replaces its text, and Highlight turns on the highlight object, which
 * nothing here turns back off.
 */
using TMPro;
using UnityEngine;

namespace Widgets
{
    public class ChartLabel : MonoBehaviour
    {
        [SerializeField] private TMP_Text text;
        [SerializeField] private GameObject highlight;

        public void SetData(string newText)
        {
            text.text = newText;
        }

        public void Highlight()
        {
            highlight.SetActive(true);
        }
    }
}
