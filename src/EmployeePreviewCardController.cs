/*
 * Modal card that shows an employee's profile and QR code and offers call, message, email and
 * share actions. ShowEmployeeCard opens the modal and starts two separate coroutines: one fetches
 * the card details and the other generates the QR texture, and each callback fills its own part of
 * the UI. The contact and share actions use the phone, email, message and link cached by those
 * steps, so they reflect the last card loaded. The QR images' scene textures are cached on wake
 * and restored on disable or when QR generation fails.
 */
using API;
using Leaderboard;
using Sysalin;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EmployeePreviewCardController : MonoBehaviour
{
    [SerializeField] private UIModalTweenerController _uiModalTweenerController;

    [Header("Header")]
    [SerializeField] private ImageLoader bannerImage;
    [SerializeField] private ImageLoader profileImage;
    [SerializeField] private Button qrButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button shareProfileBTN;
    [Header("Title")]
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI positionText;
    [Header("Actions Buttons")]
    [SerializeField] private Button callButton;
    [SerializeField] private Button messageButton;
    [SerializeField] private Button emailButton;
    [SerializeField] private Button routeButton;
    [Header("Details Inputs")]
    [SerializeField] private TMP_InputField aboutMeInputField;
    [SerializeField] private TMP_InputField emailInputField;
    [SerializeField] private TMP_InputField phoneInputField;
    [SerializeField] private TMP_InputField addressInputField;
    [SerializeField] private TMP_InputField teamInputField;
    [SerializeField] private TMP_InputField managerInputField;

    [Header("UI Elements")]
    [SerializeField] private GameObject loadUI;
    [SerializeField] private GameObject managerGameObject;
    [SerializeField] private GameObject qrUI;
    [SerializeField] private RawImage qrImage;
    [SerializeField] private RawImage qrImageBG;
    [SerializeField] private GameObject QRBannerImageParent;
    [SerializeField] private ImageLoader QRBannerImage;
    [SerializeField] private QRCodeEncodeController encoder;

    /// <summary>
    /// Placeholder textures from the scene, kept so a previous employee's QR code can be cleared.
    /// </summary>
    private Texture2D _qrcDefaultTexture;
    private Texture2D _qrcDefaultBgTexture;

    /// <summary>
    /// Filled by a successful details callback and read by the contact buttons and share.
    /// </summary>
    private string _phone;
    private string _email;
    private string _message;
    private string profileUrl;
    private string qrBannerURL;


    /// <summary>
    /// The defaults are read here, before any QR code is generated, so they are the scene's
    /// placeholders.
    /// </summary>
    private void Awake()
    {
        closeButton.onClick.AddListener(CloseEmployeeCard);
        callButton.onClick.AddListener(Call);
        messageButton.onClick.AddListener(SendSms);
        emailButton.onClick.AddListener(SendEmail);
        qrButton.onClick.AddListener(ShowQRCode);
        shareProfileBTN.onClick.AddListener(OnRequestShareQR);

        _qrcDefaultTexture = qrImage.texture as Texture2D;
        _qrcDefaultBgTexture = qrImageBG.texture as Texture2D;
    }

    /// <summary>
    /// Restores the placeholders so that reopening the card starts from them rather than from the
    /// last employee's QR code.
    /// </summary>
    private void OnDisable()
    {
        qrImage.texture = _qrcDefaultTexture;
        qrImageBG.texture = _qrcDefaultBgTexture;
    }

    /// <summary>
    /// An empty uuid leaves profileUrl as it was, so sharing would use the last link built. The
    /// inputs are made read-only because the card only displays data. The details request and the
    /// QR generation run side by side.
    /// </summary>
    public void ShowEmployeeCard(string userUUID)
    {
        _uiModalTweenerController.Open();
        loadUI.SetActive(true);

        if (!string.IsNullOrEmpty(userUUID))
        {
            profileUrl = "sollarex://employee-card/" + userUUID;
        }

        Debug.Log("UUID: " + userUUID);
        Debug.Log("URL: " + profileUrl);

        StartCoroutine(SysalinEmployeeCardAPI.GetEmployeeCardDetails(userUUID, OnEmployeeCardDetailsReceived));
        ToggleInputFieldsInteractability(false);

        StartCoroutine(SysalinEmployeeCardAPI.GenerateQRCodeForUUID(userUUID, encoder, OnQRCodeGenerated));
    }

    /// <summary>
    /// A null texture means generation failed; an error is shown and both QR images go back to
    /// their placeholders.
    /// </summary>
    private void OnQRCodeGenerated(Texture2D qrTexture)
    {
        if (qrTexture != null)
        {
            qrImage.texture = qrTexture;
        }
        else
        {
            Debug.LogError("Failed to generate QR code.");
            Notification.Instance.ShowError("Profile Not setup.");
            qrImage.texture = _qrcDefaultTexture;
            qrImageBG.texture = _qrcDefaultBgTexture;
        }
    }

    private void ShowQRCode()
    {
        qrUI.SetActive(true);
    }

    /// <summary>
    /// Shares the message built from the employee's first name, a fixed title and the profile link;
    /// with no link, a notice is shown instead.
    /// </summary>
    public void OnRequestShareQR()
    {
        if (string.IsNullOrWhiteSpace(profileUrl))
        {
            Notification.Instance.ShowMessage("There is no link to share.");
            return;
        }

        NativeSocial.Share
            (
             _message,
             "Sollarex",
             profileUrl,
             null
            );
    }

    /// <summary>
    /// On failure only the error description is shown and loadUI is hidden; the fields keep their
    /// earlier values.
    /// </summary>
    private void OnEmployeeCardDetailsReceived(SysalinEmployeeCardDetails employeeCardDetails, bool status, string description)
    {
        if (status)
        {
            nameText.text = employeeCardDetails.employeeFirstName + " " + employeeCardDetails.employeeLastName;
            _message = "Check out " + employeeCardDetails.employeeFirstName + "'s profile";

            positionText.text = employeeCardDetails.employeePosition;
            aboutMeInputField.text = employeeCardDetails.aboutMe;
            emailInputField.text = string.IsNullOrWhiteSpace(employeeCardDetails.email) ? "" : employeeCardDetails.email;
            phoneInputField.text = employeeCardDetails.phone;
            // A trimmed address of one character or less counts as empty; e.g. a lone comma gives
            // an empty field.
            string address = employeeCardDetails.address.Trim();
            addressInputField.text = string.IsNullOrWhiteSpace(address) || address.Length <= 1 ? "" : address;

            teamInputField.text = employeeCardDetails.team;
            // The manager row is hidden when there is no manager name.
            if (string.IsNullOrEmpty(employeeCardDetails.manager))
            {
                managerGameObject.SetActive(false);
                managerInputField.text = employeeCardDetails.manager;
            }
            else
            {
                managerGameObject.SetActive(true);
                managerInputField.text = employeeCardDetails.manager;
            }

            managerInputField.text = employeeCardDetails.manager;

            _phone = employeeCardDetails.phone;
            _email = employeeCardDetails.email;
            qrBannerURL = employeeCardDetails.qrCodeURL;


            // A profile URL containing the checked host is not loaded as an image; the default
            // user picture is used instead, as it is for an empty URL.
            if (!string.IsNullOrEmpty(employeeCardDetails.profileImageURL))
            {
                if (!employeeCardDetails.profileImageURL.Contains("https://iframe.mediadelivery.net"))
                {
                    profileImage.SetImageURL(employeeCardDetails.profileImageURL, 256);
                    profileImage.GetComponent<AutoAspectRatioFitter>().UpdateAspectRatio();
                }
                else
                {
                    profileImage.SetImageURL("https://cdn.example/media/DefaultUser.jpg", 256);
                }

            }
            else
            {
                profileImage.SetImageURL("https://cdn.example/media/DefaultUser.jpg", 256);
            }

            // A custom banner is requested at 1024 and its aspect ratio refitted; the fallback
            // banner uses 256 and is not refitted.
            if (!string.IsNullOrEmpty(employeeCardDetails.bannerImageURL))
            {
                bannerImage.SetImageURL(employeeCardDetails.bannerImageURL, 1024);
                bannerImage.GetComponent<AutoAspectRatioFitter>().UpdateAspectRatio();
            }
            else
            {
                bannerImage.SetImageURL("https://cdn.example/media/DataPanel001White_01.png", 256);
            }

            // The QR banner area is shown only when the details include a QR banner URL.
            if (!string.IsNullOrEmpty(qrBannerURL))
            {
                QRBannerImageParent.gameObject.SetActive(true);
                QRBannerImage.SetImageURL(qrBannerURL, 256);
                QRBannerImage.GetComponent<AutoAspectRatioFitter>().UpdateAspectRatio();
            }
            else
            {
                QRBannerImageParent.gameObject.SetActive(false);
            }


            loadUI.SetActive(false);
        }

        else
        {
            Notification.Instance.ShowError(description);
            loadUI.SetActive(false);
        }
    }

    /// <summary>
    /// Closing also hides the QR panel, so it is not already open on the next card.
    /// </summary>
    public void CloseEmployeeCard()
    {
        _uiModalTweenerController.Close();
        qrUI.SetActive(false);
    }

    /// <summary>
    /// Each contact action passes the cached phone or email; email and SMS open with an empty
    /// subject and body.
    /// </summary>
    private void Call()
    {
        NativeSocial.Call(_phone);
    }

    private void SendEmail()
    {
        NativeSocial.SendEmail(_email, "", "");
    }

    private void SendSms()
    {
        NativeSocial.SendSms(_phone, "");
    }

    /// <summary>
    /// ShowEmployeeCard calls this with false, which keeps the inputs display-only.
    /// </summary>
    private void ToggleInputFieldsInteractability(bool shouldBeInteractable)
    {
        aboutMeInputField.interactable = shouldBeInteractable;
        emailInputField.interactable = shouldBeInteractable;
        phoneInputField.interactable = shouldBeInteractable;
        addressInputField.interactable = shouldBeInteractable;
        teamInputField.interactable = shouldBeInteractable;
        managerInputField.interactable = shouldBeInteractable;
    }
}
