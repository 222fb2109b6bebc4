/*
 * Contrast-stretches a texture in place in two passes: the first finds each channel's lowest and
 * highest value, the second remaps every pixel through Stretch, and the result is written back and
 * uploaded with Apply.
 */
using UnityEngine;

namespace API.Data
{
    public static class ImageProcessor
    {
        /// <summary>
        /// Stretches each colour channel so its darkest value becomes 0 and its brightest 255,
        /// which evens out hazy or dark satellite images. Alpha is kept.
        /// </summary>
        public static void NormalizeTexture(Texture2D texture)
        {
            if (texture == null || texture.width == 0 || texture.height == 0)
            {
                return;
            }

            var pixels = texture.GetPixels32();
            // Starting each min at 255 and each max at 0 lets the first pixel set both.
            byte minR = 255, minG = 255, minB = 255, maxR = 0, maxG = 0, maxB = 0;
            foreach (var p in pixels)
            {
                if (p.r < minR) minR = p.r;
                if (p.g < minG) minG = p.g;
                if (p.b < minB) minB = p.b;
                if (p.r > maxR) maxR = p.r;
                if (p.g > maxG) maxG = p.g;
                if (p.b > maxB) maxB = p.b;
            }

            for (var i = 0; i < pixels.Length; i++)
            {
                var p = pixels[i];
                pixels[i] = new Color32(Stretch(p.r, minR, maxR), Stretch(p.g, minG, maxG), Stretch(p.b, minB, maxB), p.a);
            }
            texture.SetPixels32(pixels);
            texture.Apply();
        }

        private static byte Stretch(byte value, byte min, byte max)
        {
            // A flat channel (max equal to min) keeps its values, which avoids dividing by zero;
            // otherwise min 50, max 200 and value 125 give 75 * 255 / 150 = 127 after integer
            // division.
            return max <= min ? value : (byte)((value - min) * 255 / (max - min));
        }
    }
}
