/*
 * Builds a shareable profile link and QR image for a user picked from a dropdown. Once the API
 * reports ready, the dropdown is filled from the API's user list and the default user is selected.
 * Each selection change runs CheckIfProfileExists, which sets Link and the share message, requests
 * the link, and on success hands it to the QR encoder. The encoder's finish event then puts the
 * image into the view and into _qrcTexture, which the save button writes to the gallery. Share,
 * copy and open act on Link and refuse when it is blank.
 */
using CustomDropdown;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Sysalin
{
    public class BizcardQRController : MonoBehaviour
    {
        [Header("Share")]
        [SerializeField] private string _subject = "Knockbase QR Code";
        [SerializeField] private string _message = "";
        /// <summary>
        /// Set before the profile request is sent and cleared to empty if the request fails, so
        /// after a failed lookup the link buttons report there is nothing to share.
        /// </summary>
        public string Link { get; private set; }

        public QRCodeEncodeController _qrcEncoder;
        private Texture2D _qrcTexture;

        [SerializeField] private Texture2D _qrcLogo;

        [Space]
        [Header("UI")]
        [SerializeField] private RawImage _qrcImageView;
        [SerializeField] private Button _qrcShareBtn;
        [SerializeField] private Button _qrcSaveBtn;
        [SerializeField] private Button _qrcViewBtn;
        [SerializeField] private Button _qrcCopyLinkBtn;
        [SerializeField] private TMP_Dropdown_Modified _qrcDropdown;
        /// <summary>
        /// Maps dropdown position to user uuid, filled in the order API.SysalinAPI.users.Values
        /// yields them; null until the options are built.
        /// </summary>
        private Dictionary<int, string> _users = null;
        private bool _isInitialized = false;
        private Texture2D _qrcDefaultTexture;
        private Texture2D _qrcDefaultBgTexture;    

        // Start is called before the first frame update
        void Start() {
            // Captures the fallbacks used when a lookup fails: _qrcTexture as it is now, which
            // stays null unless an encode has already finished, and the view's starting
            // background.
            _qrcDefaultTexture = _qrcTexture;
            _qrcDefaultBgTexture = _qrcImageView.texture as Texture2D;

            StartCoroutine(InitializeDropdownOptions());
        }

        private void OnEnable() {
            // Listeners are added on enable and removed on disable in matching pairs, so a
            // disabled controller reacts to neither clicks nor encode results.
            _qrcEncoder.onQREncodeFinished.AddListener(OnQREncodeFinish);

            _qrcSaveBtn?.onClick.AddListener(OnRequestSaveQR);
            _qrcShareBtn?.onClick.AddListener(OnRequestShareQR);
            _qrcViewBtn?.onClick.AddListener(OnRequestOpenLink);
            _qrcCopyLinkBtn?.onClick.AddListener(OnRequestCopyLink);
            _qrcDropdown?.onValueChanged.AddListener(OnQRDropdownValueChanged);

            // Before the options exist there is nothing to select; InitializeDropdownOptions makes
            // the first selection itself.
            if (_isInitialized) {
                _qrcDropdown?.SetValue(API.SysalinAPI.DefaultUser.uuid);
            }

            _message = $"Check out {API.SysalinAPI.DefaultUser.label}'s profile";
        }

        private void OnDisable() {
            _qrcEncoder.onQREncodeFinished.RemoveListener(OnQREncodeFinish);

            _qrcSaveBtn?.onClick.RemoveListener(OnRequestSaveQR);
            _qrcShareBtn?.onClick.RemoveListener(OnRequestShareQR);
            _qrcViewBtn?.onClick.RemoveListener(OnRequestOpenLink);
            _qrcCopyLinkBtn?.onClick.RemoveListener(OnRequestCopyLink);
            _qrcDropdown?.onValueChanged.RemoveListener(OnQRDropdownValueChanged);
        }

        public void OnQREncodeFinish(Texture2D texture) {
            // A null result leaves the shown image and the saved texture as they were.
            if (texture == null)
                return;

            _qrcImageView.texture = texture;
            _qrcTexture = texture;
        }

        public void OnRequestShareQR() {
            if (string.IsNullOrWhiteSpace(Link)) {
                Notification.Instance.ShowMessage("There is no link to share.");
                return;
            }

            NativeSocial.Share(_message, _subject, Link);
        }

        public void OnRequestSaveQR() {
            GalleryController.SaveImageToGallery(_qrcTexture, 100);
        }

        public void OnRequestCopyLink() {
            if (string.IsNullOrWhiteSpace(Link)) {
                Notification.Instance.ShowMessage("There is no link to share.");
                return;
            }

            GUIUtility.systemCopyBuffer = Link;
            Notification.Instance.ShowMessage("Link Copied.");
        }

        public void OnRequestOpenLink() {
            if (string.IsNullOrWhiteSpace(Link)) {
                Notification.Instance.ShowMessage("There is no link to share.");
                return;
            }

            Application.OpenURL(Link);
        }

        IEnumerator InitializeDropdownOptions() {
            // Waits here, possibly over many frames, until the API has loaded its users.
            yield return new WaitUntil(() => API.SysalinAPI.IsReady);

            _users = new Dictionary<int, string>();

            // j is the dropdown position of each created item, so a selected index can be turned
            // back into a uuid through _users.
            int j = 0;
            foreach (API.SysalinUser item in API.SysalinAPI.users.Values) {
                _users[j] = item.uuid;
                _qrcDropdown.CreateItemPrefab(item.label, item.uuid, null, item.color, null, false, item.imgLink);
                j++;
            }

            _qrcDropdown.InitializeDropdownOptions();
            // Set first: selecting the default user raises the value change, which would
            // otherwise build the options again.
            _isInitialized = true;
            _qrcDropdown.SetValue(API.SysalinAPI.DefaultUser.uuid);

            yield return null;
        }

        private void OnQRDropdownValueChanged(int value) {
            StartCoroutine(CheckIfProfileExists(value));
        }

        IEnumerator CheckIfProfileExists(int value) {
            // A selection that arrives before the options are built builds them first, inside this
            // coroutine.
            if (!_isInitialized) {
                yield return InitializeDropdownOptions();
            }

            // The uuid query value is the text of the selected option, while the message below
            // finds the user through _users by index.
            string url = API.SysalinAPI.BaseUrl + $"/portal/bizcard/index.jsp?schema={API.SysalinAPI.Schema}&uuid={_qrcDropdown.options[_qrcDropdown.value].text}";
            Link = url;

            _message = $"Check out {API.SysalinAPI.users[_users[value]].label}'s profile";

            // Only success or failure of this request is used; the response body is not read.
            UnityWebRequest request = new UnityWebRequest(url);
            yield return request.SendWebRequest();

            // A network failure or an HTTP error status counts as a missing profile and restores
            // the images captured in Start.
            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError) {
                Notification.Instance.ShowMessage("Profile is not setup.");
                Link = string.Empty;
                _qrcTexture = _qrcDefaultTexture;
                _qrcImageView.texture = _qrcDefaultBgTexture;
            }
            else {
                Encode(Link, _qrcLogo);
            }
        }

        public void Encode(string content, Texture2D logo) {
            if (_qrcEncoder == null)
                return;

            if (string.IsNullOrWhiteSpace(content))
                return;

            Debug.Log("Bizcard URL => " + content);
            // Zero is treated as success; the image itself reaches the view through
            // OnQREncodeFinish, not through this return value.
            int code = _qrcEncoder.Encode(content, logo);

            string message;
            string color = "red";

            if (code == 0) {
                color = "green";
                message = "Encode successfully !";
            } else {
                message = "There is some error encoding the QR code";
            }

            if (!message.Equals("")) {
                Debug.Log("<Color=" + color + ">" + message + "</Color>");
            }
        }
    }
}
