/*
 * Plays a growing animation with DOTween: opening snaps the target to half size and tweens it up
 * to normal, and closing tweens it from normal up to 1.3 times size.
 */
using DG.Tweening;
using UnityEngine;

namespace Sysalin.UI.Animations
{
    class ScaleUpEffect : IModelEffect
    {
        public override void Open()
        {
            _rectTransform.transform.localScale = Vector3.one * k_StartScale;
            _rectTransform.DOScale(Vector2.one, _animationOpening);
        }
        public override void Close()
        {
            _rectTransform.transform.localScale = Vector3.one;
            _rectTransform.DOScale(Vector2.one * k_EndScale, _animationClosing);
        }
        private const float k_StartScale = 0.5f, k_EndScale = 1.3f;
    }
}
