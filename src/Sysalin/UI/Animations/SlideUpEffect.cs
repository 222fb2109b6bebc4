/*
 * Slides a modal's content up into place. Open first sets the rect's top and bottom edges 80 units
 * below their anchors, then tweens the anchored position back to zero over the opening time. Close
 * tweens it 80 units upward over the closing time.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Sysalin.UI.Animations
{
    /// <summary>
    /// A component that animates a transform(UI) to have the slide up effect.
    /// </summary>
    [Serializable]
    internal class SlideUpEffect : IModelEffect
    {
        private const float k_OffsetY = 80;

        public override void Open()
        {
            _rectTransform.offsetMin = new Vector2(_rectTransform.offsetMin.x, -k_OffsetY);
            _rectTransform.offsetMax = new Vector2(_rectTransform.offsetMax.x, -k_OffsetY);

            _rectTransform.DOAnchorPos(Vector2.zero, _animationOpening);
        }

        public override void Close()
        {
            _rectTransform.DOAnchorPos(Vector2.up * k_OffsetY, _animationClosing);
        }
    }
}
