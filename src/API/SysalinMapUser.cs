/*
 * Holds a user shown on the map with label, colour, image link and position. GetData copies the
 * uuid and coordinates into a SysalinMapObject.
 */
using UnityEngine;
namespace API
{
    public class SysalinMapUser
    {
        public SysalinUser user;
        public double latitude;
        public double longitude;
        public string label;
        public Color color;
        public string imglink;
        public string uuid;

        public SysalinMapObject GetData()
        {
            return new SysalinMapObject()
            {
                longitude = longitude,
                latitude = latitude,
                uuid = this.uuid,
            };

        }
    }
}
