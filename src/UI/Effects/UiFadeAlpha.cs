/*
 * Fades a CanvasGroup and a list of graphics between zero and maxAlpha on top of the base
 * show/hide flow. Each Show and Hide is also forwarded to the effects in otherFades. When the base
 * ShowEnd or HideEnd callback fires, any fade still running is jumped to its end.
 */
using System.Collections.Generic;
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
    public class UiFadeAlpha : UiShowUpEffectBase
    {
        [SerializeField] [Range(0, 1)] 
        private float maxAlpha = 1;

        [SerializeField] private Graphic[] toFade;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private UiShowUpEffectBase[] otherFades;
        [SerializeField] private bool skipGroup = false;

        private List<Tweener> imageTweeners = new List<Tweener>();
        private Tweener canvasGroupTweener;

        private void FadeTo(float alpha, float duration)
        {
            // Kill(true) completes the previous tweens first. A fade reversed midway therefore
            // jumps to the old target alpha before heading to the new one.
            canvasGroupTweener?.Kill(true);
            foreach (var tween in imageTweeners)
            {
                tween.Kill(true);
            }

            imageTweeners.Clear();

            if (canvasGroup)
            {
                canvasGroupTweener = canvasGroup.DOFade(alpha, duration);
            }

            foreach (var graphic in toFade)
            {
                imageTweeners.Add(graphic.DOFade(alpha, duration));
            }
        }

        private void Awake()
        {
            // Unless skipGroup is set, a missing CanvasGroup is looked up on this object. Leaving
            // it null just fades the listed graphics.
            if (!canvasGroup && !skipGroup)
            {
                TryGetComponent(out canvasGroup);
            }
        }

        public override void Show()
        {
            base.Show();
            FadeTo(maxAlpha, duration);
            foreach (var otherFade in otherFades)
            {
                otherFade.Show();
            }
        }

        public override void Hide()
        {
            base.Hide();
            // fadeDelay lengthens the fade-out rather than delaying its start; for example,
            // duration 0.2 and fadeDelay 0.3 give a 0.5 s fade.
            FadeTo(0, duration + fadeDelay);
            foreach (var otherFade in otherFades)
            {
                otherFade.Hide();
            }
        }

        protected override void ShowEnd()
        {
            base.ShowEnd();
            FinishAnimation();
        }

        private void FinishAnimation()
        {
            if (canvasGroup)
            {
                canvasGroup.DOComplete();
            }

            foreach (var t in toFade)
            {
                t.DOComplete();
            }
        }

        protected override void HideEnd()
        {
            base.HideEnd();
            FinishAnimation();
        }
    }
}
