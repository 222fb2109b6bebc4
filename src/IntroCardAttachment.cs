/*
 * Picks images and videos on the device and uploads them as intro-card attachments. Buttons for
 * profile, banner and slide pictures start a gallery pick through Sysalin.NativeAccess. A picked
 * texture is shown at once as a sprite and passed to SendFileToServer. A path-based route runs
 * through the OnActionCompleted event, then LoadImageAsync, then HandleSelectedImage, and ends in
 * the same upload. Each upload runs as a SysalinIntroCardAPI coroutine that reports progress into
 * progressText and calls back with status, URL and message. The response handlers store the URL on
 * introCardController, hide its loading UI, and either close popups or refresh the edit UI.
 */
using System.Collections;
using System.Threading.Tasks;
using Sysalin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class IntroCardAttachment : MonoBehaviour
{
    [SerializeField] private Button profileUploadButton, profileRemoveButton, QRBannerUploadButton, QRBannerRemoveButton, videoUploadButton, slideUploadButton, bannerUploadButton, bannerRemoveButton;

    //image holders
    [SerializeField] private Image profilePicture, bannerPicture, SlidePicture;
    [SerializeField] private Sprite defaultProfileImage;

    //progress bars
    [SerializeField] private TextMeshProUGUI progressText;

    //variables for textures(image data)
    private Texture2D selectedProfileImage;
    /// <summary>
    /// Holds the texture for a slide pick.
    /// </summary>
    private Texture2D selectedSlideImage;
    /// <summary>
    /// Holds the texture for a banner pick.
    /// </summary>
    private Texture2D selectedBannerImage;

    //target and type for the pending gallery selection
    private Image pendingImageToChange;
    /// <summary>
    /// The target image and the attachment type are kept in fields because the OnActionCompleted
    /// handler receives only paths. A later press overwrites them before the event fires.
    /// </summary>
    private TypeOfAttachement pendingType;

    /// <summary>
    /// Supplies the loading UI, the URL setters, popup closing and the edit UI refresh that every
    /// response handler relies on.
    /// </summary>
    [SerializeField] private IntroCardController introCardController;

    private void Start()
    {
        // Each lambda passes the field's value at press time along with the image and the
        // attachment type for that button.
        profileUploadButton.onClick.AddListener(() => UploadImage(selectedProfileImage, profilePicture, TypeOfAttachement.ProfilePicture));
        bannerUploadButton.onClick.AddListener(() => UploadImage(selectedBannerImage, bannerPicture, TypeOfAttachement.BannerPicture));
        slideUploadButton.onClick.AddListener(() => UploadImage(selectedSlideImage, SlidePicture, TypeOfAttachement.SlidePicture));
        videoUploadButton.onClick.AddListener(UploadVideo);
        profileRemoveButton.onClick.AddListener(RemoveProfileImage);
        bannerRemoveButton.onClick.AddListener(RemoveBannerImage);
    }

    //function to upload the image
    private void UploadImage(Texture2D textureToUpload, Image imageToChange, TypeOfAttachement type)
    {
        pendingImageToChange = imageToChange;
        pendingType = type;
        // Removing the handler before adding it keeps at most one subscription across repeated
        // presses. The local function captures only this component, so the delegates compare
        // equal.
        Sysalin.NativeAccess.OnActionCompleted -= OnImageSelectedFromGallery;
        Sysalin.NativeAccess.OnActionCompleted += OnImageSelectedFromGallery;
        // On success a non-null texture is shown as a centred sprite, the loading UI is turned on,
        // and the texture is uploaded. A null texture or a cancel only logs a warning.
        Sysalin.NativeAccess.GetImage(
            (texture) =>
            {
                if (texture != null)
                {
                    textureToUpload = texture;
                    if (imageToChange != null)
                    {
                        imageToChange.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    }
                    introCardController.loadingUI.SetActive(true);
                    SendFileToServer(type, textureToUpload);
                }
                else
                {
                    Debug.LogWarning("No image was selected.");
                }
            },
            () =>
            {
                Debug.LogWarning("Image selection was cancelled.");
            }
        );

        // Local handler reads the latest target image and type from fields, and unsubscribes itself
        // after it runs once.
        void OnImageSelectedFromGallery(string[] paths)
        {
            // The handler reads the pending fields rather than the call's arguments, so it always
            // targets the most recent selection.
            OnImageSelected(paths, pendingImageToChange, pendingType);
            Sysalin.NativeAccess.OnActionCompleted -= OnImageSelectedFromGallery;  // Clean up.
        }
    }

    private void OnImageSelected(string[] paths, Image imageToChange, TypeOfAttachement type)
    {
        // Only the first path is used; an empty or null array shows an error and stops.
        if (paths == null || paths.Length == 0)
        {
            Notification.Instance.ShowError("No image selected.");
            return;
        }

        var imagePath = paths[0];

        StartCoroutine(LoadImageAsync(imagePath, imageToChange, type));
    }

    private IEnumerator LoadImageAsync(string imagePath, Image imageToChange, TypeOfAttachement type)
    {
        // The image is loaded with 2048 passed as the maximum size.
        var loadTask = NativeGallery.LoadImageAtPathAsync(imagePath, 2048, false);

        // IsCompleted is also true for faulted or cancelled tasks. The Status check below is what
        // separates a successful load from the other outcomes.
        yield return new WaitUntil(() => loadTask.IsCompleted || loadTask.IsFaulted || loadTask.IsCanceled);

        if (loadTask.Status == TaskStatus.RanToCompletion)
        {
            Texture2D texture = loadTask.Result;

            // A zero-sized texture counts as a failed load.
            if (texture != null && texture.width > 0 && texture.height > 0)
            {
                introCardController.loadingUI.SetActive(true);
                HandleSelectedImage(texture, imageToChange, type);
            }
            else
            {
                Notification.Instance.ShowError("Failed to load the selected image.");
            }
        }
        else
        {
            Notification.Instance.ShowError("Image loading cancelled or failed.");
        }
    }

    private void HandleSelectedImage(Texture2D textureToSend, Image imageToChange, TypeOfAttachement type)
    {
        if (textureToSend == null)
        {
            Debug.LogWarning("No image to send.");
            Notification.Instance.ShowError("No image to send.");
            return;
        }

        if (imageToChange != null)
        {
            // The sprite spans the whole texture with a centred pivot, as in the GetImage path.
            imageToChange.sprite = Sprite.Create(textureToSend, new Rect(0, 0, textureToSend.width, textureToSend.height), new Vector2(0.5f, 0.5f));
        }

        SendFileToServer(type, textureToSend);
    }

    //Function to upload Video
    public void UploadVideo()
    {
        // An empty or null path only logs an error. Otherwise the loading UI is shown and the path
        // is uploaded as a video.
        Sysalin.NativeAccess.GetFilePath((filePath) =>
        {                                         // This is the on Success callback
            if (!string.IsNullOrEmpty(filePath))
            {
                Debug.Log($"File path received: {filePath}");

                introCardController.ToggleLoadingUI(true);
                SendFileToServer(TypeOfAttachement.Video, null, filePath);

            }
            else
            {
                Debug.LogError("File path is null or empty. Unable to upload video.");
            }

        }, OnCancel);  // This is the onCancel callback

    }

    //if cancelled
    private void OnCancel()
    {
        Debug.Log("Video Cancelled");
    }

    //to set the default profile picture and set URL to the url to default profile image
    private void RemoveProfileImage()
    {
        // After removal, the stored profile texture has the default image's dimensions and a copy
        // of its texture data.
        selectedProfileImage = new Texture2D(defaultProfileImage.texture.width, defaultProfileImage.texture.height);

        // Copy all pixels from the default image to the selected image
        Graphics.CopyTexture(defaultProfileImage.texture, selectedProfileImage);

        profilePicture.sprite = defaultProfileImage;

        // The profile URL is reset to a fixed default image address, not cleared.
        introCardController.SetProfileURL("https://content.example/images/20171206_01.jpg");
        introCardController.CloseAllPopups();

        Debug.Log("Profile Image removed successfully.");
    }

    //to remove the banner image
    private void RemoveBannerImage()
    {
        bannerPicture.sprite = null;
        // The banner has no default image; its sprite and URL are both emptied.
        introCardController.SetBannerURL("");
        introCardController.CloseAllPopups();
        Debug.Log("Profile Image removed successfully.");
    }



    /// <summary>
    /// Image types need a texture and the video type needs a file path. A missing input shows an
    /// error and starts no upload. Each case picks the response handler that matches its type.
    /// </summary>
    public void SendFileToServer(TypeOfAttachement type, Texture2D imageToSend = null, string filePathURL = null)
    {
        switch (type)
        {
            case TypeOfAttachement.ProfilePicture:
                if (imageToSend == null)
                {
                    Debug.LogWarning("No image to send.");
                    Notification.Instance.ShowError("No image to send.");
                    return;
                }
                StartCoroutine(SysalinIntroCardAPI.UploadImageCoroutine(imageToSend, OnProfileResponseRecieved, progressText));
                break;
            case TypeOfAttachement.BannerPicture:
                if (imageToSend == null)
                {
                    Debug.LogWarning("No image to send.");
                    Notification.Instance.ShowError("No image to send.");
                    return;
                }
                StartCoroutine(SysalinIntroCardAPI.UploadImageCoroutine(imageToSend, OnBannerResponseRecieved, progressText));
                break;
            case TypeOfAttachement.SlidePicture:
                if (imageToSend == null)
                {
                    Debug.LogWarning("No image to send.");
                    Notification.Instance.ShowError("No image to send.");
                    return;
                }
                StartCoroutine(SysalinIntroCardAPI.UploadImageCoroutine(imageToSend, OnSlideImageResponse, progressText));
                break;
            case TypeOfAttachement.Video:
                if (filePathURL == null)
                {
                    Debug.LogWarning("No Video to send.");
                    Notification.Instance.ShowError("No Video to send.");
                    return;
                }
                StartCoroutine(SysalinIntroCardAPI.UploadVideoCoroutine(filePathURL, OnVideoResponseRecieved, progressText));
                break;
        }
    }


    //event called when profile image is uploaded to the server
    private void OnProfileResponseRecieved(string _status, string url, string message)
    {
        Debug.Log("URL: " + url);
        Debug.Log("status: " + _status);
        // Only the exact status "success" counts as success; any other status string is shown as
        // the error text, and the loading UI is hidden either way.
        if (_status == "success")
        {
            introCardController.SetProfileURL(url);
            Notification.Instance.ShowMessageGreen(message);
            introCardController.loadingUI.SetActive(false);

            introCardController.CloseAllPopups();

            // The sprite was already replaced when the image was picked, so the aspect fitter is
            // refreshed now to match the new sprite's width-to-height ratio.
            profilePicture.gameObject.GetComponent<AutoAspectRatioFitter>().UpdateAspectRatio();
        }
        else
        {
            Notification.Instance.ShowError(_status);
            introCardController.loadingUI.SetActive(false);
        }
    }

    private void OnBannerResponseRecieved(string _status, string url, string message)
    {
        if (_status == "success")
        {
            introCardController.SetBannerURL(url);
            Notification.Instance.ShowMessageGreen(message);
            introCardController.loadingUI.SetActive(false);
            introCardController.CloseAllPopups();
            // Requires an AutoAspectRatioFitter on the banner image's GameObject.
            bannerPicture.gameObject.GetComponent<AutoAspectRatioFitter>().UpdateAspectRatio();
        }
        else
        {
            Notification.Instance.ShowError(_status);
            introCardController.loadingUI.SetActive(false);
        }
    }

    private void OnSlideImageResponse(string _status, string url, string message)
    {
        if (_status == "success")
        {
            introCardController.SetSlideURL(url);
            Notification.Instance.ShowMessageGreen(message);

            introCardController.loadingUI.SetActive(false);
            // The slide and video handlers refresh the edit UI through a coroutine started on this
            // component, rather than closing popups.
            StartCoroutine(introCardController.RefreshEditUI(1));
        }
        else
        {
            Notification.Instance.ShowError(_status);
            introCardController.loadingUI.SetActive(false);
        }
    }

    /// <summary>
    /// The video response has no status check: the loading UI is hidden, both URLs are handed to
    /// the controller, and a success message is shown on every call.
    /// </summary>
    private void OnVideoResponseRecieved(string hslUrl, string thumbnailURL, string message)
    {
        Debug.Log("HSL: " + hslUrl);
        introCardController.ToggleLoadingUI(false);
        introCardController.SetFieldsForVideoResponse(hslUrl, thumbnailURL);
        Notification.Instance.ShowMessageGreen(message);
        StartCoroutine(introCardController.RefreshEditUI(1));
    }
}
