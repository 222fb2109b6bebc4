/*
 * A component that drives a fixed fade-in/out effect on its own CanvasGroup. Initialize must run
 * before EnableObject or DisableObject can be used.
 */
using System;
using UnityEngine;

namespace UI.Effect
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIEffectPlayer : MonoBehaviour
    {
        private IUIEffect currentSelectedEffect = new UIEffectFadeInOut();

        public void Initalize(params object[] parameters)
        {
            // The parameters passed in are not used; the effect always gets this object's own
            // CanvasGroup.
            currentSelectedEffect.Initalize(GetComponent<CanvasGroup>());
        }

        public void EnableObject(Action action = null)
        {
            currentSelectedEffect.OnStart(action);
        }
        public void DisableObject(Action action = null)
        {
            currentSelectedEffect.OnEnd(action);
        }
    }
}
