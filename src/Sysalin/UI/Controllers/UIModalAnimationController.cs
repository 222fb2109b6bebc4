using System.Collections;
using Orientation;
using UnityEngine;
using UnityEngine.Events;
using Sysalin.UI.Animations;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Sysalin.UI.Controllers
{
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(Animator))]
    public class UIModalAnimationController : MonoBehaviour, IModalAnimationPlayer
    {
        private const string k_AnimationOpening = "Open";
        private const string k_AnimationClosing = "Close";

        private RectTransformData _contentRectTransformData = new RectTransformData();

        [Header("Events")]
        public UnityEvent OpenEvent;
        public UnityEvent CloseEvent;

        #region Private Members

        private float                 openingClipTime;
        private float                 closingClipTime;
        private RectTransform        _contentArea;
        private CanvasGroup          _canvasGroup;
        private Animator             _animator;

        private bool _isInitialized;
        private bool _isActive;

        #endregion

        #region MonoBehaviour Functions

        private void Start()
        {
            Initialize();
        }

        #endregion
        private static float GetClipLength(Animator _animator, string _clipName)
        {
            float time = -1f;
            RuntimeAnimatorController ac = _animator.runtimeAnimatorController;
            for (int i = 0; i < ac.animationClips.Length; i++)
            {
                if (ac.animationClips[i].name == _clipName)
                {
                    time = ac.animationClips[i].length;
                    break;
                }
            }
            return time;
        }
        public void Initialize()
        {
            if (_isInitialized) return;
            _isInitialized = true;

            _canvasGroup = GetComponent<CanvasGroup>();
            _animator = GetComponent<Animator>();
            _animator.enabled = false;

            _contentArea = transform.Find("ContentArea").GetComponent<RectTransform>();
            _contentRectTransformData.GetDataFrom(_contentArea);

            openingClipTime = GetClipLength(_animator, k_AnimationOpening);
            closingClipTime = GetClipLength(_animator, k_AnimationClosing);
        }

        public bool IsActive()
        {
            return _isActive;
        }

        public void Open()
        {
            if (_isActive) return;
            if (!_isInitialized)
                Initialize();
            _isActive = true;
            gameObject.SetActive(true);
            StopAllCoroutines();
            _animator.enabled = true;
            _animator.Play(k_AnimationOpening);
            StartCoroutine(OnOpenSequence());
        }

        public void ForceOpen()
        {
            if (!_isInitialized)
                Initialize();

            _isActive = true;

            StopAllCoroutines();
            _animator.enabled = false;
            gameObject.SetActive(true);
            _canvasGroup.alpha = 1f;
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;
            _contentRectTransformData.SetDataTo(_contentArea);
        }

        public void Close()
        {
            if (!_isActive) return;
            if (!_isInitialized)
                Initialize();

            _isActive = false;
            gameObject.SetActive(true);
            StopAllCoroutines();
            _animator.enabled = true;
            _animator.Play(k_AnimationClosing);
            StartCoroutine(OnCloseSequence());
        }

        public void ForceClose()
        {
            if (!_isInitialized)
                Initialize();

            _isActive = false;

            _animator.enabled = false;
            gameObject.SetActive(false);
            _canvasGroup.alpha = 0f;
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
        }

        #region Coroutine Functions

        IEnumerator OnOpenSequence()
        {
            yield return new WaitForSecondsRealtime(openingClipTime + 0.1f);
            _animator.enabled = false;
            OpenEvent?.Invoke();
        }

        IEnumerator OnCloseSequence()
        {
            yield return new WaitForSecondsRealtime(closingClipTime + 0.1f);
            _animator.enabled = false;
            gameObject.SetActive(false);
            CloseEvent?.Invoke();
        }
        #endregion
    }
}
