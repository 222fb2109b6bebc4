/*
 * Reduces a sequence of points with the Douglas–Peucker algorithm, keeping only the points needed
 * to stay within a distance tolerance of the original shape. SimplifyPolygon copies the input,
 * marks the first and last indexes as kept, and lets the recursive reduction add the index of each
 * farthest point that lies beyond the tolerance. The kept indexes are then sorted, so the result
 * keeps the original order. Items of any type are supported because the selector extracts a
 * Vector2 from each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SimplifyPolygonUtil
{
    public static List<T> SimplifyPolygon<T>(
        IEnumerable<T> points, float tolerance, Func<T, Vector2> pointSelector)
    {
        List<T> pointList = points.ToList();

        // ToList never returns null. A list with fewer than three points is returned as an
        // unchanged copy.
        if (pointList == null || pointList.Count < 3)
            return pointList;

        int firstPointIndex = 0;
        int lastPointIndex = pointList.Count - 1;
        List<int> pointIndexesToKeep = new List<int> { firstPointIndex, lastPointIndex };

        // For a closed shape whose last point repeats the first, lastPointIndex moves back past
        // those repeats so the baseline is not zero length. For A,B,C,A it stops at 2, and both 2
        // and 3 are kept.
        for (; pointSelector(pointList[firstPointIndex]) == pointSelector(pointList[lastPointIndex]); lastPointIndex--);
        if (lastPointIndex != pointList.Count - 1)
            pointIndexesToKeep.Add(lastPointIndex);

        DouglasPeuckerReduction(pointList, firstPointIndex, lastPointIndex, tolerance, pointIndexesToKeep, pointSelector);
        pointIndexesToKeep.Sort();

        List<T> simplifiedPoints = new List<T>();
        foreach (int pointIndex in pointIndexesToKeep)
        {
            simplifiedPoints.Add(pointList[pointIndex]);
        }

        return simplifiedPoints;
    }

    private static void DouglasPeuckerReduction<T>(
        List<T> points, int firstIndex, int lastIndex, float tolerance, List<int> pointIndexesToKeep, Func<T, Vector2> pointSelector)
    {
        float maxDistance = 0f;
        int indexFarthest = 0;

        for (int i = firstIndex + 1; i < lastIndex; i++)
        {
            float distance = PerpendicularDistance(
                pointSelector(points[firstIndex]), pointSelector(points[lastIndex]), pointSelector(points[i]));

            if (distance > maxDistance)
            {
                maxDistance = distance;
                indexFarthest = i;
            }
        }

        // Splits at the farthest point, which becomes the shared endpoint of both halves. Each
        // half only looks at its own interior indexes, so no index is added twice.
        if (maxDistance > tolerance && indexFarthest != 0)
        {
            pointIndexesToKeep.Add(indexFarthest);
            DouglasPeuckerReduction(points, firstIndex, indexFarthest, tolerance, pointIndexesToKeep, pointSelector);
            DouglasPeuckerReduction(points, indexFarthest, lastIndex, tolerance, pointIndexesToKeep, pointSelector);
        }
    }

    private static float PerpendicularDistance
    (Vector2 point1, Vector2 point2, Vector2 point)
    {
        //Area = |(1/2)(x1(y2 - y) + x2(y - y1) + x(y1 - y2))|   *Area of triangle
        //Base = v((x1-x2)²+(y1-y2)²)                           *Base of Triangle*
        //Area = .5*Base*H                                      *Solve for height
        //Height = Area/.5/Base

        float area = Math.Abs(.5f * (point1.x * point2.y + point2.x *
                           point.y + point.x * point1.y - point2.x * point1.y - point.x * point2.y - point1.x * point.y));
        // The triangle's base is the segment between the two endpoints.
        float bottom = Vector2.Distance(point1,point2);
        // Height is twice the area divided by the base. For (0,0), (4,0) and point (1,3), the area
        // is 6 and the base is 4, so the height is 12/4 = 3.
        float height = area * 2f / bottom;

        return height;
    }
}
