/*
 * Reports whether the mouse pointer is inside this object's RectTransform while the object itself
 * is active.
 */
using System;
using UnityEngine;

namespace UI
{
    public class IsMouseInsideRect : MonoBehaviour
    {
        private RectTransform _rectTransform;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        public virtual bool IsMouseOver()
        {
            if (!_rectTransform)
            {
                return false;
            }

            // The pixel mouse position is treated as a world point and moved into the rect's local
            // space, where Rect.Contains tests it.
            Vector2 localPoint = _rectTransform.InverseTransformPoint(Input.mousePosition);
            bool isOver = _rectTransform.rect.Contains(localPoint);

            // activeSelf checks only this object, not its parents.
            if (isOver && gameObject.activeSelf)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
