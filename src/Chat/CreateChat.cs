/*
 * Lets the user pick people for a new conversation and creates it. The picker's close event
 * rebuilds the selected-user rows, shows the group-name field only when more than one user is
 * picked and shows the empty placeholder when none is. Create fills a CreateChatPayload, naming a
 * group after the typed name or a direct chat as the two uuids joined by "::". A coroutine sends
 * it, refreshes the conversation list and opens the new channel from SysalinChatAPI.UserData.
 * Enabling the window resets the payload, selection and inputs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using AdvancedInputFieldPlugin;
using Chat.Parsers;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Chat
{
    public class CreateChat : MonoBehaviour
    {
        [SerializeField] private ChatUserListHandler chatUsersWindow;
        [SerializeField] private ChatChannelWindow chatWindow;

        [Space(10f)]
        [SerializeField] private UserSelectToggle userSelectTogglePrefab;
        [SerializeField] private Transform newChatUsersTransform;

        [Space(10f)]
        [SerializeField] private UserMultiPicker userPicker;

        [SerializeField] private GameObject EmptyWindow;

        [Space(10f)]
        [SerializeField] private GameObject groupName;
        [SerializeField] private AdvancedInputField groupNameTextField;

        [SerializeField] private Button submitButton;

        [SerializeField] private UiFadeAlpha selfUiFadeAlpha;

        /// <summary>
        /// Uuids from the last picker close, also handed back to the picker as the preselection.
        /// </summary>
        private List<string> _selectedUuids = new List<string>();

        private CreateChatPayload _newchatPayload;

        public void OpenUserSelection()
        {
            userPicker.Open(_selectedUuids, UserMultiPicker.DisplayType.UsersOnly);
        }

        private void Start()
        {
            // Both handlers run on each close: the first stores and draws the selection, the
            // second toggles the group name and the placeholder.
            userPicker.OnSelectionClose += (List<string> uuids) => UpdateUserSelection(uuids);
            userPicker.OnSelectionClose += (List<string> uuids) =>
            {
                groupName.SetActive(uuids.Count > 1);
                EmptyWindow.SetActive(uuids.Count == 0);
            };
        }

        private void OnEnable()
        {
            EmptyWindow.SetActive(true);
            ClearData();
        }

        private void UpdateUserSelection(List<string> uuids)
        {
            _selectedUuids = uuids;
            Helper.DestroyChilds(newChatUsersTransform);
            foreach (string uuid in uuids)
            {
                UserSelectToggle user = Instantiate(userSelectTogglePrefab, newChatUsersTransform);
                // The indexer needs each picked uuid to be present in SysalinAPI.users.
                user.SetData(SysalinAPI.users[uuid]);
                user.name = uuid;
            }
        }

        public void Create()
        {
            // The name is required only while the group field is visible, which happens for two or
            // more picked users.
            if(groupName.activeSelf && groupNameTextField.Text == string.Empty)
            {
                Notification.Instance.ShowMessage(Data.ErrorMessages.EnterValidGroupName);
                return;
            }

            if(_selectedUuids.Count > 1)
            {
                _newchatPayload.Channel.Name = groupNameTextField.Text;
                _newchatPayload.Channel.Direct = false;
            }
            else
            {
                // Direct name format "creator::other", the form ChatChannelWindow splits to find
                // the title; First needs at least one selected uuid.
                _newchatPayload.Channel.Name = SysalinAPI.DefaultUser.uuid + "::" + _selectedUuids.First();
                _newchatPayload.Channel.Direct = true;
            }

            _newchatPayload.Channel.CreatedUserUuid = SysalinAPI.DefaultUser.uuid;
            StartCoroutine(CreateChatAPI());
        }

        private IEnumerator CreateChatAPI()
        {
            yield return SysalinChatAPI.CreateNewChat(_selectedUuids, _newchatPayload);
            chatUsersWindow.RefreshUsersList();
            // A null UserData after the request counts as failure, and the user is asked to try
            // again.
            if(SysalinChatAPI.UserData != null)
            {
                selfUiFadeAlpha.Hide();
                chatWindow.LoadChannel(SysalinChatAPI.UserData);
            }
            else
            {
                Notification.Instance.ShowError(Data.ErrorMessages.TryAgain);
            }
        }

        private void ClearData()
        {
            // A fresh payload, so values from an earlier creation don't carry over.
            _newchatPayload = new CreateChatPayload();
            _selectedUuids?.Clear();
            Helper.DestroyChilds(newChatUsersTransform);
            groupNameTextField.SetText(string.Empty, false);
        }
    }
}
