/*
 * Popup shown when a course is finished. It plays its ripple effect on each enable, opens and
 * closes through the modal tween controller, and closes itself after sending the user to the
 * review popup or the main menu.
 */
using AssetKits.ParticleImage;
using Sysalin.UI.Animations;
using UnityEngine;

namespace Sysalin.LMS
{
    public class CourseCompletionPopup : MonoBehaviour
    {
        [SerializeField] private UIModalTweenerController _popupAnimationController;
        [SerializeField] GameObject reviewButton;

        [Header("Particle Effects")]
        [SerializeField] ParticleImage ripplePS;

        private void OnEnable()
        {
            ripplePS.Play();
        }

        public void Open()
        {
            _popupAnimationController.Open();
        }

        public void Close()
        {
            _popupAnimationController.Close();
        }

        public void OpenReviewPopup()
        {
            // The review popup is opened before this popup starts closing.
            LMS.Instance.reviewPopup.Open();
            Close();
        }

        public void GoToMainMenu()
        {
            LMS.Instance.OpenMainView(0);
            Close();
        }
    }
}
