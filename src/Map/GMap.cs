using System.Collections;
using API;
using UnityEngine;
using UnityEngine.Networking;

namespace Map
{
    /// <summary>
    /// Satellite backing images of solar areas.
    /// </summary>
    public static class GMap
    {
        /// <summary>
        /// Downloads the image into area.BackingTilesTexture. A failed download leaves the texture
        /// the area already had, so a second, resized fetch never erases a good first one.
        /// </summary>
        public static IEnumerator GetBackingImage(SysalinArea area, string url)
        {
            using var request = UnityWebRequestTexture.GetTexture(url);
            yield return request.SendWebRequest();

            if (request.responseCode != 200 || request.downloadHandler == null)
            {
                Debug.Log(url);
                Debug.Log(request.error);
                yield break;
            }

            var texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
            if (texture && texture.width > 0)
            {
                area.BackingTilesTexture = texture;
            }
        }
    }
}
