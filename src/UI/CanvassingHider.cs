/*
 * Exposes Hide so any caller can fire the toHide event set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    public class CanvassingHider : MonoBehaviour
    {
        public UnityEvent toHide;
        public void Hide()
        {
            toHide.Invoke();
        }
    }
}
