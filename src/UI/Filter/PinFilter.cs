/*
 * A filter option built from a SysalinPinType. SetType copies the pin's code, colors, icon and
 * label into the UI, and GetPreview exposes the colored background for display elsewhere.
 */
using API;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace UI.Filter
{
    public class PinFilter : FilterOptionBase
    {
        [SerializeField] private Sprite? filterIcon;

        public Image iconHighLight = default!;
        public Image iconPlacement = default!;
        public Image bgImage = default!;

        protected override void Start()
        {
            base.Start();

            // SetType is called right after instantiation, before Start runs, so the sprite it
            // stores is applied here; without a sprite the prefab's icon stays.
            if (filterIcon)
            {
                iconPlacement.sprite = filterIcon;
            }
        }

        public void SetType(SysalinPinType pinType)
        {
            filterID = pinType.code;
            bgImage.color = pinType.color;
            filterIcon = pinType.img;

            if (!(bool)pinType.img)
            {
                iconHighLight.color = pinType.highlight;
            }

            namePlacement!.text = pinType.label;

            if (!string.IsNullOrWhiteSpace(pinType.code))
            {
                namePlacement.color = Color.white;
                iconPlacement.color = Color.white;
            }
        }

        public override GameObject GetPreview()
        {
            return bgImage.gameObject;
        }

        /// <summary>
        /// Reads back the label text that SetType wrote.
        /// </summary>
        public string? Label => namePlacement!.text;
    }
}
