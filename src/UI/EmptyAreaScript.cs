/*
 * Broadcasts a click on this object through a static event, so every subscriber hears clicks from
 * any instance.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class EmptyAreaScript : MonoBehaviour, IPointerClickHandler
    {
        public static event Action OnAreaClicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            OnAreaClicked?.Invoke();
        }
    }
}
