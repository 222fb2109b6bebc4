/*
 * Implements a popup picker of users and teams taken from SysalinAPI: Init creates one
 * UserSelectToggle per user, optionally skipping the default user, and one per team, only once per
 * picker. The current DisplayType decides which toggles count as active. Only active toggles are
 * shown, selected by Open or select-all, and returned by SelectedUsers. Typing in the search field
 * hides active toggles whose label does not contain the text. Close reports the selected ids
 * through OnSelectionClose, while Cancel closes without reporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using API;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UserMultiPicker : MonoBehaviour
    {
        [SerializeField] private AdvancedInputField search;
        [SerializeField] private UserSelectToggle userPrefab;
        [SerializeField] private Transform userParent;
        [SerializeField] private bool excludeYourself;
        [SerializeField] private bool selectedByDefault;
        [Space(10)]
        [SerializeField] private UIModalTweenerController _popupAnimationController;
        [SerializeField] private Toggle _selectionToggle;
        [SerializeField] private TMP_Text _toggleText;

        public List<string> SelectedUsers
        {
            get
            {
                // Before Init there are no toggles, so an empty list is returned.
                if (_allUsers == null) return new List<string>();

                // Visibility is not checked, so selected toggles hidden by the search filter or by
                // DisableUsers are still returned.
                return _allUsers
                    .Where(u => IsActive(u) && u.IsSelected)
                    .Select(u => u.Item.uuid)
                    .ToList();
            }
        }
        public event Action<List<string>> OnSelectionClose;

        private bool _isInit = false;
        private List<UserSelectToggle> _allUsers;

        public bool IsActive(UserSelectToggle toggle)
        {
            switch (_displayType)
            {
                case DisplayType.UsersOnly:
                    return toggle.Item is API.SysalinUser;
                case DisplayType.TeamsOnly:
                    return toggle.Item is API.SysalinTeam;
                case DisplayType.UsersAndTeams:
                    return true;

                default:
                    // Only reached by values outside the enum, and treated like UsersOnly.
                    return toggle.Item is API.SysalinUser;
            }
        }

        /// <summary>
        /// Clears every selection, users and teams alike, then empties the search and reapplies
        /// visibility for the current display type.
        /// </summary>
        public void Reset()
        {
            Init();

            foreach (UserSelectToggle user in _allUsers)
            {
                user.SetSelected(false);
            }

            search.SetText(string.Empty, false);

            foreach (UserSelectToggle user in _allUsers)
            {
                user.gameObject.SetActive(IsActive(user));
            }
        }

        public void Init()
        {
            if (_isInit) return;

            // Toggles are created only once, so later changes to SysalinAPI's user and team lists
            // are not picked up; both guards also keep the search listener from being added twice.
            if (_allUsers != null) return; // Users are already allocated.
            _isInit = true;

            _allUsers = new List<UserSelectToggle>();
            search.SetText(string.Empty, false);

            foreach (SysalinUser user in SysalinAPI.users.Values)
            {
                if (excludeYourself && user.uuid == SysalinAPI.DefaultUser.uuid) continue;
                UserSelectToggle userButton = Instantiate(userPrefab, userParent);
                userButton.SetData(user);
                userButton.SetSelected(selectedByDefault);
                _allUsers.Add(userButton);
            }

            foreach (SysalinTeam team in SysalinAPI.teams)
            {
                UserSelectToggle userButton = Instantiate(userPrefab, userParent);
                userButton.SetData(team);
                userButton.SetSelected(selectedByDefault);
                _allUsers.Add(userButton);
            }

            search.OnValueChanged.AddListener(FilterUser);
        }

        private void FilterUser(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                foreach (UserSelectToggle user in _allUsers)
                {
                    user.gameObject.SetActive(IsActive(user));
                }
                return;
            }

            foreach (UserSelectToggle user in _allUsers)
            {
                // Case-insensitive substring match on the label, so a search for ann matches any
                // label containing Ann or ANN.
                user.gameObject.SetActive(IsActive(user) && user.Item.label.Contains(filter, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        private DisplayType _displayType = DisplayType.UsersOnly;
        public enum DisplayType
        {
            UsersOnly,
            TeamsOnly,
            UsersAndTeams
        }

        /// <summary>
        /// Only open users, teams displayed.
        /// </summary>
        public void Open()
        {
            Open(DisplayType.UsersOnly);
        }

        /// <summary>
        /// Open with a type of display method.
        /// </summary>
        public void Open(DisplayType displayType)
        {
            // SelectedUsers is read before _displayType changes, so it holds ids that were active
            // under the previous display type; Open then keeps only those that are active under
            // the new one.
            Open(SelectedUsers, displayType);
        }
        /// <summary>
        /// Open the user picker with specific user selected, this also controls the display type.
        /// </summary>
        /// <param name="selectedUsers"></param>
        /// <param name="displayType"></param>
        public void Open(List<string> selectedUsers, DisplayType displayType = DisplayType.UsersOnly)
        {
            // Force init before open this page.
            if (!_isInit) Init();

            _displayType = displayType;
            search.SetText(string.Empty, false);

            // Visibility is reset before selection, which undoes any earlier DisableUsers call.
            ActiveAllUsers();
            if (_selectionToggle != null) _selectionToggle.isOn = false;

            foreach (UserSelectToggle user in _allUsers)
            {
                // Ids in the list that belong to inactive toggles are ignored, and every other
                // toggle is unselected.
                user.SetSelected(IsActive(user) && selectedUsers.Contains(user.Item.uuid));
            }

            // Open with popup animation controller.
            _popupAnimationController.Open();
        }

        /// <summary>
        /// Reset the entirery of user select toggle panel.
        /// </summary>
        public void ActiveAllUsers()
        {
            foreach (UserSelectToggle user in _allUsers)
            {
                user.SetActive(IsActive(user));
            }
        }

        /// <summary>
        /// Disable users from interactable UI, making them no longer selectable
        /// on the open picker.
        /// </summary>
        /// <param name="selectedUsers"></param>
        public void DisableUsers(List<string> selectedUsers)
        {
            foreach (UserSelectToggle user in _allUsers)
            {
                // Matching toggles are hidden by deactivating their GameObject; a later search
                // change, Reset or Open shows them again.
                if (selectedUsers.Contains(user.Item.uuid))
                {
                    user.SetActive(false);
                }
            }
        }

        public void Cancel()
        {
            _popupAnimationController.Close();
        }

        public void Close()
        {
            _popupAnimationController.Close();
            OnSelectionClose?.Invoke(SelectedUsers);
        }

        public void OnToggleChange(bool status)
        {
            // The label uses TMP's br tag for a line break.
            _toggleText.text = status ? "Unselect<br>All" : "Select<br>All";

            foreach (UserSelectToggle user in _allUsers)
            {
                // Applies to every active toggle, including those hidden by the current search.
                if (IsActive(user))
                {
                    user.SetSelected(status);
                }
            }
        }
    }
}
