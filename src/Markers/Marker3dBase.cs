/*
 * Base behaviour for a map marker object: it keeps the marker's world position, map coordinates
 * and enabled flag, and animates its transform with DOTween punches, pulses and pop-in scaling.
 * Enabling takes two steps: SetActive only records the wanted state, and TryEnable later applies
 * it to the GameObject with a grow-from-zero animation. SetActiveNoAnim does both steps at once.
 */
using DG.Tweening;
using UnityEngine;
using API;
using Core;
using TMPro;
using UnityEngine.Serialization;

namespace Markers {
    public class Marker3dBase : OnlineMapsMarkerInstanceBase {
        [SerializeField]
        protected RectTransform rectTransform;

        [SerializeField]
        private float baseScale = 1f;
        
        private bool _isDead;
        public bool IsEnabled { get; private set; }
        public bool IsLocked { get; set; }
        public Vector3 Position { get; private set; }
        /// <summary>
        /// The resting scale that every tween here starts from or returns to, recomputed by
        /// UpdatePinSize.
        /// </summary>
        protected Vector3 BaseScale = Vector3.one;
        public virtual Vector2 Coords { get; protected set; }
        public override OnlineMapsMarkerBase marker { get; set; }

        public virtual void Activate()
        {
            // Completing running tweens first makes the 10% punch start from the settled scale
            // instead of stacking on a half-finished tween.
            transform.DOComplete();
            transform.DOPunchScale(BaseScale * 0.1f, 0.3f, 10, 1f);
        }
        public virtual void Deactivate() {
            transform.DOComplete();
            transform.DOPunchScale(BaseScale * 0.1f, 0.3f, 10, 1f);
        }
        public virtual void SetPosition(Vector3 newPosition)
        {
            rectTransform.position = newPosition;
            Position = newPosition;
        }
        public virtual void SetLocalPosition(Vector2 newLocalPosition) {
            rectTransform.localPosition = newLocalPosition;
            // Reads the world position back, so Position stays in world space whichever setter was
            // used.
            Position = rectTransform.position;
        }

        public virtual void UpdatePinSize(float multiplier)
        {
            transform.DOKill();
            // Example: baseScale 1.2 and multiplier 0.5 give a uniform scale of 0.6.
            BaseScale = Vector3.one * (baseScale * multiplier);
            transform.localScale = BaseScale;
        }

        public void AnimateSelection()
        {
            if(_isDead || !IsEnabled) return;
            transform.DOKill();
            transform.localScale = BaseScale;
            // Six yoyo loops grow the marker to 1.5x and shrink it back three times, ending at
            // BaseScale because the loop count is even.
            transform.DOScale(BaseScale * 1.5f, 0.25f).SetLoops(6, LoopType.Yoyo);
        }

        public void SetActive(bool enable)
        {
            IsEnabled = enable;
        }

        private void Animate(bool enable) {
            gameObject.SetActive(enable);
            if (enable) {
                transform.DOComplete();
                // Enabling grows the marker from zero to BaseScale, while disabling hides it at
                // once.
                transform.DOScale(BaseScale, 0.25f).From(Vector3.zero);
            }
        }

        public void TryEnable() {
            if (IsEnabled != gameObject.activeSelf) {
                Animate(IsEnabled);
            }
        }


        public void SetActiveNoAnim(bool enable)
        {
            IsEnabled = enable;
            if (enable != gameObject.activeSelf) {
                gameObject.SetActive(enable);
            }
        }

        public virtual void SetNewCoords(Vector2 coords)
        {
            Coords = coords;
        }

        private void OnDestroy()
        {
            // Lets AnimateSelection skip tweening once the object is destroyed.
            _isDead = true;
        }
    }
}
