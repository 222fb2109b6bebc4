/*
 * An IUIEffect that zooms a RectTransform from its current scale to a target scale and world
 * position, optionally moving it under a different parent while zoomed. Closing reverses the zoom,
 * then puts the object back under its first parent at its earlier sibling index. Initialize
 * records the starting parent, index, pivot, scale and position. OnStart reparents the object and
 * tweens its position and scale with an InCubic ease. OnEnd tweens back with OutCubic and
 * reparents once the scale tween completes.
 */
using System;
using UI.Widget;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Effect
{
    public class UIEffectScaleIn : IUIEffect
    {
        public const float OpeningTime = 0.3f;
        public const float ClosingTime = 0.1f;

        private RectTransform rectTranform;
        private Vector2 defaultScale,targetScale;
        private Color defaultColor = WidgetBg.StartColor;
        
        private Image blackTextureLayer;
        private Vector3 defaultPivotPoint;
        
        private Transform defaultParent;
        private int defaultChildIndex;
        private Vector3 defaultPosition;

        private Vector2 zoomPosition;
        private Transform newParent;

        /// <summary>
        /// The list is read by position: [0] RectTransform, [1] target scale as Vector2, [2] zoom
        /// position, [3] new parent, [4] backdrop Image. Each later entry needs all the earlier
        /// ones.
        /// </summary>
        public void Initalize(params object[] list)
        {
            rectTranform = (RectTransform)list[0];
            defaultPosition = rectTranform.localPosition;
            defaultScale = rectTranform.localScale;
            defaultPivotPoint = rectTranform.pivot;
            defaultParent = rectTranform.parent;
            defaultChildIndex = rectTranform.transform.GetSiblingIndex();
            
            targetScale = list.Length > 1 ? (Vector2)list[1] : defaultScale;
            // This must come after defaultPivotPoint is set, because GetPositionAchorIndepended
            // reads it. With no zoom position, the object zooms in place at its current world
            // position.
            zoomPosition = list.Length > 2 ? GetPositionAchorIndepended(targetScale,(Vector2)list[2]) : (Vector2)rectTranform.position;
            newParent = list.Length > 3 ? (Transform)list[3] : defaultParent;
            blackTextureLayer = list.Length > 4 ? (Image)list[4] : null;
        }

        void SetParentConfigration(Transform newParent,int childIndex = 0)
        {
            rectTranform.SetParent(newParent);
            rectTranform.SetSiblingIndex(childIndex);
            // SetParent keeps the world position, so this records the local position under the new
            // parent. OnEnd tweens back to that local position before reparenting.
            defaultPosition = rectTranform.localPosition;
        }

        /// <summary>
        /// Shifts the position by the target scale times the distance of the pivot from center.
        /// With targetScale (2,2) and pivot (0,1), the offset is (1,-1), so the result is (x-1,
        /// y+1). A centered pivot returns the position unchanged.
        /// </summary>
        Vector2 GetPositionAchorIndepended(Vector2 newDeltaSize,Vector2 newPosition)
        {
            var defaultAnhcoredScale = 0.5f;
            var deltaSizeX = newDeltaSize.x * (defaultAnhcoredScale - defaultPivotPoint.x);
            var deltaSizeY = newDeltaSize.y * (defaultAnhcoredScale - defaultPivotPoint.y);
            
            return new Vector2(newPosition.x - deltaSizeX,newPosition.y - deltaSizeY);
        }

        public void OnStart(Action action = null)
        {
            // The scale is reset to the recorded default before zooming, so a repeated open starts
            // from the original size.
            rectTranform.localScale = new Vector3(defaultScale.x, defaultScale.y, 1f);
            
            SetParentConfigration(newParent);
            blackTextureLayer?.DOColor(defaultColor, OpeningTime);
            // DOMove works in world space, matching the world position computed in Initialize.
            rectTranform.DOMove(zoomPosition, OpeningTime).SetEase(Ease.InCubic);
            rectTranform.DOScale(new Vector3(targetScale.x, targetScale.y, 1f), OpeningTime).OnComplete(() => action?.Invoke())
                .SetEase(Ease.InCubic);
        }

        public void OnEnd(Action action = null)
        {
            blackTextureLayer?.DOColor(Color.clear, OpeningTime);
            rectTranform.DOLocalMove(defaultPosition, ClosingTime).SetEase(Ease.OutCubic);
            rectTranform.DOScale(new Vector3(defaultScale.x, defaultScale.y, 1f), ClosingTime).OnComplete(() =>
            {
                // Reparenting waits for the scale tween, so the object shrinks back while still
                // inside the zoom parent.
                SetParentConfigration(defaultParent,defaultChildIndex);
                action?.Invoke();
            })            
                .SetEase(Ease.OutCubic);
        }

    }
}
