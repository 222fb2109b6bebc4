/*
 * Fills one chat bubble with a message's sender, text, timestamp and sender avatar, and shows at
 * most one of three status marks.
 */
using Chat.Parsers;
using Leaderboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Chat
{
    public class SetMessageTextController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _senderName, _message, _createdTs;
        [SerializeField] private ImageLoader imageloader;

        [Space(10f)]
        [Header("Status Indicators")]
        [SerializeField] private Image Success, Error, Waiting;

        public void SetData(Message chatMessageData)
        {
            // Each bubble's GameObject carries its message's uuid as its name.
            name = chatMessageData.uuid;

            _senderName.text = chatMessageData.senderName;
            _message.text = chatMessageData.message;
            _createdTs.text = chatMessageData.createdTs;

            // The avatar address is built from the sender uuid, not from senderAvatar, and
            // requested at size 256.
            imageloader.SetImageURL(Utilities.GetUserAvatarURL(chatMessageData.sender), 256);
        }

        public void ChangeStatus(MessageStatus status)
        {
            // All three marks are hidden first, so the switch leaves at most one visible; a status
            // not listed leaves none showing.
            Success.gameObject.SetActive(false);
            Error.gameObject.SetActive(false);
            Waiting.gameObject.SetActive(false);

            switch (status)
            {
                default:
                    break;
                case MessageStatus.SUCCESS:
                    Success.gameObject.SetActive(true);
                    break;
                case MessageStatus.ERROR:
                    Error.gameObject.SetActive(true);
                    break;
                case MessageStatus.WAITING:
                    Waiting.gameObject.SetActive(true);
                    break;
            }
        }
    }
}
