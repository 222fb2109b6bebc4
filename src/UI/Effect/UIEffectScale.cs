/*
 * An IUIEffect that pops a RectTransform in from zero scale to the scale it had at initialization,
 * and shrinks it back to zero when closing. It can also tint an optional backdrop Image toward
 * WidgetBg.StartColor on open, or to clear on close.
 */
using System;
using UI.Widget;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Effect
{
    public class UIEffectScale : IUIEffect
    {
        public const float OpeningTime = 0.3f;
        public const float ClosingTime = 0.1f;

        private RectTransform rectTranform;
        private Vector3 defaultScale;
        private Color defaultColor = WidgetBg.StartColor;
        
        private Image blackTextureLayer;

        public void Initalize(params object[] list)
        {
            rectTranform = (RectTransform)list[0];
            // The scale captured here is the target that every later OnStart grows back to.
            defaultScale = rectTranform.localScale;
            // Only the first two list entries are read, and a second entry must be an Image.
            blackTextureLayer = list.Length >= 2 ? (Image)list[1] : null;
        }

        public void OnStart(Action action = null)
        {
            rectTranform.localScale = Vector3.zero;
            blackTextureLayer?.DOColor(defaultColor, OpeningTime);
            rectTranform.DOScale(defaultScale, OpeningTime).OnComplete(() => action?.Invoke());
        }

        public void OnEnd(Action action = null)
        {
            // The backdrop fade runs for OpeningTime (0.3 s) while the shrink runs for ClosingTime
            // (0.1 s).
            blackTextureLayer?.DOColor(Color.clear, OpeningTime);
            rectTranform.DOScale(Vector3.zero, ClosingTime).OnComplete(() => action?.Invoke());
        }

    }
}
