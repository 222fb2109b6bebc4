/*
 * Downloads an image by URL and puts it on this object's Image. SetImagewithURL caches the Image
 * component and starts a coroutine that fetches a texture. If a texture arrives, it is wrapped in
 * a full-size sprite pivoted at the bottom-left corner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
public class SetImage : MonoBehaviour
{
    Image _profilepic;
public void SetImagewithURL(string url)
    {
       _profilepic = transform.GetComponent<Image>();
       StartCoroutine(SetImageHandler(url));
    }

     IEnumerator SetImageHandler(string url)
    {
        UnityWebRequest req = UnityWebRequestTexture.GetTexture(url);
        yield return req.SendWebRequest();

        Texture2D texture = ((DownloadHandlerTexture)req.downloadHandler).texture;

        if (texture != null)
        {
            _profilepic.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            
        }

    }

    
}
