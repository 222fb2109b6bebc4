/*
 * Raises OnDoubleTap when the Image it sits on is double-clicked or double-tapped, but only while
 * the device is in landscape orientation; in portrait every click is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Image))]
    public class DoubleTapActivationScript : MonoBehaviour , IPointerClickHandler
    {
        public event Action OnDoubleTap;

      
        public void OnPointerUp(PointerEventData eventData)
        {
        }


        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Orientation.OrientationManager.IsLandscape) return;
            // A mouse double-click shows up as a clickCount of 2 or more; on touch screens the tap
            // count of each current touch is checked instead.
            if (eventData.clickCount >= 2 || IsDoubleTapTouch())
            {
                OnDoubleTap?.Invoke();
            }
        }

        private bool IsDoubleTapTouch()
        {
            if (Input.touchCount <= 0) return false;

            foreach (Touch touch in Input.touches)
            {
                if (touch.tapCount == 2) return true;
            }
            return false;
        }
    }
}
