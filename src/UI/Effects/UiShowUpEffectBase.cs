/*
 * Base show/hide effect that subclasses extend with their own tweens. Show activates the object,
 * switches its direct children off and schedules ShowEnd after duration, which brings the children
 * back. Hide handles the children first, then schedules HideEnd after duration plus fadeDelay, or
 * runs it at once when instantFade is set. UnityEvents fire at the start and end of each phase.
 * The shown flag flips immediately in Show and Hide, not when the animation ends.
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
    public class UiShowUpEffectBase : MonoBehaviour
    {
        [SerializeField]
        private bool showOnStart;

        [SerializeField] 
        protected float duration = 0.2f;

        [SerializeField] 
        private bool autoOn = true;
        [SerializeField] 
        private bool autoOnOffChilds = true;
        [SerializeField] 
        private bool autoOff = true;
        [SerializeField] 
        protected bool instantFade;
        [SerializeField] 
        protected float fadeDelay;

        [SerializeField] 
        private UnityEvent onFadeInBegin;
        [SerializeField] 
        private UnityEvent onFadeInEnd;
        [SerializeField] 
        private UnityEvent onFadeOutBegin;
        [SerializeField] 
        private UnityEvent onFadeOutEnd;

        public bool IsShowed => _isShowing;

        private bool _isShowing;
        private bool _isEnsed;

        protected virtual void Start()
        {
            // An object that is already active when Start runs counts as shown, which decides what
            // SwitchView and IsShowed report.
            _isShowing = gameObject.activeSelf;
            _isEnsed = true;
            if (showOnStart)
            {
                Show();
            }
        }

        public virtual void Show()
        {
            _isShowing = true;

            if (autoOn)
            {
                gameObject.SetActive(true);
            }

            if (autoOnOffChilds)
            {
                // Children stay off during the fade-in. A nested effect whose autoOn is false
                // stays off even after ShowEnd calls its Show.
                SetChildrenActive(false);
            }

            onFadeInBegin?.Invoke();
            Invoke(nameof(ShowEnd), duration);
        }

        public void SetChildrenActive(bool enable)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(enable);   
            }
        }

        public virtual void Hide()
        {
            _isShowing = false;
            // Cancelling a pending ShowEnd stops a quick hide from being followed by the children
            // switching back on.
            CancelInvoke(nameof(ShowEnd));

            onFadeOutBegin?.Invoke();

            if (autoOnOffChilds)
            {
                foreach (Transform child in transform)
                {
                    // Child widgets collapse and nested effects run their own hide. With
                    // instantFade set, every child is simply deactivated instead.
                    if (!instantFade && child.TryGetComponent(out UI.Widget.WidgetViewManager widget))
                    {
                        widget.Collapse();
                    }
                    else if (!instantFade && child.TryGetComponent(out UiShowUpEffectBase effectBase))
                    {
                        effectBase.Hide();
                    }
                    else
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }

            if (!instantFade)
            {
                Invoke(nameof(HideEnd), duration + fadeDelay);
                return;
            }
            
            HideEnd();
        }
       
        protected virtual void ShowEnd()
        {
            _isEnsed = true;

            if (autoOnOffChilds)
            {
                // Mirrors Hide: widgets return to DefaultView, nested effects Show and any other
                // child is activated, so nested effects start only after this one has finished.
                foreach (Transform child in transform)
                {
                    if (child.TryGetComponent(out UI.Widget.WidgetViewManager widget))
                    {
                        widget.DefaultView();
                    }
                    else if (child.TryGetComponent(out UiShowUpEffectBase effectBase))
                    {
                        effectBase.Show();
                    }
                    else
                    {
                        child.gameObject.SetActive(true);
                    }
                }
            }

            onFadeInEnd?.Invoke();
        }

        protected virtual void HideEnd()
        {
            _isEnsed = true;

            onFadeOutEnd?.Invoke();

            // The end event fires while the object is still active; autoOff decides whether hiding
            // ends with it deactivated.
            if (autoOff)
            {
                gameObject.SetActive(false);
            }
        }

        public void SwitchView()
        {
            if (_isShowing)
            {
                Hide();
                return;
            }

            Show();
        }
    }
}
