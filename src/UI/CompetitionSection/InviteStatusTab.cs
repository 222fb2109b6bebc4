using Leaderboard;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using API;

namespace UI.CompetitionSection
{
    /// <summary>
    /// InviteStatusTab displays the status of each invitation prior to a competition start
    /// </summary>
    public class InviteStatusTab : MonoBehaviour
    {
        [SerializeField] CanvasGroup tabBg;
        [SerializeField] TMP_Text numberText;
        [SerializeField] ImageLoader userIcon;
        [SerializeField] TMP_Text usernameText;
        [SerializeField, Space(10)] TMP_Text inviteStatusText;

        public void SetData(InviteStatusData data)
        {
            SetData(data.UserUuid, data.Name, data.UserStatus);
        }
        
        /// <summary>
        /// Icon is only loaded when the user is already cached in SysalinAPI.users; otherwise the
        /// previous icon stays on a reused tab.
        /// </summary>
        public void SetData(string userUUID, string name, int inviteStatus)
        {
            if (SysalinAPI.users.ContainsKey(userUUID))
            {
                userIcon.SetImageURL(SysalinAPI.users[userUUID].imgLink);
            }

            usernameText.text = name;
            // Only -1 reads as rejected; every other status value, including accepted ones, shows
            // "Pending".
            inviteStatusText.text = inviteStatus == -1 ? "Rejected" : "Pending";
        }
        
        public void SetPositionIndex(int number)
        {
            numberText.text = number.ToString();
        }

        /// <summary>
        /// Only the alpha channel is used; the RGB part of the colour is ignored.
        /// </summary>
        public void SetTabColor(Color color)
        {
            tabBg.alpha = color.a;
        }
    }
}
