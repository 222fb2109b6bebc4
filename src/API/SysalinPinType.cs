/*
 * Describes a pin type parsed from JSON, with optional nested sub types in pins. Parse reads each
 * setting from its node and takes any missing one from the parent, so settings cascade down every
 * level of nesting. Images come from the shared Sprites cache keyed by imgLink, and
 * GetSubDisposition finds a child by code or label.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

namespace API
{
    public sealed class SysalinPinType
    {
        public Color color;

        public Color highlight;

        public string code;

        public string label;

        public string imgLink;

        public bool openFlag { get; set; }

        public bool notInterested { get; set; }

        public bool hide;

        public bool knock { get; set; }

        public string type;

        public string typeCode;

        public Texture2D imgTexture;

        public List<SysalinPinType> pins;

        /// <summary>
        /// Null when imgLink is blank or its sprite is not yet in Sprites; once Sprites is filled
        /// the same object returns the sprite.
        /// </summary>
        public Sprite img
        {
            get
            {
                if (string.IsNullOrWhiteSpace(imgLink) || !Sprites.ContainsKey(imgLink))
                {
                    return null;
                }
                return Sprites[imgLink];
            }
        }

        public static Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// Checks every child's code before any child's label, so a code match wins over an earlier
        /// child's label match. Returns null when there are no children or no match.
        /// </summary>
        public SysalinPinType GetSubDisposition(string status2)
        {
            if (this.pins == null || this.pins.Count == 0)
            {
                return null;
            }
            for (var i = 0; i < this.pins.Count; i++)
            {
                if (Utils.Helper.AreEqualStrings(this.pins[i].code, status2))
                {
                    return this.pins[i];
                }
            }
            for (var j = 0; j < this.pins.Count; j++)
            {
                if (Utils.Helper.AreEqualStrings(this.pins[j].label, status2))
                {
                    return this.pins[j];
                }
            }
            return null;
        }

        /// <summary>
        /// Without a parent, missing strings become empty and missing flags false, except knock,
        /// which defaults to true.
        /// </summary>
        public static SysalinPinType Parse(JSONNode pinsData, SysalinPinType parent = null)
        {
            var pinType = new SysalinPinType
            {
                code = pinsData.HasKey("code") ? pinsData["code"].Value : (parent == null ? string.Empty : parent.code),
                label = pinsData.HasKey("label") ? pinsData["label"].Value : (parent == null ? string.Empty : parent.label),
                hide = pinsData.HasKey("hide") ? pinsData["hide"].AsBool : (parent != null && parent.hide),
                type = pinsData.HasKey("type") ? pinsData["type"].Value : (parent == null ? string.Empty : parent.type),
                typeCode = pinsData.HasKey("type_code") ? pinsData["type_code"].Value : (parent == null ? string.Empty : parent.typeCode),
                openFlag = pinsData.HasKey("openFlag") ? pinsData["openFlag"].AsBool : (parent != null && parent.openFlag),
                knock = pinsData.HasKey("knock") ? pinsData["knock"].AsBool : (parent?.knock ?? true),
                notInterested = pinsData.HasKey("not_interested") ? pinsData["not_interested"].AsBool : (parent != null && parent.notInterested),
                imgLink = pinsData.HasKey("img_png") ? pinsData["img_png"].Value : (parent == null ? string.Empty : parent.imgLink)
            };
            // A color that fails to parse takes the parent's color; without a parent it keeps the
            // value TryParseHtmlString returned.
            if (!ColorUtility.TryParseHtmlString(pinsData["color"].Value, out pinType.color))
            {
                if (parent != null)
                {
                    pinType.color = parent.color;
                }
            }
            if (!ColorUtility.TryParseHtmlString(pinsData["highlight"].Value, out pinType.highlight))
            {
                if (parent != null)
                {
                    pinType.highlight = parent.highlight;
                }
            }
            // Children are parsed after this type's fields and colors are set, with it as parent,
            // so they inherit the resolved values.
            if (pinsData.HasKey("pins"))
            {
                pinType.pins = new List<SysalinPinType>();
                foreach (var item in pinsData["pins"].AsArray.Values)
                {
                    pinType.pins.Add(Parse(item, pinType));
                }
            }
            return pinType;
        }

        /// <summary>
        /// Fills a blank imgLink only in direct children with this type's link; deeper levels are
        /// not visited.
        /// </summary>
        public void SetImage(Texture2D texture)
        {
            this.imgTexture = texture;
            if (this.pins == null || pins.Count == 0)
            {
                return;
            }
            foreach (var pin in this.pins)
            {
                if (string.IsNullOrWhiteSpace(pin.imgLink))
                {
                    pin.imgLink = this.imgLink;
                }
            }
        }

        /// <summary>
        /// Copies the fields into a new object, but pins is the same list, so changes to that list
        /// show in both; imgTexture is not copied.
        /// </summary>
        public object Clone()
        {
            var pinType = new SysalinPinType
            {
                code = this.code,
                color = color,
                highlight = highlight,
                hide = this.hide,
                type = type,
                typeCode = typeCode,
                imgLink = this.imgLink,
                knock = this.knock,
                label = this.label,
                notInterested = this.notInterested,
                openFlag = this.openFlag,
                pins = this.pins
            };
            return pinType;
        }
    }
}
