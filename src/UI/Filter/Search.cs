/*
 * A tab for the free-text search option. The display element for the selected text is sized to fit
 * that text. It is destroyed when options are reset, or when the tab closes with a blank first
 * value.
 */
using TMPro;

#nullable enable

namespace UI.Filter
{
    public class Search : FilterTabBase
    {
        private UnityEngine.GameObject? _selecteObj;

        public override void OnOptionSelected(FilterOptionBase element)
        {
            base.OnOptionSelected(element);

            var item = displayElements[element.FilterID]!;

            var text = item.GetComponentInChildren<TMP_Text>();
            text.overflowMode = TextOverflowModes.Overflow;
            text.text = element.FilterID;

            // Adds 20 units of padding to the text's preferred width (80 becomes 100), applied to
            // the LayoutElement, if there is one, and to the RectTransform.
            var tWidth = text.preferredWidth + 20;
            if (item.TryGetComponent<UnityEngine.UI.LayoutElement>(out var layout))
            {
                layout.preferredWidth = tWidth;
            }

            var itemLayout = item.GetComponent<UnityEngine.RectTransform>();
            itemLayout.sizeDelta = new UnityEngine.Vector2(tWidth, itemLayout.sizeDelta.y);

            _selecteObj = item;
            Close();
        }

        public override void ResetOptions()
        {
            base.ResetOptions();
            if (_selecteObj)
            {
                Destroy(_selecteObj);
            }
        }

        public override void Close()
        {
            var tFilterValue = GetValue();
            if (tFilterValue.Count > 0 && string.IsNullOrWhiteSpace(tFilterValue[0]) && _selecteObj)
            {
                Destroy(_selecteObj);
            }

            base.Close();
        }
    }
}
