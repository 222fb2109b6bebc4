/*
 * Fills and clears the form fields of the section edit popup for bio, video and slideshow
 * sections. The Set*ValuesUI methods copy a section's data into the inputs. The video path also
 * gives the link to the embedded player and points its full-screen view at fullscreenHolder.
 * Slideshow images are spawned as prefab instances under imagesContainer, each with delete and
 * preview buttons, and previews go through the IntroCardController's image preview.
 * ResetSectionFields and DestroySlidesConainerItem empty the form between uses.
 */
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using InfinityCode;
using UnityEngine;
using UnityEngine.UI;

public class SectionPopupController : MonoBehaviour
{
    [Header("Bio")] [SerializeField] private AdvancedInputField bioTitleINPT;
    [SerializeField] private AdvancedInputField bioDescriptionINPT;

    [Header("Video")] [SerializeField] private AdvancedInputField videoLinkINPT;
    [SerializeField] private AdvancedInputField videoTitleINPT;
    [SerializeField] private string videoLink;
    [SerializeField] private IntroVideoPlayerController videoPlayer;

    [SerializeField] private RectTransform fullscreenHolder;

    [Header("Slideshow")]
    [SerializeField] private AdvancedInputField slideTitleINPT;

    [SerializeField] private Transform imagesContainer;
    [SerializeField] private GameObject imagePrefab;

    [SerializeField] private IntroCardController introCardController;

    #region  show values on UI

    public void SetBioValuesUI(string title, string description)
    {
        bioTitleINPT.Text = title;
        bioDescriptionINPT.Text = description;
    }

    public void SetVideosValuesUI(string title, string videoLink, string videoThumbnail)
    {
        // The link is kept in a field, in the input and in the player's url, which OnPlayClicked
        // needs before it will start playback.
        this.videoLink = videoLink;

        videoTitleINPT.Text = title;
        videoLinkINPT.Text = videoLink;
        videoPlayer.url = videoLink;
        videoPlayer.VideoPlayer.SetFullScreenParent(fullscreenHolder);
    }

    /// <summary>
    /// Playback is paused before the player is hidden, and the link input is cleared; the player's
    /// url field keeps its value.
    /// </summary>
    public void DeleteVideo()
    {
        videoPlayer.OnPauseClicked();
        videoLinkINPT.Text = "";
        videoPlayer.gameObject.SetActive(false);
    }

    public void ResetVideo()
    {
        videoPlayer.OnPauseClicked();
    }

    public void SetThumbnail()
    {
        StartCoroutine(videoPlayer.DownloadThumb("https://media.example/intro-video/thumbnail.jpg"));
    }

    public void SetSlideshowValuesUI(string title, List<string> imagesLink)
    {
        slideTitleINPT.Text = title;
        // Old slide objects are destroyed first, so repeated calls don't duplicate images.
        Utils.Helper.DestroyChilds(imagesContainer);
        foreach (string image in imagesLink)
        {
            var imagePrefab = GameObject.Instantiate(this.imagePrefab, imagesContainer);

            Slides slides = imagePrefab.GetComponentInChildren<Slides>();
            slides.imageLoader.SetImageURL(image);

            // The same list instance goes to every slide, so a delete edits the caller's list.
            ConfigureSlideButtons(slides, image, imagesLink);
        }
    }

    private void ConfigureSlideButtons(Slides slides, string imageUrl, List<string> imagesLink)
    {
        slides.deleteButton.onClick.RemoveAllListeners();
        slides.previewButton.onClick.RemoveAllListeners();

        string currentImage = imageUrl;

        slides.deleteButton.onClick.AddListener(() =>
        {
            Destroy(slides.gameObject);
            // A delete destroys the slide object, removes its URL from the list given to
            // SetSlideshowValuesUI, and then shows a confirmation message.
            imagesLink.Remove(currentImage);
            Notification.Instance.ShowMessageGreen("Slide Deleted");
        });

        slides.previewButton.onClick.AddListener(() =>
        {
            PreviewImageInExternalWindow(currentImage);
        });
    }

    /// <summary>
    /// Adds a single slide; unlike in SetSlideshowValuesUI, its delete button only destroys the
    /// object and updates no URL list.
    /// </summary>
    public void InstantiateImagesPrefabs(string image)
    {
        var imageObj = Instantiate(imagePrefab, imagesContainer);
        Slides slides = imageObj.GetComponentInChildren<Slides>();
        slides.imageLoader.SetImageURL(image);

        slides.deleteButton.onClick.RemoveAllListeners();
        slides.previewButton.onClick.RemoveAllListeners();

        // Bind delete and preview actions to the specific new instance
        slides.deleteButton.onClick.AddListener(() =>
        {
            Destroy(slides.gameObject);
        });

        slides.previewButton.onClick.AddListener(() =>
        {
            PreviewImageInExternalWindow(image);
        });
    }

    private void PreviewImageInExternalWindow(string URL)
    {
        introCardController.imagePreview.Open(URL);
    }

    public void ResetSectionFields()
    {
        // Each input is checked with Unity's object test, so a field that is unassigned or
        // destroyed is skipped instead of throwing.
        if (bioTitleINPT)
        {
            bioTitleINPT.Text = string.Empty;
        }
        if (bioDescriptionINPT)
        {
            bioDescriptionINPT.Text = string.Empty;
        }
        if (videoLinkINPT)
        {
            videoLinkINPT.Text = string.Empty;
        }
        if (videoTitleINPT)
        {
            videoTitleINPT.Text = string.Empty;
        }
        if (string.IsNullOrEmpty(videoLink))
        {
            videoLink = string.Empty;
        }
        if (slideTitleINPT)
        {
            slideTitleINPT.Text = string.Empty;
        }
    }

    public void DestroySlidesConainerItem()
    {
        Utils.Helper.DestroyChilds(imagesContainer);
    }
    #endregion
}
