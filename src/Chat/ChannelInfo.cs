/*
 * Shows one channel's name, creator and member list, and turns the member selection made in a user
 * picker into add and remove lists for the backend. ShowInfo clears the view, then a coroutine
 * fetches channel details and members through SysalinChatAPI. It feeds the members into
 * OnUserListChange, the same handler the picker calls when it closes. That handler compares the
 * picked uuids with SysalinChatAPI.CurrentMembersList, marks each row as kept, added or removed,
 * and stores the differences that UpdateUsers later sends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using AdvancedInputFieldPlugin;
using UI;
using UI.Effects;
using UnityEngine;
using Utils;

namespace Chat
{
    public class ChannelInfo : MonoBehaviour
    {
        private string _createdUserUuid;
        /// <summary>
        /// The latest selection; after loading it holds the value read from CurrentMembersList, and
        /// the picker opens with it preselected.
        /// </summary>
        private List<string> _modifiedMembersList;

        [SerializeField] private AdvancedInputField channelNameText;
        [SerializeField] private AdvancedInputField createdByTextField;

        [SerializeField] private Transform usersContent;
        [SerializeField] private UserSelectToggleModified userSelectTogglePrefab;

        [SerializeField] private UserMultiPicker multiPicker;

        [SerializeField] private UiFadeAlpha loadingTextWindow;

        /// <summary>
        /// Differences from the last selection, rebuilt on each OnUserListChange and read by
        /// UpdateUsers.
        /// </summary>
        private List<string> _addedMembers;
        private List<string> _removedMembers;

        private string _channelUuid = string.Empty;

        private void Start()
        {
            // The loops in OnUserListChange read this list, so it must exist before any load or
            // picker close.
            if(API.SysalinChatAPI.CurrentMembersList == null) API.SysalinChatAPI.CurrentMembersList = new List<string>();
            // Closing the picker runs the same comparison as a fresh load.
            multiPicker.OnSelectionClose += OnUserListChange;
        }

        public void ModifyUserList()
        {
            multiPicker.Open(_modifiedMembersList, UserMultiPicker.DisplayType.UsersOnly);
        }

        public void ShowInfo(string channelUuid)
        {
            // Set before the coroutine starts because ShowInfoInternal and UpdateUsers read the
            // channel from this field.
            _channelUuid = channelUuid;
            ClearData();
            StartCoroutine(ShowInfoInternal());
        }
        private IEnumerator ShowInfoInternal()
        {
            // Each request is awaited before its result is read from the static SysalinChatAPI
            // fields.
            yield return API.SysalinChatAPI.GetInfoOfGroup(_channelUuid);
            _createdUserUuid = API.SysalinChatAPI.ChannelDetails.CreatedUserUuid;
            channelNameText.Text = API.SysalinChatAPI.ChannelDetails.Name;
            createdByTextField.Text = API.SysalinAPI.users.TryGetValue(_createdUserUuid, out SysalinUser user) ? user.label : "User Not found";

            yield return API.SysalinChatAPI.GetMembersInGroup(_channelUuid);
            _modifiedMembersList = API.SysalinChatAPI.CurrentMembersList;
            // On a fresh load every member is in the picked list, so every row is NONE and both
            // difference lists end empty.
            OnUserListChange(_modifiedMembersList);
        }

        private void OnUserListChange(List<string> newUuids)
        {
            // The loading text stays up while the picked list is empty.
            if (newUuids.Count > 0) loadingTextWindow.Hide();

            if (_addedMembers == null) _addedMembers = new List<string>();
            _addedMembers.Clear();

            if (_removedMembers == null) _removedMembers = new List<string>();
            _removedMembers?.Clear();

            _modifiedMembersList = newUuids;

            List<UserSelectToggleModified> createNewPrefabs = new List<UserSelectToggleModified>();

            // Example: members a, b, c and picked b, c, d give a marked REMOVE, b and c NONE and d
            // ADD, so _removedMembers is [a] and _addedMembers is [d].
            foreach (string uuid in API.SysalinChatAPI.CurrentMembersList)
            {
                UserSelectToggleModified user = Instantiate(userSelectTogglePrefab);
                user.name = uuid;

                if(API.SysalinAPI.users.TryGetValue(uuid, out SysalinUser newUser))
                {
                    user.SetUser(newUser);
                    if (newUuids.Contains(uuid))
                    {
                        user.SetSelected(UserSelectStatus.NONE);
                    }
                    else
                    {
                        _removedMembers?.Add(uuid);
                        user.SetSelected(UserSelectStatus.REMOVE);
                    }
                }
                else
                {
                    // A member missing from SysalinAPI.users gets a placeholder row marked NONE
                    // and is never put in _removedMembers, even if deselected.
                    user.User404();
                    user.SetSelected(UserSelectStatus.NONE);
                }

                createNewPrefabs.Add(user);
            }

            // Every added uuid has to exist in SysalinAPI.users, because the indexer throws on a
            // missing key.
            foreach (string uuid in newUuids)
            {
                if (!API.SysalinChatAPI.CurrentMembersList.Contains(uuid))
                {
                    UserSelectToggleModified user = Instantiate(userSelectTogglePrefab);
                    user.name = uuid;
                    user.SetUser(API.SysalinAPI.users[uuid]);
                    _addedMembers.Add(uuid);
                    user.SetSelected(UserSelectStatus.ADD);
                    createNewPrefabs.Add(user);
                }
            }

            // The new rows were created without a parent, so clearing the container here leaves
            // them untouched; they are attached afterwards.
            Helper.DestroyChilds(usersContent);
            // Rows are ordered by user label; a row whose User is null gets a null key, which the
            // default string order puts first.
            createNewPrefabs = createNewPrefabs.OrderBy(each => each.User?.label).ToList();
            
            foreach(UserSelectToggleModified item in createNewPrefabs)
            {
                item.transform.SetParent(usersContent);
            }
        }
        

        public void UpdateUsers()
        {
            // Sends the lists from the most recent OnUserListChange; before any load both lists
            // are still null.
            API.SysalinChatAPI.UpdateUsersInBackend(_channelUuid, _addedMembers, _removedMembers);
        }

        private void ClearData()
        {
            channelNameText.Text = createdByTextField.Text = string.Empty;
            // Emptying the member list and the row container gives ShowInfoInternal a blank start,
            // and the loading text shows until members arrive.
            API.SysalinChatAPI.CurrentMembersList?.Clear();
            loadingTextWindow.Show();
            _modifiedMembersList?.Clear();
            Helper.DestroyChilds(usersContent);
        }
    }
}
