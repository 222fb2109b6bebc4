/*
 * Expands a RectTransform along one axis when shown and shrinks it back when hidden, by tweening
 * sizeDelta between startDelta and delta while leaving the other axis untouched. Awake collapses
 * it to startDelta, so it starts closed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using System;
using Core;
using Random = UnityEngine.Random;
using SuperScrollView;
using UI;
namespace UI.Effects
{
    public class UiShowUpExpand : UiShowUpEffectBase
    {
        [SerializeField] private bool isVertical;
        private Tweener sizeDeltaTweener;

        [UnityEngine.Serialization.FormerlySerializedAs("width")] [SerializeField] private float delta;
        [SerializeField] private float startDelta;
        [SerializeField] private RectTransform rectTransform;

        public override void Show()
        {
            base.Show();
            // Killing with complete jumps any running resize to its end first, so a show that
            // interrupts a hide starts from startDelta.
            sizeDeltaTweener?.Kill(true);
            Vector2 newDelta = isVertical ? new Vector2(rectTransform.sizeDelta.x, delta) 
                : new Vector2(delta, rectTransform.sizeDelta.y);
            
            sizeDeltaTweener = rectTransform.DOSizeDelta(newDelta, duration);
        }

        public override void Hide()
        {
            base.Hide();
            sizeDeltaTweener?.Kill(true);

            Vector2 newDelta = isVertical ? new Vector2(rectTransform.sizeDelta.x, startDelta) 
                : new Vector2(startDelta, rectTransform.sizeDelta.y);
            
            sizeDeltaTweener = rectTransform.DOSizeDelta(newDelta, duration).SetDelay(fadeDelay);
        }

        private void Awake()
        {
            if (!rectTransform)
            {
                rectTransform = GetComponent<RectTransform>();
            }

            // A delta of zero or less falls back to the current sizeDelta.x. For example, a
            // 300-wide horizontal panel with startDelta 0 starts at width 0 and expands back to
            // 300.
            if (delta <= 0)
            {
                delta = rectTransform.sizeDelta.x;
            }

            Vector2 newDelta = isVertical ? new Vector2(rectTransform.sizeDelta.x, startDelta) 
                : new Vector2(startDelta, rectTransform.sizeDelta.y);
            rectTransform.sizeDelta = newDelta;
        }

        private void OnEnable()
        {
            // Re-enabling an object that is still flagged as shown replays the full show.
            if (IsShowed)
            {
                Show();
            }
        }

        public void SetDelta(float newDelta)
        {
            delta = newDelta;
        }
    }
}
