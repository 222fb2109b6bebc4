/*
 * Wraps the competition web endpoints as Unity coroutines that callers must drive, for example
 * with StartCoroutine, because each one yields on SendWebRequest before it reads the reply. Every
 * method builds a URL from SysalinAPI.BaseUrl, a command path and query parameters, then sends a
 * GET request; create and update instead POST a JSON body. The list, dashboard, scoreboard and
 * invited-user calls parse the reply into public static fields that UI code reads once the
 * coroutine has finished. The other calls hand the parsed reply to a callback. Because all of this
 * state is static and shared, two overlapping calls to the same method write into the same fields,
 * and the one that finishes last decides what is stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UI;
using UI.CompetitionSection;
using UnityEngine;
using UnityEngine.Networking;

// ReSharper disable once CheckNamespace
namespace API
{
    public static class SysalinCompetitionAPI
    {
        /// <summary>
        /// Each command path already carries "?cmd=...", so every method appends its own parameters
        /// with "&amp;" and never with "?".
        /// </summary>
        private static string s_dashboardCmd = "modules/unityapis/competitionApi.jsp?cmd=competition_dashboard";
        private static string s_getListOfActiveCompetitionCmd = "modules/unityapis/competitionApi.jsp?cmd=list_active";
        private static string s_getListOfHistoryCmd = "modules/unityapis/competitionApi.jsp?cmd=list_history";
        private static string s_getListOfInvitesCmd = "modules/unityapis/competitionApi.jsp?cmd=list_invites";
        private static string s_getLstOfUpcomingCmd = "modules/unityapis/competitionApi.jsp?cmd=list_upcoming";
        private static string s_scoreboardCmd = "modules/unityapis/competitionApi.jsp?cmd=scoreboard";

        /// <summary>
        /// The invite commands do not agree on a parameter name for the competition: list_users and
        /// send_invite take comp_uuid, while accept and cancel take competition_id.
        /// </summary>
        private static string s_invitedPeopleListCmd = "modules/unityapis/competitionApi.jsp?cmd=list_users";
        private static string s_sentInviteCmd = "modules/unityapis/competitionApi.jsp?cmd=send_invite";
        private static string s_acceptInviteCmd = "modules/unityapis/competitionApi.jsp?cmd=accept_invite";
        private static string s_cancelInviteCmd = "modules/unityapis/competitionApi.jsp?cmd=cancel_invite";
        private static string s_forceAcceptAllInvites = "modules/unityapis/competitionApi.jsp?cmd=force_accept";

        /// <summary>
        /// String is the same type as string; these entries behave exactly like the ones above.
        /// </summary>
        private static String s_getCompetitionDataCmd = "modules/unityapis/competitionApi.jsp?cmd=get";
        private static String s_joinCompetitionCmd = "modules/unityapis/competitionApi.jsp?cmd=join";
        private static String s_createCompetitionCmd = "modules/unityapis/competitionApi.jsp?cmd=insert";
        private static String s_updateCompetitionCmd = "modules/unityapis/competitionApi.jsp?cmd=update";
        private static String s_deleteCompetitionCmd = "modules/unityapis/competitionApi.jsp?cmd=delete";

        /// <summary>
        /// Most cached replies start as an empty JSONObject, so code that reads them before the
        /// first fetch gets an empty node and not null. ActiveCompetitionData starts as null and is
        /// reset to null at the start of every fetch, so null there means "not loaded yet, in
        /// flight or failed".
        /// </summary>
        public static JSONNode dashboardData = new JSONObject();
        public static JSONNode ActiveCompetitionData = null;
        public static JSONNode HistoryCompetitionData = new JSONObject();
        public static JSONNode InvitesCompetitionData = new JSONObject();
        public static JSONNode UpcomingCompetitionData = new JSONObject();
        public static JSONNode ScoreboardData = new JSONObject();

        /// <summary>
        /// Filled only by GetInvitedUsersStatus: PendingInvitesData holds the reply's "list" node
        /// and TotalPendingInvitesCount its "total" value.
        /// </summary>
        public static JSONNode PendingInvitesData = new JSONObject();
        public static int TotalPendingInvitesCount = 0;

        #region Data Counts

        /// <summary>
        /// Each count is set from the "count" field of the matching list reply. All of them stay 0
        /// until that reply first arrives, and a missing key also reads as 0 through SimpleJSON's
        /// AsInt.
        /// </summary>
        public static int ActiveCompetitionCount;
        public static int HistoryCompetitionCount;
        public static int InvitesCompetitionCount;
        public static int UpcomingCompetitionCount;

        #endregion

        #region Dashboard Reqeust

        /// <summary>
        /// Replaces dashboardData only when the reply text has no "error" in it, checked without
        /// regard to case. Any other outcome keeps the previous dashboard, and the caller receives
        /// no signal either way.
        /// </summary>
        public static IEnumerator UpdateDashboard()
        {
            string url = SysalinAPI.BaseUrl + "/" + s_dashboardCmd;

            using UnityWebRequest www = UnityWebRequest.Get(url);

            // The coroutine stops here until the request completes, and the using declaration
            // disposes the request only after the method body has finished.
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                string responostr = www.downloadHandler.text;
                // The test is a substring match over the whole lowercased body, so a reply that
                // contains "Error" anywhere in its text is discarded.
                if (!www.downloadHandler.text.ToLower().Contains("error"))
                {
                    dashboardData = JSON.Parse(responostr);
                }
            }
        }

        #endregion

        #region Active Competition Request

        /// <summary>
        /// With page = 2 and the default count of 10, the URL ends in
        /// "competitionApi.jsp?cmd=list_active&amp;page=2&amp;count=10". The entries are read from
        /// the reply's "active" key.
        /// </summary>
        public static IEnumerator GetListOfActiveCompetition(int page = 1, int count = EntriesPerCall)
        {
            // Cleared before the request is sent, so a reader polling this field sees null while
            // the request runs and still sees null if it fails.
            ActiveCompetitionData = null;
            string url =
                $"{SysalinAPI.BaseUrl}/{s_getListOfActiveCompetitionCmd}&page={page}&count={count}";

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                ActiveCompetitionData = null;
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);
                // The count and the page are both taken from the same reply, so they always
                // describe the same fetch.
                ActiveCompetitionCount = n["count"].AsInt;
                ActiveCompetitionData = n["active"];
            }
        }

        #endregion

        #region History Competition Request

        /// <summary>
        /// Follows the same pattern as the active list but reads the "history" key. It does not
        /// clear the field first, so on failure the previous page and count stay in place.
        /// </summary>
        public static IEnumerator GetListOfHistoryCompetition(int page = 1, int count = EntriesPerCall)
        {
            string url =
                $"{SysalinAPI.BaseUrl}/{s_getListOfHistoryCmd}&page={page}&count={count}";

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);
                HistoryCompetitionCount = n["count"].AsInt;
                HistoryCompetitionData = n["history"];
            }
        }

        #endregion

        #region Invites Competition Request

        /// <summary>
        /// Reads the "invites" key. As with history, a failed request leaves the cached page and
        /// InvitesCompetitionCount unchanged.
        /// </summary>
        public static IEnumerator GetListOfInvitesCompetition(int page = 1, int count = EntriesPerCall)
        {
            string url =
                $"{SysalinAPI.BaseUrl}/{s_getListOfInvitesCmd}&page={page}&count={count}";

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);
                InvitesCompetitionCount = n["count"].AsInt;
                InvitesCompetitionData = n["invites"];
            }
        }

        #endregion

        #region Upcoming Competition

        /// <summary>
        /// Reads the "upcoming" key, with the same page and count parameters and the same caching
        /// behaviour as the other list calls.
        /// </summary>
        public static IEnumerator GetListOfUpcomingCompetition(int page = 1, int count = EntriesPerCall)
        {
            string url =
                $"{SysalinAPI.BaseUrl}/{s_getLstOfUpcomingCmd}&page={page}&count={count}";

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);
                UpcomingCompetitionCount = n["count"].AsInt;
                UpcomingCompetitionData = n["upcoming"];
            }
        }

        #endregion

        #region SCOREBOARD

        /// <summary>
        /// OnSuccess fires for any transport-level success, including server replies describing an
        /// error; a transport failure is logged and passed to OnSuccess as null.
        /// </summary>
        public static IEnumerator GetScoreboard(string boardId, Action<JSONNode> OnSuccess)
        {
            // The scoreboard is looked up by the competition_id parameter, and boardId is appended
            // exactly as it is given.
            string url = SysalinAPI.BaseUrl + "/" + s_scoreboardCmd +
                         "&competition_id=" + boardId;

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                // A transport failure still calls the callback, with null, so callers must
                // null-check before they index into the node.
                OnSuccess?.Invoke(null);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                // Stored in ScoreboardData as well as passed to the callback, so other code can
                // read the last scoreboard without holding on to the callback.
                ScoreboardData = JSON.Parse(responostr);
                OnSuccess?.Invoke(ScoreboardData);
            }
        }

        #endregion

        #region INVITED USERS LIST

        /// <summary>
        /// Asks for type=all, so the result holds users of every invite status, not only pending
        /// ones. Unlike the list calls, the total comes from the "total" key and the entries from
        /// "list".
        /// </summary>
        public static IEnumerator GetInvitedUsersStatus(string boardId, int page = 1, int count = EntriesPerCall)
        {
            string url =
                $"{SysalinAPI.BaseUrl}/{s_invitedPeopleListCmd}&comp_uuid={boardId}&page={page}&count={count}&type=all";

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);
                TotalPendingInvitesCount = n["total"].AsInt;
                PendingInvitesData = n["list"];
            }
        }

        #endregion

        #region FORCE ACCEPT

        /// <summary>
        /// The competition is passed as "uuid". The reply is parsed and then thrown away, so
        /// OnSuccess only means the HTTP exchange worked and says nothing about what the server
        /// did. A failure is only logged.
        /// </summary>
        public static IEnumerator ForceAcceptInvitesForCompetition(string competitionUUID, Action OnSuccess = null)
        {
            string url = SysalinAPI.BaseUrl + "/" + s_forceAcceptAllInvites + "&uuid=" + competitionUUID;

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                _ = JSON.Parse(responostr);
                OnSuccess?.Invoke();
            }
        }
        
        #endregion

        #region SENT INVITE

        /// <summary>
        /// OnSuccess runs only when the transport succeeds and the body has no "error" in it,
        /// compared without regard to case. Otherwise the caller gets no callback at all, so UI
        /// code waiting on it must not block.
        /// </summary>
        public static IEnumerator SentInvite(string competitionUUID, string userUuid, Action<JSONNode> OnSuccess)
        {
            string url = SysalinAPI.BaseUrl + "/" + s_sentInviteCmd +
                         "&comp_uuid=" + competitionUUID + "&user_uuid=" + userUuid;

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                if (!www.downloadHandler.text.ToLower().Contains("error"))
                {
                    var n = JSON.Parse(responostr);
                    OnSuccess?.Invoke(n);
                }
            }
        }

        #endregion

        #region ACCEPT INVITE

        /// <summary>
        /// OnCompletion receives whatever the server sends back, including replies that describe an
        /// error, and it is not called at all when the transport fails.
        /// </summary>
        public static IEnumerator AcceptInvite(string boardId, Action<JSONNode> OnCompletion = null)
        {
            string url = SysalinAPI.BaseUrl + "/" + s_acceptInviteCmd +
                         "&competition_id=" + boardId;

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);
                OnCompletion?.Invoke(n);
            }
        }

        #endregion

        #region CANCEL INVITE

        /// <summary>
        /// Mirrors AcceptInvite, using the cancel_invite command and the same competition_id
        /// parameter.
        /// </summary>
        public static IEnumerator CancelInvite(string boardId, Action<JSONNode> OnCompletion = null)
        {
            string url = SysalinAPI.BaseUrl + "/" + s_cancelInviteCmd +
                         "&competition_id=" + boardId;

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);
                OnCompletion?.Invoke(n);
            }
        }

        #endregion

        #region GET COMPETITION DATA

        /// <summary>
        /// Transport failures are reported through OnFailure. A reply without a
        /// "uuid" key is passed to OnSuccess as null, so callers must treat null as "not found or
        /// rejected".
        /// </summary>
        public static IEnumerator GetCompetitionData(string competitionID, Action<CompetitionData> OnSuccess,
            Action<string> OnFailure = null)
        {
            // This endpoint identifies the competition by "uuid" and not by competition_id.
            string url = SysalinAPI.BaseUrl + "/" + s_getCompetitionDataCmd +
                         "&uuid=" + competitionID;

            using UnityWebRequest www = UnityWebRequest.Get(url);


            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                OnFailure?.Invoke((www.error));
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);

                // The presence of a "uuid" key is what separates a real competition record from
                // any other reply. Only a record is turned into CompetitionData through
                // CompetitionData.Parse.
                if (n.HasKey("uuid"))
                {
                    OnSuccess?.Invoke(CompetitionData.Parse(n));
                }
                else
                {
                    OnSuccess?.Invoke(null);
                }
            }
        }

        #endregion

        #region JOIN COMPETITION

        /// <summary>
        /// Passes the parsed reply to OnSuccess whatever its content. A transport failure is only
        /// logged and the callback never runs.
        /// </summary>
        public static IEnumerator JoinCompetition(string competitionID, Action<JSONNode> OnSuccess)
        {
            string url = SysalinAPI.BaseUrl + "/" + s_joinCompetitionCmd +
                         "&competition_id=" + competitionID;

            using UnityWebRequest www = UnityWebRequest.Get(url);


            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log((www.error));
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);


                OnSuccess?.Invoke(n);
            }
        }

        #endregion

        #region CREATE/UPDATE COMPETITION

        public static IEnumerator CreateCompetition(CompetitionData competitionData, Action<JSONNode> OnSuccess = null,
            Action OnFailure = null)
        {
            // Create sends no identifier in the URL; the server takes everything from the JSON
            // body built by GetCreateJson.
            var createBoardCmd =
                SysalinAPI.BaseUrl + "/" + s_createCompetitionCmd;

            Debug.Log((competitionData.GetCreateJson()));

            // The JSON text is sent as UTF-8 bytes through UploadHandlerRaw, and the Content-Type
            // header set below tells the server to read it as JSON.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(competitionData.GetCreateJson());

            UnityWebRequest request =
                new UnityWebRequest(createBoardCmd, UnityWebRequest.kHttpVerbPOST);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            // A UnityWebRequest made with this constructor has no download handler. Without this
            // buffer the success branch below would find downloadHandler null and OnSuccess would
            // never run.
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            // Only these POST requests set a timeout, k_NetworkTimeout seconds; the GET requests
            // in this class use Unity's default.
            request.timeout = k_NetworkTimeout;

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(request.error);
                // OnFailure reports transport failures only. A reply from the server that
                // describes an error still goes to OnSuccess.
                OnFailure?.Invoke();
            }
            else if (request.downloadHandler != null)
            {
                var n = JSON.Parse(request.downloadHandler.text);


                OnSuccess?.Invoke(n);
            }
        }

        /// <summary>
        /// Works like CreateCompetition, except that the competition's uuid goes in the query
        /// string to pick the record and the body comes from GetUpdateJson.
        /// </summary>
        public static IEnumerator UpdateCompetition(CompetitionData competitionData, Action<JSONNode> OnSuccess = null,
            Action OnFailure = null)
        {
            var createBoardCmd =
                SysalinAPI.BaseUrl + "/" + s_updateCompetitionCmd + "&uuid=" + competitionData.uuid;

            byte[] bodyRaw = Encoding.UTF8.GetBytes(competitionData.GetUpdateJson());
            Debug.Log((competitionData.GetUpdateJson()));
            UnityWebRequest request =
                new UnityWebRequest(createBoardCmd, UnityWebRequest.kHttpVerbPOST);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.timeout = k_NetworkTimeout;

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(request.error);
                OnFailure?.Invoke();
            }
            else if (request.downloadHandler != null)
            {
                var n = JSON.Parse(request.downloadHandler.text);


                OnSuccess?.Invoke(n);
            }
        }

        #endregion

        #region DELETE COMPETITION

        /// <summary>
        /// Deletion is sent as a GET with competition_id. OnDeletionSuccess receives the parsed
        /// reply even when it reports an error, and a transport failure only logs.
        /// </summary>
        public static IEnumerator DeleteCompetition(string competitionID, Action<JSONNode> OnDeletionSuccess)
        {
            string url = SysalinAPI.BaseUrl + "/" + s_deleteCompetitionCmd +
                         "&competition_id=" + competitionID;

            using UnityWebRequest www = UnityWebRequest.Get(url);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log((www.error));
            }
            else if (www.downloadHandler != null)
            {
                var responostr = www.downloadHandler.text;
                var n = JSON.Parse(responostr);
                OnDeletionSuccess?.Invoke(n);
            }
        }

        #endregion
        
        /// <summary>
        /// Declared const because it serves as a default parameter value, which C# requires to be a
        /// compile-time constant. It is the default page size for every paged request.
        /// </summary>
        public const int EntriesPerCall = 10;
        /// <summary>
        /// Measured in seconds, since that is what UnityWebRequest.timeout expects.
        /// </summary>
        private const int k_NetworkTimeout = 10;
    }
}
