/*
 * Slides a panel vertically with DOTween: opening sets both vertical edge offsets to 80 and then
 * tweens the anchored position to zero, and closing tweens it to (0, -80).
 */
using DG.Tweening;
using UnityEngine;

namespace Sysalin.UI.Animations
{
    class SlideDownEffect : IModelEffect
    {
        public override void Open()
        {
            _rectTransform.offsetMin = new Vector2(_rectTransform.offsetMin.x, k_OffsetY);
            _rectTransform.offsetMax = new Vector2(_rectTransform.offsetMax.x, k_OffsetY);
            _rectTransform.DOAnchorPos(Vector2.zero, _animationOpening);
        }
        public override void Close()
        {
            _rectTransform.DOAnchorPos(Vector2.down * k_OffsetY, _animationClosing);
        }

        private const float k_OffsetY = 80;
    }
}
