/*
 * Represents a longitude/latitude rectangle on top of OnlineMapsGeoRect, with x as longitude and y
 * as latitude. Its corners are exposed as SouthWest and NorthEast, its outline is precomputed as
 * edge segments, and it offers inclusive tests for point containment and rectangle overlap.
 */
using UnityEngine;

namespace Map
{
    public class MapBounds : OnlineMapsGeoRect
    {
        /// <summary>
        /// Four rows, each a start and end point, that together form a closed loop around the
        /// rectangle's corners: the end of each row is the start of the next, and the last returns
        /// to the first.
        /// </summary>
        public OnlineMapsVector2d[,] edges;

        /// <summary>
        /// Edges are computed only here, so setting SouthWest or NorthEast later changes left,
        /// right, top and bottom but not edges.
        /// </summary>
        public MapBounds(OnlineMapsVector2d southWest, OnlineMapsVector2d northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;

            OnlineMapsVector2d nw = new OnlineMapsVector2d(northEast.x, southWest.y);
            OnlineMapsVector2d se = new OnlineMapsVector2d(southWest.x, northEast.y);

            edges = new OnlineMapsVector2d[,]
            {
                { nw, northEast },
                { northEast, se },
                { se, southWest },
                { southWest, nw }
            };
        }

        public OnlineMapsVector2d SouthWest
        {
            get => new OnlineMapsVector2d(left, bottom);
            set
            {
                left = value.x;
                bottom = value.y;
            }
        }

        public OnlineMapsVector2d NorthEast
        {
            get => new OnlineMapsVector2d(right, top);
            set
            {
                right = value.x;
                top = value.y;
            }
        }


        /// <summary>
        /// Inclusive on all four sides: with left 10 and right 20, longitude 20 is inside.
        /// </summary>
        public bool Contains(double longitude, double latitude)
        {
            return longitude >= left && longitude <= right && latitude >= bottom && latitude <= top;
        }

        public bool Contains(OnlineMapsVector2d point)
        {
            return Contains(point.x, point.y);
        }

        /// <summary>
        /// The Vector2's float components are widened to double and compared as longitude,
        /// latitude.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            return Contains(point.x, point.y);
        }

        /// <summary>
        /// True when the two rectangles overlap; edges count as inside, so touching borders intersect.
        /// </summary>
        public bool Intersects(MapBounds other)
        {
            return
                other.left <= right && other.right >= left &&
                other.bottom <= top && other.top >= bottom;
        }
    }
}
