/*
 * A plain text option whose ID doubles as its label; GetWidth reports the label's preferred width.
 */
using TMPro;
using UnityEngine;

namespace UI.Filter
{
    public class TextFilter : FilterOptionBase
    {
        public void SetData(string filterId)
        {
            filterID = filterId;
            namePlacement.text = filterId;
        }

        public float GetWidth => namePlacement.preferredWidth;
    }
}
