using System;
using System.IO;
using UnityEngine;

namespace Sysalin
{
    /// <summary>
    /// Saves images where the user can find them: the "Gallery" folder under
    /// Application.persistentDataPath on this host.
    /// </summary>
    public static class GalleryController
    {
        /// <summary>
        /// Writes the texture as a PNG named after the time and returns its path. PNG is
        /// lossless, so quality only matters to lossy formats.
        /// </summary>
        public static string SaveImageToGallery(Texture2D texture, int quality)
        {
            if (texture == null)
            {
                Notification.Instance.ShowError("There is no image to save.");
                return null;
            }
            var folder = Path.Combine(Application.persistentDataPath, "Gallery");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.png");
            File.WriteAllBytes(path, texture.EncodeToPNG());
            Debug.Log("Image saved to " + path);
            Notification.Instance.ShowMessage("Image saved.");
            return path;
        }
    }
}
