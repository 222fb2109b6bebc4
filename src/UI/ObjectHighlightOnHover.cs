/*
 * Turns a highlight Image on when the pointer enters and off when it leaves or is released,
 * invoking a UnityEvent for each case. The static currentHighlighted records the last highlighted
 * instance, so entering a new one first calls Normal on the previous one. SetActive(false) freezes
 * the current look, because Highlight and Normal then do nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class ObjectHighlightOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
    {
        /// <summary>
        /// Shared by all instances; Normal on any active instance sets it to null, even if a
        /// different instance is recorded.
        /// </summary>
        public static ObjectHighlightOnHover currentHighlighted;

        [SerializeField] private Image highlightObject;

        public UnityEvent OnObjectHighlight;
        public UnityEvent OnPointerRemoved;

        bool isActive = true;

        private void OnEnable()
        {
            Normal();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (currentHighlighted != null && currentHighlighted != this)
            {
                currentHighlighted.Normal();
            }

            Highlight();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit and up act only while the highlight is shown, so OnPointerRemoved is raised
            // once per highlight, not on both exit and release.
            if (highlightObject.enabled == false)
            {
                return;
            }

            OnPointerRemoved?.Invoke();
            Normal();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (highlightObject.enabled == false)
            {
                return;
            }

            OnPointerRemoved?.Invoke();
            Normal();
        }


        public void Highlight()
        {
            if (isActive)
            {
                currentHighlighted = this;

                if (highlightObject)
                {
                    highlightObject.enabled = true;
                }

                OnObjectHighlight?.Invoke();
            }
        }

        public void Normal()
        {
            if (isActive)
            {
                currentHighlighted = null;

                if (highlightObject)
                {
                    highlightObject.enabled = false;
                }
            }
        }

        /// <summary>
        /// Sets the flag checked by Highlight and Normal; the pointer handlers still run and still
        /// invoke OnPointerRemoved while the image stays enabled.
        /// </summary>
        public void SetActive(bool active)
        {
            isActive = active;
        }
    }
}
