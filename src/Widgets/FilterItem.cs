/*
 * One entry in a pin-type filter list. SetType shows the type's label, color and optional sprite
 * and stores the label. SetCount reuses that label to render "label (n)", so SetType must run
 * first. SetView passes the on state to colorToggle. Public fields expose the toggle, button,
 * accordion element and sub-items for other code to wire up.
 */
using System.Collections.Generic;
using API;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class FilterItem : MonoBehaviour
    {
        [SerializeField] private Image colorImage;
        [SerializeField] private Image spriteImage;
        [SerializeField] private TextMeshProUGUI itemName;
        public Toggle filterToggle;
        [SerializeField] public ColorToggle colorToggle;

        [SerializeField] public AccordeonElement accordeonElement;
        [SerializeField] public FilterItem subPinPrefab;
        [SerializeField] public Transform subPinParent;

        [SerializeField] public GameObject expandable;

        [SerializeField] public Button button;
        /// <summary>
        /// Set only by SetType. This member hides object.GetType inside FilterItem, so GetType here
        /// yields the label string.
        /// </summary>
        public string GetType { get; private set; }

        public List<FilterItem> subPins = new List<FilterItem>();


        public void SetType(SysalinPinType type)
        {
            itemName.text = type.label;
            GetType = type.label;
            colorImage.color = type.color;
            // Without an image the previous sprite stays.
            if (type.img)
            {
                spriteImage.sprite = type.img;
            }
        }

        public void SetCount(int value)
        {
            itemName.text = $"{GetType} ({value})";
        }

        public void SetView(bool isOn)
        {
            colorToggle.ColorOther(isOn);
        }

        private void CollapseAccordeon()
        {
            accordeonElement.Collapse(true);
        }

        private void ToggleAccordeon()
        {
            accordeonElement.Toggle();
        }
    }
}
