// Stand-in of NativeGallery (yasirkula): only LoadImageAtPathAsync, which reads the file and loads it into a Texture2D.
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

public static class NativeGallery
{
    /// <summary>Completes at once with the texture, or with null when the file is missing or no image.
    /// The image is not scaled down to maxSize.</summary>
    public static Task<Texture2D> LoadImageAtPathAsync(string imagePath, int maxSize = -1, bool markTextureNonReadable = true)
    {
        Texture2D texture = null;
        try
        {
            if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
            {
                texture = new Texture2D(2, 2);
                if (!texture.LoadImage(File.ReadAllBytes(imagePath)))
                {
                    Object.Destroy(texture);
                    texture = null;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("NativeGallery: " + e.Message);
            texture = null;
        }
        return Task.FromResult(texture);
    }
}
