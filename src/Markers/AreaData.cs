/*
 * Displays and edits the details of one area list entry (AreaScroll) in a panel. Start waits for
 * API initialization, then fills the user and team dropdowns and builds index-to-uuid maps for
 * them. ShowAreaData copies an entry's fields into the texts and dropdowns, and Save writes the
 * edits back into that same entry object. Save then pushes the entry to its local SysalinArea and
 * saves it, or only sends the description when no local area exists. Finally it raises onAreaSave
 * and hides the panel. The team toggle decides whether a team or a list of users is kept on save;
 * the other is cleared.
 */
namespace Markers {
    using AdvancedInputFieldPlugin;
    using Core;
    using CustomDropdown;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using TMPro;
    using UI.Effects;
    using UnityEngine;
    using UnityEngine.UI;
    using Utils;
    using static API.SysalinAPI;

    public class AreaData : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI areaNameTop = default;
        [SerializeField] TextMeshProUGUI areaDateTop = default;
        [SerializeField] TextMeshProUGUI areaLat = default;
        [SerializeField] TextMeshProUGUI areaLong = default;
        [SerializeField] AdvancedInputField areaName = default, areaDescription = default;
        [SerializeField] Sprite noneSprite = default;
        [SerializeField] Color noneColor = default;
        [SerializeField] TMP_Dropdown_Modified areaUser = default,
            areaTeam = default;
        [SerializeField] Toggle teamToggle = default;
        [SerializeField] UiFadeAlpha teamEditAlpha = default, areaSalesEditAlpha = default;
        [SerializeField] UiFadeAlpha dataObject = default;
        public GameObject _loadObject = default;

        /// <summary>
        /// Maps dropdown position to user uuid; key 0 holds the empty "None" entry, so a lookup
        /// that ends with key 0 means no match.
        /// </summary>
        private Dictionary<int, string> _users;
        private Dictionary<int, string> _teams;
        /// <summary>
        /// Entry last passed to ShowAreaData; Save edits it in place, so ShowAreaData must run
        /// before Save.
        /// </summary>
        private AreaScroll _areaData;
        public event System.Action<AreaScroll> onAreaSave;

        private IEnumerator Start()
        {
            // The dropdowns are built from SalesAndSetterUsers and teams, so they are filled only
            // after initialization is reported.
            yield return new WaitUntil(() => API.SysalinAPI.IsInitialized);
            InitializeSalesRepDropdown();
            InitializeTeamDropdown();
            areaName.OnValueChanged.AddListener(UpdateName);
            // Set before the listener is attached, so this reset does not run OnTeamToggle.
            teamToggle.isOn = false;
            teamToggle.onValueChanged.AddListener(OnTeamToggle);
        }

        private void InitializeSalesRepDropdown()
        {
            // Keys follow creation order after the reserved 0, e.g. the third user created gets
            // key 3.
            var i = 0;
            _users = new Dictionary<int, string>();
            _users[i] = string.Empty;
            areaUser.ClearAllOptions();
            foreach (var user in API.SysalinAPI.SalesAndSetterUsers)
            {
                areaUser.CreateItemPrefab(
                    user.label,
                    user.uuid,
                    color: user.color,
                    imgUrl: user.imgLink);
                i++;
                _users[i] = user.uuid;
            }
            areaUser.InitializeDropdownOptions(false);
            areaUser.SetValue("None");
        }

        private void InitializeTeamDropdown()
        {
            var i = 0;
            // Same layout as _users: key 0 is empty and teams take keys 1..n in creation order.
            _teams = new Dictionary<int, string>
            {
                [i] = string.Empty,
            };
            areaTeam.ClearAllOptions();
            foreach (var team in API.SysalinAPI.teams)
            {
                areaTeam.CreateItemPrefab(
                    team.label,
                    team.uuid,
                    noneSprite,
                    noneColor);
                i++;
                _teams[i] = team.uuid;
            }
            areaTeam.InitializeDropdownOptions(false);
            areaTeam.SetValue("None");
        }

        private void OnTeamToggle(bool isOn)
        {
            if (isOn)
            {
                teamEditAlpha.Show();
                areaSalesEditAlpha.Hide();
            }
            else
            {
                teamEditAlpha.Hide();
                areaSalesEditAlpha.Show();
            }
        }

        private void UpdateName(string newName) => areaNameTop.text = newName;

        public void ShowAreaData(AreaScroll areaData)
        {
            _loadObject.SetActive(true);
            _areaData = areaData;
            areaNameTop.text = areaData.label;
            areaName.Text = areaData.label;
            areaDescription.Text = areaData.descript;
            // A blank or whitespace date shows the placeholder instead.
            areaDateTop.text = string.IsNullOrWhiteSpace(areaData.date) ? _noDate : areaData.date;
            // Numbers use Helper.UsCulture instead of the device culture; y is labelled latitude
            // and x longitude.
            areaLat.text = $"LAT: {areaData.coords.y.ToString(Helper.UsCulture)}";
            areaLong.text = $"LNG: {areaData.coords.x.ToString(Helper.UsCulture)}";
            // Since Start attached OnTeamToggle, this assignment switches between the team and
            // sales editors whenever it changes the value.
            teamToggle.isOn = !string.IsNullOrWhiteSpace(areaData.team);

            areaUser.ResetAllOptions();
            var users = new List<string>();
            if (areaData.userId == null || areaData.userId.Count == 0)
            {
                areaUser.SetValue("None");
            }
            else
            {
                // An id is kept only if it resolves in SysalinAPI.users and its uuid also appears
                // in _users; a found key of 0 would be the empty entry, so 0 means skip.
                foreach (var u in areaData.userId)
                {
                    if (API.SysalinAPI.users.TryGetValue(u, out var user))
                    {
                        var user_uuid = 0;
                        foreach (var username in _users)
                        {
                            if (username.Value == user.uuid)
                            {
                                user_uuid = username.Key;
                                break;
                            }
                        }
                        if (user_uuid != 0)
                        {
                            users.Add(user.uuid);
                        }
                    }
                }
            }

            if (users.Count > 0)
            {
                areaUser.SetValue(users);
            }
            else
            {
                areaUser.SetValue("None");
            }

            // The team uuid is searched linearly in _teams and the dropdown gets its index; _teams
            // is null until Start has built it.
            if (string.IsNullOrWhiteSpace(areaData.team))
            {
                areaTeam.SetValue("None");
            }
            else if (_teams != null)
            {
                var team_uuid = 0;
                foreach (var teamname in _teams)
                {
                    if (teamname.Value == areaData.team)
                    {
                        team_uuid = teamname.Key;
                        break;
                    }
                }
                if (team_uuid != 0)
                {
                    areaTeam.SetValue(team_uuid);
                }
                else
                {
                    areaTeam.SetValue("None");
                }               
            }
            else 
            {
                areaTeam.SetValue("None");
            }  

            dataObject.Show();
            _loadObject.SetActive(false);
        }

        public void Save()
        {
            // A blank name or description keeps the previous value instead of clearing it.
            if (!string.IsNullOrWhiteSpace(areaName.Text))
            {
                _areaData.label = areaName.Text;
            }

            if (!string.IsNullOrWhiteSpace(areaDescription.Text))
            {
                _areaData.descript = areaDescription.Text;
            }

            // Users and team are cleared first, so whichever side the toggle does not select ends
            // up empty.
            _areaData.userId = new List<string>();
            _areaData.user = string.Empty;
            _areaData.team = string.Empty;
            // The selected options are used as keys into SysalinAPI.users; keys that do not
            // resolve are dropped.
            var selectedOptions = areaUser.SelectedOptions();

            if (!teamToggle.isOn && selectedOptions.Count > 0)
            {
                foreach (var so in selectedOptions)
                {
                    if (API.SysalinAPI.users.TryGetValue(so, out var value))
                    {
                        _areaData.userId.Add(value.uuid);
                        // Labels are joined with a trailing comma, e.g. users "Ann" and "Bob" give
                        // "Ann,Bob,".
                        _areaData.user += value.label + ",";
                    }
                }
            }
            else if (teamToggle.isOn && areaTeam.value != 0 && _teams.TryGetValue(areaTeam.value, out var team))
            {
                _areaData.team = team;
            }

            // A known local area is updated and fully saved; otherwise only the description is
            // sent for this uuid.
            if (API.SysalinAPI.currentAreas.TryGetValue(_areaData.uuid, out var localArea))
            {
                localArea.SetData(_areaData);
                StartCoroutine(SaveArea(localArea));
            }
            else
            {
                StartCoroutine(API.SysalinAPI.UpdateAreaDecr(_areaData.uuid, _areaData.descript));
            }

            // Raised as soon as the coroutines start, not when they finish.
            onAreaSave?.Invoke(_areaData);
            Back();
        }

        /// <summary>
        /// Each step waits for the previous one: area save, description update, then the offline
        /// store.
        /// </summary>
        IEnumerator SaveArea(API.SysalinArea area)
        {
            yield return API.SysalinAPI.SaveArea(area);
            yield return API.SysalinAPI.UpdateAreaDecr(area.uuid, area.descript);
            yield return Offline.DbAreaSaver.SaveData();
        }

        public void Back()
        {
            dataObject.Hide();
        }
        const string _noDate = "--/--/----";
    }
}
