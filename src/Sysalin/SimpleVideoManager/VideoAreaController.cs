/*
 * Auto-hides the video control overlay after five seconds without the pointer over the video area,
 * fading its CanvasGroup with DOTween over half a second. Entering the area shows the bar again
 * and keeps the countdown reset while the pointer stays inside. The countdown also pauses while
 * the menu reports itself locked.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sysalin.SimpleVideoManager
{
    public class VideoAreaController : MonoBehaviour
    {
        [SerializeField]
        private UIOverlayMenu _menu = default;

        private CanvasGroup _uiOverlayCanvasGroup = default;
        private const float k_invisibleTime = 5;
        private float _remaining = k_invisibleTime;
        private bool _isVisible = true;
        private bool _isPointerInside = false;

        void Start()
        {
            _uiOverlayCanvasGroup = _menu.GetComponent<CanvasGroup>();
            // _isVisible starts true, so this call only resets the countdown.
            ShowMenuBar();
        }

        void Update()
        {
            // This runs before the visibility check, so the full five seconds start again once the
            // pointer leaves.
            if (_isPointerInside)
            {
                _remaining = k_invisibleTime;
            }

            if (!_isVisible || _menu.IsLocked)
                return;

            _remaining -= Time.deltaTime;

            if (_remaining < 0)
            {
                HideMenuBar();
            }
        }

        public void ShowMenuBar()
        {
            if (_isVisible)
            {
                _remaining = k_invisibleTime;
                return;
            }

            _isVisible = true;
            _remaining = k_invisibleTime;

            _uiOverlayCanvasGroup.interactable = true;
            _uiOverlayCanvasGroup.DOFade(1, 0.5f);
        }

        public void HideMenuBar()
        {
            _isVisible = false;
            // Interaction is cut at once, before the fade finishes.
            _uiOverlayCanvasGroup.interactable = false;
            _uiOverlayCanvasGroup.DOFade(0, 0.5f);
        }

        public void OnPointerEnter(BaseEventData eventData)
        {
            _isPointerInside = true;
            ShowMenuBar();
        }

        public void OnPointerExit(BaseEventData eventData)
        {
            _isPointerInside = false;
        }
    }
}
