/*
 * Abstract base for panel open and close animations: subclasses animate the stored RectTransform
 * over the stored durations, and Initialize must run before Open or Close because the target
 * starts unset.
 */
using UnityEngine;

namespace Sysalin.UI.Animations
{
    abstract class IModelEffect
    {
        protected RectTransform _rectTransform;
        /// <summary>
        /// The defaults of 0.5 and 0.3 seconds hold until Initialize replaces them.
        /// </summary>
        protected float _animationOpening = 0.5f;
        protected float _animationClosing = 0.3f;

        public abstract void Open();
        public abstract void Close();
        public float GetEffectOpeningTime()
        {
            return _animationOpening;
        }
        public float GetEffectClosingTime()
        {
            return _animationClosing;
        }
        public void Initialize(RectTransform rt, float animationOpeningtime, float animationClosingTime)
        {
            _rectTransform = rt;
            _animationOpening = animationOpeningtime;
            _animationClosing = animationClosingTime;
        }
    }
}
