/*
 * Card for an enrolled course, showing its cover, title, author and progress. Progress is
 * recomputed when data is set and again each time the card is enabled, so a list shown again picks
 * up lessons completed since. Resume opens the course page.
 */
using Leaderboard;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.LMS
{
    public class EnrolledCourseButton : MonoBehaviour
    {
        [SerializeField] ImageLoader coverImagePlacement;
        [SpaceAttribute(10)]
        [SerializeField] TMP_Text courseName;
        [SerializeField] TMP_Text authorName;
        [SpaceAttribute(10)]
        [SerializeField] TMP_Text progressText;
        [SerializeField] Slider progressBar;

        CourseData _data;

        void OnEnable()
        {
            UpdateProgressBar();
        }

        public void SetData(CourseData data)
        {
            _data = data;
            courseName.text = _data.title;
            authorName.text = _data.authorName;
            coverImagePlacement.SetImageURL(_data.coverLink);
            UpdateProgressBar();
        }

        public CourseData GetData()
        {
            return _data;
        }

        void UpdateProgressBar()
        {
            // Nothing to show before SetData has stored a course.
            if (_data == null) return;

            var progress = _data.GetProgress();
            SetProgressBar(progress);
        }

        /// <summary>
        /// The percentage goes straight into the slider value, so the bar fills in proportion only
        /// on a 0–100 slider: 37 shows "37%" and sets value 37.
        /// </summary>
        public void SetProgressBar(float percentage)
        {
            progressText.text = percentage.ToString() + "%";
            progressBar.value = percentage;
        }

        public void Resume()
        {
            LMS.Instance.OpenCourseView(_data);
        }

    } 
}
