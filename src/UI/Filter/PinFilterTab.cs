/*
 * Once the API is initialized, builds one PinFilter per pin type, registers them as the tab's
 * options and sizes the dropdown to fit them in a grid. Selecting a pin copies its background
 * color, its icon and the upper-cased first letter of its label onto the tab's display element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Filter
{
    public class PinFilterTab : FilterTabBase
    {
        [SerializeField] private PinFilter pinPrefab = null!;
        [SerializeField] private RectTransform pinParent = null!;
        [SerializeField] private RectTransform dropDown = null!;
        [SerializeField] private RectTransform header = null!;
        [SerializeField] private GridLayoutGroup grid = null!;


        private IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);

            subMenu.arrayOfOptions.Clear();
            foreach (var pinType in SysalinAPI.pinTypes)
            {
                // Null entries and pin types with a blank code are skipped, since the code becomes
                // the option's FilterID.
                if (pinType == null) continue;
                if (string.IsNullOrWhiteSpace(pinType.code)) continue;
                var newPin = Instantiate(pinPrefab, pinParent);
                newPin.SetType(pinType);
                subMenu.arrayOfOptions.Add(newPin);
            }

            // The grid has at least 4 columns, and more once there are over 16 pin types: 10 types
            // give ceil(sqrt 10) = 4 columns, and 30 types give 6.
            var columns = Mathf.Max(Mathf.CeilToInt(Mathf.Sqrt(SysalinAPI.pinTypes.Count)), 4);

            var width = grid.cellSize.x * columns +
                        grid.spacing.x * columns +
                        grid.padding.left +
                        grid.padding.right;

            // Rows are floor(count / columns) + 1, so 10 types in 4 columns give 3 rows; the count
            // used is the full pinTypes list, including entries skipped above.
            var rows = Mathf.FloorToInt(SysalinAPI.pinTypes.Count / (float)columns) + 1;

            var height = grid.cellSize.y * rows +
                         grid.spacing.y * rows +
                         grid.padding.top +
                         grid.padding.bottom +
                         header.anchoredPosition.y;

            dropDown.sizeDelta = new Vector2(width, height);

            // The base Start runs only after the options exist.
            base.Start();
        }

        public override void OnOptionSelected(FilterOptionBase element)
        {
            base.OnOptionSelected(element);

            var item = displayElements[element.FilterID];
            var tElements = (PinFilter)element;

            item.GetComponent<Image>().color = tElements.bgImage.color;
            item.transform.GetChild(0).GetComponent<Image>().sprite = tElements.iconPlacement.sprite;
            item.GetComponentInChildren<TMPro.TMP_Text>().text =
                string.IsNullOrWhiteSpace(tElements.Label)
                    ? string.Empty
                    : tElements.Label.Trim().Substring(0, 1).ToUpper();
        }
    }
}
