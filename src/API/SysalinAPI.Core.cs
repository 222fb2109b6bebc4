using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Data;
using Offline;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

namespace API
{
    /// <summary>
    /// The state part of SysalinAPI: server addresses, the session, the data of the signed-in user
    /// and company (filled from the login and init answers), cached results and events.
    /// </summary>
    public static partial class SysalinAPI
    {
        #region URLS
        // Paths under BaseUrl. Those used as "path + &..." already carry their query; those used
        // as "path + ?..." carry none; commission and funnel end with "?" because callers append
        // their parameters directly.
        private const string loginUrl = "login_cmd.jsp?cmd=login&format=json";
        private const string tokenLoginUrl = "login_cmd.jsp?cmd=token&format=json";
        private const string pingUrl = "login_cmd.jsp?cmd=ping&format=json";
        public const string initUrl = "mobile/init.jsp?format=json";
        public const string getPinsUrl = "modules/crm/canvaslead_cmd.jsp?cmd=map";
        public const string fetchPinUrl = "modules/crm/canvaslead_cmd.jsp?cmd=fetch";
        public const string insertPin = "modules/crm/canvaslead_cmd.jsp?cmd=insert";
        public const string updatePin = "modules/crm/canvaslead_cmd.jsp?cmd=update";
        public const string deletePin = "modules/crm/canvaslead_cmd.jsp?cmd=delete";
        public const string movePin = "modules/crm/canvaslead_cmd.jsp?cmd=move";
        public const string fetchCustomerUrl = "modules/crm/canvas_adv_cmd.jsp?cmd=fetch_customer";
        public const string fetchJobUrl = "modules/crm/canvas_adv_cmd.jsp?cmd=fetch_job";
        public const string filterApptTypesUrl = "modules/crm/canvas_adv_cmd.jsp?cmd=filter_appt_types";
        public const string filterJobTypesUrl = "modules/crm/canvas_adv_cmd.jsp?cmd=filter_job_types";
        public const string loadArea = "modules/crm/canvasarea_cmd.jsp?cmd=map";
        public const string saveAreaUrl = "modules/crm/canvasarea_cmd.jsp?cmd=save";
        public const string updateDescrArea = "modules/crm/canvasarea_cmd.jsp?cmd=update_descript";
        public const string getAreas = "modules/plugins/solar/area_cmd.jsp?cmd=list";
        public const string getCounty = "modules/crm/geo_cmd.jsp?cmd=lookup";
        public const string notesList = "mobile/modules/common/notes_list.jsp?format=json";
        public const string notesUpload = "modules/common/notes_cmd.jsp";
        public const string profileUrl = "mobile/modules/goals/profile_cmd.jsp";
        public const string goalsUrl = "mobile/modules/goals/goals_cmd.jsp?cmd=goals";
        public const string progress = "mobile/modules/plugins/dashboard/widget/progress.jsp";
        public const string canvasSummary = "mobile/modules/plugins/dashboard/widget/canvas_summary.jsp?cmd=summary";
        public const string chart = "mobile/modules/plugins/dashboard/widget/chart.jsp?cmd=chart";
        public const string comissionUrl = "mobile/modules/plugins/dashboard/widget/commission.jsp?";
        public const string funnelUrl = "mobile/modules/plugins/dashboard/widget/funnel.jsp?";
        public const string superlativeUrl = "mobile/modules/plugins/dashboard/widget/superlative";
        public const string getProposalTypes = "modules/plugins/proposal/proposal_cmd.jsp?cmd=types";
        public const string getProposal = "modules/plugins/proposal/proposal_cmd.jsp?cmd=list";
        public const string saveProposal = "modules/plugins/proposal/proposal_cmd.jsp?cmd=insert";
        public const string deleteProposal = "modules/plugins/proposal/proposal_cmd.jsp?cmd=delete";
        public const string scheduler = "modules/calendar/cal_slot_cmd.jsp?cmd=slots";
        public const string _SubmitSiteSurveyAPI = "modules/calendar/cal_slot_cmd.jsp?cmd=site_survey";

        /// <summary>
        /// Server host (with port when not the default), from the load balancer or the stored
        /// login; baseUrl is "https://" + url.
        /// </summary>
        public static string url = "server2.appserver.example";
        public static string baseUrl = "https://" + url;

        /// <summary>
        /// "https://host/sysalin", no trailing slash; base_Url is the same value.
        /// </summary>
        public static string BaseUrl => baseUrl + "/sysalin";
        public static string base_Url => BaseUrl;
        /// <summary>
        /// "https://host": the server root, for paths outside the application context.
        /// </summary>
        public static string SysalinUrl => baseUrl;
        public static string link => baseUrl;
        public static string HomeownerServerURL => baseUrl + "/homeowners";
        public static string SalesMetricsUrl => BaseUrl + "/index.jsp?page=modules/plugins/salesmetrics/salesmetrics.jsp";
        public static string CRM_LeadUrl => BaseUrl + "/index.jsp?page=modules/crm/lead.jsp%3Fkey=";
        public static string CRM_OpportunityUrl => BaseUrl + "/index.jsp?page=modules/crm/opportunity.jsp%3Fkey=";
        #endregion

        #region SESSION
        public enum ResponseCode
        {
            Success = 200
        }

        /// <summary>
        /// Seconds before a pin request is abandoned.
        /// </summary>
        public static int Timeout = 30;

        // A stored session younger than this is restored from the stored init data instead of
        // downloading it again.
        private const double k_SkipLoginHours = 12;
        // Refused token logins in a row after which the app stops retrying and works offline.
        private const int k_MaxLoginAttempts = 3;
        private const string k_LastUserKey = "LastUserUuid";

        public static LoggedUserData LastLoginDetails = new LoggedUserData();
        /// <summary>
        /// Last time the stored session was used (from LastLoginDetails.LastUsageTime).
        /// </summary>
        public static DateTime lastLogin;
        // Time.realtimeSinceStartup of the last accepted login; 0 = none in this run.
        private static float _lastLogin;
        private static string _username;
        private static string _pass;
        private static string _cookie = string.Empty;
        private static string authToken = string.Empty;
        private static int _logginAttempt;
        private static bool _isOfflineNotified;

        public static string Username => _username;
        public static string Schema = "sysalin";

        public static bool IsLoggedIn;
        /// <summary>
        /// Init data parsed and the filters loaded.
        /// </summary>
        public static bool IsInitialized;
        /// <summary>
        /// Everything of the start-up done, pin images included; most components wait for this.
        /// </summary>
        public static bool IsReady;
        /// <summary>
        /// Init data of an earlier session is stored.
        /// </summary>
        public static bool HasInit;
        public static bool IsManualLogin;
        public static bool ForceSessionOut;
        /// <summary>
        /// Set only by the server's answer (login, token login or init saying the account has
        /// expired); cleared by a new sign-in, whose answer decides again.
        /// </summary>
        public static bool IsExpired;
        public static string ExpiredText = string.Empty;
        public static bool IsUserChanged;
        public static bool HasNetworkConnection = true;

        /// <summary>
        /// A session used within the last hours with stored init data is restored without a
        /// fresh download, and offline if need be.
        /// </summary>
        public static bool CanSkipLogin => HasInit && lastLogin > DateTime.Now.AddHours(-k_SkipLoginHours);
        #endregion

        #region USER AND COMPANY
        public static SysalinUser DefaultUser;
        public static string userUuid = string.Empty;
        public static string userFirstName = string.Empty;
        public static string userLastName = string.Empty;
        public static string defaultAssigneeUuid = string.Empty;
        public static Dictionary<string, SysalinUser> users = new Dictionary<string, SysalinUser>();
        public static List<SysalinTeam> teams = new List<SysalinTeam>();
        public static List<SysalinUser> SalesAndSetterUsers = new List<SysalinUser>();
        /// <summary>
        /// Index 0 is always the "Unknown" type (blank code), which unmatched statuses get.
        /// </summary>
        public static List<SysalinPinType> pinTypes = new List<SysalinPinType>();
        public static List<SysalinCustomField> customFields = new List<SysalinCustomField>();
        public static JSONNode profile;
        public static int DefaultScreen;

        public class SuperlativeTheme
        {
            public string name = string.Empty;
            public string latestValue = string.Empty;
        }

        public static SuperlativeTheme theme = new SuperlativeTheme();
        public static bool superlativeAllowed;
        #endregion

        #region PERMISSIONS AND CONFIG
        public static bool AreaManager;
        public static bool CanDelete;
        public static bool OnlyDropInArea;
        /// <summary>
        /// Minutes within which a second visit of a pin does not count again.
        /// </summary>
        public static float CanvasVisitTime = 5;
        public static bool ShowPermitData;
        public static bool UseRadarGeocode;
        public static string RadarApiKey = string.Empty;
        public static int maxIconSize = 128;
        #endregion

        #region CACHED RESULTS
        public static Dictionary<string, SysalinMarker> currentPins = new Dictionary<string, SysalinMarker>();
        public static Dictionary<string, SysalinArea> currentAreas = new Dictionary<string, SysalinArea>();
        public static List<SysalinClusterPin> clusters = new List<SysalinClusterPin>();
        public static Dictionary<string, SysalinMapUser> sysalinMapUsers = new Dictionary<string, SysalinMapUser>();
        public static Dictionary<string, List<SysalinHomeOwners>> homeOwners = new Dictionary<string, List<SysalinHomeOwners>>();
        public static Dictionary<string, List<string>> filterApptTypes = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> filterJobTypes = new Dictionary<string, List<string>>();
        public static JSONNode metrics = new JSONObject();
        public static JSONNode canvas;
        public static JSONNode chartData = new JSONObject();
        public static JSONNode comission = new JSONObject();
        public static JSONNode funnel = new JSONObject();
        public static string completionData;
        public static string progressData;
        public static string progressBarData;
        public static List<ProposalType> proposalType = new List<ProposalType>();
        public static List<UI.ProposalData> listOfProposals = new List<UI.ProposalData>();
        public static List<UI.NoteData> listOfNotes = new List<UI.NoteData>();
        public static List<Day> allSlots = new List<Day>();
        public static SortedSet<Hour> possibleTimeSlots = new SortedSet<Hour>();
        public static JSONNode boardFrameworkData;
        public static JSONNode boardDetailsData;
        public static JSONNode boardModelData;
        public static Dictionary<string, JSONNode> boardDetailsColumnData = new Dictionary<string, JSONNode>();
        public static SysalinCustomer job;
        #endregion

        #region EVENTS
        public static event Action<SysalinMarker> onPinFetch;
        public static event Action<SysalinCustomer> onCustomerFetch;
        public static event Action<SysalinCustomer> onJobFetch;
        public static event Action<List<string>> onCityRecieved;
        public static event Action<List<string>> onCountyRecieved;
        public static event Action OnProfileSave;
        public static event Action OnOffline;
        #endregion

        #region LOGIN
        /// <summary>
        /// Signs in with email and password: asks the load balancer for the server, posts the
        /// credentials, and on success keeps the session cookie, the token and the user uuid in
        /// LastLoginDetails. A refusal is shown to the user.
        /// </summary>
        public static IEnumerator Login(string email, string password)
        {
            IsLoggedIn = false;
            IsExpired = false;
            ExpiredText = string.Empty;
            _username = email;
            _pass = password;

            yield return GetLoadBalanceUrl(email ?? string.Empty);

            var form = new WWWForm();
            form.AddField("username", email ?? string.Empty);
            form.AddField("password", password ?? string.Empty);

            using var www = UnityWebRequest.Post($"{base_Url}/{loginUrl}", form);
            www.timeout = Timeout;
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.Log(www.error);
                ShowError(ErrorMessages.TryAgain);
                yield break;
            }

            if (www.responseCode != 200 || www.downloadHandler == null || HasLoginText(www.downloadHandler))
            {
                Debug.Log(www.error);
                ShowError(ErrorMessages.WrongLogin);
                yield break;
            }

            if (!AcceptLoginAnswer(www, out var statusText))
            {
                ShowError(IsExpired ? ExpiredText : string.IsNullOrWhiteSpace(statusText) ? ErrorMessages.WrongLogin : statusText);
            }
        }

        /// <summary>
        /// Renews the session with the stored token (or, with none, the stored credentials). A
        /// lost connection, or k_MaxLoginAttempts refusals in a row, raise the offline notice,
        /// which ends the callers' retry loops.
        /// </summary>
        public static IEnumerator LoginWithToken()
        {
            if (string.IsNullOrWhiteSpace(_username))
            {
                _username = LastLoginDetails.Email;
                _pass = LastLoginDetails.Password;
            }
            if (string.IsNullOrWhiteSpace(authToken))
            {
                authToken = LastLoginDetails.authResponse.AuthToken;
            }

            if (!NetworkManager.CheckNetworkAvailablity())
            {
                HasNetworkConnection = false;
                NotifyOffline();
                yield break;
            }

            if (string.IsNullOrWhiteSpace(authToken))
            {
                if (!string.IsNullOrWhiteSpace(_username) && !string.IsNullOrWhiteSpace(_pass))
                {
                    yield return Login(_username, _pass);
                }
                if (!IsLoggedIn)
                {
                    CountRefusedLogin();
                }
                yield break;
            }

            var form = new WWWForm();
            form.AddField("username", _username ?? string.Empty);
            form.AddField("authToken", authToken);

            using var www = UnityWebRequest.Post($"{base_Url}/{tokenLoginUrl}", form);
            www.timeout = Timeout;
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.Log(www.error);
                HasNetworkConnection = false;
                NotifyOffline();
                yield break;
            }

            if (www.responseCode != 200 || www.downloadHandler == null || HasLoginText(www.downloadHandler)
                || !AcceptLoginAnswer(www, out _))
            {
                IsLoggedIn = false;
                CountRefusedLogin();
            }
        }

        /// <summary>
        /// Offline start: takes the token and user of the stored login so the stored data can be
        /// used, and raises the offline notice. No session is opened, so IsLoggedIn stays false.
        /// </summary>
        public static IEnumerator LoginWithLastAuth()
        {
            var auth = LastLoginDetails.authResponse;
            _username = LastLoginDetails.Email;
            _pass = LastLoginDetails.Password;
            authToken = auth.AuthToken ?? string.Empty;
            userUuid = auth.UserUuid ?? string.Empty;
            Schema = string.IsNullOrWhiteSpace(auth.Schema) ? "sysalin" : auth.Schema;
            _cookie = LastLoginDetails.Cookies ?? string.Empty;
            HasNetworkConnection = false;
            NotifyOffline();
            yield break;
        }

        /// <summary>
        /// True when a 200 body is the server's login page, which it sends for an unknown or
        /// expired session.
        /// </summary>
        public static bool HasLoginText(DownloadHandler downloadHandler)
        {
            if (downloadHandler == null)
            {
                return false;
            }
            var text = downloadHandler.text;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            return text.IndexOf("<form", StringComparison.OrdinalIgnoreCase) >= 0
                   && text.IndexOf("login_cmd.jsp", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Merges the cookies of a Set-Cookie header ("a=1; Path=/, b=2; HttpOnly") into _cookie
        /// as "a=1;b=2" and stores them with the login details. The auth token cookie is kept in
        /// authToken instead, as it is sent separately.
        /// </summary>
        public static void UpdateCookies(string setCookieHeader)
        {
            if (string.IsNullOrWhiteSpace(setCookieHeader))
            {
                return;
            }

            var cookies = new List<KeyValuePair<string, string>>();
            foreach (var part in (_cookie ?? string.Empty).Split(';'))
            {
                var index = part.IndexOf('=');
                if (index > 0)
                {
                    cookies.Add(new KeyValuePair<string, string>(part.Substring(0, index).Trim(), part.Substring(index + 1).Trim()));
                }
            }

            // A cookie starts the header or follows a comma; attributes follow a semicolon, and
            // the comma inside an Expires date is followed by a day number without "=".
            foreach (Match match in Regex.Matches(setCookieHeader, @"(?:^|,)\s*([^=;,\s]+)=([^;,]*)"))
            {
                var name = match.Groups[1].Value;
                var value = match.Groups[2].Value.Trim();
                if (name.Equals("authtoken", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        authToken = value;
                    }
                    continue;
                }
                cookies.RemoveAll(c => c.Key == name);
                cookies.Add(new KeyValuePair<string, string>(name, value));
            }

            _cookie = string.Join(";", cookies.Select(c => c.Key + "=" + c.Value));
            LastLoginDetails.Cookies = _cookie;
        }

        /// <summary>
        /// Reads a login or token-login answer. On success the session is kept; on refusal an
        /// "expired" flag from the server sets IsExpired and forces the session out.
        /// </summary>
        private static bool AcceptLoginAnswer(UnityWebRequest www, out string statusText)
        {
            var node = JSON.Parse(www.downloadHandler.text);
            statusText = string.Empty;
            if (node == null)
            {
                return false;
            }

            var auth = UserAuthResponse.Parse(node);
            statusText = auth.StatusText;
            if (!auth.Status)
            {
                IsLoggedIn = false;
                if (node["expired"].AsBool)
                {
                    SetExpired(auth.StatusText);
                }
                return false;
            }

            if (string.IsNullOrWhiteSpace(auth.AuthToken))
            {
                auth.AuthToken = authToken;
            }
            if (string.IsNullOrWhiteSpace(auth.UserUuid))
            {
                auth.UserUuid = LastLoginDetails.authResponse.UserUuid;
            }

            authToken = auth.AuthToken ?? string.Empty;
            userUuid = auth.UserUuid ?? string.Empty;
            Schema = auth.Schema;
            UpdateCookies(www.GetResponseHeader("Set-Cookie"));

            var lastUser = PlayerPrefs.GetString(k_LastUserKey, string.Empty);
            IsUserChanged = lastUser != userUuid;
            PlayerPrefs.SetString(k_LastUserKey, userUuid);

            LastLoginDetails.authResponse = auth;
            LastLoginDetails.ServerLink = url;
            LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
            LastLoginDetails.SaveInMemory();

            IsLoggedIn = true;
            ForceSessionOut = false;
            HasNetworkConnection = true;
            _isOfflineNotified = false;
            _logginAttempt = 0;
            _lastLogin = Time.realtimeSinceStartup;
            return true;
        }

        private static void CountRefusedLogin()
        {
            _logginAttempt++;
            if (_logginAttempt >= k_MaxLoginAttempts)
            {
                NotifyOffline();
            }
        }

        /// <summary>
        /// Marks the account expired: the stored init data is dropped and the session forced out,
        /// so the next start shows the login form instead of restoring the session.
        /// </summary>
        private static void SetExpired(string text)
        {
            IsExpired = true;
            ExpiredText = string.IsNullOrWhiteSpace(text)
                ? "Your account has expired. Please contact your administrator."
                : text;
            ForceSessionOut = true;
            LastLoginDetails.InitData = string.Empty;
            LastLoginDetails.SaveInMemory();
        }

        /// <summary>
        /// Raised once until the next accepted login (or the server answering again): tells the
        /// user and the OnOffline listeners that the app works offline.
        /// </summary>
        private static void NotifyOffline()
        {
            if (_isOfflineNotified)
            {
                return;
            }
            _isOfflineNotified = true;
            OnOffline?.Invoke();
            if (Notification.Instance)
            {
                Notification.Instance.ShowError(NotificationMessages.Offline);
            }
        }

        private static void ShowError(string message)
        {
            if (Notification.Instance)
            {
                Notification.Instance.ShowError(message);
            }
        }

        /// <summary>
        /// Sets HasNetworkConnection from a short request to the server; any HTTP answer counts.
        /// </summary>
        public static IEnumerator CheckServerConnection()
        {
            var reachable = false;
            if (NetworkManager.CheckNetworkAvailablity())
            {
                using var www = UnityWebRequest.Get($"{base_Url}/{pingUrl}");
                www.timeout = 5;
                yield return www.SendWebRequest();
                reachable = www.result != UnityWebRequest.Result.ConnectionError && www.responseCode > 0;
            }

            if (reachable)
            {
                // Back online: the next request may try to log in again.
                if (!HasNetworkConnection)
                {
                    _isOfflineNotified = false;
                }
                HasNetworkConnection = true;
            }
            else
            {
                HasNetworkConnection = false;
                NotifyOffline();
            }
        }
        #endregion

        #region INIT DATA
        /// <summary>
        /// Parses the init answer (users, teams, pin types, custom fields, permissions, config)
        /// into the state above. Unreadable data is dropped from storage so the next start
        /// downloads it again; IsInitialized then stays false.
        /// </summary>
        public static IEnumerator InitInternal(string json)
        {
            IsReady = false;
            DefaultUser = null;
            var init = string.IsNullOrWhiteSpace(json) ? null : JSON.Parse(json);
            if (init == null || !init.IsObject)
            {
                Debug.Log("Init data missing or unreadable");
                LastLoginDetails.InitData = string.Empty;
                LastLoginDetails.SaveInMemory();
                yield break;
            }

            if (init["expired"].AsBool)
            {
                SetExpired(init["expiredText"].Value);
            }

            var defaultUuid = init.HasKey("user_uuid") ? init["user_uuid"].Value : LastLoginDetails.authResponse.UserUuid;
            if (string.IsNullOrWhiteSpace(defaultUuid))
            {
                defaultUuid = userUuid;
            }

            users.Clear();
            foreach (var node in ArrayOf(init["users"]))
            {
                var user = ParseUser(node);
                if (string.IsNullOrWhiteSpace(user.uuid))
                {
                    continue;
                }
                users[user.uuid] = user;
                if (user.uuid == defaultUuid)
                {
                    userFirstName = node["firstname"].Value;
                    userLastName = node["lastname"].Value;
                }
            }

            if (!users.TryGetValue(defaultUuid ?? string.Empty, out DefaultUser))
            {
                DefaultUser = new SysalinUser { uuid = defaultUuid, label = _username, email = _username, role = "none" };
            }
            userUuid = DefaultUser.uuid;

            teams.Clear();
            foreach (var node in ArrayOf(init["teams"]))
            {
                var team = new SysalinTeam { uuid = node["uuid"].Value, label = node["label"].Value };
                foreach (var member in ArrayOf(node["users"]))
                {
                    var memberUuid = member.IsObject ? member["uuid"].Value : member.Value;
                    if (users.TryGetValue(memberUuid, out var user) && !team.users.Contains(user))
                    {
                        team.users.Add(user);
                    }
                }
                foreach (var user in users.Values.Where(u => u.team == team.uuid && !team.users.Contains(u)))
                {
                    team.users.Add(user);
                }
                teams.Add(team);
            }

            SalesAndSetterUsers = users.Values.Where(u => u.sales || u.setter).ToList();

            yield return null;

            pinTypes.Clear();
            pinTypes.Add(new SysalinPinType
            {
                code = string.Empty, label = "Unknown", hide = true, knock = false, type = string.Empty,
                typeCode = string.Empty, imgLink = string.Empty, color = Color.gray, highlight = Color.gray
            });
            foreach (var node in ArrayOf(init["pinTypes"]))
            {
                pinTypes.Add(SysalinPinType.Parse(node));
            }

            customFields.Clear();
            foreach (var node in ArrayOf(init["customFields"]))
            {
                var type = node["type"].Value;
                var field = new SysalinCustomField
                {
                    field = node["field"].Value,
                    custom_label = node["custom_label"].Value,
                    type = type,
                    data = node["data"],
                    mode = ToFieldType(type)
                };
                // A user picker without its own list offers every user of the company.
                if (type == "user" && (field.data == null || field.data.Count == 0))
                {
                    var data = new JSONObject();
                    foreach (var user in users.Values)
                    {
                        var entry = new JSONObject();
                        entry["uuid"] = user.uuid;
                        entry["label"] = user.label;
                        entry["img"] = user.imgLink;
                        entry["color"] = "#" + ColorUtility.ToHtmlStringRGB(user.color);
                        data[user.uuid] = entry;
                    }
                    field.data = data;
                }
                customFields.Add(field);
            }

            var permissions = init["permissions"];
            AreaManager = permissions["areaManager"].AsBool;
            CanDelete = permissions["canDelete"].AsBool;
            OnlyDropInArea = permissions["onlyDropInArea"].AsBool;

            AppConfig.Reset();
            AppConfig.CanAssign = !permissions.HasKey("canAssign") || permissions["canAssign"].AsBool;

            var config = init["config"];
            DefaultScreen = config["defaultScreen"].AsInt;
            CanvasVisitTime = config.HasKey("canvasVisitTime") ? config["canvasVisitTime"].AsFloat : 5;
            ShowPermitData = config["showPermitData"].AsBool;
            UseRadarGeocode = config["useRadarGeocode"].AsBool;
            RadarApiKey = config["radarApiKey"].Value;
            defaultAssigneeUuid = string.IsNullOrWhiteSpace(config["defaultAssigneeUuid"].Value)
                ? DefaultUser.uuid
                : config["defaultAssigneeUuid"].Value;
            AppConfig.DefaultAssigneeUuid = defaultAssigneeUuid;
            AppConfig.ShowExtendedMenu = config["showExtendedMenu"].AsBool;
            AppConfig.ForceCalenderScheduler = config["forceCalendarScheduler"].AsBool;
            AppConfig.IsThemeSystemEnabled = config["isThemeSystemEnabled"].AsBool;
            MapConfig.IsHailTraceEnabled = config["isHailTraceEnabled"].AsBool;
            if (config.HasKey("timeExclusionInSecond"))
            {
                AppConfig.TimeExclusionInSecond = config["timeExclusionInSecond"].AsInt;
            }
            if (config["features"].IsObject)
            {
                foreach (var feature in config["features"].AsObject)
                {
                    AppConfig.FeatureStates[feature.Key] = feature.Value.AsBool;
                }
            }

            var superlative = init["superlative"];
            superlativeAllowed = superlative["allowed"].AsBool;
            theme.name = superlative["theme"].Value;
            theme.latestValue = superlative["latestValue"].Value;
        }

        /// <summary>
        /// Starts what depends on the init data: the filter lists (IsInitialized after them),
        /// then the pin type images (IsReady after them). An expired account only gets
        /// IsInitialized, so the start-up can show ExpiredText and leave.
        /// </summary>
        public static IEnumerator InitSystems()
        {
            if (DefaultUser == null)
            {
                yield break;
            }
            if (IsExpired)
            {
                IsInitialized = true;
                yield break;
            }

            yield return GetFilters();
            yield return GetJobFilters();
            yield return SysalinAttachmentAPI.GetAttachmentTypes();
            IsInitialized = true;

            foreach (var pinType in pinTypes.ToArray())
            {
                yield return LoadImage(pinType);
                RegisterSprites(pinType);
            }

            IsReady = true;
            CoroutineManager.RunOnMainThread(FetchSuperlative(false));
        }

        private static void RegisterSprites(SysalinPinType pinType)
        {
            if (!string.IsNullOrWhiteSpace(pinType.imgLink) && DbImageSaver.TryGetSprite(pinType.imgLink, out var sprite))
            {
                SysalinPinType.Sprites[pinType.imgLink] = sprite;
            }
            if (pinType.pins == null)
            {
                return;
            }
            foreach (var child in pinType.pins)
            {
                RegisterSprites(child);
            }
        }

        private static IEnumerable<JSONNode> ArrayOf(JSONNode node)
        {
            return node != null && node.IsArray ? node.AsArray.Values : Enumerable.Empty<JSONNode>();
        }

        private static SysalinUser ParseUser(JSONNode node)
        {
            var user = new SysalinUser
            {
                uuid = node["uuid"].Value,
                role = node["role"].Value,
                team = node["team"].Value,
                email = node["email"].Value,
                sales = node["sales"].AsBool,
                setter = node["setter"].AsBool,
                imgLink = ToAbsoluteUrl(node["img"].Value)
            };
            user.label = string.IsNullOrWhiteSpace(node["label"].Value)
                ? $"{node["firstname"].Value} {node["lastname"].Value}".Trim()
                : node["label"].Value;
            if (!ColorUtility.TryParseHtmlString(node["color"].Value, out user.color))
            {
                user.color = Color.gray;
            }
            if (!ColorUtility.TryParseHtmlString(node["pinColor"].Value, out user.pinColor))
            {
                user.pinColor = user.color;
            }
            return user;
        }

        private static string ToAbsoluteUrl(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }
            return path.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? path : base_Url + "/" + path.TrimStart('/');
        }

        private static FieldType ToFieldType(string type)
        {
            switch ((type ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "checkbox":
                case "bool":
                    return FieldType.CheckBox;
                case "dropdown":
                case "select":
                case "user":
                    return FieldType.DropDown;
                default:
                    return FieldType.TextBox;
            }
        }
        #endregion

        #region LOOKUPS
        /// <summary>
        /// Form of a pin insert or update: every field of the marker, numbers with a dot.
        /// </summary>
        public static WWWForm GetDataForm(SysalinMarker marker)
        {
            var form = new WWWForm();
            form.AddField("uuid", marker.uuid ?? string.Empty);
            form.AddField("firstname", marker.firstname ?? string.Empty);
            form.AddField("lastname", marker.lastname ?? string.Empty);
            form.AddField("phone", marker.phone ?? string.Empty);
            form.AddField("notes", marker.notes ?? string.Empty);
            form.AddField("address1", marker.address1 ?? string.Empty);
            form.AddField("city", marker.city ?? string.Empty);
            form.AddField("county", marker.county ?? string.Empty);
            form.AddField("state", marker.state ?? string.Empty);
            form.AddField("zip", marker.zip ?? string.Empty);
            form.AddField("status", marker.code ?? string.Empty);
            form.AddField("status2", marker.status2 ?? string.Empty);
            form.AddField("interest", marker.interest ?? string.Empty);
            form.AddField("cid", marker.cid ?? string.Empty);
            form.AddField("label", marker.label ?? string.Empty);
            form.AddField("click", marker.click ?? string.Empty);
            form.AddField("latitude", marker.latitude.ToString(CultureInfo.InvariantCulture));
            form.AddField("longitude", marker.longitude.ToString(CultureInfo.InvariantCulture));
            form.AddField("userLatitude", marker.userLatitude.ToString(CultureInfo.InvariantCulture));
            form.AddField("userLongitude", marker.userLongitude.ToString(CultureInfo.InvariantCulture));
            form.AddField("createUserUuid", marker.createUserUuid ?? string.Empty);
            form.AddField("assignedUuid", marker.assignedUuid ?? string.Empty);
            form.AddField("gotAddress", marker.GotAddress ? "1" : "0");
            form.AddField("apptTime", marker.apptTime.Year > 1980 ? marker.apptTime.ToString("MM/dd/yyyy hh:mm tt", Helper.UsCulture) : string.Empty);
            // Create times travel in UTC, as the server sends them back.
            form.AddField("createTime", marker.createTime.Year > 1980 ? marker.createTime.ToUniversalTime().ToString("MM/dd/yyyy hh:mm tt", Helper.UsCulture) : string.Empty);
            foreach (var custom in marker.customData)
            {
                form.AddField(custom.Key, custom.Value ?? string.Empty);
            }
            return form;
        }

        /// <summary>
        /// Finds a user by display name (or email or uuid), ignoring case and outer spaces.
        /// </summary>
        public static bool TryGetUserByName(string name, out string uuid)
        {
            uuid = string.Empty;
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            var user = users.Values.FirstOrDefault(u => Helper.AreEqualStrings(u.label, name))
                       ?? users.Values.FirstOrDefault(u => Helper.AreEqualStrings(u.email, name) || Helper.AreEqualStrings(u.uuid, name));
            if (user == null)
            {
                return false;
            }
            uuid = user.uuid;
            return true;
        }

        /// <summary>
        /// Top-level pin type whose code, or else label, matches; null when none (or blank).
        /// </summary>
        public static SysalinPinType TryGetPinType(string codeOrLabel)
        {
            if (string.IsNullOrWhiteSpace(codeOrLabel))
            {
                return null;
            }
            return pinTypes.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p.code) && Helper.AreEqualStrings(p.code, codeOrLabel))
                   ?? pinTypes.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p.code) && Helper.AreEqualStrings(p.label, codeOrLabel));
        }

        /// <summary>
        /// As TryGetPinType, but an unmatched value gets the "Unknown" type (blank code).
        /// </summary>
        public static SysalinPinType TryGetPinTypeOrUnknown(string codeOrLabel)
        {
            return TryGetPinType(codeOrLabel) ?? UnknownPinType;
        }

        /// <summary>
        /// The top-level type owning a sub type (disposition) whose code or label matches; the
        /// sub type's code comes out in subDisposition. Unmatched: the "Unknown" type.
        /// </summary>
        public static SysalinPinType TryGetSubPinType(string code, out string subDisposition)
        {
            subDisposition = string.Empty;
            if (!string.IsNullOrWhiteSpace(code))
            {
                foreach (var pinType in pinTypes)
                {
                    var sub = pinType.GetSubDisposition(code);
                    if (sub != null)
                    {
                        subDisposition = sub.code;
                        return pinType;
                    }
                }
            }
            return UnknownPinType;
        }

        private static SysalinPinType UnknownPinType =>
            pinTypes.Count > 0 && string.IsNullOrWhiteSpace(pinTypes[0].code)
                ? pinTypes[0]
                : new SysalinPinType { code = string.Empty, label = "Unknown", hide = true, color = Color.gray, highlight = Color.gray };
        #endregion
    }
}
