using System.Collections;
using Sysalin.Maps;
using UnityEngine;
using Utils;

namespace Map
{
    public class MapMover : MonoBehaviour
    {
        [SerializeField]
        private RectTransform containerEdit;

        [SerializeField]
        private float speed = 0.4f;

        [SerializeField]
        private float snapDistanceInKm = 20f;

        public static bool IsZooming { get; set; }

        /// <summary>
        /// When the cursor leaves the central screen area, pans so coords lands under the cursor
        /// point clamped inside that area.
        /// </summary>
        public void MoveFromEdge(Vector2 coords)
        {
            // Canvas to screen scale, so margins set in canvas units work at any resolution.
            var a = Screen.width / containerEdit.sizeDelta.x;
            var b = Screen.height / containerEdit.sizeDelta.y;

            // Margins of 655 top, 300 bottom and 333 each side, in canvas units.
            var topSafeArea = Screen.height - 655 * b;
            var bottomSafeArea = 300 * b;

            var leftSafeArea = 333 * a;
            var rightSafeArea = Screen.width - 333 * a;

            var c = Input.mousePosition.x;
            var d = Input.mousePosition.y;

            if (c > leftSafeArea && c < rightSafeArea && d > bottomSafeArea && d < topSafeArea)
                return;

            var vec = new Vector2(
                Mathf.Clamp(Input.mousePosition.x, leftSafeArea, rightSafeArea),
                Mathf.Clamp(Input.mousePosition.y, bottomSafeArea, topSafeArea)
            );

            var cursorPos = OnlineMaps.instance.control.GetCoords(vec);
            var mapCenter = OnlineMaps.instance.control.GetCoords(new Vector2(Screen.width / 2f, Screen.height / 2f));

            // Shifts the center by the offset between coords and the clamped cursor point, keeping
            // the zoom.
            ZoomToCluster(mapCenter + coords - cursorPos, OnlineMaps.instance.floatZoom);
        }

        /// <summary>
        /// Call this to zoom to a map position such that a cluster will be "broken"
        /// If the current zoom is too close, zoom will be increased additionally.
        /// </summary>
        /// <param name="position">Position to be placed in the center of the screen</param>
        /// <param name="zoom">Minimum zoom level required to show any/all child markers</param>
        public void ZoomToClusterAuto(Vector2 position, float zoom)
        {
            // Within half a level of the target, zoom in one more level so the cluster still
            // splits.
            if (Mathf.Abs(OnlineMaps.instance.floatZoom - zoom) < .5f) zoom += 1;

            ZoomToCluster(position, zoom);
        }

        /// <summary>
        /// Call this to zoom to a map position such that a cluster will be "broken"
        /// Centers to the <paramref name="position"/> provided
        /// </summary>
        /// <param name="position"></param>
        /// <param name="zoom"></param>
        public void ZoomToCluster(Vector2 position, float zoom)
        {
            StartCoroutine(ZoomLerp(position, zoom));
        }

        /// <summary>
        /// Call this to zoom to a map position such that a cluster will be "broken"
        /// Takes an RT as offset so the <paramref name="position"/> will position there
        /// instead of the center
        /// </summary>
        /// <param name="position"></param>
        /// <param name="zoom"></param>
        public void ZoomToCluster(Vector2 position, float zoom, CanvasToScreenPosition rect)
        {
            StartCoroutine(ZoomLerp(position, zoom, rect));
        }

        /// <summary>
        /// Eases position and zoom over speed seconds, then snaps to the final state; an optional
        /// rect places the target there instead of at screen center.
        /// </summary>
        public IEnumerator ZoomLerp(Vector2 position, float zoom, CanvasToScreenPosition rect = null)
        {
            MapGesturesController.Instance.StopInertia();

            var noOffset = rect == null;

            var startPos = OnlineMaps.instance.position;
            var startZoom = OnlineMaps.instance.floatZoom;

            var editSpeed = 0.0f;

            // Targets at least snapDistanceInKm away skip the animation and jump directly.
            if (OnlineMapsUtils.DistanceBetweenPointsD(startPos, position) < snapDistanceInKm)
            {
                IsZooming = true;
                while (editSpeed < 0.99f)
                {
                    // speed is the duration in seconds; progress stops just under 1 and the exact
                    // end is set afterwards.
                    editSpeed += Time.deltaTime / speed;

                    // The square root makes movement fast at first and slower near the end.
                    var s = Mathf.Sqrt(editSpeed);

                    // Recomputed each frame because the screen offset in coordinates changes as
                    // the zoom changes.
                    var startCoords = noOffset
                                          ? Vector2.zero
                                          : OnlineMaps.instance.control.GetCoords(rect.GetScreenPosition());

                    var currentCoords = noOffset
                                            ? Vector2.zero
                                            : OnlineMaps.instance.control.GetCoords(new Vector2(Screen.width,
                                                  Screen.height)
                                                  / 2f);

                    var newPosition = position + (currentCoords - startCoords);

                    var tempZoom = Mathf.Lerp(startZoom, zoom, s);

                    OnlineMaps.instance.SetPositionAndZoom(
                        Mathf.Lerp(startPos.x, newPosition.x, s),
                        Mathf.Lerp(startPos.y, newPosition.y, s),
                        Mathf.Abs(tempZoom) < .1f ? null : tempZoom
                    );

                    MapGesturesController.Instance.Redraw();

                    yield return null;
                }
            }

            // Cleared on both the animated and the jump path.
            IsZooming = false;
            OnlineMaps.instance.floatZoom = zoom;

            // Get coords of current offset button screen position, 
            // also current center coords
            var currentOffsetCoords = noOffset
                                          ? Vector2.zero
                                          : OnlineMaps.instance.control.GetCoords(rect.GetScreenPosition());

            var currentScreenCenterCoords = noOffset
                                                ? Vector2.zero
                                                : OnlineMaps.instance.control.GetCoords(new Vector2(Screen.width,
                                                      Screen.height)
                                                      / 2f);

            // Apply the difference between the two
            position += currentScreenCenterCoords - currentOffsetCoords;

            // Finally set position
            OnlineMaps.instance.SetPosition(position.x, position.y);

            MapGesturesController.Instance.Redraw();
        }
    }
}
