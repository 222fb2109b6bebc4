/*
 * Displays one chat channel: its title, its message history and an input for sending new messages.
 * LoadChannel activates the window and runs a coroutine that clears old content, prepares a
 * reusable outgoing Message from the ChatUserData and fetches the history through SysalinChatAPI.
 * It then instantiates a sent or received bubble for each entry. The input field writes every
 * change into the outgoing Message; SendMessage stamps it, shows it at once and hands it with its
 * bubble to SysalinChatAPI.SendMessageCoroutine. ChannelUuid is public so ChatUserListHandler can
 * route incoming messages here, and it is emptied when the window is disabled.
 */
using System.Collections;
using API;
using Chat.Parsers;
using AdvancedInputFieldPlugin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Chat
{
    public class ChatChannelWindow : MonoBehaviour
    {
        [System.NonSerialized] 
        public string ChannelUuid = string.Empty;

        /// <summary>
        /// The running load coroutine, or null once a load has finished.
        /// </summary>
        private Coroutine _coroutineLock;
        private bool _isGroup;

        /// <summary>
        /// One Message object reused for every send in the current channel; SendMessageSetup
        /// refills its addressing fields per channel.
        /// </summary>
        private Message _sendChatMessageDetails;

        [SerializeField] private SetMessageTextController sendMessagePrefab;
        [SerializeField] private SetMessageTextController recieveMessagePrefab;

        [SerializeField] private Transform chatContentWindow;

        [SerializeField] private AdvancedInputField messageInputArea;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private GameObject loadingWindow;

        [SerializeField] private Button deleteText;

        [Space(10f)]
        [SerializeField] private Button channelInfoButton;
        [SerializeField] private ChannelInfo channelInfo;

        private void Awake()
        {
            channelInfoButton.onClick.AddListener(() =>
            {
                channelInfo.ShowInfo(ChannelUuid);
            });
            deleteText.onClick.AddListener(ClearMessageTextArea);
        }

        public void LoadChannel(ChatUserData userData)
        {
            // Coroutines cannot start on an inactive GameObject, so the window is activated before
            // StartCoroutine.
            ShowChannelWindow();

            // Stopping the earlier load keeps a slow response for a previous channel from filling
            // this window.
            if (_coroutineLock != null) StopCoroutine(_coroutineLock);
            _coroutineLock = StartCoroutine(LoadChannelInternal(userData));
        }

        private IEnumerator LoadChannelInternal(ChatUserData userData)
        {
            ClearData();
            // A receiverUuid of "ALL" marks a group channel; it decides the receiver and
            // channelType of outgoing messages.
            _isGroup = userData.receiverUuid == "ALL";
            SendMessageSetup(userData);
            titleText.text = GetChannelName(userData);
            ChannelUuid = userData.channelUuid;

            ShowLoadingWindow();
            ShowChannelWindow();

            yield return SysalinChatAPI.GetChatMessages(ChannelUuid);
            DisplayMessagesToUI();
            
            HideLoadingWindow();
            _coroutineLock = null;
        }

        private void DisplayMessagesToUI()
        {
            // Every fetched message is shown with the success mark.
            foreach (Message item in SysalinChatAPI.MessagesList)
            {
                SetMessageTextController newMessage = CreateMessage(item);
                newMessage.ChangeStatus(MessageStatus.SUCCESS);
            }
        }
        
        public SetMessageTextController CreateMessage(Message chatMessageData)
        {
            // Messages whose sender is the signed-in user use the sent prefab and all others use
            // the received one; both are parented to the chat content.
            SetMessageTextController newMsg = chatMessageData.sender == SysalinAPI.DefaultUser.uuid
                ? Instantiate(sendMessagePrefab, chatContentWindow)
                : Instantiate(recieveMessagePrefab, chatContentWindow);
            newMsg.SetData(chatMessageData);
            return newMsg;
        }

        private void SendMessageSetup(ChatUserData userData)
        {
            if (_sendChatMessageDetails == null) _sendChatMessageDetails = new Message();
            _sendChatMessageDetails.receiver = _isGroup ? "ALL" : userData.receiverUuid;
            _sendChatMessageDetails.channelUuid = userData.channelUuid;
            _sendChatMessageDetails.sender = SysalinAPI.DefaultUser.uuid;
            _sendChatMessageDetails.senderName = SysalinAPI.userFirstName + " " + SysalinAPI.userLastName;
            _sendChatMessageDetails.channelType = _isGroup ? "ALL" : "direct";
            _sendChatMessageDetails.senderAvatar = "blank.png";

            // Listeners from the previous channel are removed so only one lambda writes into the
            // shared Message.
            messageInputArea.OnValueChanged.RemoveAllListeners();
            messageInputArea.OnValueChanged.AddListener((string newValue) =>
            {
                _sendChatMessageDetails.message = newValue;
            });
        }

        public void SendMessage()
        {
            // The text comes from the input listener, so an untouched or cleared field counts as
            // empty.
            if (string.IsNullOrEmpty(_sendChatMessageDetails.message))
            {
                Notification.Instance.ShowError("Empty Text");
                return;
            }
            // Each message gets a new uuid, so two identical messages stay two messages.
            _sendChatMessageDetails.uuid = System.Guid.NewGuid().ToString();
            // Local time, formatted as abbreviated month, day, four-digit year and 12-hour time
            // with an AM/PM designator.
            _sendChatMessageDetails.createdTs = System.DateTime.Now.ToString("MMM d, yyyy h:mm:ss tt");
            
            // The bubble is shown before the request and passed to the send coroutine along with
            // the Message.
            SetMessageTextController sendmessageform = CreateMessage(_sendChatMessageDetails);

            StartCoroutine(SysalinChatAPI.SendMessageCoroutine(_sendChatMessageDetails, sendmessageform));
            ClearMessageTextArea();
        }

        private void ClearData()
        {
            ClearMessageTextArea();
            Helper.DestroyChilds(chatContentWindow.transform);
        }

        private string GetChannelName(ChatUserData userData)
        {
            if (userData.direct)
            {
                // Direct channel names hold two user uuids joined by "::", the form CreateChat
                // builds, and the title is the label of whichever uuid is not the signed-in user.
                // Example: "me::them" with me signed in shows the label of them.
                string[] user = userData.receiverName.Split("::");
                if (user[0] == SysalinAPI.DefaultUser.uuid)
                {
                    if (!SysalinAPI.users.TryGetValue(user[1], out SysalinUser selecteduser)) return "User Not Found";
                    return selecteduser.label;
                }
                else if (user[1] == SysalinAPI.DefaultUser.uuid)
                {
                    if (!SysalinAPI.users.TryGetValue(user[0], out SysalinUser selecteduser)) return "User Not Found";
                    return selecteduser.label;
                }
                else
                {
                    // Neither half matches the signed-in user, so no title can be chosen and null
                    // is returned.
                    Debug.Log("Some Issue with the API!");
                    return null;
                }
            }
            else return userData.receiverName;
        }

        private void OnDisable()
        {
            // Emptying the uuid stops ChatUserListHandler from matching incoming messages to this
            // hidden window.
            ChannelUuid = string.Empty;
        }

        public void ShowChannelWindow() => gameObject.SetActive(true);
        
        public void CloseChannelWindow() => gameObject.SetActive(false);

        private void ShowLoadingWindow() => loadingWindow.SetActive(true);

        private void HideLoadingWindow() => loadingWindow.SetActive(false);

        private void ClearMessageTextArea() => messageInputArea.SetText(string.Empty, true);
    }
}
