/*
 * Drives the competition dashboard as a singleton MonoBehaviour. On enable it fetches the active,
 * history, invite and upcoming lists from the competition API in sequence, and hands each list to
 * its container only when its count changed or the reload is forced. Invites are also polled every
 * 5 seconds to keep the notification badge current. Each forced reload restarts a 300-second timer
 * that runs another forced reload, so the timers chain. An id set through SetIdToLoad is resolved
 * after a load: a matching invite opens the invite drawer, and any other id fetches and shows that
 * competition's scoreboard.
 */
using Orientation;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.CompetitionSection
{
    public class CompetitionSection : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, and tabs reach the section through it; the last instance to run Awake
        /// overwrites it.
        /// </summary>
        public static CompetitionSection Instance;
        /// <summary>
        /// Seconds waited before each invite poll in CheckInvitesRepeatedly.
        /// </summary>
        private const int k_refreshTimeDelay = 5;
        /// <summary>
        /// Seconds DoForceReloadRepeatedly waits before running a forced dashboard reload.
        /// </summary>
        private const int k_forceDashboardRefreshTime = 300;

        public const int TotalSampleSize = 10000;
        public Sprite typeImgChallenge;
        public Sprite typeImgTournament;

        public ResultAnimationUnit[] animationUnits = new ResultAnimationUnit[3];

        [Header("Widgets")]
        public GameObject loadingBlockLayer;

        public ScoreboardContainer scoreboardContainer;

        [Space(10)]
        [SerializeField]
        private GameObject p_NotificationBedge;
        [SerializeField]
        private TMP_Text p_NotificationCounterText;

        [Space(10)]
        public ActiveCompeitionContainer activeCompetitionContainer;
        public HistoryContainer historyContainer;
        public UpcomingTournamentContainer upcomingContainer;
        public InvitesContainer invitationContainer;

        [Header("Popup")]
        public CreateCompetitionPanel createCompetitionPanel;   
        public TournamentDetailsPanel detailPanel;

        public UIDrawer scoreboardPanelPortrait;
        public UIDrawer invitePanelPortrait;

        /// <summary>
        /// Uuid of a competition to open after the next dashboard load; UpdateDashboard clears it
        /// when it finishes.
        /// </summary>
        private string _idToLoad;
        /// <summary>
        /// Set when UpdateDashboard completes. SetIdToLoad reads it to choose between reloading now
        /// and leaving the id for a pending load.
        /// </summary>
        private bool _isDataLoaded;
        /// <summary>
        /// Handle of the pending timed reload, kept so RestartForceReload can stop it and at most
        /// one timer waits at a time.
        /// </summary>
        private Coroutine _forceReloadCoroutine;
        public static string CurrentUserUUID { get { return API.SysalinAPI.DefaultUser.uuid; } }

        /// <summary>
        /// Last count pushed to each container; -1 differs from every real count, so the first
        /// comparison always reloads.
        /// </summary>
        private int _previousActiveDataCount = -1;
        private int _previousHistoryDataCount = -1;
        private int _previousInvitesDataCount = -1;
        private int _previousUpcomingDataCount = -1;

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            // Shows the scoreboard placeholder until a competition is picked.
            scoreboardContainer.emptyContainer.SetActive(true);

            // Forced, so every container is refilled even if the counts match those from a
            // previous enable.
            ReloadDashboard(true);

            StartCoroutine(CheckInvitesRepeatedly());

            RestartForceReload();

            OrientationManager.OnOrientationChange += OnOrientationChange;
        }

        private void OnDisable()
        {
            // With this false, SetIdToLoad only stores the id, and the forced load in the next
            // OnEnable picks it up.
            _isDataLoaded = false;
            
            StopCoroutine(CheckInvitesRepeatedly());
            if (_forceReloadCoroutine != null)
            {
                StopCoroutine(_forceReloadCoroutine);
                _forceReloadCoroutine = null;
            }

            // The drawers are only used in portrait, so only that layout closes them.
            if (!OrientationManager.IsLandscape)
            {
                if (scoreboardPanelPortrait.IsOpen())
                {
                    scoreboardPanelPortrait.CloseDrawer();
                }
                if (invitePanelPortrait.IsOpen())
                {
                    invitePanelPortrait.CloseDrawer();
                }
            }

            OrientationManager.OnOrientationChange -= OnOrientationChange;
        }

        /// <summary>
        /// A layout flip closes the scoreboard, its drawer and both popups and brings back the
        /// placeholder.
        /// </summary>
        private void OnOrientationChange(OrientationType type)
        {
            scoreboardContainer.Close();
            scoreboardPanelPortrait.CloseDrawer();

            scoreboardContainer.emptyContainer.SetActive(true);
            createCompetitionPanel.Close();
            detailPanel.Close();
        }

        /// <summary>
        /// Fire-and-forget. The callback runs only when forceReload is true, after the containers
        /// are refilled and before any pending id is handled.
        /// </summary>
        public void ReloadDashboard(bool forceReload = false, System.Action onForceUpdateCompete = null)
        {
            StartCoroutine(UpdateDashboard(forceReload, onForceUpdateCompete));
        }

        private void RestartForceReload()
        {
            if (_forceReloadCoroutine != null)
            {
                StopCoroutine(_forceReloadCoroutine);
            }
            _forceReloadCoroutine = StartCoroutine(DoForceReloadRepeatedly());
        }

        /// <summary>
        /// Each API call is yielded, so the four lists arrive one after another before any
        /// container is touched.
        /// </summary>
        IEnumerator UpdateDashboard(bool forceReload = false, System.Action onForceUpdateCompete = null)
        {
            if (forceReload)
            {
                // Pushes the next timed reload back a full 300 seconds from now.
                RestartForceReload();
            }
            yield return API.SysalinCompetitionAPI.GetListOfActiveCompetition();
            yield return API.SysalinCompetitionAPI.GetListOfHistoryCompetition();
            yield return API.SysalinCompetitionAPI.GetListOfInvitesCompetition();
            yield return API.SysalinCompetitionAPI.GetListOfUpcomingCompetition();

            loadingBlockLayer.SetActive(false);

            // Unforced reloads compare counts only. With 3 active before and 3 now, the container
            // is left alone even if the items differ; with 4 now, it is reloaded and 4 is stored.
            if (_previousActiveDataCount != API.SysalinCompetitionAPI.ActiveCompetitionCount || forceReload)
            {
                activeCompetitionContainer.LoadData(API.SysalinCompetitionAPI.ActiveCompetitionData);
                _previousActiveDataCount = API.SysalinCompetitionAPI.ActiveCompetitionCount;
            }

            if(_previousHistoryDataCount != API.SysalinCompetitionAPI.HistoryCompetitionCount || forceReload)
            {
                historyContainer.LoadData(API.SysalinCompetitionAPI.HistoryCompetitionData);
                _previousHistoryDataCount = API.SysalinCompetitionAPI.HistoryCompetitionCount;
            }

            if(_previousInvitesDataCount != API.SysalinCompetitionAPI.InvitesCompetitionCount || forceReload)
            {
                invitationContainer.LoadData(API.SysalinCompetitionAPI.InvitesCompetitionData);
                _previousInvitesDataCount = API.SysalinCompetitionAPI.InvitesCompetitionCount;

                // The badge shows only for a positive count; the counter text is written even
                // while the badge is hidden.
                p_NotificationBedge.SetActive(API.SysalinCompetitionAPI.InvitesCompetitionCount > 0);
                p_NotificationCounterText.text = API.SysalinCompetitionAPI.InvitesCompetitionCount.ToString();
            }
            
            if(_previousUpcomingDataCount != API.SysalinCompetitionAPI.UpcomingCompetitionCount || forceReload)
            {
                upcomingContainer.LoadData(API.SysalinCompetitionAPI.UpcomingCompetitionData);
                _previousUpcomingDataCount = API.SysalinCompetitionAPI.UpcomingCompetitionCount;
            }

            if (forceReload && onForceUpdateCompete != null)
            {
                onForceUpdateCompete();
            }

            if (!string.IsNullOrWhiteSpace(_idToLoad))
            {
                loadingBlockLayer.SetActive(true);
                // Invites are fetched again so the lookup below sees the current list.
                yield return invitationContainer.GetAllInvites();
                if (invitationContainer.GetCompetitionData(_idToLoad) != null)
                {
                    if (!OrientationManager.IsLandscape)
                    {
                        invitePanelPortrait.OpenDrawer();
                    }
                    loadingBlockLayer.SetActive(false);
                }
                else
                {
                    // Not an invite, so the id is treated as a competition;
                    // ShowCompetitionScorebard hides the loading layer itself on every outcome.
                    ShowCompetitionScorebard(_idToLoad);
                }
            }
            // Cleared so later reloads don't reopen the same competition.
            _idToLoad = string.Empty;
            _isDataLoaded = true;
        }

        /// <summary>
        /// Keeps the loading layer up until the data arrives. On a missing competition or a network
        /// error the layer is hidden after the error is shown.
        /// </summary>
        public void ShowCompetitionScorebard(string competitionUuid)
        {
            loadingBlockLayer.SetActive(true);
            GetCompetitionData(competitionUuid, (competitionData =>
            {
                if (competitionData == null)
                {
                    Notification.Instance.ShowError("Competition not found.");
                    loadingBlockLayer.SetActive(false);
                    return;
                }
                if (!OrientationManager.IsLandscape)
                {
                    scoreboardPanelPortrait.OpenDrawer();
                    // Forces a layout pass so the opened drawer is laid out before the scoreboard
                    // is filled.
                    Canvas.ForceUpdateCanvases();
                }
                scoreboardContainer.ShowScoreboardOf(competitionData);
                loadingBlockLayer.SetActive(false);
            }), error =>
            {
                Notification.Instance.ShowError("Network error. Please try again.");
                loadingBlockLayer.SetActive(false);
            });
        }

        /// <summary>
        /// If a load already finished, a forced reload handles the id now; otherwise the running or
        /// next load picks it up.
        /// </summary>
        public void SetIdToLoad(string uuid)
        {
            _idToLoad = uuid;

            if (_isDataLoaded)
            {
                ReloadDashboard(true);
            }
        }

        #region  API
        /// <summary>
        /// Either callback may be null. The request runs as a coroutine on this component, so it
        /// depends on this object staying active.
        /// </summary>
        public void GetCompetitionData(string competitionUuid, System.Action<CompetitionData> OnDataReceived, System.Action<string> OnFailure)
        {
            Action<CompetitionData> dataReceiveAction = OnDataReceived;
            Action<string> onFailureAction = OnFailure;

            StartCoroutine(API.SysalinCompetitionAPI.GetCompetitionData(competitionUuid,
                    (competitionData) =>
                    {
                        dataReceiveAction?.Invoke(competitionData);
                    },
                    (networkErrorString) =>
                    {
                        onFailureAction?.Invoke(networkErrorString);
                    }));
        }

        /// <summary>
        /// Waits before each check, so the first poll comes 5 seconds after enable and each wait
        /// starts after the previous check ends.
        /// </summary>
        IEnumerator CheckInvitesRepeatedly()
        {
            while (true)
            {
                yield return new WaitForSeconds(k_refreshTimeDelay);
                yield return CheckInvitesCoroutine();
            }
        }

        /// <summary>
        /// Runs once. The handle is cleared first so that RestartForceReload, called by the forced
        /// UpdateDashboard, does not stop this running coroutine; it starts the next timer instead,
        /// repeating every 300 seconds.
        /// </summary>
        IEnumerator DoForceReloadRepeatedly()
        {
            yield return new WaitForSeconds(k_forceDashboardRefreshTime);
            _forceReloadCoroutine = null;
            yield return UpdateDashboard(true); ;
        }

        /// <summary>
        /// Writes the shared invite count, so UpdateDashboard won't redraw invites again for the
        /// same count.
        /// </summary>
        IEnumerator CheckInvitesCoroutine()
        {
            yield return API.SysalinCompetitionAPI.GetListOfInvitesCompetition();

            int newCount = API.SysalinCompetitionAPI.InvitesCompetitionCount;

            if (_previousInvitesDataCount != newCount)
            {
                invitationContainer.LoadData(API.SysalinCompetitionAPI.InvitesCompetitionData);
                _previousInvitesDataCount = newCount;
                p_NotificationBedge.SetActive(newCount > 0);
                p_NotificationCounterText.text = newCount.ToString();
            }
        }

        /// <summary>
        /// These wrappers only start the API coroutine on this component and pass the callers'
        /// callbacks through.
        /// </summary>
        public void Joinompetition(string competitionID, System.Action<JSONNode> OnjoinSuccess)
        {
            StartCoroutine(API.SysalinCompetitionAPI.JoinCompetition(competitionID, OnjoinSuccess));
        }

        public void CreateCompetition(CompetitionData competition, System.Action<JSONNode> OnSuccess = null, System.Action OnFailure = null)
        {
            StartCoroutine(API.SysalinCompetitionAPI.CreateCompetition(competition, OnSuccess, OnFailure));
        }
        public void UpdateCompetition(CompetitionData competition, System.Action<JSONNode> OnSuccess = null, System.Action OnFailure = null)
        {
            StartCoroutine(API.SysalinCompetitionAPI.UpdateCompetition(competition, OnSuccess, OnFailure));
        }

        public void DeleteCompetition(string competitionID, System.Action<JSONNode> OnDeletionSuccess)
        {
            StartCoroutine(API.SysalinCompetitionAPI.DeleteCompetition(competitionID, OnDeletionSuccess));
        }

        public void ForceAllInvites(string competitionID, System.Action OnSuccess = null)
        {
            StartCoroutine(API.SysalinCompetitionAPI.ForceAcceptInvitesForCompetition(competitionID, OnSuccess));
        }

        public void ForceReloadButton()
        {
            // Shown before the load; UpdateDashboard hides it after the four fetches.
            loadingBlockLayer.SetActive(true);
            StartCoroutine(UpdateDashboard(true));
        }
        #endregion
    }
}
