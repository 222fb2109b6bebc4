using System;
using Chat.Parsers;
using Leaderboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Chat
{
    /// <summary>
    /// One conversation row. The GameObject is named after the channel uuid, so the list handler
    /// can find it by name with Transform.Find.
    /// </summary>
    public class ChatUserListItemController : MonoBehaviour
    {
        [SerializeField] private ImageLoader profilephoto;
        [SerializeField] private GameObject newMessageIndicator;
        [SerializeField] private TMP_Text username, subtitle;
        [SerializeField] private Transform isActive;
        [SerializeField] private Button button;

        public void SetData(ChatUserData userData, Action onClick)
        {
            if (userData == null) return;

            name = userData.channelUuid;

            username.text = userData.receiverName;
            subtitle.text = "Click to open the chat";

            profilephoto.SetImageURL(Utils.Utilities.GetUserAvatarURL(userData.receiverUuid), 256);

            // Any unread count above zero shows the marker; it is cleared when the row is tapped.
            if (userData.notificationCount > 0) SetNewMessageIndicator(true);
            else SetNewMessageIndicator(false);

            // The earlier data's action is removed first, so a recycled row opens only its own.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                SetNewMessageIndicator(false);
                onClick?.Invoke();
            });
        }

        public Button GetButton()
        {
            return button;
        }

        public void SetNewMessageIndicator(bool indicator)
        {
            newMessageIndicator.SetActive(indicator);
        }
    }
}
