using System;
using System.Collections.Generic;

namespace API.Data
{
    /// <summary>
    /// One solar panel placed on a roof area, as the area list sends it.
    /// </summary>
    [Serializable]
    public class Panel
    {
        public bool offline;
        public float id;
        public string uuid;
        public string brandModel;
        public string solarUuid;
        public float azimuth;
        public float wattage;
        public float tilt;
        public float xPos;
        public float yPos;
        public float orientationWidth;
        public float orientationHeight;
        public int isItcApproved;
        public int isItcComplete;
        public int isItcHideGrey;
        public int isItcShaded;
        public int isItcProgress;
        public string backingImageUuid;
        public string folder;
        public string shadingWarning;
        /// <summary>
        /// Corners as latitude (x) and longitude (y).
        /// </summary>
        public List<Vector2d> verticies = new List<Vector2d>();
    }

    /// <summary>
    /// A point with double precision, e.g. latitude and longitude.
    /// </summary>
    [Serializable]
    public struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString() => $"({x}, {y})";
    }
}
