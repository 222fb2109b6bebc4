/*
 * A leaderboard entry for top places that shows rank, name, score and one avatar, with a
 * background that HighLight turns on and nothing here turns off.
 */
using API;
using Leaderboard;
using TMPro;
using UnityEngine;

namespace UI
{
    public class LeaderBoardTopItem:MonoBehaviour{
        [SerializeField]
        private GameObject highlightBg;
        [SerializeField] private TextMeshProUGUI userName;
        [SerializeField] private TextMeshProUGUI score;

        [SerializeField] private TextMeshProUGUI  rank;

        [SerializeField] private ImageLoader image;

        public void HighLight()
        {
            highlightBg.SetActive(true);
        }

        public void SetData(SysalinLeaderBoardItem item)
        {
            // As in the row item, a cached user found by uuid supplies the avatar link; otherwise
            // the entry's own user_img is used.
            SysalinAPI.users.TryGetValue(item.uuid, out var currentUser);
            rank.text = item.rank.ToString();
            userName.text = item.username;
            score.text = item.value;
            var imgLink = currentUser != null ? currentUser.imgLink : item.user_img;
            image.SetImageURL(imgLink,256);
        }
        
        
    }
}
