/*
 * Plays a shrinking animation with DOTween: opening snaps the target to 1.3 times size and tweens
 * it down to normal, and closing tweens it from normal down to half size.
 */
using DG.Tweening;
using UnityEngine;

namespace Sysalin.UI.Animations
{
    class ScaleDownEffect : IModelEffect
    {
        public override void Open()
        {
            _rectTransform.transform.localScale = Vector3.one * k_StartScale;
            _rectTransform.DOScale(Vector2.one, _animationOpening);
        }
        public override void Close()
        {
            _rectTransform.transform.localScale = Vector3.one;
            _rectTransform.DOScale(Vector2.one * 0.5f, _animationClosing);
        }
        private const float k_StartScale = 1.3f, k_EndScale = 0.5f;
    }
}
