/*
 * Enrollment drawer. Open shows the course header and opens the drawer. EnrolledCourse calls the
 * enroll API. On success it marks the cached course as enrolled, refreshes the main view, closes
 * the drawer and opens the course page; on error it shows a network message.
 */
using API;
using UI;
using UnityEngine;

namespace Sysalin.LMS
{
    public class EnrollCourseView : MonoBehaviour
    {
        [SerializeField] private CourseDisplayHeader courseDisplayHeader;
        [SerializeField] UIDrawer drawer;

        private CourseData _courseData;

        public void Open(CourseData courseData)
        {
            _courseData = courseData;
            courseDisplayHeader.Set(_courseData);
            drawer.OpenDrawer();
        }

        public void Close()
        {
            drawer.CloseDrawer();
        }

        public void EnrolledCourse()
        {
            // The uuid is captured before the request, so the success callback updates the course
            // that was asked for.
            string courseUUid = _courseData.uuid;

            StartCoroutine(SysalinLMSAPI.EnrollCourse(courseUUid, (node) =>
            {
                Notification.Instance.ShowMessage("Enrolled successfully.");

                // The flag is set on the shared cached entry so the main view's refresh sees it;
                // the view's own _courseData is what gets opened next.
                SysalinLMSAPI.CollectionOfCourseData[courseUUid].isEnrolled = true;
                LMS.Instance.mainView.RefreshUI();

                Close();
                LMS.Instance.OpenCourseView(_courseData);

            }, (error) =>
            {
                Notification.Instance.ShowMessage("Network error. Please try again");
            }));
        }
    }
}
