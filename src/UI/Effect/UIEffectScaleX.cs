/*
 * An IUIEffect that grows a RectTransform's width from a collapsed value to the size it had at
 * initialization, and shrinks it back on close. The height is kept the same. An optional backdrop
 * Image is tinted toward WidgetBg.StartColor on open, or to clear on close.
 */
using System;
using UI.Widget;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Effect
{
    public class UIEffectScaleX : IUIEffect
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
            // sizeDelta is the size relative to the anchors, so for stretched anchors this is an
            // offset rather than a pixel width.
            defaultSize = rectTranform.sizeDelta;
            blackTextureLayer =  list.Length >= 2 ? (Image)list[1] : null;
            // list[2] must be a boxed float. A boxed int or double throws on this cast. Without
            // list[2], the width collapses to 0.
            collapseSize = list.Length >= 3 ? new Vector3((float)list[2], defaultSize.y, defaultSize.z)
                : new Vector3(0f, defaultSize.y, defaultSize.z);
            

        }

        public void OnStart(Action action = null)
        {
            // The width is snapped to the collapsed value first, so each open grows from the same
            // starting width.
            rectTranform.sizeDelta = collapseSize;
            
            blackTextureLayer?.DOColor(defaultColor, OpeningTime);
            rectTranform.DOSizeDelta(defaultSize, OpeningTime).OnComplete(() => action?.Invoke());
        }

        public void OnEnd(Action action = null)
        {
            blackTextureLayer?.DOColor(Color.clear, ClosingTime);
            rectTranform.DOSizeDelta(collapseSize, ClosingTime).OnComplete(() => action?.Invoke());
        }
    }
}
