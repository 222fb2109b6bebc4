/*
 * One row in a lesson list. SetData stores the lesson, the name of the calling page and an
 * optional callback. UpdateUI chooses the completed, video or document icon, sets the name and
 * duration, and sets the lock overlay from LMS.Instance.CurrentCourse. OnClick ignores locked
 * rows, opens the lesson view only for the "CourseViewUI" page, and then runs the callback.
 */
using global::UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.LMS
{
    [RequireComponent(typeof(Button))]
    public class LessonButton : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text lessonName;
        [SerializeField] private TMP_Text duration;
        [SerializeField] private ObjectHighlightOnHover objectHighlightOnHover;
        [SerializeField] private GameObject _lockContainer;

        private LessonData data;
        private string pageName;

        private System.Action CustomAction;

        public LessonData GetLessonData()
        {
            return data;
        }

        public void SetData(LessonData _data, string _pageName, System.Action OnActionComplete = null)
        {
            data = _data;
            pageName = _pageName;
            CustomAction = OnActionComplete;
            UpdateUI();
        }

        private void UpdateUI()
        {
            if (data == null) return;

            if (data.isCompleted)
            {
                icon.sprite = LMS.Instance.lessonCompleteIcon;
            }
            else
            {
                // LessonData stores the type in lowercase, so "Video" from the server matches; any
                // other type gets the document icon.
                icon.sprite = (data.lessonType == "video") ? LMS.Instance.videoLessonIcon : LMS.Instance.docLessonIcon;
               
            }

            lessonName.text = data.lessonName;
            // Shows the raw duration number followed by " Mins".
            duration.text = data.GetMintDuration();
            // CurrentCourse must already be set, as CourseViewUI.Open does before lessons are
            // listed.
            var sequence = LMS.Instance.CurrentCourse.GetTakenLessonsCount();
            // A locked course locks every lesson. Otherwise a lesson opens only up to one past the
            // reached sequence: with Sequence 2, lessons 1 to 3 open and 4 onwards lock.
            _lockContainer.SetActive(LMS.Instance.CurrentCourse.isLocked || data.orderNumber > sequence + 1);
        }

        /// <summary>
        /// HighlightButton and RemoveHighlight are a pair that run the same two steps in opposite
        /// order.
        /// </summary>
        public void HighlightButton()
        {
            objectHighlightOnHover.Highlight();
            objectHighlightOnHover.SetActive(false);
        }

        public void RemoveHighlight()
        {
            objectHighlightOnHover.SetActive(true);
            objectHighlightOnHover.Normal();
        }

        public void OnClick()
        {
            // The overlay's active state is the lock test, so a locked row does nothing, and its
            // callback does not run either.
            if (_lockContainer.activeSelf)
            {
                return;
            }
            // Other pages get only the callback.
            if (pageName == "CourseViewUI")
            {
                LMS.Instance.OpenLessonsView(data);
            }

            CustomAction?.Invoke();
        }
    }
}
