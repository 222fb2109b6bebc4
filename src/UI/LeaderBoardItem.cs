/*
 * A leaderboard row derived from UiFadeAlpha that fills the name, score, avatar and rank image
 * from a leaderboard entry. Reset restores placeholder text and default images.
 */
using API;
using UI.Effects;
using UnityEngine;
using Leaderboard;
using TMPro;

namespace UI
{
    public class LeaderBoardItem: UiFadeAlpha
    {
        [SerializeField] private TextMeshProUGUI userName;
        [SerializeField] private TextMeshProUGUI score;
        [SerializeField] private ImageLoader userImage;
        [SerializeField] private ImageLoader rankImage;

        public void SetData(SysalinLeaderBoardItem sysalinLeaderBoardItem)
        {
            userName.text = sysalinLeaderBoardItem.username;
            score.text = sysalinLeaderBoardItem.value;
            // An avatar from the cached user map, found by uuid, wins over the entry's own image
            // link; TryGetValue leaves currentUser null when the uuid is missing.
            SysalinAPI.users.TryGetValue(sysalinLeaderBoardItem.uuid, out var currentUser);
            var imgLink = currentUser != null ? currentUser.imgLink : sysalinLeaderBoardItem.user_img;
            userImage.SetImageURL(imgLink,256);
            rankImage.SetImageURL(sysalinLeaderBoardItem.award_img,256);
            
        }

        public void Reset()
        {
            userImage.SetDefaultImage();
            rankImage.SetDefaultImage();
            userName.text = "None";
            score.text = "--";
            
        }
    }
}
