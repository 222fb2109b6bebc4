/*
 * Fills one row of an area list: the index followed by a dot, the label or " No Name", the
 * description or "---", and the short date. Dates with a year before 2000 show "---", which covers
 * a default DateTime. The two buttons are public for the list owner to wire up.
 */
using API;
using TMPro;
using UI;
using UI.Widget;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Widgets
{
    public class MyAreaItem: MonoBehaviour
    {
        [SerializeField] private TMP_Text number;
        [SerializeField] private TMP_Text label;
        [SerializeField] private TMP_Text descr;
        [SerializeField] private TMP_Text date;

        public Button goAndSelect;
        public Button go;

        public void SetData(SysalinAreaList areaData, int index)
        {
            number.text = index + ".";
            label.text = string.IsNullOrWhiteSpace(areaData.label) ? " No Name" : areaData.label;
            descr.text = string.IsNullOrWhiteSpace(areaData.description) ? "---" : areaData.description;

            date.text = areaData.date.Year < 2000 ? "---" : Helper.FormatDateShort(areaData.date);
        }
    }
}
