/*
 * Polygon helpers: even-odd point-in-polygon tests for float2 and Vector2 vertices, and a signed
 * trapezoid-sum area for map coordinates.
 */
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Utils
{
    public static class JobsHelper
    {
        public static bool IsPointInside(NativeArray<float2> poly, float2 point)
        {
            var Result = false;
            var PolyLength = poly.Length;
            var j = PolyLength - 1;

            for (var i = 0; i < PolyLength; i++)
            {
                // For each edge j–i that crosses the horizontal line through the point, this
                // computes the crossing x and flips Result if the point lies left of it. Square
                // (0,0),(2,0),(2,2),(0,2) with point (1,1) flips once, at x=2, so the point is
                // inside. A horizontal edge divides by zero in float math, but Cond1 is false
                // there, so the value is unused. An empty polygon returns false.
                var Cond1 = poly[i].y > point.y != poly[j].y > point.y;
                var SlopesEquation = (poly[j].x - poly[i].x) * (point.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x;
                if (Cond1 && point.x < SlopesEquation) Result = !Result;
                j = i;
            }

            return Result;
        }

        public static double SignedPolygonArea(OnlineMapsVector2d[] poly)
        {
            var count = poly.Length;
            var tempPoly = new OnlineMapsVector2d[count + 1];
            poly.CopyTo(tempPoly, 0);
            // Repeats the first vertex to close the ring, so an empty array throws here. Clockwise
            // order gives a positive sum and counterclockwise a negative one: that 2×2 square
            // listed counterclockwise gives −4.
            tempPoly[count] = poly[0];

            var area = 0d;
            for (var i = 0; i < count; i++)
                area += (tempPoly[i + 1].x - tempPoly[i].x) * (tempPoly[i + 1].y + tempPoly[i].y) / 2;

            return area;
        }

        public static double PolygonArea(OnlineMapsVector2d[] poly) => System.Math.Abs(SignedPolygonArea(poly));

        public static bool IsPointInside(System.Collections.Generic.List<Vector2> polygon, Vector2 point)
        {
            var polyArray = polygon.ToArray();
            bool result = false;
            int polyLength = polyArray.Length;
            int j = polyLength - 1;

            for (int i = 0; i < polyLength; i++)
            {
                bool cond1 = polyArray[i].y > point.y != polyArray[j].y > point.y;
                float slopesEquation = (polyArray[j].x - polyArray[i].x) * (point.y - polyArray[i].y) / (polyArray[j].y - polyArray[i].y) + polyArray[i].x;
                if (cond1 && point.x < slopesEquation)
                    result = !result;
                j = i;
            }

            return result;
        }
    }
}
