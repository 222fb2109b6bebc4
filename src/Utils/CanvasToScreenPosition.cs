using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Marks a spot of the UI whose screen point the map uses instead of the screen centre, e.g.
    /// to centre an area in the part of the screen a panel leaves free.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class CanvasToScreenPosition : MonoBehaviour
    {
        private Canvas _canvas;

        /// <summary>
        /// The rect's pivot in screen pixels; on a Screen Space - Overlay canvas that is its world
        /// position, otherwise it goes through the canvas camera.
        /// </summary>
        public Vector2 GetScreenPosition()
        {
            if (!_canvas)
            {
                _canvas = GetComponentInParent<Canvas>();
            }
            var camera = _canvas && _canvas.renderMode != RenderMode.ScreenSpaceOverlay ? _canvas.worldCamera : null;
            return RectTransformUtility.WorldToScreenPoint(camera, transform.position);
        }
    }
}
