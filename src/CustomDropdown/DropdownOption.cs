using System;
using UnityEngine;

namespace CustomDropdown {
    [System.Serializable]
    public class DropdownOption {
        //editor
        public string      label;
        public GameObject  prefab;
        public bool        isSelected;
        
        public Sprite sprite;
        public Color  color;
        /// <summary>
        /// Constructor for passing dropdown option
        /// </summary>
        /// <param name="label">Name of the dropdown option</param>
        /// <param name="code">value of the dropdown option</param>
        /// <param name="prefab">Prefab to be displayed while creating the cell in dropdown</param>
        /// <param name="sprite">sprite to be displayed while creating the cell in dropdown</param>
        /// <param name="color">color to be displayed while creating the cell in dropdown</param>
        /// <param name="isSelected">whether the option is selected or not</param>
        public DropdownOption(string label, string code, GameObject prefab, Sprite sprite, Color color, bool isSelected, string imgURL = null) {
            this.label      = label;
            this.prefab     = prefab;
            this.sprite     = sprite;
            this.color      = color;
            this.isSelected = isSelected;
            // Null image URL is the default when no remote image is given.
            this.imgURL     = imgURL;
        }

        public string imgURL;
    }
}
