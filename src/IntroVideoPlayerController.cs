/*
 * Plays an intro video from a URL in an overlay and loads a thumbnail image for it. The replay
 * button shows the player and the playback holder and starts the video. The close button pauses it
 * and hides the holder. DownloadThumb is a coroutine that fetches a texture and turns it into the
 * image's sprite.
 */
using Sysalin;
using Sysalin.SimpleVideoManager;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class IntroVideoPlayerController : MonoBehaviour
{
    [SerializeField] public Image image;
    [SerializeField] public Button replyBtn, closeBTN;
    public VideoURLManager VideoPlayer;
    [SerializeField] private GameObject plabackHolder;
    public string url;

    private void Awake()
    {
        replyBtn.onClick.AddListener(OnPlayClicked);
        closeBTN.onClick.AddListener(OnPauseClicked);
    }

    public void OnPlayClicked()
    {
        // An empty URL makes the button do nothing, so url must be set, as SectionPopupController
        // does, before playing.
        if (!string.IsNullOrEmpty(url))
        {
            VideoPlayer.gameObject.SetActive(true);
            plabackHolder.SetActive(true);
            VideoPlayer.PlayVideo(url);
        }
    }

    public void OnPauseClicked()
    {
        VideoPlayer.Pause();
        plabackHolder.SetActive(false);
    }

    /// <summary>
    /// Must be run with StartCoroutine; the parameter hides the url field, so the thumbnail address
    /// is separate from the video URL.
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

        // Connection and protocol failures are logged and leave the current sprite in place.
        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("Error downloading image: " + request.error);
            yield break;
        }

        Texture2D texture = DownloadHandlerTexture.GetContent(request);

        // Check if the download is valid
        if (texture == null || texture.width == 0 || texture.height == 0)
        {
            Debug.LogError("Error: The downloaded image is invalid or corrupt.");
            yield break;
        }

        Debug.Log("Success downloading");
        // The sprite covers the whole texture, with a centred pivot and 100 pixels per unit.
        image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
    }
}
