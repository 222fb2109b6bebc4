/*
 * Base for clickable filter options. Each option has an ID, an optional name label and an optional
 * highlight layer, and a click toggles it between selected and deselected. Each change raises
 * OnValueSelected or OnValueDeselected with the option itself. Subclasses extend Start, Select and
 * Deselect and may supply a preview object.
 */
using System;
using UnityEngine;
using TMPro;

#nullable enable

namespace UI.Filter
{
    public abstract class FilterOptionBase : MonoBehaviour
    {
        [SerializeField] protected string filterID = default!;
        [SerializeField] protected TMP_Text? namePlacement;
        [SerializeField] protected GameObject? highlightLayer;
        public string? shortName;

        protected bool isSelected;

        public string FilterID => filterID;

        public event Action<FilterOptionBase>? OnValueSelected;
        public event Action<FilterOptionBase>? OnValueDeselected;

        protected virtual void Start()
        {
            // Unity's object truth test; optional references are skipped when unassigned.
            if (namePlacement)
            {
                namePlacement.text = filterID;
            }
        }

        public void OnClicked()
        {
            if (!isSelected)
            {
                Select();
            }
            else
            {
                Deselect();
            }
        }

        public virtual void Select()
        {
            isSelected = true;
            if (highlightLayer)
            {
                highlightLayer.SetActive(true);
            }

            OnValueSelected?.Invoke(this);
        }

        public virtual void Deselect()
        {
            isSelected = false;
            if (highlightLayer)
            {
                highlightLayer.SetActive(false);
            }

            OnValueDeselected?.Invoke(this);
        }

        /// <summary>
        /// No preview by default; PinFilter returns its background image.
        /// </summary>
        public virtual GameObject? GetPreview()
        {
            return null;
        }
    }
}
