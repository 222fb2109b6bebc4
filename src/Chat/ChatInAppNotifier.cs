/*
 * Shows a short in-app banner for an incoming chat message, with the sender's name, text and
 * avatar, and runs the caller's action when the banner is tapped. Each call refills the fields,
 * rebinds the button and starts a timer that hides the banner after chatNotificationAutoCloseTimer
 * seconds. Disabling the object stops pending timers.
 */
using System;
using System.Collections;
using Chat.Parsers;
using Leaderboard;
using TMPro;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace Chat
{
    public class ChatInAppNotifier : MonoBehaviour
    {
        /// <summary>
        /// Seconds before the banner hides itself.
        /// </summary>
        private const int chatNotificationAutoCloseTimer = 10;

        [SerializeField] private UiShowUpMove holder;

        [Header("Message Data Fields")]
        [Space(10f)]
        [SerializeField] private ImageLoader profilephoto;
        [SerializeField] private TMP_Text username, subtitle;
        [SerializeField] private Transform isActive;
        [SerializeField] private Button button;
        public void ShowNotification(Message chatMessage, Action onClick)
        {
            if (chatMessage == null) return;

            holder.Show();

            username.text = chatMessage.senderName;
            subtitle.text = chatMessage.message;

            profilephoto.SetImageURL(chatMessage.senderAvatar, 256);

            // The earlier notice's action is removed first, so a tap runs only this notice's.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // A tap runs the caller's action first and then hides the banner.
                onClick?.Invoke();
                holder.Hide();
            });

            StartCoroutine(AutoClose());
        }

        private IEnumerator AutoClose()
        {
            Debug.Log($"Starting auto close timer -> Chat Notification: {chatNotificationAutoCloseTimer}s");
            yield return new WaitForSeconds(chatNotificationAutoCloseTimer);
            if (gameObject.activeSelf) holder.Hide(); //Idle timer that will automatically hide the notification--
        }

        private void OnDisable()
        {
            // Stops every pending auto-close timer so none fires after the object is enabled
            // again.
            StopAllCoroutines();
        }
    }
}
