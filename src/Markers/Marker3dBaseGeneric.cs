/*
 * Typed marker whose data object follows coordinate changes, with x as longitude and y as
 * latitude; SetData must run before SetNewCoords.
 */
using API;
using UnityEngine;

namespace Markers
{
    public class Marker3dBaseGeneric<T> : Marker3dBase where T : SysalinMapObject
    {
        public T data { get; private set; }

        public override void SetNewCoords(Vector2 coords)
        {
            base.SetNewCoords(coords);
            data.longitude = Coords.x;
            data.latitude = Coords.y;
        }

        public virtual void SetData(T newData)
        {
            data = newData;
        }
    }
}
