/*
 * Row view for one announcement. It shows a thumbnail downloaded from a URL and, for a video
 * attachment, plays the first attachment's link in an embedded player under a playback overlay.
 */
using System;
using System.Collections;
using API;
using Sysalin.SimpleVideoManager;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AnnoucementHolderTVC : MonoBehaviour
{
    [SerializeField] public Image        image;
    [SerializeField] public Button         replyBtn;
    public                  VideoURLManager VideoPlayer;
    [SerializeField]        GameObject     plabackHolder;

    public AnnoucementData announcement;
    public System.Action   OnClicked;

    /// <summary>
    /// Expects announcement to be set and to have at least one attachment; an empty link does
    /// nothing.
    /// </summary>
    public void OnPlayClicked()
    {
        Debug.Log("working");
        if (!string.IsNullOrEmpty(announcement.attachments[0].click))
        {

            VideoPlayer.gameObject.SetActive(true);
            plabackHolder.SetActive(true);
            VideoPlayer.PlayVideo(announcement.attachments[0].click);
        }
    }

    /// <summary>
    /// Pauses rather than stops and leaves the player object active; only the overlay is hidden.
    /// </summary>
    public void CancelPlayback()
    {
        VideoPlayer.Pause();
        plabackHolder.SetActive(false);
    }
    /// <summary>
    /// Connection errors, protocol errors and zero-sized textures are logged and leave the current
    /// sprite unchanged. On success the sprite covers the whole texture, with a centred pivot at
    /// 100 pixels per unit.
    /// </summary>
    public IEnumerator DownloadThumb(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            Debug.LogError("Invalid URL: URL is null or empty");
            yield break;
        }

        UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("Error downloading image: " + request.error);
            yield break;
        }

        Texture2D texture = DownloadHandlerTexture.GetContent(request);
        if (texture == null || texture.width == 0 || texture.height == 0)
        {
            Debug.LogError("Error: The downloaded image is invalid or corrupt.");
            yield break;
        }

        Debug.Log("Success downloading");
        image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
    }
}
