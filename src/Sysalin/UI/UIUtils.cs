/*
 * Helpers for UI code. They find the nearest or outermost Canvas above a transform, get or add a
 * component, turn a screen point into a clamped position on a canvas for dragging, and tell
 * whether a slider or scrollbar runs horizontally.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace Sysalin.UI {
    public static class UIUtils {
        /// <summary>
        /// Find the nearest Canvas from the current object in the parent.
        /// </summary>
        public static RectTransform FindCanvas(Transform currentObject) {
            Canvas c = currentObject.GetComponentInParent<Canvas>();
            if (c == null)
                return null;
            return c.transform as RectTransform;
        }

        /// <summary>
        /// Get or add component
        /// </summary>
        public static T RequireComponent<T>(Component obj) where T : Component {
            T comp = obj.GetComponent<T>();
            if (comp == null)
                comp = obj.gameObject.AddComponent<T>();
            return comp;
        }

        public static RectTransform FindTopmostCanvas(Transform currentObject) {
            // ListPool lends a list that goes back to the pool when the using block ends; inactive
            // canvases are included, and the last entry is the one highest in the hierarchy.
            using(ListPool<Canvas>.Get(out var canvases)) {
                currentObject.GetComponentsInParent(true, canvases);
                return canvases.Count > 0 ? canvases[canvases.Count - 1].transform as RectTransform : null;
            }
        }

        public static Vector3 CalculateDragPosition(Vector3 screenPosition, Canvas canvas, RectTransform canvasRect) {
            Vector3 worldPoint;
            var canvasSize = canvasRect.sizeDelta;
            var minSize = Vector2.zero;
            var maxSize = canvasSize;
            var isOverlay = canvas.renderMode == RenderMode.ScreenSpaceOverlay;
            bool cameraIsNull = !isOverlay && canvas.worldCamera == null;

            // For an overlay canvas, or a camera or world canvas with no camera, the screen point is used
            // as it is and clamped to 0..sizeDelta.
            if (isOverlay || cameraIsNull) {
                worldPoint = screenPosition;
            } else {
                // For a camera-rendered canvas, the screen ray is cast onto the canvas plane and
                // the hit is converted to the canvas's local space.
                var ray = canvas.worldCamera.ScreenPointToRay(screenPosition);

                Plane plane = new Plane(canvasRect.forward, canvasRect.position);
                plane.Raycast(ray, out float offset);

                worldPoint = canvasRect.InverseTransformPoint(ray.origin + ray.direction * offset);
                // Local coordinates are measured from the pivot, so the bounds move with it: a
                // 1920x1080 rect with pivot (0.5, 0.5) clamps x to -960..960 and y to -540..540.
                minSize = -Vector2.Scale(canvasSize, canvasRect.pivot);
                maxSize = canvasSize + minSize;
            }

            // Only x and y are clamped; z passes through.
            worldPoint.x = Mathf.Clamp(worldPoint.x, minSize.x, maxSize.x);
            worldPoint.y = Mathf.Clamp(worldPoint.y, minSize.y, maxSize.y);

            return worldPoint;
        }

        public static bool IsHorizontal(UnityEngine.UI.Slider slider) {
            return slider.direction == UnityEngine.UI.Slider.Direction.LeftToRight || slider.direction == UnityEngine.UI.Slider.Direction.RightToLeft;
        }

        public static bool IsHorizontal(UnityEngine.UI.Scrollbar scrollbar) {
            return scrollbar.direction == UnityEngine.UI.Scrollbar.Direction.LeftToRight || scrollbar.direction == UnityEngine.UI.Scrollbar.Direction.RightToLeft;
        }
    }
}
