/*
 * Links the user's account to Google or Microsoft 365 calendars through browser OAuth, checks the
 * connection and two-way sync status against SysalinAPI add-on endpoints, and drives the sign-in,
 * sign-out and sync controls to match. Start builds the crypto and encrypts the state string once;
 * OnEnable and RefreshStatus start a coroutine that waits for the API, checks Google and then
 * Microsoft, and refreshes the UI. Sign-in opens an external authorization URL and sets an attempt
 * flag, which the next focus gain uses to re-check that provider. Sign-out calls a clear endpoint
 * and then re-checks. Four connection and sync flags are written by the check coroutines and read
 * by UpdateUIBasedOnConnectionStatus and ToggleTwoWaySync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace OAuth
{
    public class OAuthController : MonoBehaviour
    {
        /// <summary>
        /// Used only in the Google redirect URI; the Microsoft one carries no port.
        /// </summary>
        [Header("OAuth Configuration")]
        [SerializeField] private string _port = "443";

        /// <summary>
        /// Passed straight to CryptoLibrary at Start; changing any of these three changes the
        /// derived key and therefore the encrypted state sent with every sign-in.
        /// </summary>
        [Header("Encryption")]
        [SerializeField] private string pass;
        [SerializeField] private byte[] salt;
        [SerializeField] private int iterations;

        [Header("Google OAuth")]
        [SerializeField] private string _googleClientId;
        [SerializeField] private string _contextPathGoogle;
        [SerializeField] private string _googleResponseType;
        [SerializeField] private string _googleScope;
        [SerializeField] private GameObject _googleSignInButton;
        [SerializeField] private GameObject _googleSignOutButton;

        [Header("Microsoft 365 OAuth")]
        [SerializeField] private string _microsoft365ClientId;
        [SerializeField] private string _contextPathMicrosoft;
        [SerializeField] private string _microsoft365ResponseType;
        [SerializeField] private string _microsoft365Scope;
        [SerializeField] private GameObject _microsoft365SignInButton;
        [SerializeField] private GameObject _microsoft365SignOutButton;

        [Header("UI Components")] [SerializeField]
        private GameObject loadingTextGameObject;
        [SerializeField] private Button refreshButton;
    
        [SerializeField]
        private GameObject twoWaySyncButton;

        [SerializeField] private ColorToggle twoWaySyncColorToggle;
        [SerializeField]
        private Toggle twoWaySyncToggle;

        /// <summary>
        /// Written only by the two check coroutines, including their error paths, and read when the
        /// UI is rebuilt or a sync command is sent.
        /// </summary>
        private bool _isGoogleConnected;
        private bool _isGoogleSynced;
        private bool _isMicrosoft365Connected;
        private bool _isMicrosoft365Synced;
    
        /// <summary>
        /// Set when a sign-in URL is opened. The next focus gain then re-checks that provider, and
        /// the check shows a success message only while the flag is still set.
        /// </summary>
        private bool _googleSignInAttempted = false;
        private bool _microsoft365SignInAttempted = false;

        /// <summary>
        /// Recomputed on every read from the current API user, joined with '~'; it is read only
        /// once, when InitializeCrypto encrypts it.
        /// </summary>
        private string _state => $"{SysalinAPI.Username}~{SysalinAPI.Schema}~{SysalinAPI.DefaultUser.uuid}";

        
        
        private CryptoLibrary cryptoLibrary;

        private Button _googleButton;
        private Button _officeButton;

        /// <summary>
        /// Fixed at Start, so every sign-in during this component's life sends the same state
        /// value.
        /// </summary>
        private string _encryptedState;
        
        private void Start()
        {
            InitializeCrypto();
            SetupButtons();
        }

        /// <summary>
        /// Inserts the port between host and context path, e.g. port "443" and path "/cb" give
        /// "{SysalinUrl}:443/cb".
        /// </summary>
        private string _redirectUriGoogle => $"{SysalinAPI.SysalinUrl}:{_port}{_contextPathGoogle}";
        private string _redirectUriMicrosoft => $"{SysalinAPI.SysalinUrl}{_contextPathMicrosoft}";

        private void InitializeCrypto()
        {
            // An Init failure surfaces here as a SecurityException, which stops Start before
            // SetupButtons runs.
            cryptoLibrary = new CryptoLibrary(pass.ToCharArray(), salt, iterations);
            _encryptedState = cryptoLibrary.Encrypt(_state);
        }

        private void SetupButtons()
        {
            _googleButton = _googleSignInButton.GetComponent<Button>();
            _officeButton = _microsoft365SignInButton.GetComponent<Button>();
        }

        private void OnEnable()
        {
            RefreshStatus();
        }

        /// <summary>
        /// Each call starts a new coroutine; one already running is not stopped.
        /// </summary>
        public void RefreshStatus()
        {
            StartCoroutine(InitializeOAuthStatus());
        }

        private IEnumerator InitializeOAuthStatus()
        {
            
            // Shows the loading text and disables refresh for the whole check; refresh is
            // re-enabled only after both providers have been queried.
            loadingTextGameObject.SetActive(true);  
            refreshButton.interactable = false;
            // All endpoints below are built from SysalinAPI values, so nothing is sent until the
            // API reports ready.
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            // Runs the providers one after another. Each check refreshes the UI itself on success,
            // and the call after them also covers the error paths, which exit before refreshing.
            yield return CheckGoogleConnectionStatus();
            yield return CheckMicrosoft365ConnectionStatus();
            UpdateUIBasedOnConnectionStatus();
            refreshButton.interactable = true;
            
            
            loadingTextGameObject.SetActive(false);

        }

        private void UpdateUIBasedOnConnectionStatus()
        {
            _googleSignInButton.SetActive(!_isGoogleConnected);
            _googleSignOutButton.SetActive(_isGoogleConnected);
            _microsoft365SignInButton.SetActive(!_isMicrosoft365Connected);
            _microsoft365SignOutButton.SetActive(_isMicrosoft365Connected);
            
            // While one provider is connected, the other provider's sign-in button is disabled, so
            // a second sign-in cannot be started from here.
            _officeButton.interactable = !_isGoogleConnected;
            _googleButton.interactable = !_isMicrosoft365Connected;

            // && binds tighter than ||, so the result is true when either connected provider
            // reports two-way sync, e.g. Google connected but not synced with Microsoft connected
            // and synced gives true.
            var isSynced = _isGoogleConnected && _isGoogleSynced || _isMicrosoft365Connected && _isMicrosoft365Synced;
            
            
            twoWaySyncButton.gameObject.SetActive(_isGoogleConnected || _isMicrosoft365Connected);
            twoWaySyncColorToggle.ColorOther(isSynced);
            // Sets the toggle without raising onValueChanged, so reflecting server status here is
            // not treated as a user change.
            twoWaySyncToggle.SetIsOnWithoutNotify(isSynced);
        }

        /// <summary>
        /// Sends an add or remove command for each connected provider. With both connected, two
        /// independent coroutines run and share the same loading text.
        /// </summary>
        public void ToggleTwoWaySync(bool isOn)
        {
          
            if (_isGoogleConnected)
            {
                StartCoroutine(SyncTwoWay(isOn ? "google_add" : "google_remove", isOn));
            }

            if (_isMicrosoft365Connected)
            {
                StartCoroutine(SyncTwoWay(isOn ? "office365_add" : "office365_remove", isOn));
            }
        }
        
        /// <summary>
        /// Built when the component instance is constructed, so SysalinAPI.BaseUrl is captured at
        /// that moment. Keys are used by ToggleTwoWaySync and by the two status checks.
        /// </summary>
        private Dictionary<string, string> _twoWaySyncUrls = new Dictionary<string, string>
        {
            { "google_add", $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=watch&mobile=1" },
            { "google_remove", $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=remove_sync_two_way&mobile=1" },
            { "google_status", $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=is_sync_two_way&mobile=1" },
            { "office365_add", $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?mobile=1&cmd=watch_office365" },
            { "office365_remove", $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=remove_sync_two_way_office365&mobile=1" },
            { "office365_status", $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=is_office365_sync_two_way&mobile=1" }
        };

        private IEnumerator SyncTwoWay(string key, bool isOn)
        {
            loadingTextGameObject.SetActive(true);

            // An unknown key is logged and the coroutine exits without sending anything.
            if (!_twoWaySyncUrls.TryGetValue(key, out var url))
            {
                Debug.LogError("Invalid sync key");
                yield break;
            }

            // Posts an empty form, since the command travels in the query string. The using block
            // disposes the request after the response has been handled.
            using (var request = UnityWebRequest.Post(url, new WWWForm()))
            {
                yield return request.SendWebRequest();

                HandleSyncResponse(request, isOn);

                loadingTextGameObject.SetActive(false);
            }
        }

        private void HandleSyncResponse(UnityWebRequest request, bool isOn)
        {
            // Only connection and protocol errors count as failures; any other result falls
            // through to the success messages below.
            if (request.result is UnityWebRequest.Result.ConnectionError or UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(request.error);
                Notification.Instance.ShowError("Error syncing. Try Again Later");
                return;
            }

    

            if (isOn)
            {
                Notification.Instance.ShowMessageGreen("Successfully synced");
            }
            else
            {
                Notification.Instance.ShowError("Successfully removed sync");

            }
        }

        /// <summary>
        /// "offline" and "force" become access_type and approval_prompt; Microsoft365SignIn passes
        /// neither, so its URL omits both.
        /// </summary>
        public void GoogleSignIn()
        {
            OAuthSignIn(
                "https://accounts.google.com/o/oauth2/auth",
                _googleClientId,
                _redirectUriGoogle,
                _encryptedState,
                _googleResponseType,
                _googleScope,
                "offline", "force");
            // Set after the browser opens so that the next focus gain re-checks Google and can
            // show the connected message.
            _googleSignInAttempted = true;


        }

        public void Microsoft365SignIn()
        {
            var url = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
            OAuthSignIn(
                url,
                _microsoft365ClientId,
                _redirectUriMicrosoft,
                _encryptedState,
                _microsoft365ResponseType,
                _microsoft365Scope);
            _microsoft365SignInAttempted = true;
        
        }

        
        
        /// <summary>
        /// Clears the Google link on the server, and only on success re-reads Google status.
        /// </summary>
        public void GoogleSignOut()
        {
            var googleClearUrl = $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=clear";
            StartCoroutine(SignOut(googleClearUrl, CheckGoogleConnectionStatus));
        }
         public void Microsoft365SignOut()
        {
            var office365ClearUrl = $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=clear_office";
            StartCoroutine(SignOut(office365ClearUrl, CheckMicrosoft365ConnectionStatus));
        }
         
         /// <summary>
         /// On regaining focus, re-checks each provider whose sign-in was started. Each flag is
         /// cleared only after its check, so the check still sees it set and can show the success
         /// notification.
         /// </summary>
         private IEnumerator OnApplicationFocus(bool focusStatus)
         {

             if (focusStatus)
             {
                 
                 if (_googleSignInAttempted)
                 {
                     yield return CheckGoogleConnectionStatus();
                     _googleSignInAttempted = false;

                 }
           
                 if (_microsoft365SignInAttempted)
                 {
                     yield return CheckMicrosoft365ConnectionStatus();
                     _microsoft365SignInAttempted = false;
                 }

                 if (!_googleSignInAttempted || !_microsoft365SignInAttempted)
                 {
                     if (!_isGoogleConnected || _isMicrosoft365Connected)
                     {
                         RefreshStatus();
                     }
                 }

             }
         }
         
        /// <summary>
        /// Builds the authorization URL by URL-escaping each value. approval_prompt and access_type
        /// are appended only when non-empty, so the null defaults leave them out.
        /// </summary>
        private void OAuthSignIn(string url, string clientId, string redirectUri, string state, string responseType, string scope, string accessType = null, string approvalPrompt = null)
        {
            var uri = $"{url}?" +
                      $"client_id={UnityWebRequest.EscapeURL(clientId)}" +
                      $"&redirect_uri={UnityWebRequest.EscapeURL(redirectUri)}" +
                      $"&state={UnityWebRequest.EscapeURL(state)}" +
                      $"&scope={UnityWebRequest.EscapeURL(scope)}" +
                      $"&response_type={UnityWebRequest.EscapeURL(responseType)}";
         
            if (!string.IsNullOrEmpty(approvalPrompt))
            {
                uri += $"&approval_prompt={UnityWebRequest.EscapeURL(approvalPrompt)}";
            }
         
            if (!string.IsNullOrEmpty(accessType))
            {
                uri += $"&access_type={UnityWebRequest.EscapeURL(accessType)}";
            }

            // Logs the full URL, including the encrypted state.
            Debug.Log(uri);
            Application.OpenURL(uri);
        }
        
        /// <summary>
        /// Reads Google connection status and, when connected, its two-way sync status, then
        /// refreshes the UI. A failed first request clears both flags and exits before refreshing.
        /// </summary>
        private IEnumerator CheckGoogleConnectionStatus()
        {
            var url = $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=isGoogleConnect";
            using (var request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(request.error);
                    Notification.Instance.ShowError("Error connecting to Google Calendar");
                    _isGoogleConnected = false;
                    _isGoogleSynced = false;
                    yield break;
                }

                // Plain substring test: any response body containing "true" counts as connected.
                _isGoogleConnected = request.downloadHandler.text.Contains("true");
                if (_isGoogleConnected && _googleSignInAttempted)
                {
                    Notification.Instance.ShowMessageGreen("Google Calendar connected successfully");
                }

                // When not connected, _isGoogleSynced keeps its last value; the UI ignores it
                // because isSynced also requires a connection.
                if (_isGoogleConnected)
                {
                    url = _twoWaySyncUrls["google_status"];
                    using (var sync = UnityWebRequest.Get(url))
                    {
                        yield return sync.SendWebRequest();

                        // A failed sync query clears only the sync flag; the connection flag stays
                        // as read above.
                        if (sync.result == UnityWebRequest.Result.ConnectionError || sync.result == UnityWebRequest.Result.ProtocolError)
                        {
                            Debug.LogError(sync.error);
                            _isGoogleSynced = false;
                            
                        }
                        else
                        {
                            _isGoogleSynced =  sync.downloadHandler.text.Contains("Connected");
                            Debug.Log(sync.downloadHandler.text);

                        }
                    }
                }
                // Refreshes here so that sign-out and focus re-checks update the buttons without
                // going through InitializeOAuthStatus.
                UpdateUIBasedOnConnectionStatus();
            }
        }
        
        /// <summary>
        /// Mirrors CheckGoogleConnectionStatus with the Microsoft 365 endpoints: "true" in the body
        /// means connected, and "Connected" in the body means synced.
        /// </summary>
        private IEnumerator CheckMicrosoft365ConnectionStatus()
        {
            var url = $"{SysalinAPI.BaseUrl}/addons/gcal/gcal_cmd.jsp?cmd=isOfficeConnect";
            using (var request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(request.error);
                    Notification.Instance.ShowError("Error connecting to Microsoft 365");
                    _isMicrosoft365Connected = false;
                    _isMicrosoft365Synced = false;
                    yield break;
                }

                _isMicrosoft365Connected = request.downloadHandler.text.Contains("true");
                if (_isMicrosoft365Connected && _microsoft365SignInAttempted)
                {
                    Notification.Instance.ShowMessageGreen("Microsoft 365 connected successfully");
                }

                if (_isMicrosoft365Connected)
                {
                    url = _twoWaySyncUrls["office365_status"];
                    using (var sync = UnityWebRequest.Get(url))
                    {
                        yield return sync.SendWebRequest();

                        if (sync.result == UnityWebRequest.Result.ConnectionError || sync.result == UnityWebRequest.Result.ProtocolError)
                        {
                            Debug.LogError(sync.error);
                            _isMicrosoft365Synced = false;
                        }
                        else
                        {
                            _isMicrosoft365Synced =  sync.downloadHandler.text.Contains("Connected");
                            Debug.Log(sync.downloadHandler.text);

                        }
                    }

                }
                UpdateUIBasedOnConnectionStatus();
            }
        }
         
        /// <summary>
        /// action is a factory for the re-check coroutine. It is invoked only after the clear
        /// request succeeds; on failure the flags and UI stay as they were.
        /// </summary>
        private IEnumerator SignOut(string url, Func<IEnumerator> action)
        {
            using (var request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(request.error);
                    Notification.Instance.ShowError("Error. Try Again Later");
                    yield break;
                }
                yield return action();
            }
        }

    }
}
