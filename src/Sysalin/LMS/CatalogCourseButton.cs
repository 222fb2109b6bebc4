/*
 * Shows one course as a card in the catalog list. SetData copies a course's category, lesson
 * count, title, author, completion flag, rating and cover URL into the card's widgets and keeps
 * the course. OnClick uses that stored course to pick the next screen.
 */
using SimpleJSON;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.LMS
{
    public class CatalogCourseButton : MonoBehaviour
    {
        [SerializeField] Leaderboard.ImageLoader coverImagePlacement;
        [SpaceAttribute(10)]
        [SerializeField] TMP_Text courseName;
        [SerializeField] TMP_Text authorName;
        [SerializeField] TMP_Text categoryText;
        [SerializeField] TMP_Text totalLectureCount;
        [SerializeField] StarRatingDisplay starDisplay;
        [SerializeField] Image completedSign;

        CourseData courseData;
        public void SetData(CourseData data)
        {
            courseData = data;
            // A blank or whitespace category leaves the category panel as it already is; only a
            // non-blank category switches it on.
            if (!string.IsNullOrWhiteSpace(courseData.category))
            {
                categoryText.transform.parent.gameObject.SetActive(true);
                categoryText.text = courseData.category;
            }
            // The count is the server's lessonCount, not the number of lessons loaded so far: 12
            // gives "12 Lectures".
            totalLectureCount.text = courseData.GetTotalLessonsCount().ToString() + " Lectures";
            courseName.text = courseData.title;
            authorName.text = courseData.authorName;
            completedSign.enabled = courseData.isCompleted;
            starDisplay.SetChangeReviewStars(courseData.rating);
            coverImagePlacement.SetImageURL(courseData.coverLink);
        }

        public CourseData GetData()
        {
            return courseData;
        }

        public void OnClick()
        {
            // Courses the user has not joined go to the enrollment drawer first; enrolled ones
            // open straight into the course page.
            if (!courseData.isEnrolled)
            {
                LMS.Instance.OpenEnrolledView(courseData);
            }
            else
            {
                LMS.Instance.OpenCourseView(courseData);
            }

        }

        public void OnDestroy()
        {
            courseData = null;
        }
    }
}
