using System;
using UnityEngine;

namespace API.Data
{
    public static class ImageHelper
    {
        /// <summary>
        /// Replaces the area's backing texture by its centred square (side = the shorter edge),
        /// then reports the result. A square or missing texture is left as it is.
        /// </summary>
        public static void CropRectSquare(SysalinArea area, Action<Texture2D> onCropped)
        {
            var source = area?.BackingTilesTexture;
            if (source == null || source.width == source.height)
            {
                onCropped?.Invoke(source);
                return;
            }

            var side = Mathf.Min(source.width, source.height);
            var pixels = source.GetPixels((source.width - side) / 2, (source.height - side) / 2, side, side);
            var square = new Texture2D(side, side);
            square.SetPixels(pixels);
            square.Apply();
            area.BackingTilesTexture = square;
            onCropped?.Invoke(square);
        }
    }
}
