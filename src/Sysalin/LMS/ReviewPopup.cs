/*
 * Collects a star rating and a comment for the current course and publishes them. Open resets the
 * popup to five stars and empty text. PostReview sends the review and, on success, raises the
 * static OnReviewPosted event, which the review list uses to reload.
 */
using System;
using System.Collections;
using AdvancedInputFieldPlugin;
using Sysalin.UI.Animations;
using UnityEngine.EventSystems;

namespace Sysalin.LMS
{
    using UnityEngine;
    [RequireComponent(typeof(CanvasGroup))]
    public class ReviewPopup : UIBehaviour
    {
        [SerializeField]
        private UIModalTweenerController _popupAnimationController;
        [SerializeField]
        private AdvancedInputField reviewDescriptionText;

        [Space(10)]
        [SerializeField]
        private StarRatingDisplay starRatingDisplay;

        private int _userRating;
        /// <summary>
        /// Applied on every Open, so _userRating is zero only if a star button passes 0.
        /// </summary>
        const int k_defaultStarCount = 5;

        public static event Action<CourseData, int> OnReviewPosted;

        public void Open()
        {
            ResetPopup();
            gameObject.SetActive(true);
            _popupAnimationController.Open();
        }

        public void PostReview()
        {
            // A post is refused only when both the rating and the comment are empty; either one
            // alone is enough.
            if (_userRating == 0 && reviewDescriptionText.Text == string.Empty)
            {
                Notification.Instance.ShowMessage("You haven't given rating, please do rate or click cancel.");
                return;
            }
            
            StartCoroutine(PostMyReview());
        }

        private IEnumerator PostMyReview()
        {
            yield return API.SysalinLMSAPI.PublishReview(LMS.Instance.CurrentCourse, _userRating ,reviewDescriptionText.Text);

            // The API's result flag decides success; on failure the popup stays open so the user
            // can retry.
            if (!API.SysalinLMSAPI.isRaited)
            {
                Notification.Instance.ShowMessage(
                    "Network error, please try again or check your internet connection.");
                yield break;
            }
            
            // Ratings of 3 or more get the thank-you message, and lower ones get the feedback
            // message.
            Notification.Instance.ShowMessage(_userRating >= 3 ? "Thanks for rating us." : "Thanks for the feedback. We will try to improve the course more.");
            OnReviewPosted?.Invoke(LMS.Instance.CurrentCourse, _userRating);
            Close();
        }

        public void Close()
        {
            _popupAnimationController.Close();
        }
        /// <summary>
        /// Review Popup UIコンポーネント: StarButton
        /// </summary>
        public void StarRating(int starCount)
        {
            _userRating = starCount;
            starRatingDisplay.SetChangeReviewStars(starCount);
        }

        private void ResetPopup()
        {
            _userRating = k_defaultStarCount;
            starRatingDisplay.SetChangeReviewStars(k_defaultStarCount);
            reviewDescriptionText.Text = "";
        }
    }
}
