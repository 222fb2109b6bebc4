/*
 * Fills a result banner with a user name, competition name and date, shows it and restarts its
 * animation; Close only hides the object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace UI.CompetitionSection
{
    public class ResultAnimationUnit : MonoBehaviour
    {
        [SerializeField] Animator _animator;

        [Space(10)]
        [SerializeField] TMP_Text _userName;
        [SerializeField] TMP_Text _competitionName;
        [SerializeField] TMP_Text _dateText;

        public void Open(string userName, string competitionName, string date)
        {
            gameObject.SetActive(true);
            // Rebind resets the Animator's bindings and state, so a reused banner plays its
            // animation again from the start.
            _animator.Rebind();
            _userName.text = userName;
            _competitionName.text = competitionName;
            _dateText.text = date;
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
