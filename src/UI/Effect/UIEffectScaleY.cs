/*
 * An IUIEffect that grows a RectTransform's height from a collapsed value to a full size, and
 * collapses it again on close. The full size is the size at initialization unless a fourth entry
 * replaces it. An optional backdrop Image is tinted toward WidgetBg.StartColor on open, or to
 * clear on close. Both tween methods return without doing anything once the RectTransform has been
 * destroyed.
 */
using System;
using UI.Widget;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Effect
{
    public class UIEffectScaleY : IUIEffect
    {
        public const float OpeningTime = 0.3f;
        public const float ClosingTime = 0.1f;

        private RectTransform rectTranform;
        private Vector3 defaultSize;
        private Vector3 collapseSize;
        private Color defaultColor = WidgetBg.StartColor;

        private Image blackTextureLayer;

        public void Initalize(params object[] list)
        {
            rectTranform = (RectTransform)list[0];
            defaultSize = rectTranform.sizeDelta;
            blackTextureLayer = list.Length > 1 ? (Image)list[1] : null;
            
            // The type test means a non-float third entry, such as an int, falls back to a
            // collapsed height of 0 instead of throwing.
            if (list.Length > 2 && list[2] is float)
            {
                collapseSize = new Vector3(defaultSize.x, (float)list[2], defaultSize.z);
            } else collapseSize = new Vector3(defaultSize.x, 0f, defaultSize.z);
            
            // The override is applied after collapseSize is built, so the collapsed state keeps
            // the original width while the open state uses the supplied size.
            if (list.Length > 3)
            {
                defaultSize = (Vector3)list[3];
            }
        }

        public void OnStart(Action action = null)
        {
            // Unity's overloaded bool test is false for a destroyed RectTransform too. In that
            // case the callback is not run.
            if (!rectTranform) return;

            rectTranform.sizeDelta = collapseSize;

            blackTextureLayer?.DOColor(defaultColor, OpeningTime);
            rectTranform.DOSizeDelta(defaultSize, OpeningTime).OnComplete(() => action?.Invoke());
        }

        public void OnEnd(Action action = null)
        {
            if (!rectTranform) return;

            blackTextureLayer?.DOColor(Color.clear, ClosingTime);
            rectTranform.DOSizeDelta(collapseSize, ClosingTime).OnComplete(() => action?.Invoke());
        }
    }
}
