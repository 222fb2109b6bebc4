/*
 * Opens a popup that summarizes one competition: its name, participant count, the four reward
 * values, a top-score figure and the number of pending invitations. Open stores the invitation
 * list, fills the fields and then starts the modal tween; SetData can also be called alone to
 * refresh the fields against the most recently stored list.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Sysalin.UI.Animations;

namespace UI.CompetitionSection
{
    public class TournamentDetailsPanel : MonoBehaviour
    {
        [SerializeField] UIModalTweenerController _popupAnimationController;
        [SerializeField] TMP_Text namePlacement;

        [Space(10)]
        [SerializeField] TMP_Text participantCount;
        [SerializeField] TMP_Text pendingRequestCount;
        [SerializeField] TMP_Text bestScore;
        
        [Space(10)]
        [SerializeField] TMP_Text _winningScoreText;
        [SerializeField] TMP_Text _secondScoreText;
        [SerializeField] TMP_Text _thirdScoreText;
        [SerializeField] TMP_Text _participantScoreText;

        List<InviteStatusData> _listOfInvites = new List<InviteStatusData>();
        
        CompetitionData currentData;
        
        public void Open(CompetitionData data, List<InviteStatusData> listOfInvites)
        {
            // The list must be stored before SetData runs, because UpdatePendingInviteSection
            // counts from this field; otherwise the count would come from the previous list.
            _listOfInvites = listOfInvites;
            SetData(data);
            _popupAnimationController.Open();
        }

        public void Close()
        {
            _popupAnimationController.Close();
        }

        public void SetData(CompetitionData data)
        {
            currentData = data;
            namePlacement.text = data.name;
            // This reads currentData, assigned just above; participants must not be null.
            participantCount.text = currentData.participants.Count.ToString();
            _winningScoreText.text = data.winner_reward.ToString();
            _secondScoreText.text = data.second_reward.ToString();
            _thirdScoreText.text = data.third_reward.ToString();
            _participantScoreText.text = data.participation_reward.ToString();
            
            UpdateTopScorerField();
            UpdatePendingInviteSection();
        }
        
        void UpdateTopScorerField()
        {
            bestScore.text = currentData.GetTopScorer().ToString();
        }

        void UpdatePendingInviteSection()
        {
            // Only invitations with UserStatus exactly 0 are counted. For statuses {0, -1, 0, 1}
            // the text shows 2.
            var sum = 0;
            foreach (var inv in _listOfInvites)
            {
                if (inv.UserStatus == 0)
                    sum++;
            }

            pendingRequestCount.text = sum.ToString();
        }
    }
}
