// Stand-in of Shapes (Freya Holmer, namespace Shapes): Polyline, Polygon and Disc components that keep their
// points, colour and sizes as plain state (nothing is drawn).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Shapes
{
    public enum ShapesBlendMode { Opaque, Transparent, Additive, Multiplicative, Screen, Exclusion, LinearBurn, ColorBurn, ColorDodge, Darken, Lighten }
    public enum PolylineGeometry { Flat2D, Billboard }

    public struct PolylinePoint
    {
        public Vector3 point;
        public Color color;
        public float thickness;
        public PolylinePoint(Vector3 point) { this.point = point; color = Color.white; thickness = 1f; }
        public PolylinePoint(Vector3 point, Color color) { this.point = point; this.color = color; thickness = 1f; }
        public PolylinePoint(Vector3 point, Color color, float thickness) { this.point = point; this.color = color; this.thickness = thickness; }
    }

    public abstract class ShapeRenderer : MonoBehaviour
    {
        public Color Color = Color.white;
        public ShapesBlendMode BlendMode = ShapesBlendMode.Transparent;
        public int SortingOrder;
    }

    public class Polyline : ShapeRenderer
    {
        public List<PolylinePoint> points = new List<PolylinePoint>();
        public float Thickness = 0.125f;
        public bool Closed;
        public PolylineGeometry Geometry = PolylineGeometry.Flat2D;
        public int Count => points.Count;

        public void SetPoints(IEnumerable<PolylinePoint> newPoints) => points = newPoints.ToList();
        public void SetPoints(IEnumerable<Vector2> newPoints, IEnumerable<Color> colors = null) => SetPoints(newPoints.Select(p => new Vector3(p.x, p.y, 0)), colors);
        public void SetPoints(IEnumerable<Vector3> newPoints, IEnumerable<Color> colors = null)
        {
            var cols = colors?.ToList();
            points = newPoints.Select((p, i) => new PolylinePoint(p, cols != null && i < cols.Count ? cols[i] : Color.white, 1f)).ToList();
        }
    }

    public class Polygon : ShapeRenderer
    {
        public List<Vector2> points = new List<Vector2>();
        public int Count => points.Count;
        public void SetPoints(IEnumerable<Vector2> newPoints) => points = newPoints.ToList();
    }

    public class Disc : ShapeRenderer
    {
        public float Radius = 1f;
        public float Thickness = 0.5f;
    }
}
