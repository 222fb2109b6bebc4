/*
 * Drives the profile intro-card editor. Opening it resets the tab toggle, shows a loading overlay
 * and runs the API's init coroutine, which hands back profile details and three lists of sections
 * through callbacks; it then requests a QR code for _userUUID. Details fill the input fields and
 * image loaders. Sections are merged, sorted by Order and instantiated as SectionItem children of
 * one container, tracked in _sectionItems. One shared popup adds or edits sections, and its state
 * carries from opening to saving. Saving reads every field back, rebuilds the section lists from
 * _sectionItems and sends them with the profile image URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Globalization;
using UI;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;
using Utils;
using UnityEngine.UI;
using AdvancedInputFieldPlugin;
using ListScreen;
using Leaderboard;

public class IntroCardController : MonoBehaviour
{
    /// <summary>
    /// Every object in this list is hidden by CloseAllPopups, together with popupUI, so each popup
    /// that must close on a tab change belongs here.
    /// </summary>
    [SerializeField] private List<GameObject> popupList = new List<GameObject>();
    /// <summary>
    /// Opened at the end of StartOpeningIntroCard and closed by CloseIntroCard.
    /// </summary>
    [SerializeField] private UIModalTweenerController introCardUI;
    [SerializeField] private UI.TabToggle toggle;
    [SerializeField] private TMP_Dropdown sectionDropdown;
    /// <summary>
    /// Shared popup layer that is switched on with every popup and switched off by CloseAllPopups
    /// and CloseAddSectionPopup.
    /// </summary>
    [SerializeField] private GameObject popupUI;
    [SerializeField] public Button saveButton;
    [SerializeField] public Button viewProfileButton;
    [SerializeField] public Button shareProfileBTN;
    /// <summary>
    /// Shown while loading or saving; hidden by OnImageLoaded, a failed profile image,
    /// OnStatusRecieved, RefreshEditUI or ToggleLoadingUI.
    /// </summary>
    public GameObject loadingUI;
    public TextMeshProUGUI loadingText;
    public AttachmentPreviewPopup imagePreview;
    public QRCodeEncodeController encoder;
    public WebViewController webViewController;

    [Header("Profile Details")]
    public AdvancedInputField firstName;
    public AdvancedInputField lastName;
    public AdvancedInputField title;
    public AdvancedInputField subtitle;
    public AdvancedInputField email;
    public AdvancedInputField phone;
    public UI.DateInput licenceDateInput;
    public Button licenceDateButton;
    public AdvancedInputField licenceNo;
    public AdvancedInputField aboutTitle;
    public AdvancedInputField aboutText;
    public Toggle allowBooking;
    public Button bannerEditButton;
    public Button profileImageButton;
    public Button qrImageButton;
    public GameObject imagePopup;
    public GameObject bannerPopup;
    public GameObject QRImagePopup;
    public ImageLoader profilePicture;
    public ImageLoader bannerImage;
    public ImageLoader QRbannerImage;
    public RawImage qrImage;

    [Header("Socials")]
    public AdvancedInputField facebook;
    public AdvancedInputField linkedIn;
    public AdvancedInputField instagram;
    public AdvancedInputField twitter;
    public AdvancedInputField tiktok;
    public AdvancedInputField website;
    public AdvancedInputField skype;

    [Header("Sections")]
    // =============================Add Section=============================
    [SerializeField]
    private Button addSectionButton, closeAddSectionPopupUI, saveSectionPopupButton;
    [SerializeField]
    private GameObject sectionDropdownUI,
    bioSection,
    videoSection,
    slideshowSection,
    addSectionUI;

    [SerializeField] private Transform sectionsContainer;
    [SerializeField] private GameObject sectionItemPrefab;

    [SerializeField] private AdvancedInputField bioTitleTextInputField,
                                                bioDescriptionInputField;

    [SerializeField] private AdvancedInputField videoLinkURLInputField,
                                                videoTitleInputField;

    [SerializeField] private GameObject videoPlayerGameObject;

    [SerializeField] private Button videoDeleteButton;

    [SerializeField] private AdvancedInputField slideTitleInputField;
    [SerializeField] private GameObject slidesMainContainer;
    [SerializeField] private Transform slideImagesContainer;

    /// <summary>
    /// These three URLs are sent back unchanged on save unless the setters below or the profile
    /// image callback replace them.
    /// </summary>
    private string _qrImageURL = "";
    private string _bannerImageURL = "";
    private string _profileImageURL = "";
    /// <summary>
    /// Taken from the loaded details; used for the QR code, profileUrl and SaveProfileImage.
    /// </summary>
    private string _userUUID = "";
    /// <summary>
    /// Image URLs of the slideshow being added or edited; cleared when the slideshow option is
    /// chosen or an edit popup opens.
    /// </summary>
    private List<string> _slidesURL = new List<string>();
    /// <summary>
    /// The sections that SaveIntroCard sends, in list order, each carrying its own Order value.
    /// </summary>
    private List<SectionItem> _sectionItems = new List<SectionItem>();

    /// <summary>
    /// Set to true only by OpenEditSectionPopup and back to false by OpenAddSectionPopup;
    /// CreateOrEditSectionItem uses it to choose between updating _currentSelectedSectionToEdit and
    /// creating a new item.
    /// </summary>
    private bool _isSectionEditMode;
    /// <summary>
    /// Stays at the default DateTime until a date is picked, and is the date the picker opens on;
    /// loaded details do not set it.
    /// </summary>
    private DateTime _seletedLicenceDate;
    private TypesOfSection _currentSectionType;

    private SectionItem _currentSelectedSectionToEdit;

    /// <summary>
    /// Share text, built in SetData. Inside OnStatusRecieved a parameter of the same name hides
    /// this field.
    /// </summary>
    private string _message;
    /// <summary>
    /// Stays empty until details arrive with a non-empty uuid; share and open-link refuse while it
    /// is blank.
    /// </summary>
    private string profileUrl;

    /// <summary>
    /// Wires every button once, when the object is first created.
    /// </summary>
    private void Awake()
    {
        bannerEditButton.onClick.AddListener(OpenBannerUploadPopup);
        profileImageButton.onClick.AddListener(OpenImageUploadPopup);
        saveButton.onClick.AddListener(SaveIntroCard);

        // Wrapped in a lambda because the method's optional parameter keeps it from converting to
        // the parameterless onClick listener type.
        addSectionButton.onClick.AddListener(() => OpenAddSectionPopup());
        closeAddSectionPopupUI.onClick.AddListener(CloseAddSectionPopup);

        toggle.onSelect.AddListener(OnToggleChanged);

        sectionDropdown.onValueChanged.AddListener(SectionDropdownValueChanged);

        saveSectionPopupButton.onClick.AddListener(CreateOrEditSectionItem);

        videoDeleteButton.onClick.AddListener(DeleteVideo);

        viewProfileButton.onClick.AddListener(ViewProfile);

        licenceDateButton.onClick.AddListener(OpenDatePicker);
        qrImageButton.onClick.AddListener(ShowQRCode);
        shareProfileBTN.onClick.AddListener(OnRequestShareQR);
    }

    /// <summary>
    /// Public entry point; the work runs as a coroutine because it waits on API calls.
    /// </summary>
    public void OpenIntroCard()
    {
        StartCoroutine(StartOpeningIntroCard());
    }

    /// <summary>
    /// Order matters: reset the tab, show loading, load details and sections, generate the QR code,
    /// then open the card. The overlay is left on here and is hidden later by an image or error
    /// callback.
    /// </summary>
    private IEnumerator StartOpeningIntroCard()
    {
        ResetIntroCard();

        loadingText.text = "Loading";

        loadingUI.SetActive(true);

        yield return StartCoroutine(SysalinIntroCardAPI.IntroCardInit(OnDetailsRecieved, OnSectionsRecieved));
        // Starts only after the init coroutine has finished, so it uses whatever _userUUID the
        // details callback stored by then.
        yield return StartCoroutine(SysalinIntroCardAPI.GenerateQRCodeForUUID(_userUUID, encoder, OnQRCodeGenerated));

        introCardUI.Open();
        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Shares profileUrl with _message through the native share sheet; shows a notice instead when
    /// there is no link.
    /// </summary>
    public void OnRequestShareQR()
    {
        if (string.IsNullOrWhiteSpace(profileUrl))
        {
            Notification.Instance.ShowMessage("There is no link to share.");
            return;
        }

        #pragma warning disable CS0618
        Sysalin.NativeSocial.Share(_message, "Knockbase", profileUrl, null);
        #pragma warning restore CS0618
    }

    /// <summary>
    /// Opens profileUrl in the in-app web view; with no link it shows a notice and stops.
    /// </summary>
    public void OnRequestOpenLink()
    {
        if (string.IsNullOrWhiteSpace(profileUrl))
        {
            Notification.Instance.ShowMessage("There is no link to open.");
            return;
        }

        webViewController.StartWebView(profileUrl, "Intro Card");
    }

    /// <summary>
    /// A null texture means generation failed: the error is logged and the previous QR texture
    /// stays on screen.
    /// </summary>
    private void OnQRCodeGenerated(Texture2D qrTexture)
    {
        if(qrTexture != null)
        {
            qrImage.texture = qrTexture;
        }
        else
        {
            Debug.LogError("Failed to generate QR code.");
        }
    }

    /// <summary>
    /// Closes any other popup first so that the QR popup is the only one open.
    /// </summary>
    private void ShowQRCode()
    {
        CloseAllPopups();
        popupUI.SetActive(true);
        QRImagePopup.SetActive(true);
    }

    /// <summary>
    /// Details callback from IntroCardInit; it starts a coroutine because filling the fields waits
    /// a frame.
    /// </summary>
    private void OnDetailsRecieved(SysalinUserIntroCardDetails userDetails) => StartCoroutine(SetDataAndLoadProfile(userDetails));

    /// <summary>
    /// The profile image is requested only after the fields have been filled from the same details.
    /// </summary>
    private IEnumerator SetDataAndLoadProfile(SysalinUserIntroCardDetails userDetails)
    {
        yield return SetData(userDetails);
        yield return SysalinIntroCardAPI.LoadProfileImage(userDetails.uuid, OnProfileImageRecieved);
    }

    private IEnumerator SetData(SysalinUserIntroCardDetails userDetails)
    {
        _userUUID = userDetails.uuid;
        if (!string.IsNullOrEmpty(_userUUID))
        {
            // For example, a uuid "abc" gives BaseUrl + "/portal/bizcard/index.jsp?schema=" +
            // Schema + "&uuid=abc".
            profileUrl = API.SysalinAPI.BaseUrl + "/portal/bizcard/index.jsp?schema=" + API.SysalinAPI.Schema + "&uuid=" + _userUUID;
        }
        // The label comes from API.SysalinAPI.DefaultUser, not from the loaded first or last name.
        _message = "Check out " + API.SysalinAPI.DefaultUser.label + "'s profile";
        Debug.Log("UUID: " + _userUUID);

        firstName.Text = userDetails.firstName;
        lastName.Text = userDetails.lastName;
        title.Text = userDetails.title;
        subtitle.Text = userDetails.subtitle;
        email.Text = userDetails.email;
        phone.Text = userDetails.phone;
        licenceDateInput.SetValue(userDetails.licenceDate);
        licenceNo.Text = userDetails.licenceNo;
        aboutTitle.Text = userDetails.aboutTitle;
        aboutText.Text = userDetails.aboutText;
        allowBooking.isOn = userDetails.allowBooking;
        _qrImageURL = userDetails.qrImageURL;

        // The QR banner is shown only when a QR image URL exists. The banner below is set even
        // when its URL is empty.
        if (!string.IsNullOrEmpty(_qrImageURL))
        {
            QRbannerImage.gameObject.SetActive(true);
            QRbannerImage.SetImageURL(userDetails.qrImageURL, 256);
            // The aspect ratio is refreshed right after the new URL is set, so the loader's size
            // follows the new image.
            QRbannerImage.GetComponent<AutoAspectRatioFitter>().UpdateAspectRatio();
        }
        else
        {
            QRbannerImage.gameObject.SetActive(false);
        }
        
        _bannerImageURL = userDetails.bannerImageURL;
        bannerImage.SetImageURL(userDetails.bannerImageURL, 1024);
        bannerImage.gameObject.GetComponent<AutoAspectRatioFitter>().UpdateAspectRatio();
        
        facebook.Text = userDetails.facebook;
        linkedIn.Text = userDetails.linkedIn;
        instagram.Text = userDetails.instagram;
        twitter.Text = userDetails.twitter;
        tiktok.Text = userDetails.tiktok;
        website.Text = userDetails.website;
        skype.Text = userDetails.skype;

        // Waits until the end of the frame before SetDataAndLoadProfile moves on to the profile
        // image request.
        yield return new WaitForEndOfFrame();

        Debug.Log("Details Recieved");
    }

    /// <summary>
    /// On success it stores the URL, so the next save sends it back. On failure it shows the error
    /// and hides the loading overlay itself.
    /// </summary>
    private void OnProfileImageRecieved(string url, bool status, string message)
    {
        if (status)
        {
            Debug.Log("Profile Image Recieved: " + url);
            _profileImageURL = url;
            profilePicture.SetImageURL(url, 256);
            profilePicture.gameObject.GetComponent<AutoAspectRatioFitter>().UpdateAspectRatio();
        }
        else
        {
            Notification.Instance.ShowError(message);
            loadingUI.SetActive(false);
        }
    }

    /// <summary>
    /// Public image-loaded callback. Unity's bool check on ratioFitter skips null or destroyed
    /// fitters, and the overlay is hidden after any image load.
    /// </summary>
    public void OnImageLoaded(AutoAspectRatioFitter ratioFitter)
    {
        if (ratioFitter)
        {
            ratioFitter.UpdateAspectRatio();
        }
        loadingUI.SetActive(false);
    }

    /// <summary>
    /// Merges the three lists into one and sorts it by Order. For example, bio Order 2, video Order
    /// 0 and slide Order 1 become video, slide, bio. OrderBy is stable, so equal Orders keep the
    /// bio, video, slideshow order.
    /// </summary>
    private void OnSectionsRecieved(SectionDetails sectionsDetails)
    {
        Debug.Log("Dynamic Received");

        var combinedSections = new List<(TypesOfSection SectionType, int Order, object SectionData)>();

        foreach (var bio in sectionsDetails.bioList)
        {
            combinedSections.Add((TypesOfSection.Bio, bio.Order, bio));
        }

        foreach (var video in sectionsDetails.videoList)
        {
            combinedSections.Add((TypesOfSection.Video, video.Order, video));
        }

        foreach (var slide in sectionsDetails.slideShowList)
        {
            combinedSections.Add((TypesOfSection.SlideShow, slide.Order, slide));
        }

        foreach (var sectionInfo in combinedSections.OrderBy(item => item.Order).ToList())
        {
            // Each item is created under sectionsContainer in sorted order, so its place in the
            // hierarchy matches its place in the list; UpdateListSequence later renumbers from
            // that hierarchy order.
            SectionItem sectionItem = Instantiate(sectionItemPrefab, sectionsContainer).GetComponent<SectionItem>();
            TypesOfSection sectionType = sectionInfo.SectionType;
            switch (sectionType)
            {
                case TypesOfSection.Bio:
                    var bio = sectionInfo.SectionData as Bio;
                    sectionItem.SetBioValuesBackend(false, bio.title, bio.description, sectionType, this, bio.Order);
                    break;

                case TypesOfSection.Video:
                    var video = sectionInfo.SectionData as Video;
                    sectionItem.SetVideoValuesBackend(false, video.title, video.videoLink, sectionType, true, this, null, video.Order);
                    break;

                case TypesOfSection.SlideShow:
                    var slideShow = sectionInfo.SectionData as SlideShow;
                    sectionItem.SetSlideValuesBackend(false, slideShow.title, slideShow.imagesLink, sectionType, this, slideShow.Order);
                    break;

                default:
                    Debug.LogWarning("Unknown section type encountered.");
                    break;
            }

            // The item is added even when its type fell through to the default branch.
            _sectionItems.Add(sectionItem);
        }
    }


    private void ViewProfile()
    {
        OnRequestOpenLink();
    }

    /// <summary>
    /// Opens the shared date picker on _seletedLicenceDate and sends the result to OnDatePicked.
    /// </summary>
    private void OpenDatePicker()
    {
        Debug.Log("DatePickerOpened");
        UI.DateTimePicker.Instance.SelectDate(false, _seletedLicenceDate, OnDatePicked, null);
    }

    /// <summary>
    /// Stores the date and writes it into the input as yyyy-MM-dd.
    /// </summary>
    public void OnDatePicked(DateTime date)
    {
        _seletedLicenceDate = date;
        licenceDateInput.SetValue(_seletedLicenceDate.ToString("yyyy-MM-dd"));
    }



    /// <summary>
    /// Builds the request from the current field values; nothing is sent until the loading overlay
    /// is turned on below.
    /// </summary>
    public void SaveIntroCard()
    {
        Debug.Log("Save Called");

        loadingText.text = "Loading";

        SysalinUserIntroCardDetails userDetails = new SysalinUserIntroCardDetails()
        {
            email = email.Text,
            phone = phone.Text,
            facebook = facebook.Text,
            twitter = twitter.Text,
            tiktok = tiktok.Text,
            instagram = instagram.Text,
            linkedIn = linkedIn.Text,
            skype = skype.Text,
            website = website.Text,
            subtitle = subtitle.Text,
            licenceNo = licenceNo.Text,
            licenceDate = ConvertDateToCorrectFormat(licenceDateInput.GetValue()),
            title = title.Text,
            firstName = firstName.Text,
            lastName = lastName.Text,
            allowBooking = allowBooking.isOn,
            aboutTitle = aboutTitle.Text,
            aboutText = aboutText.Text,
            bannerImageURL = _bannerImageURL,
            qrImageURL = _qrImageURL
        };
        

        // All three lists start empty, so they are sent even when there are no sections.
        SectionDetails sectionDetails = new SectionDetails()
        {
            bioList = new List<Bio>(),
            videoList = new List<Video>(),
            slideShowList = new List<SlideShow>()
        };


        Debug.Log("Section Item: " + _sectionItems.Count);

        // Each item's Order is copied as stored; the list is not renumbered here.
        foreach(SectionItem item in _sectionItems)
        {
            switch (item.sectionType)
            {
                case TypesOfSection.Bio:
                    Bio bioToAdd = new Bio()
                    {
                        title = item.GetTitle(),
                        id = "bio_" + GenerateRandomString(10),
                        description = item.GetDescription(),
                        Order = item.Order,
                        type = TypesOfSection.Bio
                    };
                    sectionDetails.bioList.Add(bioToAdd);
                    break;
                case TypesOfSection.Video:
                    Video videoToAdd = new Video()
                    {
                        title = item.GetTitle(),
                        id = "video_" + GenerateRandomString(10),
                        videoLink = item.GetVideoURL(),
                        Order = item.Order
                    };
                    sectionDetails.videoList.Add(videoToAdd);
                    break;
                case TypesOfSection.SlideShow:
                    SlideShow slideToAdd = new SlideShow()
                    {
                        title = item.GetTitle(),
                        id = "slider_" + GenerateRandomString(10),
                        imagesLink = item.GetSlideImageUrls(),
                        Order = item.Order
                    };
                    sectionDetails.slideShowList.Add(slideToAdd);
                    break;
                default:
                    Debug.LogWarning($"Unhandled section type: {item.sectionType}");
                    break;
            }
        }

        // Hidden again by OnStatusRecieved.
        loadingUI.SetActive(true);

        // Both requests start in the same frame without waiting on each other; only the first
        // reports back through OnStatusRecieved.
        StartCoroutine(SysalinIntroCardAPI.SaveIntroCard(userDetails, sectionDetails, OnStatusRecieved));
        StartCoroutine(SysalinIntroCardAPI.SaveProfileImage(_userUUID, _profileImageURL));
    }

    /// <summary>
    /// Shows the server message in green or as an error, then hides the loading overlay in both
    /// cases.
    /// </summary>
    private void OnStatusRecieved(bool _status, string _message)
    {
        if (_status)
        {
            Notification.Instance.ShowMessageGreen(_message);
        }
        else
        {
            Notification.Instance.ShowError(_message);
        }
        loadingUI.SetActive(false);
    }





    // ====================================================Add Section==========================================================


    private void SectionDropdownValueChanged(int index)
    {
        CloseAllSectionPartUI();
        switch (index)
        {
            case 0:
                StartCoroutine(OpenSectionUI(bioSection));
                _currentSectionType = TypesOfSection.Bio;
                break;

            case 1:
                // Hides the video player until a video is set for the new section.
                videoPlayerGameObject.SetActive(false);
                StartCoroutine(OpenSectionUI(videoSection));
                _currentSectionType = TypesOfSection.Video;
                break;

            case 2:
                // Clears the slides left over from earlier use, both their thumbnails and their
                // URLs, before the slideshow part opens.
                slidesMainContainer.SetActive(false);
                Helper.DestroyChilds(slideImagesContainer);
                _slidesURL.Clear();
                StartCoroutine(OpenSectionUI(slideshowSection));
                _currentSectionType = TypesOfSection.SlideShow;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Saves the popup's contents. In edit mode it rewrites the selected item; otherwise it
    /// renumbers the list and appends a new item of _currentSectionType at order Count.
    /// </summary>
    private void CreateOrEditSectionItem()
    {
        if (_isSectionEditMode)
        {
            Debug.Log("Editing");
            switch (_currentSectionType)
            {
                case TypesOfSection.Bio:
                    _currentSelectedSectionToEdit.SetBioValuesBackend(true, bioTitleTextInputField.Text, bioDescriptionInputField.Text, TypesOfSection.Bio, this, 0);
                    break;
                case TypesOfSection.Video:
                    _currentSelectedSectionToEdit.SetVideoValuesBackend(true, videoTitleInputField.Text, videoLinkURLInputField.Text, TypesOfSection.Video, true, this, null, 0);
                    // Clears the video preview in the popup after the video item is updated.
                    videoSection.GetComponent<SectionPopupController>().ResetVideo();
                    break;
                case TypesOfSection.SlideShow:
                    _currentSelectedSectionToEdit.SetSlideValuesBackend(true, slideTitleInputField.Text, _slidesURL, TypesOfSection.SlideShow, this, 0);
                    break;
                default:
                    break;
            }
        }
        else
        {
            // Appends the new section at the end: the shown sections are numbered again first, as
            // a deletion leaves a gap, so with three sections the new one gets order 3.
            UpdateListSequence();
            int currentOrder = _sectionItems.Count;
            Debug.Log("CurrentOrder: " + currentOrder);
            switch (_currentSectionType)
            {
                case TypesOfSection.Bio:
                    SectionItem bSection = Instantiate(sectionItemPrefab, sectionsContainer).GetComponent<SectionItem>();
                    bSection.SetBioValuesBackend(false, bioTitleTextInputField.Text, bioDescriptionInputField.Text, TypesOfSection.Bio, this, currentOrder);
                    _sectionItems.Add(bSection);
                    break;
                case TypesOfSection.Video:

                    SectionItem vSection = Instantiate(sectionItemPrefab, sectionsContainer).GetComponent<SectionItem>();
                    vSection.SetVideoValuesBackend(false, videoTitleInputField.Text, videoLinkURLInputField.Text, TypesOfSection.Video, false, this, null, currentOrder);
                    _sectionItems.Add(vSection);
                    videoSection.GetComponent<SectionPopupController>().ResetVideo();
                    break;
                case TypesOfSection.SlideShow:

                    SectionItem sSection = Instantiate(sectionItemPrefab, sectionsContainer).GetComponent<SectionItem>();
                    sSection.SetSlideValuesBackend(false, slideTitleInputField.Text, _slidesURL, TypesOfSection.SlideShow, this, currentOrder);
                    _sectionItems.Add(sSection);
                    // Clears the slide thumbnails from the popup once the new slideshow item holds
                    // its URLs.
                    slideshowSection.GetComponent<SectionPopupController>().DestroySlidesConainerItem();
                    break;
            }
        }

        // Closes every popup and confirms, in both edit and add mode.
        CloseAllPopups();
        Notification.Instance.ShowMessageGreen("Saved");
    }

    /// <summary>
    /// Clears edit mode and every part's fields. Only a plain add re-fires the dropdown handler,
    /// which shows the part for the current index.
    /// </summary>
    private void OpenAddSectionPopup(bool isEdit = false)
    {
        // OpenEditSectionPopup calls this method first and then sets edit mode back to true, so
        // the order of those calls matters.
        _isSectionEditMode = false;
        sectionDropdown.interactable = true;
        bioSection.GetComponent<SectionPopupController>().ResetSectionFields();
        videoSection.GetComponent<SectionPopupController>().ResetSectionFields();
        slideshowSection.GetComponent<SectionPopupController>().ResetSectionFields();
        if (!isEdit)
        {
            sectionDropdown.onValueChanged.Invoke(sectionDropdown.value);
        }
        popupUI.SetActive(true);
        addSectionUI.SetActive(true);
    }

    /// <summary>
    /// Shows the given part, then turns the ContentSizeFitter off for one frame and back on so the
    /// popup resizes to fit the new content.
    /// </summary>
    private IEnumerator OpenSectionUI(GameObject UIToOpen = null)
    {
        if (UIToOpen)
            UIToOpen.SetActive(true);
        addSectionUI.GetComponent<ContentSizeFitter>().enabled = false;
        yield return new WaitForEndOfFrame();
        addSectionUI.GetComponent<ContentSizeFitter>().enabled = true;
    }

    /// <summary>
    /// After confirmation, the section is hidden rather than destroyed and removed from
    /// _sectionItems. UpdateListSequence skips inactive children, so a deleted section stays out of
    /// the list and gets no number. The two branches differ only in their message.
    /// </summary>
    public void OpenDeleteSectionPopup(string title, SectionItem sectionToDelete)
    {
        if (!string.IsNullOrEmpty(title))
        {
            UI.Confirmation.Instance.CanConfirm(title + " will be deleted.", () =>
            {
                sectionToDelete.gameObject.SetActive(false);
                _sectionItems.Remove(sectionToDelete);
                Notification.Instance.ShowMessageGreen("Deleted");
            }, null);
        }
        else
        {
            UI.Confirmation.Instance.CanConfirm("This section will be deleted.", () =>
            {
                sectionToDelete.gameObject.SetActive(false);
                _sectionItems.Remove(sectionToDelete);
                Notification.Instance.ShowMessageGreen("Deleted");
            }, null);
        }
    }

    /// <summary>
    /// Reuses the add popup for editing: it resets through OpenAddSectionPopup(true), then records
    /// the item and type and shows only the matching part, filled with the given values.
    /// </summary>
    public void OpenEditSectionPopup(SectionItem sectionToEdit, TypesOfSection section, string title, string description, string videoLink = null, string videoThumbnailURL = null, List<string> imagesLink = null)
    {
        loadingUI.SetActive(true);
        OpenAddSectionPopup(true);
        _isSectionEditMode = true;
        _currentSelectedSectionToEdit = sectionToEdit;
        sectionDropdown.interactable = false;
        // Sets the dropdown without notifying, so SectionDropdownValueChanged does not run and
        // clear the slides or hide the player.
        sectionDropdown.SetValueWithoutNotify((int)section);
        _currentSectionType = section;
        CloseAllSectionPartUI();

        popupUI.SetActive(true);
        switch (section)
        {
            case TypesOfSection.Bio:
                bioSection.SetActive(true);
                bioSection.GetComponent<SectionPopupController>().SetBioValuesUI(title, description);
                break;
            case TypesOfSection.Video:
                videoPlayerGameObject.SetActive(true);
                videoSection.SetActive(true);
                videoSection.GetComponent<SectionPopupController>().SetVideosValuesUI(title, videoLink, videoThumbnailURL);
                break;
            case TypesOfSection.SlideShow:
                slideshowSection.SetActive(true);
                slidesMainContainer.SetActive(true);
                _slidesURL.Clear();
                slideshowSection.GetComponent<SectionPopupController>().SetSlideshowValuesUI(title, imagesLink);
                break;
            default:
                break;
        }

        // Hides the loading overlay after RefreshEditUI's wait.
        StartCoroutine(RefreshEditUI());
        Debug.Log("Loading");
    }

    /// <summary>
    /// Closes other popups, shows the profile image popup, then forces a layout refresh.
    /// </summary>
    private void OpenImageUploadPopup()
    {
        CloseAllPopups();
        popupUI.gameObject.SetActive(true);
        imagePopup.gameObject.SetActive(true);

        StartCoroutine(RefreshPopupUI());
    }

    /// <summary>
    /// Removes the video from the popup, then rebuilds the section popup layout.
    /// </summary>
    private void DeleteVideo()
    {
        videoSection.GetComponent<SectionPopupController>().DeleteVideo();
        StartCoroutine(RefreshSectionPopUp());
    }

    private void OpenBannerUploadPopup()
    {
        CloseAllPopups();
        popupUI.gameObject.SetActive(true);
        bannerPopup.gameObject.SetActive(true);
        StartCoroutine(RefreshPopupUI());
    }

    /// <summary>
    /// Turns the popup layer off for one frame and back on so its layout is rebuilt.
    /// </summary>
    private IEnumerator RefreshPopupUI()
    {
        popupUI.gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
        popupUI.gameObject.SetActive(true);
        Debug.Log("Refreshed");
    }
    /// <summary>
    /// Destroys the section objects and clears the list. OnSectionsRecieved only appends, so
    /// without this a reopen would duplicate them.
    /// </summary>
    public void CloseIntroCard()
    {
        Helper.DestroyChilds(sectionsContainer);
        _sectionItems.Clear();
        introCardUI.Close();
    }

    /// <summary>
    /// Selects the first tab before each load.
    /// </summary>
    private void ResetIntroCard()
    {
        toggle.Select(0);
    }

    /// <summary>
    /// Hides the dropdown, the add-section UI and an optional part for one frame, then shows them
    /// again so their layout rebuilds.
    /// </summary>
    public IEnumerator RefreshSectionPopUp(GameObject uiToOpen = null)
    {
        if (uiToOpen)
            uiToOpen.SetActive(false);
        sectionDropdownUI.SetActive(false);
        addSectionUI.SetActive(false);
        yield return new WaitForEndOfFrame();
        if (uiToOpen)
            uiToOpen.SetActive(true);
        sectionDropdownUI.SetActive(true);
        addSectionUI.SetActive(true);
    }

    /// <summary>
    /// Hides the popup and resets the video preview. The dropdown goes back to index 0 silently, so
    /// the next add opens the Bio part.
    /// </summary>
    private void CloseAddSectionPopup()
    {
        CloseAllSectionPartUI();
        popupUI.SetActive(false);
        addSectionUI.SetActive(false);
        videoSection.GetComponent<SectionPopupController>().ResetVideo();
        sectionDropdown.SetValueWithoutNotify(0);
    }

    private void CloseAllSectionPartUI()
    {
        bioSection.gameObject.SetActive(false);
        videoSection.gameObject.SetActive(false);
        slideshowSection.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switching tabs closes any open popup.
    /// </summary>
    private void OnToggleChanged()
    {
        CloseAllPopups();
    }

    public void CloseAllPopups()
    {
        popupUI.SetActive(false);
        foreach (GameObject popup in popupList)
        {
            popup.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps the ContentSizeFitter off for a fixed wait, one second by default, and then hides
    /// loading, whether or not the content has finished loading.
    /// </summary>
    public IEnumerator RefreshEditUI(float timeToLoad = 1)
    {
        addSectionUI.GetComponent<ContentSizeFitter>().enabled = false;
        yield return new WaitForSeconds(timeToLoad);
        addSectionUI.GetComponent<ContentSizeFitter>().enabled = true;
        loadingUI.SetActive(false);
    }

    /// <summary>
    /// Only the stored URL changes here, which the next save sends; the displayed banner is not
    /// reloaded.
    /// </summary>
    public void SetBannerURL(string urlToSet)
    {
        _bannerImageURL = urlToSet;
    }
    /// <summary>
    /// Only the stored URL changes; the next SaveProfileImage call sends it.
    /// </summary>
    public void SetProfileURL(string urlToSet)
    {
        _profileImageURL = urlToSet;

    }
    /// <summary>
    /// Records one slide URL and adds its thumbnail. In add mode the slides container, hidden when
    /// the slideshow option was chosen, is shown first; in edit mode OpenEditSectionPopup has
    /// already shown it.
    /// </summary>
    public void SetSlideURL(string urlToSet)
    {
        _slidesURL.Add(urlToSet);
        if (_isSectionEditMode)
        {
            slideshowSection.GetComponent<SectionPopupController>().InstantiateImagesPrefabs(urlToSet);
            return;
        }
        slidesMainContainer.SetActive(true);

        Debug.Log("URL: " + urlToSet);
        slideshowSection.GetComponent<SectionPopupController>().InstantiateImagesPrefabs(urlToSet);
    }

    public void ToggleLoadingUI(bool shouldShow)
    {
        loadingUI.SetActive(shouldShow);
    }

    /// <summary>
    /// Writes the video URL into the link field, which CreateOrEditSectionItem reads when the
    /// section is saved.
    /// </summary>
    public void SetFieldsForVideoResponse(string videoUrl, string thumbnailURL)
    {
        videoLinkURLInputField.Text = videoUrl;
    }

    /// <summary>
    /// Parses exactly MM-dd-yyyy with the invariant culture and rewrites it as yyyy-MM-dd. No date
    /// (empty input) stays empty; any other shape throws.
    /// </summary>
    private static string ConvertDateToCorrectFormat(string inputDate)
    {
        string correctFormat = "MM-dd-yyyy"; 
        string convertedFormat = "yyyy-MM-dd"; 

        if (string.IsNullOrEmpty(inputDate))
        {
            return "";
        }

        if (DateTime.TryParseExact(inputDate, correctFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime resultInCorrectFormat))
        {
            return resultInCorrectFormat.ToString(convertedFormat);
        }
        else
        {
            throw new FormatException("Invalid date format: " + inputDate);
        }
    }

    /// <summary>
    /// Rebuilds the list in hierarchy order and renumbers it from 0 with no gaps. Children without
    /// a SectionItem, and deleted (hidden) sections, are skipped and take no number.
    /// </summary>
    public void UpdateListSequence()
    {
        _sectionItems.Clear();
        int order = 0;
        foreach(Transform child in sectionsContainer)
        {
            SectionItem item = child.GetComponent<SectionItem>();
            if (item != null && child.gameObject.activeSelf)
            {
                _sectionItems.Add(item);
                item.Order = order;
                order++;
            }
        }
        _sectionItems.RemoveAll(item => item == null);
    }

    /// <summary>
    /// One shared generator for the whole type, so the ids made in a single save all come from one
    /// sequence.
    /// </summary>
    private static System.Random random = new System.Random();

    /// <summary>
    /// Picks each character uniformly from 62 letters and digits; a length of 10 gives 62^10
    /// possible strings.
    /// </summary>
    private static string GenerateRandomString(int length)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        StringBuilder stringBuilder = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            stringBuilder.Append(chars[random.Next(chars.Length)]);
        }

        return stringBuilder.ToString();
    }
}
