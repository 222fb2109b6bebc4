/*
 * An IUIEffect that fades a CanvasGroup in from fully transparent over 0.4 seconds and out over
 * 0.2 seconds. Each fade runs the optional callback when its DOTween tween completes.
 */
using System;
using Sysalin.UI.Animations;
using DG.Tweening;
using UnityEngine;

namespace UI.Effect
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIEffectFadeInOut : IUIEffect
    {
        public const float OpeningTime = 0.4f;
        public const float ClosingTime = 0.2f;

        private CanvasGroup canvasGroup;
        public void Initalize(params object[] list)
        {
            // list[0] must be a CanvasGroup; any other type throws an InvalidCastException.
            canvasGroup = (CanvasGroup)list[0];
        }

        public void OnStart(Action action = null)
        {
            // The alpha is reset first, so the fade-in always starts from 0 even if a fade-out was
            // cut short.
            canvasGroup.alpha = 0;
            canvasGroup.DOFade(1, OpeningTime).OnComplete(() => action?.Invoke());
        }

        public void OnEnd(Action action = null)
        {
            canvasGroup.DOFade(0, ClosingTime).OnComplete(() => action?.Invoke());
        }
    }
}
