/*
 * Shows one participant's row on a score table: rank, name, avatar and five counters. SetData
 * stores the data and fills every field. SetPositionIndex can be called separately to re-rank a
 * row.
 */
using UnityEngine;
using Leaderboard;
using TMPro;
using UnityEngine.UI;

namespace UI.CompetitionSection
{
    public class UserScoreTab : MonoBehaviour
    {
        public ParticipantData participantData;
        
        
        [Header("UI")]
        [SerializeField] CanvasGroup tabBg;
        [SerializeField] Image trophyIcon;

        [Space(10)]
        [SerializeField] TMP_Text rankText;
        [SerializeField] ImageLoader userIcon;
        [SerializeField] TMP_Text usernameText;
        
        [Space(10)]
        [SerializeField] TMP_Text pointsText;
        [SerializeField] TMP_Text apptText;
        [SerializeField] TMP_Text knocksText;
        [SerializeField] TMP_Text sitesText;
        [SerializeField] TMP_Text salesText;

        
        public void SetData(ParticipantData data)
        {
            participantData = data;
            SetPositionIndex(data.rank);
            usernameText.text = data.user?.label;
            pointsText.text = data.points.ToString();
            apptText.text = data.appt.ToString();
            knocksText.text = data.knocks.ToString();
            sitesText.text = data.sits.ToString();
            salesText.text = data.sales.ToString();
            
            // The second argument, 256, is passed to the image loader alongside the URL.
            if (data.user != null) userIcon.SetImageURL(data.user.imgLink, 256);
        }

        public void SetPositionIndex(int number)
        {
            rankText.text = number.ToString();
            // Only rank 1 shows the trophy; every other rank, including 0 or negative values,
            // hides it.
            trophyIcon.enabled = number == 1 ? true : false;
        }

        public void SetTabColor(Color color)
        {
            // Only the color's alpha is used, as the opacity of the row background.
            tabBg.alpha = color.a;
        }
    }
}
