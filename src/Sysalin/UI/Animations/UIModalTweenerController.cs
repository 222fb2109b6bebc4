/*
 * Shows and hides a modal panel with an optional fade on its CanvasGroup and a movement effect on
 * a child named 'ContentArea'. Initialize caches that child's original layout and builds the
 * effect chosen by EffectType. Open and Close run the effect and start a real-time coroutine;
 * after opening it turns input on, and after closing it deactivates the object, then fires
 * OpenEvent or CloseEvent. ForceOpen and ForceClose skip the animation and restore the saved
 * layout. The _isActive flag makes repeated Open or Close calls return without restarting the
 * animation.
 */
using Orientation;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace Sysalin.UI.Animations
{
    /// <summary>
    /// Guarantees the CanvasGroup and RectTransform that Initialize looks up are present.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup)), RequireComponent(typeof(RectTransform))]
    public class UIModalTweenerController : MonoBehaviour, IModalAnimationPlayer
    {
        /// <summary>
        /// Durations in seconds. The coroutines wait 0.1 s longer than these so the tweens have
        /// finished, for example 0.3 s after opening.
        /// </summary>
        protected const float k_AnimationOpening = 0.2f;
        protected const float k_AnimationClosing = 0.15f;

        [SerializeField]
        private EffectType _effectType;
        [SerializeField]
        private bool _alphaEffect = false;

        [Header("Events")]
        public UnityEvent OpenEvent;
        public UnityEvent CloseEvent;

        /// <summary>
        /// Snapshot of ContentArea's layout, restored by ForceOpen, ForceClose and ChangeEffectTo
        /// so an effect's shifted offsets do not persist.
        /// </summary>
        private RectTransformData _contentRectTransformData = new RectTransformData();
        private CanvasGroup _canvasGroup;
        private RectTransform _contentArea;

        private bool _isInitialized;
        private bool _isActive;

        private IModelEffect _effect;
        
        #region [UNITY_METHODS]

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Enabling the object opens it. Open sets _isActive before activating, so when Open itself
        /// enables the object, this call returns at once.
        /// </summary>
        private void OnEnable()
        {
            Open();
        }

        #endregion

        #region [SOME_IMP_METHODS]

        /// <summary>
        /// Sets the flag without animating, which changes whether the next Open or Close is
        /// skipped.
        /// </summary>
        public void SetActiveStatus(bool status)
        {
            _isActive = status;
        }

        public bool IsActive()
        {
            return _isActive;
        }

        /// <summary>
        /// Initialize the component.
        /// </summary>
        public void Initialize()
        {
            // Runs once; Start and the open and close paths all call it, and whichever runs first
            // does the setup.
            if (_isInitialized)
                return;

            _isInitialized = true;

            _canvasGroup = GetComponent<CanvasGroup>();
            // Throws if no child named ContentArea exists, because Find then returns null.
            _contentArea = transform.Find("ContentArea").GetComponent<RectTransform>();
            _contentRectTransformData.GetDataFrom(_contentArea);
            InitializeEffect();

            if (_alphaEffect)
                _canvasGroup.alpha = 0;

            // Input stays off until an open sequence or ForceOpen turns it on.
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        /// <summary>
        /// Change the current effect so something else
        /// </summary>
        /// <param name="newEffectType">New Effect type to set</param>
        public void ChangeEffectTo(EffectType newEffectType)
        {
            _effectType = newEffectType;

            if (_contentArea == null)
            {
                _contentArea = transform.Find("ContentArea").GetComponent<RectTransform>();
                _contentRectTransformData.GetDataFrom(_contentArea);
            }

            // Puts the layout back before the new effect is built, so the new effect starts from
            // the original position.
            _contentRectTransformData.SetDataTo(_contentArea);

            // Changes the effect
            InitializeEffect();
        }

        #endregion

        #region [OPEN_CLOSE_ANIMATION_METHOD]

        /// <summary>
        /// Opens the window with an animation.
        /// </summary>
        public void Open()
        {
            // Returns if current window is already oopen
            if (_isActive)
                return;

            if (!_isInitialized)
                Initialize();

            _isActive = true;
            gameObject.SetActive(true);

            // Stopping coroutines and killing tweens first means a close still in progress cannot
            // deactivate the window after this open.
            StopAllCoroutines();
            _contentArea.DOKill();
            _canvasGroup.DOKill();

            PlayEffect();
            StartCoroutine(OnOpenSequence());
        }

        /// <summary>
        /// Opens the window with no animation.
        /// </summary>
        public void ForceOpen()
        {
            if (!_isInitialized)
                Initialize();

            _isActive = true;
            gameObject.SetActive(true);

            StopAllCoroutines();
            _contentArea.DOKill();
            _canvasGroup.DOKill();

            _canvasGroup.alpha = 1;
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            _contentRectTransformData.SetDataTo(_contentArea);
        }

        /// <summary>
        /// Closes the window with an animation.
        /// </summary>
        public void Close()
        {
            // Returns if window is already closed
            if (!_isActive)
                return;

            if (!_isInitialized)
                Initialize();

            _isActive = false;
            // Kept active so the closing tween and coroutine can run; OnCloseSequence deactivates
            // the object afterwards.
            gameObject.SetActive(true);

            StopAllCoroutines();
            _contentArea.DOKill();
            _canvasGroup.DOKill();

            StopEffect();
            StartCoroutine(OnCloseSequence());
        }

        /// <summary>
        /// Closes the window with no animation.
        /// </summary>
        public void ForceClose()
        {
            if (!_isInitialized)
                Initialize();

            _isActive = false;
            gameObject.SetActive(false);

            _canvasGroup.alpha = 0;
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
            _contentRectTransformData.SetDataTo(_contentArea);
        }

        // Sequence that plays when the window is opened.
        private IEnumerator OnOpenSequence()
        {
            // A real-time wait ignores Time.timeScale, so a paused game does not stall the modal.
            yield return new WaitForSecondsRealtime(k_AnimationOpening + 0.1f);
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;

            // Calling the event when opening the modal
            OpenEvent?.Invoke();
        }

        // Sequence that plays when the window is closed.
        private IEnumerator OnCloseSequence()
        {
            // Input is cut off at once, before the closing animation ends.
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
            yield return new WaitForSecondsRealtime(k_AnimationClosing + 0.1f);
            gameObject.SetActive(false);

            // Calling the event when closing the modal
            CloseEvent?.Invoke();
        }

        #endregion

        #region [EFFECT_METHODS]

        private void InitializeEffect()
        {
            // Effect types without a case leave _effect null, so only the optional fade plays.
            _effect = null;

            switch (_effectType)
            {
                case EffectType.ScaleUp:
                    _effect = new ScaleUpEffect();
                    break;
                case EffectType.ScaleDown:
                    _effect = new ScaleDownEffect();
                    break;
                case EffectType.SlideUp:
                    _effect = new SlideUpEffect();
                    break;
                case EffectType.SlideDown:
                    _effect = new SlideDownEffect();
                    break;
                case EffectType.SlideLeft:
                    _effect = new SlideToLeftEffect();
                    break;
                case EffectType.SlideRight:
                    _effect = new SlideToRightEffect();
                    break;
            }

            if (_effect != null)
                _effect.Initialize(_contentArea, k_AnimationOpening, k_AnimationClosing);
        }

        /// <summary>
        /// Calls the fade effect and calls the Open() method of the effect chosen.
        /// </summary>
        private void PlayEffect()
        {
            // Fade effect
            if (_alphaEffect)
                _canvasGroup.DOFade(1, _effect != null ? _effect.GetEffectOpeningTime() : k_AnimationOpening);

            // Animation effect (IModelEffect.cs)
            if (_effect != null)
                _effect.Open();
        }

        /// <summary>
        /// Calls the fade effect and calls the Close() method of the effect chosen.
        /// </summary>
        private void StopEffect()
        {
            // Fade effect
            if (_alphaEffect)
                _canvasGroup.DOFade(0, _effect != null ? _effect.GetEffectClosingTime() : k_AnimationOpening);

            // Animation effect (IModelEffect.cs)
            if (_effect != null)
                _effect.Close();
        }
        #endregion
    }

    /// <summary>
    /// Selects which effect class InitializeEffect creates.
    /// </summary>
    public enum EffectType
    {
        ScaleUp,
        ScaleDown,
        SlideUp,
        SlideDown,
        SlideLeft,
        SlideRight
    }
}
