/*
 * Draws a fixed list of map coordinates as an open, opaque billboard line using the Shapes
 * Polyline. Initialize must run before GetPathTransform or UpdateRenderer, because it creates the
 * line object and fetches the tile set control. Coordinates become world positions only in
 * UpdateRenderer, so callers call it again after the map changes. Show and Hide only set a flag
 * that the next UpdateRenderer reads.
 */
using System.Collections.Generic;
using Shapes;
using UnityEngine;


namespace Sysalin.Maps
{
    public class MapPath
    {
        private OnlineMapsVector2d[] points;
        private Polyline polyline = null;
        private Color color;
        private float width;
        private OnlineMapsTileSetControl control;

        private bool isShowing;

        /// <summary>
        /// Keeps the given array; AppendPath later replaces it with a longer copy.
        /// </summary>
        public MapPath(OnlineMapsVector2d[] _points, float _width, Color _color)
        {
            width = _width;
            color = _color;
            points = _points;
        }

        public void Initialize(Transform pathContainer, bool isShowingDefault = true)
        {
            isShowing = isShowingDefault;
            control = OnlineMapsTileSetControl.instance;
            polyline = CreatePolylineObject(pathContainer);
        }

        public Transform GetPathTransform() => polyline.transform;

        /// <summary>
        /// Creates a child object named PathLine under the container, with the width and colour
        /// from the constructor.
        /// </summary>
        private Polyline CreatePolylineObject(Transform pathContainer)
        {
            var lineObject = new GameObject
            {
                name = "PathLine",
                transform =
                {
                    parent = pathContainer
                }
            };

            var polyline = lineObject.AddComponent<Polyline>();
            polyline.BlendMode = ShapesBlendMode.Opaque;
            polyline.Geometry = PolylineGeometry.Billboard;
            polyline.Thickness = width;
            polyline.Color = color;
            polyline.Closed = false;
            return polyline;
        }

        public void Show() => isShowing = true;
        public void Hide() => isShowing = false;

        /// <summary>
        /// Reused on each render, so redrawing does not allocate a new list.
        /// </summary>
        private List<Vector3> arrayOfWorldPoints = new();

        /// <summary>
        /// When hidden, an empty list is passed, which clears the drawn line. Each point is raised
        /// 0.1 world units along the up axis.
        /// </summary>
        public void UpdateRenderer()
        {
            arrayOfWorldPoints.Clear();
            if (isShowing)
            {
                foreach (OnlineMapsVector2d point in points)
                {
                    arrayOfWorldPoints.Add(control.GetWorldPosition(point) + Vector3.up * 0.1f);
                }
            }

            polyline.SetPoints(arrayOfWorldPoints, null);
        }

        /// <summary>
        /// Builds a new array from the old points followed by the new ones. It redraws only when
        /// forceUpdate is set.
        /// </summary>
        public void AppendPath(OnlineMapsVector2d[] newPoints, bool forceUpdate = false)
        {
            List<OnlineMapsVector2d> newPath = new List<OnlineMapsVector2d>();
            newPath.AddRange(points);
            newPath.AddRange(newPoints);
            points = newPath.ToArray();
            if (forceUpdate) UpdateRenderer();
        }

    }
}
