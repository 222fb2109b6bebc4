/*
 * A pin holding a position, parent uuid and order number; coords returns longitude as x and
 * latitude as y, narrowed to floats.
 */
using System;
using UnityEngine;

namespace API
{
    [Serializable]
    public class SysalinAreaPin
    {
        public string uuid;
        public double latitude;
        public double longitude;
        public string parentUuid;
        public int orderNo;

        public Vector2 coords { get { return new Vector2((float)longitude, (float)latitude); } }
    }
}
