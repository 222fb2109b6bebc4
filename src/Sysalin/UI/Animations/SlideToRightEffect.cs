using System;
using DG.Tweening;
using UnityEngine;

namespace Sysalin.UI.Animations
{
    /// <summary>
    /// A component that animates a transform(UI) to have the slide to right effect.
    /// </summary>
    [Serializable]
    internal class SlideToRightEffect : IModelEffect
    {
        private const float k_OffsetX = 80;

        public override void Open()
        {
            // Both edges of the content area are shifted by -80 so the window starts off to the
            // left, and the tween then brings its anchored position back to zero.
            _rectTransform.offsetMin = new Vector2(-k_OffsetX, _rectTransform.offsetMin.y);
            _rectTransform.offsetMax = new Vector2(-k_OffsetX, _rectTransform.offsetMax.y);


            _rectTransform.DOAnchorPos(Vector2.zero, _animationOpening);
        }

        public override void Close()
        {
            // On close the window slides 80 units to the right, the opposite side from where it
            // entered.
            _rectTransform.DOAnchorPos(Vector2.right * k_OffsetX, _animationClosing);
        }
    }
}
