/*
 * Runs a Unity form for creating or editing a competition, either a tournament or a challenge, and
 * sends the result to CompetitionSection.Instance. The CompetitionData type holds one competition:
 * it is built from a server JSON node, merged with scoreboard data, and turned back into create or
 * update JSON. Open or Edit must run before posting; each one initializes the dropdowns once,
 * resets the form and subscribes to the user picker's close event, which Close unsubscribes. Edit
 * stores the competition being changed in _currentCompetitionData, and Close clears it. Create
 * mode and edit mode share the invite list and the icon row.
 */
using System;
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using API;
using TMPro;
using UnityEngine;

namespace UI.CompetitionSection
{
    using Leaderboard;
    using Sysalin.UI.Animations;
    using Widgets;

    public class CreateCompetitionPanel : MonoBehaviour
    {
        /// <summary>
        /// These defaults serve two purposes: they are the placeholder text shown in the reward and
        /// max fields, and they are the values sent when a field is blank or not a whole number.
        /// </summary>
        private const int k_defaultWinnerReward = 500;
        private const int k_defaultSecondReward = 200;
        private const int k_defaultThirdReward = 100;
        private const int k_defaultParticipantReward = 10;
        private const int k_defaultMaxCount = 50;

        [SerializeField] private TMP_Text headerText;
        [SerializeField] private GameObject createCompetitionButton;
        [SerializeField] private GameObject saveChangesButton;

        [Header("Form Field")] [SerializeField]
        private GameObject _competitionTypeFieldObject;

        [SerializeField] private GameObject _maxParticipantCountObject;
        [SerializeField] private GameObject _additionalRewardObject;

        [Header("For User Inputs")] [SerializeField]
        private AdvancedInputField nameText;

        [Space(10f)] [SerializeField] private DateInput startDateText;

        [SerializeField] private DateInput endDateText;

        [Space(10f)] [SerializeField] private TMP_Dropdown statsParameterDropdown;
        /// <summary>
        /// Each entry's label is shown in the dropdown and its value is sent to the server;
        /// dropdown index i always maps to list entry i.
        /// </summary>
        [SerializeField] private List<DropDownOption> stats;
        [SerializeField] private TMP_Dropdown scopeDropdown;
        [SerializeField] private List<DropDownOption> scope;
        [SerializeField] private TMP_Dropdown typeDropdown;
        /// <summary>
        /// The CompetitionType value is used directly as the index into this list, both in Edit and
        /// in PostCompetition, so entries must follow the enum's order.
        /// </summary>
        [SerializeField] private List<DropDownOption> type;

        [Space(10f)] [SerializeField] private ImageLoader selectedContactPrefab;
        [SerializeField] private RectTransform contactParents;
        /// <summary>
        /// Holds the invite icons that are currently shown; they are destroyed and rebuilt every
        /// time the selection changes and whenever the form is reset.
        /// </summary>
        private List<ImageLoader> selectedContactList = new List<ImageLoader>();

        [Header("Rewards")] [SerializeField] private AdvancedInputField winnerText;
        [SerializeField] private AdvancedInputField secondText;
        [SerializeField] private AdvancedInputField thirdText;
        [SerializeField] private AdvancedInputField participationRewardText;
        [SerializeField] private AdvancedInputField maxUsers;

        [Space(10f)] [SerializeField] private UserMultiPicker userPicker;

        /// <summary>
        /// Null in create mode. Edit sets it and Close clears it; OnSelectionClose, OpenInvitePopup
        /// and PostChanges all check it or read from it.
        /// </summary>
        private CompetitionData _currentCompetitionData;
        private DateTime _startDate;
        private DateTime _endDate;

        [SerializeField]
        private UIModalTweenerController _popupAnimationController;

        /// <summary>
        /// Holds the uuids of invites passed to Edit. Edit then hands this same list to
        /// OnSelectionClose, so both invite fields point at one list object until the picker
        /// returns a new one.
        /// </summary>
        private List<string> _listOfPendingInvites = new List<string>();
        /// <summary>
        /// Holds the latest picked uuids. It is the list object passed in, not a copy, and it is
        /// used to preselect users in the picker and as extra invites in PostChanges.
        /// </summary>
        private List<string> _listOfTemperaryAddedInvites = new List<string>();

        private bool isInit = false;

        /// <summary>
        /// Fills the three dropdowns from the serialized option lists only on the first call in the
        /// component's lifetime; later calls return at once, so changing the lists afterwards has
        /// no effect.
        /// </summary>
        private void Initialize()
        {
            if (isInit)
            {
                return;
            }

            isInit = true;

            statsParameterDropdown.ClearOptions();
            var optionsList = new List<string>();
            foreach (var option in stats)
            {
                optionsList.Add(option.label);
            }

            statsParameterDropdown.AddOptions(optionsList);
            // SetValueWithoutNotify selects the first option without raising onValueChanged, so no
            // listener runs during setup.
            statsParameterDropdown.SetValueWithoutNotify(0);
            // The helper list is reused for every dropdown. Clearing it does not remove options
            // already added, because AddOptions builds its own entries from the strings.
            optionsList.Clear();

            scopeDropdown.ClearOptions();
            foreach (var option in scope)
            {
                optionsList.Add(option.label);
            }

            scopeDropdown.AddOptions(optionsList);
            scopeDropdown.SetValueWithoutNotify(0);
            optionsList.Clear();

            typeDropdown.ClearOptions();
            foreach (var option in type)
            {
                optionsList.Add(option.label);
            }

            typeDropdown.AddOptions(optionsList);
            typeDropdown.SetValueWithoutNotify(0);
        }

        /// <summary>
        /// Returns the form to create defaults: empty texts so the placeholders show the defaults,
        /// an end date seven days after now, first dropdown options selected, and no invite icons
        /// or invite lists.
        /// </summary>
        private void ResetUI()
        {
            nameText.Text = "";
            _startDate = DateTime.Now;
            _endDate = _startDate + TimeSpan.FromDays(7);
            startDateText.SetValue(_startDate);
            endDateText.SetValue(_endDate);

            // Setting .value, unlike SetValueWithoutNotify, raises onValueChanged whenever the
            // index actually changes.
            statsParameterDropdown.value = 0;
            scopeDropdown.value = 0;
            typeDropdown.value = 0;
            winnerText.Text = "";
            secondText.Text = "";
            thirdText.Text = "";
            participationRewardText.Text = "";
            maxUsers.Text = "";

            winnerText.PlaceHolderText = k_defaultWinnerReward.ToString();
            secondText.PlaceHolderText = k_defaultSecondReward.ToString();
            thirdText.PlaceHolderText = k_defaultThirdReward.ToString();
            participationRewardText.PlaceHolderText = k_defaultParticipantReward.ToString();
            maxUsers.PlaceHolderText = k_defaultMaxCount.ToString();

            foreach (var contact in selectedContactList)
            {
                Destroy(contact.gameObject);
            }
            
            // This clears both invite lists, even in the case where Edit made them the same
            // object.
            selectedContactList.Clear();
            _listOfPendingInvites.Clear();
            _listOfTemperaryAddedInvites.Clear();
        }

        /// <summary>
        /// Prepares the form for a new competition. The start date field and the competition type
        /// field are shown because only create mode lets the user set them.
        /// </summary>
        public void Open()
        {
            Initialize();
            ResetUI();

            headerText.text = "Create new Competition";
            createCompetitionButton.SetActive(true);
            saveChangesButton.SetActive(false);

            // The picker is reset and then subscribed again on every Open. Close removes one
            // subscription per call.
            userPicker.Reset();
            userPicker.OnSelectionClose += OnSelectionClose;

            _startDate = DateTime.Now;
            _endDate = _startDate + TimeSpan.FromDays(7);

            startDateText.SetValue(_startDate);
            endDateText.SetValue(_endDate);

            startDateText.gameObject.SetActive(true);

            _competitionTypeFieldObject.SetActive(true);

            _popupAnimationController.Open();
        }

        /// <summary>
        /// Edits a competition that has no pending invites.
        /// </summary>
        public void Edit(CompetitionData data)
        {
            Edit(data, new List<InviteStatusData>());
        }

        /// <summary>
        /// Fills the form from an existing competition plus its pending invites, then shows the
        /// popup in edit mode. The start date and the type field are hidden, because PostChanges
        /// keeps the stored start time.
        /// </summary>
        public void Edit(CompetitionData data, List<InviteStatusData> listOfInvites)
        {
            Initialize();
            ResetUI();

            // This must be set before OnSelectionClose runs, so that current participants are
            // skipped when the invite icons are built.
            _currentCompetitionData = data;
            
            foreach (var invite in listOfInvites)
            {
                _listOfPendingInvites.Add(invite.UserUuid);
            }

            // Shows icons for the pending invites and makes them the starting selection that
            // OpenInvitePopup passes to the picker.
            OnSelectionClose(_listOfPendingInvites);

            headerText.text = "Edit " + data.GetCompetitionType();
            createCompetitionButton.SetActive(false);
            saveChangesButton.SetActive(true);

            userPicker.Reset();
            userPicker.OnSelectionClose += OnSelectionClose;

            nameText.Text = data.name;

            _startDate = data.start_time;
            _endDate = data.end_time;

            startDateText.SetValue(_startDate);
            endDateText.SetValue(_endDate);

            startDateText.gameObject.SetActive(false);

            _competitionTypeFieldObject.SetActive(false);

            // Looks up the stored stats parameter in the option values, ignoring case. For
            // example, "Sales" matches an option whose value is "sales". If nothing matches, the
            // first option stays selected.
            int index = 0;
            for (int i = 0; i < stats.Count; i++)
            {
                if (stats[i].value.ToLower() == data.stats_parameter.ToLower())
                {
                    index = i;
                    break;
                }
            }
           
            statsParameterDropdown.value = index;

            // Index 1 means private and index 0 means public, so the scope list is expected to
            // hold the public entry first.
            scopeDropdown.value = data.IsPrivate() ? 1 : 0;
            typeDropdown.value = (int) data.GetCompetitionType();

            // Stored values are written into the fields as text, so the placeholders stay hidden
            // and SetRewardSectionByUI reads these numbers back unless the user edits them.
            winnerText.Text = _currentCompetitionData.winner_reward.ToString();
            secondText.Text = _currentCompetitionData.second_reward.ToString();
            thirdText.Text = _currentCompetitionData.third_reward.ToString();
            participationRewardText.Text = _currentCompetitionData.participation_reward.ToString();
            maxUsers.Text = _currentCompetitionData.max_users.ToString();

            _popupAnimationController.Open();
        }

        // Invite button return list of contact Id
        private void OnSelectionClose(List<string> contacts)
        {
            // Rebuilds the whole icon row from the new selection instead of adding to the old
            // icons.
            foreach (var contact in selectedContactList)
            {
                Destroy(contact.gameObject);
            }

            selectedContactList.Clear();

            _listOfTemperaryAddedInvites = contacts;

            foreach (var contactUdid in contacts)
            {
                // In edit mode, contacts who are already participants get no icon; in create mode
                // every contact is drawn.
                if (_currentCompetitionData == null ||
                    !_currentCompetitionData.participants.ContainsKey(contactUdid))
                {
                    // A uuid missing from SysalinAPI.users leaves user null, and
                    // GenerateInviteIcon then skips it. The contact stays in the invite list but
                    // shows no icon.
                    SysalinAPI.users.TryGetValue(contactUdid, out var user);
                    GenerateInviteIcon(user);
                }
            }
        }

        /// <summary>
        /// Creates one icon under contactParents and records it in selectedContactList, so the next
        /// rebuild or reset destroys it.
        /// </summary>
        private void GenerateInviteIcon(SysalinUser user)
        {
            if (user == null)
            {
                return;
            }

            var contacts = Instantiate(selectedContactPrefab, contactParents);
            contacts.SetImageURL(user.imgLink, 256);

            selectedContactList.Add(contacts);
        }

        /// <summary>
        /// Removes the picker subscription and clears the edit target, so the next Open works in
        /// create mode, then runs the close animation.
        /// </summary>
        public void Close()
        {
            userPicker.OnSelectionClose -= OnSelectionClose;

            _currentCompetitionData = null;

            _popupAnimationController.Close();
        }

        /// <summary>
        /// A type value of "challenge", compared ignoring case and surrounding spaces, hides the
        /// max participant field and the additional reward field; any other value shows them.
        /// </summary>
        public void OnCompetitionTypeChange(int index)
        {
            if (type[index].value.ToLower().Trim() == "challenge")
            {
                _maxParticipantCountObject.SetActive(false);
                _additionalRewardObject.SetActive(false);
            }
            else
            {
                _maxParticipantCountObject.SetActive(true);
                _additionalRewardObject.SetActive(true);
            }
        }

        /// <summary>
        /// Opens the picker with the latest picked uuids preselected. In edit mode, current
        /// participants are also disabled so they cannot be picked again.
        /// </summary>
        public void OpenInvitePopup()
        {
            if (_currentCompetitionData != null)
            {
                userPicker.Open(_listOfTemperaryAddedInvites, UserMultiPicker.DisplayType.UsersOnly);
                userPicker.DisableUsers(_currentCompetitionData.GetParticipantsUuid());
            }
            else
            {
                userPicker.Open(_listOfTemperaryAddedInvites, UserMultiPicker.DisplayType.UsersOnly);
            }
        }

        /// <summary>
        /// The picked date only updates _startDate. The posted start and end dates are read from
        /// startDateText and endDateText.
        /// </summary>
        public void PickStartDate()
        {
            DateTimePicker.Instance.SelectDate(false, _startDate, StartDateSelected, null);
        }

        private void StartDateSelected(DateTime startDate)
        {
            _startDate = startDate;
        }

        public void PickEndDate()
        {
            DateTimePicker.Instance.SelectDate(false, _endDate, EndDateSelected, null);
        }

        /// <summary>
        /// Rejects an end date that is equal to or earlier than the start. For example, a start at
        /// 09:00 and a chosen end at 09:00 on the same day shows the error and leaves _endDate
        /// unchanged.
        /// </summary>
        private void EndDateSelected(DateTime newEndDate)
        {
            if (_startDate >= newEndDate)
            {
                Notification.Instance.ShowError("End date is less the starting date. Please re-select the date");
                return;
            }

            _endDate = newEndDate;
        }

        /// <summary>
        /// Fills the five number fields from the form. Blank text, non-numeric text, or a number
        /// outside the int range falls back to its constant. For example, "750" gives 750 while "",
        /// "abc" and "99999999999" all give 500 for the winner; "-5" parses and is kept.
        /// </summary>
        public void SetRewardSectionByUI(ref CompetitionData data)
        {
            var tmpValue = 0;
            if (!string.IsNullOrWhiteSpace(winnerText.Text))
            {
                if (int.TryParse(winnerText.Text, out tmpValue))
                {
                    data.winner_reward = tmpValue;
                }
                else
                {
                    data.winner_reward = k_defaultWinnerReward;
                }
            }
            else
            {
                data.winner_reward = k_defaultWinnerReward;
            }

            if (!string.IsNullOrWhiteSpace(secondText.Text))
            {
                if (int.TryParse(secondText.Text, out tmpValue))
                {
                    data.second_reward = tmpValue;
                }
                else
                {
                    data.second_reward = k_defaultSecondReward;
                }
            }
            else
            {
                data.second_reward = k_defaultSecondReward;
            }

            if (!string.IsNullOrWhiteSpace(thirdText.Text))
            {
                if (int.TryParse(thirdText.Text, out tmpValue))
                {
                    data.third_reward = tmpValue;
                }
                else
                {
                    data.third_reward = k_defaultThirdReward;
                }
            }
            else
            {
                data.third_reward = k_defaultThirdReward;
            }

            if (!string.IsNullOrWhiteSpace(participationRewardText.Text))
            {
                if (int.TryParse(participationRewardText.Text, out tmpValue))
                {
                    data.participation_reward = tmpValue;
                }
                else
                {
                    data.participation_reward = k_defaultParticipantReward;
                }
            }
            else
            {
                data.participation_reward = k_defaultParticipantReward;
            }

            if (!string.IsNullOrWhiteSpace(maxUsers.Text))
            {
                if (int.TryParse(maxUsers.Text, out tmpValue))
                {
                    data.max_users = tmpValue;
                }
                else
                {
                    data.max_users = k_defaultMaxCount;
                }
            }
            else
            {
                data.max_users = k_defaultMaxCount;
            }
        }

        /// <summary>
        /// Runs in this order: input checks, the challenge invite limit, the max participant limit,
        /// building the data, filling rewards, then the server request. Any failed check shows an
        /// error and returns with the form still open.
        /// </summary>
        public void PostCompetition()
        {
            if (HaveAnyInputException())
            {
                return;
            }

            // Any type other than "tournament" may have only one invitee besides the creator.
            if (type[typeDropdown.value].value.ToLower().Trim() != "tournament")
            {
                if (userPicker.SelectedUsers.Count > 1)
                {
                    Notification.Instance.ShowError("Challenge can only have 2 persons. Please invite only 1 person.");
                    return;
                }
            }

            // A blank max field means the default, as SetRewardSectionByUI sends. int.Parse throws
            // on text that is not a number.
            var maxUserCount = string.IsNullOrWhiteSpace(maxUsers.Text) ? k_defaultMaxCount : int.Parse(maxUsers.Text);
            // For example, a max field of "3" with four selected users is rejected. A blank max
            // field is compared against 50.
            if (userPicker.SelectedUsers.Count > maxUserCount)
            {
                Notification.Instance.ShowError(
                    "Number of invites cannot be greater than maximum participant count field.");
                return;
            }

            // The start is set to midnight of the chosen day and the end to 23:59 of the end day,
            // whatever time the DateInput holds.
            var competition = new CompetitionData
            {
                name = nameText.Text,
                start_time = startDateText.GetDate().Date,
                end_time = endDateText.GetDate().Date.Add(new TimeSpan(23, 59, 0)),
                scope = scope[scopeDropdown.value].value,
                stats_parameter = stats[statsParameterDropdown.value].value,
                competition_type = type[typeDropdown.value].value.ToLower().Trim() == "tournament"
                    ? CompetitionType.tournament
                    : CompetitionType.challenge,
                invites = userPicker.SelectedUsers.ToArray()
            };

            // The object initializer leaves all reward fields at 0, so this call is what sets
            // them.
            SetRewardSectionByUI(ref competition);

            // The loading layer is shown before the request. The failure callback hides it again;
            // the success callback shows a message and asks the dashboard to reload.
            CompetitionSection.Instance.loadingBlockLayer.SetActive(true);
            CompetitionSection.Instance.CreateCompetition(competition, node =>
            {
                Notification.Instance.ShowMessage("Competition created successfully.");
                CompetitionSection.Instance.ReloadDashboard(true, null);
            }, () =>
            {
                Notification.Instance.ShowError("Server error. Please try later.");
                CompetitionSection.Instance.loadingBlockLayer.SetActive(false);
            });

            // The panel closes as soon as the request starts, before either callback runs; neither
            // callback reads the panel's state.
            Close();
        }

        /// <summary>
        /// Only valid after Edit, since it reads _currentCompetitionData. Like PostCompetition, it
        /// validates, builds the data and closes straight away.
        /// </summary>
        public void PostChanges()
        {
            if (HaveAnyInputException())
            {
                return;
            }

            // Sends current participants plus newly picked uuids as invites. A uuid in both lists
            // is added once.
            var tmpList = new List<string>();
            tmpList.AddRange(_currentCompetitionData.GetParticipantsUuid());
            foreach (var contactUdid in _listOfTemperaryAddedInvites)
            {
                if (tmpList.Contains(contactUdid) == false)
                {
                    tmpList.Add(contactUdid);
                }
            }

            var maxUserCount = string.IsNullOrWhiteSpace(maxUsers.Text) ? k_defaultMaxCount : int.Parse(maxUsers.Text);
            if (userPicker.SelectedUsers.Count > maxUserCount)
            {
                Notification.Instance.ShowError(
                    "Invites with participants count is greater than maximum user count. Please remove some invites.");
                return;
            }

            // For non-tournament types, tmpList holds the existing participants together with the
            // picked invites, and that count is checked along with the current picker selection.
            if (type[typeDropdown.value].value.ToLower().Trim() != "tournament")
            {
                if ((tmpList.Count == 2 && userPicker.SelectedUsers.Count > 0) || userPicker.SelectedUsers.Count > 1)
                {
                    Notification.Instance.ShowError(
                        "Challenges can only have 2 persons. Please invite only 1 person more.");
                    return;
                }
            }

            // The uuid, the creator fields and the original start_time are copied from the stored
            // competition. Only the end day, name, scope, stat, type, invites and rewards come
            // from the form.
            var competition = new CompetitionData
            {
                uuid = _currentCompetitionData.uuid,
                created_by = _currentCompetitionData.created_by,
                created_by_uuid = _currentCompetitionData.created_by_uuid,
                name = nameText.Text,
                start_time = _currentCompetitionData.start_time,
                end_time = endDateText.GetDate().Date.Add(new TimeSpan(23, 59, 0)),
                scope = scope[scopeDropdown.value].value,
                stats_parameter = stats[statsParameterDropdown.value].value,
                competition_type = type[typeDropdown.value].value.ToLower().Trim() == "tournament"
                    ? CompetitionType.tournament
                    : CompetitionType.challenge,
                invites = tmpList.ToArray()
            };

            SetRewardSectionByUI(ref competition);

            CompetitionSection.Instance.loadingBlockLayer.SetActive(true);
            // On success, the dashboard reloads and then shows the scoreboard of the competition
            // object that was just sent.
            CompetitionSection.Instance.UpdateCompetition(competition, node =>
            {
                Notification.Instance.ShowMessage("Competition updated successfully.");
                CompetitionSection.Instance.ReloadDashboard(true, () =>
                {
                    CompetitionSection.Instance.scoreboardContainer.ShowScoreboardOf(competition);
                });
            }, () =>
            {
                Notification.Instance.ShowError("Server error. Please try later.");
                CompetitionSection.Instance.loadingBlockLayer.SetActive(false);
            });
            Close();
        }

        /// <summary>
        /// Runs all three checks and shows a message for every failure rather than stopping at the
        /// first; it returns true if any check failed. Only an exactly empty name fails, so a name
        /// of only spaces passes.
        /// </summary>
        private bool HaveAnyInputException()
        {
            var dataError = false;
            if (nameText.Text == "")
            {
                Notification.Instance.ShowError("Please enter a tournament name.");
                dataError = true;
            }

            // The DateInput values are compared exactly as returned, without the 23:59 end time
            // that posting applies.
            if (endDateText.GetDate() < DateTime.Now)
            {
                Notification.Instance.ShowError("End date is in past. Please change it.");
                dataError = true;
            }

            if (startDateText.GetDate() > endDateText.GetDate())
            {
                Notification.Instance.ShowError("Start date cannot be greater than end date.");
                dataError = true;
            }

            return dataError;
        }
    }

    /// <summary>
    /// JsonUtility serializes only the public fields here. The auto-properties, the Dictionary, the
    /// List of a non-serializable class and the DateTime fields are left out, which is why the JSON
    /// methods add the time keys themselves.
    /// </summary>
    [Serializable]
    public class CompetitionData
    {
        /// <summary>
        /// Combined with uuid to make a separate PlayerPrefs key for each competition.
        /// </summary>
        private const string k_FirstTimeCheckString = "CP_RES_CHECKED";

        public string uuid;
        public string created_by;
        public string created_by_uuid;
        public string name;
        public string scope;
        public string stats_parameter;
        public CompetitionType competition_type;
        public DateTime start_time;
        public DateTime end_time;
        public DateTime created_ts;
        public int winner_reward;
        public int second_reward;
        public int third_reward;
        public int participation_reward;
        public int max_users;
        public string[] invites;

        /// <summary>
        /// Holds the participant count from the server, taken from "count" or "curr_users". It is
        /// not derived from participants.
        /// </summary>
        public int count;

        public CompetitionPhase CompetitionPhase { get; set; }

        public bool has_user_joined { get; set; }

        /// <summary>
        /// Maps a user uuid to that user's scoreboard entry. It is filled by the JSON constructor
        /// and by SetSoreBoardData.
        /// </summary>
        public Dictionary<string, ParticipantData> participants = new Dictionary<string, ParticipantData>();

        public List<InviteStatusData> ListOfInviteData = new List<InviteStatusData>();
        
        public CompetitionData()
        {
        }

        /// <summary>
        /// Reads only the keys that are present, so a missing key leaves the field at its default:
        /// null, 0, the first enum value or DateTime.MinValue.
        /// </summary>
        private CompetitionData(SimpleJSON.JSONNode data)
        {
            if (data.HasKey("uuid"))
            {
                uuid = data["uuid"];
            }

            if (data.HasKey("created_by"))
            {
                created_by = data["created_by"];
            }

            if (data.HasKey("created_by_uuid"))
            {
                created_by_uuid = data["created_by_uuid"];
            }

            if (data.HasKey("name"))
            {
                name = data["name"];
            }

            if (data.HasKey("scope"))
            {
                scope = data["scope"].Value.ToLower();
            }

            if (data.HasKey("stats_parameter"))
            {
                stats_parameter = data["stats_parameter"];
            }

            if (data.HasKey("competition_type"))
            {
                competition_type = data["competition_type"].Value.ToLower().Trim() == "tournament"
                    ? CompetitionType.tournament
                    : CompetitionType.challenge;
            }

            // ParseExact with the en-US culture expects two-digit month and day, a four-digit
            // year, 12-hour time and an AM/PM marker, with "/" separators. Any other shape throws
            // FormatException.
            var culture = new System.Globalization.CultureInfo("en-US");
            if (data.HasKey("start_time"))
            {
                start_time = DateTime.ParseExact(data["start_time"], "MM/dd/yyyy hh:mm tt", culture);
            }

            if (data.HasKey("end_time"))
            {
                end_time = DateTime.ParseExact(data["end_time"], "MM/dd/yyyy hh:mm tt", culture);
            }

            if (data.HasKey("created_ts"))
            {
                created_ts = DateTime.ParseExact(data["created_ts"], "MM/dd/yyyy hh:mm tt", culture);
            }

            // Only the value 1 marks the user as joined; any other value means not joined.
            if (data.HasKey("has_user_joined"))
            {
                has_user_joined = data["has_user_joined"].AsInt == 1;
            }

            if (data.HasKey("winner_reward"))
            {
                winner_reward = data["winner_reward"].AsInt;
            }

            if (data.HasKey("second_reward"))
            {
                second_reward = data["second_reward"].AsInt;
            }

            if (data.HasKey("third_reward"))
            {
                third_reward = data["third_reward"].AsInt;
            }

            if (data.HasKey("participation_reward"))
            {
                participation_reward = data["participation_reward"].AsInt;
            }

            if (data.HasKey("max_users"))
            {
                max_users = data["max_users"].AsInt;
            }

            if (data.HasKey("count"))
            {
                count = data["count"].AsInt;
            }

            // When both keys are present, curr_users wins because it is read last.
            if (data.HasKey("curr_users"))
            {
                count = data["curr_users"].AsInt;
            }

            // The current user is treated as a participant when a rank of 0 or more is given, or
            // when has_user_joined is 1 (a pending invitee is not one). A rank of 0 is
            // stored as 1.
            if ((data.HasKey("rank") && data["rank"].AsInt >= 0) || has_user_joined)
            {
                // Replaces any participants with a dictionary holding only the current user. If
                // has_user_joined is set but "rank" is absent, SimpleJSON's AsInt gives 0, which
                // becomes rank 1.
                participants = new Dictionary<string, ParticipantData>();
                var user = new ParticipantData
                {
                    user = SysalinAPI.DefaultUser,
                    rank = data["rank"].AsInt == 0 ? 1 : data["rank"].AsInt,
                };
                participants.Add(SysalinAPI.DefaultUser.uuid, user);
            }
        }

        /// <summary>
        /// The public entry point for building a CompetitionData from a server node.
        /// </summary>
        public static CompetitionData Parse(SimpleJSON.JSONNode data)
        {
            return new CompetitionData(data);
        }

        /// <summary>
        /// Both checks use DateTime.Now at call time. For example, a start an hour ago and an end
        /// tomorrow gives true.
        /// </summary>
        public bool IsActive()
        {
            return IsStarted() && !IsCompleted();
        }

        /// <summary>
        /// Returns -1 for a uuid that is not among the participants.
        /// </summary>
        public int GetUserRank(string udid)
        {
            if (participants.TryGetValue(udid, out var user))
                return user.rank;

            return -1;
        }

        /// <summary>
        /// Any scope other than "public", ignoring case, counts as private.
        /// </summary>
        public bool IsPrivate()
        {
            return scope.ToLower() != "public";
        }

        public CompetitionType GetCompetitionType()
        {
            return competition_type;
        }

        /// <summary>
        /// Returns the server count, which can differ from participants.Count.
        /// </summary>
        public int GetParticipantCount()
        {
            return count;
        }

        public bool IsStarted()
        {
            return start_time < DateTime.Now;
        }

        public bool IsCompleted()
        {
            return end_time < DateTime.Now;
        }

        /// <summary>
        /// The result becomes negative once end_time has passed.
        /// </summary>
        public TimeSpan GetRemainingTime()
        {
            return end_time - DateTime.Now;
        }

        public void ClaimReward(string udid)
        {
        }

        /// <summary>
        /// Returns the participant keys in the dictionary's enumeration order.
        /// </summary>
        public List<string> GetParticipantsUuid()
        {
            var participantsUuidList = new List<string>();
            foreach (var participant in participants)
            {
                participantsUuidList.Add(participant.Key);
            }

            return participantsUuidList;
        }

        /// <summary>
        /// Merges a scoreboard response into this object. Detail fields are updated only when
        /// "tournament_details" exists, and curr_users is read from the top level only in that
        /// case.
        /// </summary>
        public void SetSoreBoardData(SimpleJSON.JSONNode data)
        {
            if (data.HasKey("tournament_details"))
            {
                var tournamentData = data["tournament_details"];
                if (tournamentData.HasKey("name"))
                {
                    name = tournamentData["name"].Value;
                }

                if (tournamentData.HasKey("stats_parameter"))
                {
                    stats_parameter = tournamentData["stats_parameter"].Value;
                }

                if (tournamentData.HasKey("winner_reward"))
                {
                    winner_reward = tournamentData["winner_reward"].AsInt;
                }

                if (tournamentData.HasKey("second_reward"))
                {
                    second_reward = tournamentData["second_reward"].AsInt;
                }

                if (tournamentData.HasKey("third_reward"))
                {
                    third_reward = tournamentData["third_reward"].AsInt;
                }

                if (tournamentData.HasKey("participation_reward"))
                {
                    participation_reward = tournamentData["participation_reward"].AsInt;
                }
                
                if (data.HasKey("curr_users"))
                {
                    count = data["curr_users"].AsInt;
                }
                
                if (tournamentData.HasKey("max_users"))
                {
                    max_users = tournamentData["max_users"].AsInt;
                }
            }

            // The ranks object is looked up by user uuid for each userCounts entry.
            var hasRankData = data.HasKey("ranks");

            if (data.HasKey("userCounts"))
            {
                foreach (var userData in data["userCounts"])
                {
                    // Entries for users not yet known are created once and then updated in place.
                    // The user comes from the cached SysalinAPI.users when possible, otherwise
                    // from a stub holding only the uuid and name.
                    if (participants.TryGetValue(userData.Key, out var participant) == false)
                    {
                        participant = new ParticipantData();
                        
                        if (SysalinAPI.users.TryGetValue(userData.Key, out var user))
                        {
                            participant.user = user;
                        }
                        else
                        {
                            participant.user = new SysalinUser()
                            {
                                uuid = userData.Key,
                            };

                            if (userData.Value.HasKey("name"))
                            {
                                participant.user.label = userData.Value["name"].Value;
                            }
                        }

                        participants.Add(userData.Key, participant);
                    }

                    // Server stat names map onto the fields: "Appts" to appt, "Sits" to sits,
                    // "Sales" to sales, "Assisted Sales" to assistedSales, "Doors Knocked" to
                    // knocks and "Points" to points. Missing keys keep earlier values.
                    if (userData.Value.HasKey("Appts"))
                    {
                        participant.appt = userData.Value["Appts"].AsInt;
                    }

                    if (userData.Value.HasKey("Sits"))
                    {
                        participant.sits = userData.Value["Sits"].AsInt;
                    }

                    if (userData.Value.HasKey("Sales"))
                    {
                        participant.sales = userData.Value["Sales"].AsInt;
                    }

                    if (userData.Value.HasKey("Assisted Sales"))
                    {
                        participant.assistedSales = userData.Value["Assisted Sales"].AsInt;
                    }

                    if (userData.Value.HasKey("Doors Knocked"))
                    {
                        participant.knocks = userData.Value["Doors Knocked"].AsInt;
                    }

                    if (userData.Value.HasKey("Points"))
                    {
                        participant.points = userData.Value["Points"].AsInt;
                    }

                    // A user without an entry in "ranks" keeps its previous rank.
                    if (hasRankData && data["ranks"].HasKey(userData.Key))
                    {
                        participant.rank = data["ranks"][userData.Key].AsInt;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest value of the stat named by stats_parameter, ignoring case. Keys are
        /// "points", "appt", "assisted_sales", "doors", "sits" and "sales". It starts from 0, so an
        /// unknown parameter, no participants or all-negative scores return 0. For example, "Sales"
        /// with sales of 3 and 7 returns 7.
        /// </summary>
        public int GetTopScorer()
        {
            var topScore = 0;

            foreach (var participant in participants.Values)
            {
                switch (stats_parameter.ToLower())
                {
                    case "points":
                        if (participant.points > topScore)
                        {
                            topScore = participant.points;
                        }

                        break;

                    case "appt":
                        if (participant.appt > topScore)
                        {
                            topScore = participant.appt;
                        }

                        break;

                    case "assisted_sales":
                        if (participant.assistedSales > topScore)
                        {
                            topScore = participant.assistedSales;
                        }

                        break;

                    case "doors":
                        if (participant.knocks > topScore)
                        {
                            topScore = participant.knocks;
                        }

                        break;

                    case "sits":
                        if (participant.sits > topScore)
                        {
                            topScore = participant.sits;
                        }

                        break;

                    case "sales":
                        if (participant.sales > topScore)
                        {
                            topScore = participant.sales;
                        }

                        break;
                }
            }

            return topScore;
        }

        /// <summary>
        /// Reads a per-competition flag from PlayerPrefs; it is true only after MarkResultAsChecked
        /// has stored 1 under this uuid's key.
        /// </summary>
        public bool IsResultChecked()
        {
            return PlayerPrefs.GetInt(k_FirstTimeCheckString + uuid, 0) == 1;
        }

        public void MarkResultAsChecked()
        {
            PlayerPrefs.SetInt(k_FirstTimeCheckString + uuid, 1);
        }

        /// <summary>
        /// Builds the create request body. It serializes the public fields, removes the fields the
        /// server assigns, then writes the type and both times in the formats the server parser
        /// expects.
        /// </summary>
        public string GetCreateJson()
        {
            var json = SimpleJSON.JSONNode.Parse(JsonUtility.ToJson(this));
            string[] keysToRemove = {"uuid", "created_by", "created_by_uuid", "count", "created_ts"};
            foreach (var key in keysToRemove)
            {
                if (json.HasKey(key))
                {
                    json.Remove(key);
                }
            }

            // JsonUtility writes enums as integers, so the type is replaced with its name, such as
            // "tournament".
            json["competition_type"] = competition_type.ToString();
            // Times are fixed to 12:00 AM and 11:59 PM whatever the DateTime holds. The US culture
            // keeps "/" as the date separator whatever the device's culture uses.
            json["start_time"] = start_time.ToString("MM/dd/yyyy", Utils.Helper.UsCulture) + " 12:00 AM";
            json["end_time"] = end_time.ToString("MM/dd/yyyy", Utils.Helper.UsCulture) + " 11:59 PM";

            return json.ToString();
        }

        /// <summary>
        /// Same as GetCreateJson, except uuid and the creator fields are kept so the server can
        /// tell which competition to update.
        /// </summary>
        public string GetUpdateJson()
        {
            var json = SimpleJSON.JSONNode.Parse(JsonUtility.ToJson(this));
            string[] keysToRemove = {"count", "created_ts"};
            foreach (var key in keysToRemove)
            {
                if (json.HasKey(key))
                {
                    json.Remove(key);
                }
            }

            json["competition_type"] = competition_type.ToString();
            json["start_time"] = start_time.ToString("MM/dd/yyyy", Utils.Helper.UsCulture) + " 12:00 AM";
            json["end_time"] = end_time.ToString("MM/dd/yyyy", Utils.Helper.UsCulture) + " 11:59 PM";

            return json.ToString();
        }
    }

    /// <summary>
    /// Holds one user's rank and stat totals in a competition, keyed by uuid in
    /// CompetitionData.participants.
    /// </summary>
    [Serializable]
    public class ParticipantData
    {
        public SysalinUser user;
        public int rank;

        public int points;
        public int appt;
        public int assistedSales;
        public int knocks;

        /// <summary>
        /// Unity loads values serialized under the old field name "sites" into sits.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("sites")] 
        public int sits;
        public int sales;
    }

    /// <summary>
    /// Holds one invite as sent to Edit; Edit reads only UserUuid from it.
    /// </summary>
    public class InviteStatusData
    {
        public string Name;
        public string UserUuid;
        public int UserStatus;

        public InviteStatusData(string userUuid, string name, int userStatus)
        {
            UserUuid = userUuid;
            Name = name;
            UserStatus = userStatus;
        }
    }
}
