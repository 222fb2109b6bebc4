/*
 * Shows the detail view of one competition: a header, a statistics block, a ranked participant
 * list and a list of pending invites, each filled from the competition's data. ShowScoreboardOf
 * stores the focused competition and calls ReloadUI, which raises the section's blocking layer,
 * selects the first tab and calls LoadData. LoadData fetches the scoreboard and stores it on the
 * data object. Its callback then fills the header, statistics and participants and starts the
 * invite coroutine. Disabling the object drops both the focus and the close callback, so a caller
 * must pass the competition again afterwards.
 */
using Newtonsoft.Json;
using SimpleJSON;
using SuperScrollView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Effect;
using UnityEngine;
using UnityEngine.UI;

namespace UI.CompetitionSection
{
    public class ScoreboardContainer : MonoBehaviour
    {
        [SerializeField] private TournamentDetailsPanel tournamentDetailsPanel;
        public Color evenColor;
        public Color oddColor;

        [Header("Info Panel")]
        [SerializeField] private GameObject _remainingTimeContainer;

        [Header("UI")]
        [SerializeField] private GameObject headerContainer;
        [SerializeField] private TMPro.TMP_Text tournamentNameText;
        [SerializeField] private TMPro.TMP_Text tournamentTypeText;
        [SerializeField] private TMPro.TMP_Text tournamentCreatorText;
        [SerializeField] private TMPro.TMP_Text remainingTimeText;
        [Space(10)]
        [SerializeField] private GameObject editButton;
        [SerializeField] private GameObject deleteButton;
        [Space(10)]
        [SerializeField] private GameObject loadingSymbol;
        public GameObject emptyContainer;
        [SerializeField] private GameObject currentStatisticsBlock;
        [SerializeField] private GameObject historyBlock;

        [Header("Sections")]
        [SerializeField] private UISectionController _tabSectionController;
        [Space(10)]
        [SerializeField] private LoopListView2 _participantScrollView;
        [SerializeField] private LoopListView2 _invitesScrollView;
        [SerializeField] private GameObject _invitesEmptyCover;
        [SerializeField] private TMPro.TMP_Text _invitesEmptyCoverText;

        [Header("Statistics Block")]
        [SerializeField] private TMPro.TMP_Text participantsCountText;
        [SerializeField] private TMPro.TMP_Text datesText;
        [SerializeField] private TMPro.TMP_Text typeText;
        [SerializeField] private Image typeImg;
        [SerializeField] private TMPro.TMP_Text winnerPointsText;
        [SerializeField] private TMPro.TMP_Text secondPointsText;
        [SerializeField] private TMPro.TMP_Text thirdPointsText;
        [SerializeField] private TMPro.TMP_Text averagePointsText;

        /// <summary>
        /// Participants in display order; rebuilt by GenerateParticipantDisplays and read by index
        /// when rows are drawn.
        /// </summary>
        private ParticipantData[] _sortedUsers = new ParticipantData[0];
        /// <summary>
        /// Pending invites for the focused competition. The invite coroutine fills this list, and
        /// it is also handed to the details and edit panels.
        /// </summary>
        private List<InviteStatusData> _listOfInviteData = new List<InviteStatusData>();

        private CompetitionData _focusedCompetitionData;
        /// <summary>
        /// Set only by the two-argument ShowScoreboardOf and invoked by Close; cleared on disable.
        /// </summary>
        private Action OnScoreboardClose;
        /// <summary>
        /// Held so UpdateInviteBoard can stop a running fetch before starting another that clears
        /// the same list.
        /// </summary>
        private Coroutine _invitesCoroutine;

        private IUIEffect baseEffect = new UIEffectScaleY();

        private void Awake()
        {
            Initialize();
        }

        private void OnEnable()
        {
            baseEffect.OnStart();

            // Because OnDisable clears the focus, this reload happens only for a competition set
            // after the last disable.
            if (_focusedCompetitionData != null)
            {
                ShowScoreboardOf(_focusedCompetitionData);
            }
        }
        private void OnDisable()
        {
            _focusedCompetitionData = null;
            OnScoreboardClose = null;
        }

        public void Initialize()
        {
            baseEffect.Initalize(transform);

            // Both lists start with a placeholder count of 10000. The row callbacks return null
            // for indexes past their data until the real counts are set.
            _participantScrollView.InitListView(10000, OnGetParticipantByIndex);
            _invitesScrollView.InitListView(10000, OnGetInvitesByIndex);
        }

        private LoopListViewItem2 OnGetParticipantByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _sortedUsers.Length) return null;

            LoopListViewItem2 item = listItem.NewListViewItem("ParticipantStatusTab");
            UserScoreTab userScoreTab = item.GetComponent<UserScoreTab>();
            userScoreTab.SetData(_sortedUsers[index]);
            // Rows alternate colors by index: indexes 0 and 2 get evenColor, and indexes 1 and 3
            // get oddColor.
            userScoreTab.SetTabColor(index % 2 == 0 ? evenColor : oddColor);

            return item;
        }

        private LoopListViewItem2 OnGetInvitesByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _listOfInviteData.Count) return null;

            LoopListViewItem2 item = listItem.NewListViewItem("InviteStatusTab");
            InviteStatusTab userScoreTab = item.GetComponent<InviteStatusTab>();
            userScoreTab.SetData(_listOfInviteData[index]);
            userScoreTab.SetTabColor(index % 2 == 0 ? evenColor : oddColor);
            // Positions shown to the user are 1-based.
            userScoreTab.SetPositionIndex(index + 1);
            return item;
        }

        /// <summary>
        /// For a one-argument call, C# picks this overload over the one with the optional
        /// parameter, so any close callback set earlier is kept.
        /// </summary>
        public void ShowScoreboardOf(CompetitionData competitionData)
        {
            _focusedCompetitionData = competitionData;
            ReloadUI();
        }

        public void ShowScoreboardOf(CompetitionData competitionData, Action OnBoardClose = null)
        {
            _focusedCompetitionData = competitionData;
            OnScoreboardClose = OnBoardClose;
            ReloadUI();
        }

        public void ReloadUI()
        {
            // The blocking layer is turned off only inside the scoreboard callback.
            CompetitionSection.Instance.loadingBlockLayer.SetActive(true);

            emptyContainer.SetActive(false);

            // Selecting section 0 returns the view to the first tab each time a competition is
            // loaded.
            _tabSectionController.SelectSectionAt(0);
            LoadData(_focusedCompetitionData);
        }

        private void SetHeader(CompetitionData competitionData)
        {
            tournamentNameText.text = competitionData.name;
            tournamentCreatorText.text = !string.IsNullOrWhiteSpace(competitionData.created_by) ? "Creator Name: " + competitionData.created_by : "";

            tournamentTypeText.text = "Based on: " + competitionData.stats_parameter + " | " + "Scope: " + (competitionData.IsPrivate() ? "Private" : "Public");

            // Edit and delete are offered only to the creator, and only while the competition is
            // active or has not started; otherwise both stay hidden.
            if (competitionData.IsActive() || !competitionData.IsStarted())
            {
                editButton.SetActive(competitionData.created_by_uuid == CompetitionSection.CurrentUserUUID);
                deleteButton.SetActive(competitionData.created_by_uuid == CompetitionSection.CurrentUserUUID);
            }
            else
            {
                editButton.SetActive(false);
                deleteButton.SetActive(false);
            }

            if (!competitionData.IsStarted())
            {
                // start_time is compared with the current UTC time, so it has to hold a UTC value
                // for the countdown to be right.
                TimeSpan remainingTime = competitionData.start_time - DateTime.Now.ToUniversalTime();

                string text = "Starts in ";
                // Whole days, then the hours left over: 1.6 days shows as "1 days 14 hours".
                if (remainingTime.Days > 0) text += string.Format("{0} days ", remainingTime.Days);
                if (remainingTime.Hours > 0) text += string.Format("{0} hours ", remainingTime.Hours);
                // Minutes are added only when at most an hour is left: 45 minutes gives "Starts in
                // 45 minutes", while 3 hours 20 minutes gives "Starts in 3 hours ".
                if (remainingTime.TotalHours <= 1) text += string.Format("{0} minutes", remainingTime.Minutes);

                remainingTimeText.text = text;
            }
            else if (competitionData.IsCompleted())
            {
                remainingTimeText.text = "Status: Completed";
            }
            else
            {
                remainingTimeText.text = "Status: Active";
            }
        }
        private void SetInfoContainer(CompetitionData competitionData)
        {
            TimeSpan remainingTime = competitionData.GetRemainingTime();
            // Beyond 365 days the span is split into 365-day years: 800 days shows as 2y 70d.
            // Exactly 365 days falls to the next branch and shows as 365d.
            if (remainingTime.Days > 365)
            {
                int year = remainingTime.Days / 365;
                int days = remainingTime.Days - (365 * year);
                datesText.text = year.ToString() + "y " + days.ToString() + "d";
            }
            else
            {
                // Under a day, only hours and minutes show, as in 5h:30m; otherwise only the day
                // count shows.
                datesText.text = remainingTime.Days > 0 ? remainingTime.Days.ToString() + "d " : remainingTime.Hours.ToString() + "h:" + remainingTime.Minutes.ToString() + "m";
            }
            participantsCountText.text = competitionData.participants.Count.ToString();
            typeText.text = competitionData.competition_type.ToString();

            // The remaining-time box is hidden once the competition is completed.
            _remainingTimeContainer.SetActive(!competitionData.IsCompleted());

            if (competitionData.GetCompetitionType() == CompetitionType.tournament)
            {
                typeImg.sprite = CompetitionSection.Instance.typeImgTournament;
            }
            else
            {
                typeImg.sprite = CompetitionSection.Instance.typeImgChallenge;
            }
        }
        private void GenerateParticipantDisplays(CompetitionData competitionData)
        {
            // Participants sort by rank ascending, and ties on rank are ordered by user label.
            var sorted = competitionData.participants
                        .Select(p => p.Value)
                        .OrderBy(p => p.rank)
                        .ThenBy(p => p.user.label);

            _sortedUsers = sorted.ToArray();

            _participantScrollView.SetListItemCount(_sortedUsers.Length);
            _participantScrollView.ResetListView();
            _participantScrollView.RefreshAllShownItem();
        }

        public void UpdateInviteBoard()
        {
            // A fetch that is already running is stopped first, since both would clear and fill
            // the same invite list.
            if (_invitesCoroutine != null) StopCoroutine(_invitesCoroutine);
            _invitesCoroutine = StartCoroutine(GetInvitesCorroutine());
        }

        private IEnumerator GetInvitesCorroutine()
        {
            _invitesEmptyCover.SetActive(false);
            loadingSymbol.SetActive(true);
            _listOfInviteData.Clear();

            int currentPage = 1;
            // Each request asks for ten entries per page, and the loop condition below divides by
            // the same value.
            int entryPerCall = 10;

            do
            {
                yield return API.SysalinCompetitionAPI.GetInvitedUsersStatus(_focusedCompetitionData.uuid, currentPage, entryPerCall);

                // With no pending invites the empty cover is shown, and the loop still goes on to
                // read the page.
                if (API.SysalinCompetitionAPI.TotalPendingInvitesCount == 0)
                {
                    _invitesEmptyCover.SetActive(true);
                    _invitesEmptyCoverText.text = "No pending invite found.";
                    yield return null;
                }

                foreach (var json in API.SysalinCompetitionAPI.PendingInvitesData.AsArray)
                {
                    string userUuid = json.Value["userUuid"].Value;

                    // Invitees who already appear as participants are left out of the pending
                    // list.
                    if (_focusedCompetitionData.participants.ContainsKey(userUuid)) continue;

                    InviteStatusData data = new InviteStatusData(userUuid, json.Value["name"].Value, json.Value["userStatus"].AsInt);
                    _listOfInviteData.Add(data);
                }

                currentPage++;
            }
            while (Mathf.CeilToInt(API.SysalinCompetitionAPI.TotalPendingInvitesCount / entryPerCall) >= (currentPage - 1));

            loadingSymbol.SetActive(false);

            // The view is sized and rebuilt only after all pages are read, so the invite list
            // appears all at once.
            _invitesScrollView.SetListItemCount(_listOfInviteData.Count);
            _invitesScrollView.ResetListView();
            _invitesScrollView.RefreshAllShownItem();
        }

        public void Close()
        {
            // Does nothing when no close callback was given.
            OnScoreboardClose?.Invoke();
        }

        public void ViewDetails()
        {
            tournamentDetailsPanel.Open(_focusedCompetitionData, _listOfInviteData);
        }

        public void EditCompetition()
        {
            CompetitionSection.Instance.createCompetitionPanel.Edit(_focusedCompetitionData, _listOfInviteData);
        }

        public void DeleteCompetition()
        {
            // Nothing is sent until the user confirms. The success callback then shows a
            // notification, reloads the dashboard and shows the empty container in place of the
            // board.
            Confirmation.Instance.CanConfirm("Do you want to delete this competition? \n All progress will be lost.", () =>
              {
                  CompetitionSection.Instance.DeleteCompetition(_focusedCompetitionData.uuid, node =>
                  {
                      Notification.Instance.ShowMessage("Competition deleted successfully.");

                      CompetitionSection.Instance.ReloadDashboard(false);

                      emptyContainer.SetActive(true);

                      // The portrait scoreboard drawer is closed only in portrait orientation; in
                      // landscape the panel stays, showing the empty container.
                      if (!Orientation.OrientationManager.IsLandscape)
                          CompetitionSection.Instance.scoreboardPanelPortrait.CloseDrawer();
                  });
              });
        }

        /// <summary>
        /// Get Scoreboard and load data
        /// </summary>
        /// <param name="data">Competition data</param>
        /// <param name="reset">default value true</param>
        public void LoadData(CompetitionData data, bool reset = true)
        {
            if (reset) ResetUI();

            loadingSymbol.SetActive(true);
            // The scoreboard request runs as a coroutine on this object, and everything after it
            // happens in the callback.
            StartCoroutine
            (
                API.SysalinCompetitionAPI.GetScoreboard(data.uuid, (node) =>
                {
                    loadingSymbol.SetActive(false);

                    // On a null response (an empty reply or a failed request), the blocking layer
                    // is hidden and nothing else changes.
                    if (node == null)
                    {
                        CompetitionSection.Instance.loadingBlockLayer.SetActive(false);
                        return;
                    }

                    // The response is stored on the data object itself before any display reads
                    // from it.
                    data.SetSoreBoardData(node);

                    SetHeader(data);
                    SetInfoContainer(data);
                    GenerateParticipantDisplays(data);

                    // The invite fetch uses _focusedCompetitionData, not the data parameter, so
                    // the two agree only when LoadData is reached through ReloadUI.
                    UpdateInviteBoard();

                    // The placement animation is considered only for completed competitions.
                    if (data.IsCompleted())
                    {
                        FirstTimeResultChecked(data);
                    }

                    CompetitionSection.Instance.loadingBlockLayer.SetActive(false);
                })
            );
        }

        public void GenerateUI()
        {
        }

        public void ResetUI()
        {
        }

        /// <summary>
        /// Shows at most one placement animation per competition. The result is marked checked
        /// before the participant lookup, so a later call returns early even if the user did not
        /// take part.
        /// </summary>
        public void FirstTimeResultChecked(CompetitionData data)
        {
            if (data.IsResultChecked()) return;

            data.MarkResultAsChecked();

            if (!data.participants.TryGetValue(CompetitionSection.CurrentUserUUID, out ParticipantData participant))
                return;

            // Ranks 1, 2 and 3 open animationUnits 0, 1 and 2 with the user's label, the
            // competition name and its end date; any other rank shows nothing.
            switch (participant.rank)
            {
                case 1:
                    //Winner
                    CompetitionSection.Instance.animationUnits[0].Open(participant.user.label, data.name, data.end_time.ToString("dddd, dd MMMM yyyy"));
                    break;
                case 2:
                    //Second place
                    CompetitionSection.Instance.animationUnits[1].Open(participant.user.label, data.name, data.end_time.ToString("dddd, dd MMMM yyyy"));
                    break;
                case 3:
                    //Third place
                    CompetitionSection.Instance.animationUnits[2].Open(participant.user.label, data.name, data.end_time.ToString("dddd, dd MMMM yyyy"));
                    break;
                default: break;
            }
        }
    }
}
