/*
 * Base for every form field view. SetData stores the id, parent id and required flag, sets the
 * label, and hides the object when data.hidden is set. It then passes data.value to SetValue.
 * Subclasses override SetValue and GetValue, and IsValid and OnValueChange build on GetValue to
 * drive the required marker.
 */
using API;
using TMPro;
using UnityEngine;

namespace Sysalin.Common.Forms
{
    public abstract class FormBase : MonoBehaviour
    {
        public string Id { get; private set; }
        public string ParentId { get; private set; }
        [SerializeField] protected TMP_Text label;
        [SerializeField] protected GameObject requiredBg;
        protected bool IsRequired;

        public virtual void SetData(SysalinSimpleForm data)
        {
            Id = data.id;
            ParentId = data.parentId;
            IsRequired = data.required;
            if (!string.IsNullOrWhiteSpace(data.label))
            {
                label.text = data.label;
            }

            if (IsRequired)
            {
                // The suffix is added even when the label text was not replaced, so the prefab's
                // text gets " (Required)" appended.
                label.text += " (Required)";
            }

            if (data.hidden)
            {
                gameObject.SetActive(false);
            }
            
            SetValue(data.value);
        }

        public virtual void OnValueChange()
        {
            if (!requiredBg)
            {
                return;
            }
            
            requiredBg.SetActive(!IsValid());
        }

        public virtual bool IsValid()
        {
            if (!IsRequired)
            {
                return true;
            }

            // Required fields pass only with a non-blank value, so the base GetValue's empty
            // string always fails.
            return !string.IsNullOrWhiteSpace(GetValue());
        }

        public virtual void SetValue(string value)
        {
            
        }

        public virtual string GetValue()
        {
            return string.Empty;
        }
    }
}
