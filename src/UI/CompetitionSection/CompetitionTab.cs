/*
 * A list entry for one competition. SetData stores the data and sets the completion tint. SetPhase
 * then chooses one of four layouts: invite, in progress, completed or upcoming. Clicking opens the
 * shared scoreboard through CompetitionSection.Instance, while a static field tracks which tab
 * holds the highlight across all tabs. The invite buttons and Join call the API, hide the tab with
 * a scale effect and reload the dashboard. SetData must come first, because every other member
 * reads the stored data.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using Orientation;

namespace UI.CompetitionSection
{
    public class CompetitionTab : MonoBehaviour
    {
        //To track the active item;
        static ObjectHighlightOnHover s_CurrentFocusedTab;
        public string CompetitionID { get { return _competitionData.uuid; } }

        private CompetitionData _competitionData;

        [Header("Colors")]
        public Color normalColor, uncheckedResultTabColor, checkedResultTabColor;

        [Header("UI")]
        [SerializeField]
        private Image coloredShineLayer;
        [SerializeField]
        private Image iconContainer;
        [SerializeField]
        private Image iconPlacement;
        [SerializeField]
        private TMP_Text nameText;
        [SerializeField]
        private TMP_Text descriptionText;

        public Sprite tournamentIcon;
        public Sprite challengeIcon;

        [Header("Containers")]
        [SerializeField]
        private GameObject positionHoldingObject;
        [SerializeField]
        private TMP_Text positionDisplayText;
        [SerializeField]
        private GameObject rankHoldingObject;
        [SerializeField]
        private TMP_Text rankDisplayText;
        [SerializeField]
        private GameObject inviteView;
        [SerializeField]
        private GameObject upcomingView;

        private Button button;
        /// <summary>
        /// Set up in Start; Close plays its end effect before hiding the tab.
        /// </summary>
        UI.Effect.IUIEffect effect = new UI.Effect.UIEffectScale();
        private ObjectHighlightOnHover _objectHighlightOnHover;

        bool isCompleted;
        bool _isUpcoming;
        void Start()
        {
            effect.Initalize(this.transform);
            effect.OnStart();

            _objectHighlightOnHover = GetComponent<ObjectHighlightOnHover>();
        }

        /// <summary>
        /// Only the tint, name and icon are set here; the layout and description wait for SetPhase.
        /// </summary>
        public void SetData(CompetitionData data)
        {
            _competitionData = data;
            MarkCompletionStatusAs(_competitionData.IsCompleted());
            nameText.text = data.name;
            iconPlacement.sprite = (_competitionData.GetCompetitionType() == CompetitionType.tournament ? tournamentIcon : challengeIcon);
        }
        public CompetitionData GetData()
        {
            return _competitionData;
        }
        /// <summary>
        /// Writes both rank texts, since the in-progress and history layouts each show a different
        /// one.
        /// </summary>
        public void SetRank(int rank)
        {
            positionDisplayText.text = rank.ToString();
            rankDisplayText.text = rank.ToString();
        }
        /// <summary>
        /// Any later SetPhase rewrites descriptionText, so this must run after it to take effect.
        /// </summary>
        public void SetNumberOfPeople(int participantCount)
        {
            descriptionText.text = "Ends:"
                + _competitionData.end_time.ToShortDateString()
                + " . \n"
                + _competitionData.competition_type.ToString()
                + " . People: " + participantCount.ToString();
        }

        /// <summary>
        /// Writes the phase into the shared data and resets the upcoming flag, so a reused tab
        /// becomes clickable again. Other enum values leave the current layout as it is.
        /// </summary>
        public void SetPhase(CompetitionPhase phase)
        {
            _competitionData.CompetitionPhase = phase;
            _isUpcoming = false;
            switch (phase)
            {
                case CompetitionPhase.Invited:
                    ShowInviteLayout();
                    break;
                case CompetitionPhase.InProgress:
                    ShowDefaultLayout();
                    break;
                case CompetitionPhase.Completed:
                    ShowHistoryLayout();
                    break;
                case CompetitionPhase.Upcoming:
                    ShowUpcomingLayout();
                    break;
                default:
                    break;
            }
        }

        public bool IsCompleted()
        {
            return isCompleted;
        }
        /// <summary>
        /// The unchecked tint needs completed, started and result not yet checked; any other case
        /// gets the normal tint.
        /// </summary>
        public void MarkCompletionStatusAs(bool status)
        {
            isCompleted = status;

            if (isCompleted && _competitionData.IsStarted() && !_competitionData.IsResultChecked())
            {
                coloredShineLayer.color = uncheckedResultTabColor;
                iconContainer.color = uncheckedResultTabColor;
            }
            else
            {
                coloredShineLayer.color = normalColor;
                iconContainer.color = normalColor;
            }
        }

        /// <summary>
        /// Only recolours the tab; IsResultChecked is read here, not set.
        /// </summary>
        public void FirstTimeResultChecked()
        {
            if (!_competitionData.IsResultChecked())
            {
                coloredShineLayer.color = checkedResultTabColor;
                iconContainer.color = checkedResultTabColor;
            }
        }

        void Close()
        {
            // The tab is deactivated only in the effect's end callback, after the animation.
            effect.OnEnd(() => { this.gameObject.SetActive(false); });
        }

        void ShowDefaultLayout()
        {
            positionHoldingObject.SetActive(true);
            rankHoldingObject.SetActive(false);
            upcomingView.SetActive(false);
            inviteView.SetActive(false);

            // The rank is looked up by the signed-in user's uuid.
            int userRank = _competitionData.GetUserRank(CompetitionSection.CurrentUserUUID);

            positionDisplayText.text = userRank.ToString();

            descriptionText.text = "Started:"
                 + _competitionData.start_time.ToString("MM/dd/yyyy")
                 + " . \n"
                 + _competitionData.competition_type.ToString()
                 + " . People: " + _competitionData.GetParticipantCount().ToString();

            // All listeners are removed first, so repeated SetPhase calls don't stack OnClick.
            button = GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);


        }

        void ShowHistoryLayout()
        {

            positionHoldingObject.SetActive(false);
            rankHoldingObject.SetActive(true);
            upcomingView.SetActive(false);
            inviteView.SetActive(false);

            int userRank = _competitionData.GetUserRank(CompetitionSection.CurrentUserUUID);
            rankDisplayText.text = userRank.ToString();
            descriptionText.text = "Finished:"
                + _competitionData.end_time.ToString("MM/dd/yyyy")
                + " . \n"
                + _competitionData.competition_type.ToString()
                + " . People: " + _competitionData.GetParticipantCount().ToString();

            button = GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);
        }

        void ShowInviteLayout()
        {
            positionHoldingObject.SetActive(false);
            rankHoldingObject.SetActive(false);
            inviteView.SetActive(true);
            upcomingView.SetActive(false);

            // Unlike the in-progress and history layouts, this one binds no button listener.
            descriptionText.text = "Start:"
                + _competitionData.start_time.ToString("MM/dd/yyyy")
                + " . \n"
                + _competitionData.competition_type.ToString()
                + " . People: " + _competitionData.GetParticipantCount().ToString();
        }

        void ShowUpcomingLayout()
        {
            // The flag is cleared by SetPhase, so it only holds while the tab is upcoming and
            // ignoring clicks.
            _isUpcoming = true;
            positionHoldingObject.SetActive(false);
            rankHoldingObject.SetActive(false);
            inviteView.SetActive(false);
            // The join prompt shows only while the user hasn't joined.
            upcomingView.SetActive(!_competitionData.has_user_joined);

            descriptionText.text = "Will Start:"
                + _competitionData.start_time.ToString("MM/dd/yyyy")
                + " . \n"
                + _competitionData.competition_type.ToString()
                + " . " + _competitionData.scope;
        }
        /// <summary>
        /// A completed tab recolours first, and an upcoming tab stops there. Every other tab opens
        /// the scoreboard, using the drawer in portrait, and takes the shared highlight.
        /// </summary>
        public void OnClick()
        {
            if (isCompleted)
            {
                FirstTimeResultChecked();
            }

            if (_isUpcoming)
            {
                return;
            }

            if (!OrientationManager.IsLandscape)
            {
                CompetitionSection.Instance.scoreboardPanelPortrait.OpenDrawer();
                Canvas.ForceUpdateCanvases();
            }

            CompetitionSection.Instance.scoreboardContainer.ShowScoreboardOf(_competitionData, OnScoreboardClose);

            //Switch selected focus
            if (s_CurrentFocusedTab != null)
            {
                s_CurrentFocusedTab.SetActive(true);
                s_CurrentFocusedTab.Normal();
            }
            s_CurrentFocusedTab = _objectHighlightOnHover;

            //Set current focus
            s_CurrentFocusedTab.SetActive(false);
            s_CurrentFocusedTab.Highlight();
        }

        /// <summary>
        /// Resets whichever tab is focused when the scoreboard closes, not necessarily this one.
        /// </summary>
        private void OnScoreboardClose()
        {
            if (s_CurrentFocusedTab != null)
            {
                s_CurrentFocusedTab.SetActive(true);
                s_CurrentFocusedTab.Normal();
            }
            s_CurrentFocusedTab = null;
        }

        #region  BUTTONS

        public void AcceptInvite()
        {
            CompetitionSection.Instance.loadingBlockLayer.SetActive(true);

            // The loading layer is hidden in the success callback. The tab then plays its close
            // effect, and an unforced reload redraws only the lists whose counts changed.
            StartCoroutine(API.SysalinCompetitionAPI.AcceptInvite(_competitionData.uuid, (JSONNode jsonResponse) =>
            {
                CompetitionSection.Instance.loadingBlockLayer.SetActive(false);
                Notification.Instance.ShowMessage("Invitation accepted successfully.");
                Close();
                CompetitionSection.Instance.ReloadDashboard();
            }));
        }

        public void CancelInvites()
        {
            CompetitionSection.Instance.loadingBlockLayer.SetActive(true);

            StartCoroutine(API.SysalinCompetitionAPI.CancelInvite(_competitionData.uuid, (JSONNode jsonResponse) =>
            {
                CompetitionSection.Instance.loadingBlockLayer.SetActive(false);
                Notification.Instance.ShowMessage("Invitation rejected successfully.");
                Close();
                CompetitionSection.Instance.ReloadDashboard();
            }));
        }

        public void Join()
        {
            CompetitionSection.Instance.loadingBlockLayer.SetActive(true);

            CompetitionSection.Instance.Joinompetition(_competitionData.uuid, (JSONNode node) =>
            {
                CompetitionSection.Instance.loadingBlockLayer.SetActive(false);
                Notification.Instance.ShowMessage("Competition joined successfully.");
                Close();
                // Forced, so every container is redrawn and the timed reload restarts.
                CompetitionSection.Instance.ReloadDashboard(true);
            });
        }

        #endregion


    }
}
