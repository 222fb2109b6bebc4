/*
 * Makes a content area drift toward the mouse pointer while the pointer is over this object, and
 * ease back to its starting local position once the pointer leaves. Pointer enter and exit only
 * flip a flag; Update does the movement every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Sysalin.UI.Animations
{
    public class UIMouseEffectorAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
    {
        [SerializeField] private RectTransform _contentArea;
        [SerializeField] private float _smoothness;

        private RectTransform _rectTransform;
        private Vector3 _defaultLocalPosition;

        private bool _isPointerEntered;

        private void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            _defaultLocalPosition = _contentArea.localPosition;
        }

        private void Update()
        {
            if(_isPointerEntered)
            {
                var pointerPosition = Mouse.current.position.ReadValue();

                // The lerp factor is unscaledDeltaTime times _smoothness, so the movement
                // continues while Time.timeScale is 0. For example, 0.016 s times 10 covers 16% of
                // the remaining gap in one frame.
                _contentArea.position = Vector2.Lerp(_contentArea.position, pointerPosition, Time.unscaledDeltaTime * _smoothness);
            }
            else _contentArea.localPosition = Vector2.Lerp(_contentArea.localPosition, _defaultLocalPosition, Time.unscaledDeltaTime * _smoothness);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isPointerEntered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isPointerEntered = false;
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            
        }
    }
}
