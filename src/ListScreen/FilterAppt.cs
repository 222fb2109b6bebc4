/*
 * Lays a group's filter buttons out in rows that wrap. SetFilter sets the group caption and
 * creates one TextFilter per entry with double quotes stripped. Each button goes into the current
 * HorizontalLayoutGroup row until the running width would exceed the element's width, and then a
 * new row starts. The height starts at 50 and grows by each row's height plus spacing plus 5; the
 * element is resized to it before the buttons are returned.
 */
using System.Collections.Generic;
using TMPro;
using UI.Filter;
using UnityEngine;
using UnityEngine.UI;

namespace ListScreen
{
    public class FilterAppt : MonoBehaviour
    {
        [SerializeField] TMP_Text label;
        [SerializeField] TextFilter filterPrefab;
        [SerializeField] HorizontalLayoutGroup filterParentPrefab;
        [SerializeField] RectTransform thisElement;

        List<TextFilter> filters;

        public List<TextFilter> SetFilter(string label, string[] testFilters)
        {
            this.label.text = label;
            filters = new List<TextFilter>();

            float totalWidth = thisElement.sizeDelta.x;

            float nextYPosition = 50f;
            float totalSize = 0;

            // The first row is created even when testFilters is empty, so the height always
            // includes at least one row.
            var newRow = Instantiate(filterParentPrefab, thisElement).transform;
            nextYPosition += newRow.GetComponent<RectTransform>().sizeDelta.y;

            nextYPosition += filterParentPrefab.spacing + 5;

            foreach (var filter in testFilters)
            {
                var filterButton = Instantiate(filterPrefab);
                filterButton.SetData("" + filter.Replace("\"", ""));

                totalSize += filterButton.GetWidth;
                // Each button counts its width plus 80, plus the row spacing; e.g. in a 600-wide
                // element with spacing 10 and buttons 200 wide, the total is 290 after the first
                // and 580 after the second, and the third reaches 860 and starts a new row at 280.
                totalSize += 80;

                if (totalSize > totalWidth)
                {
                    newRow = Instantiate(filterParentPrefab, thisElement).transform;
                    filterButton.transform.SetParent(newRow, false);

                    totalSize = filterButton.GetWidth;
                    totalSize += 80;
                    nextYPosition += newRow.GetComponent<RectTransform>().sizeDelta.y;

                    nextYPosition += filterParentPrefab.spacing + 5;
                }
                else
                {
                    filterButton.transform.SetParent(newRow, false);
                }

                totalSize += filterParentPrefab.spacing;
                filters.Add(filterButton);
            }

            thisElement.sizeDelta = new Vector2(thisElement.sizeDelta.x, nextYPosition);
            return filters;
        }
    }
}
