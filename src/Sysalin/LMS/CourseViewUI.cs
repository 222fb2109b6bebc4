/*
 * Course page screen. Open sets up the fade effect once on the CanvasGroup, shows the page, and
 * makes the course LMS.Instance.CurrentCourse. It then fills the header, selects the first section
 * and hands the course to the lessons list. When a review is posted while a course is open, the
 * course data is fetched again and the header rating is updated. Close clears the course and hides
 * the object when the fade ends.
 */
using global::UI.Effect;
using API;
using SimpleJSON;
using System.Collections;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace Sysalin.LMS
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CourseViewUI : UIBehaviour
    {
        [SerializeField] private CourseDisplayHeader courseHeader;
        [SerializeField] private UISectionController _uiSectionController;
        [SpaceAttribute(10)]
        [SerializeField] private LessonsContainer lessonsContainer;
        [SerializeField] private ReviewContainer reviewContainer;
        [SerializeField] private StudentContainer studentContainer;

        CourseData _courseData;
        bool isInit;
        IUIEffect effect = new UIEffectFadeInOut();

        protected override void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the handler stays attached while
            // the screen is inactive.
            ReviewPopup.OnReviewPosted += OnReviewPosted;
        }

        protected override void OnDestroy()
        {
            ReviewPopup.OnReviewPosted -= OnReviewPosted;
        }

        private void OnReviewPosted(CourseData data, int rating)
        {
            // Runs only while a course is open, because Close sets _courseData to null. It fetches
            // the course that was posted about, not _courseData.
            if (_courseData != null) StartCoroutine(GetSpecificCourses(data));
        }

        private IEnumerator GetSpecificCourses(CourseData data)
        {
            LMS.Instance.LoadingLayer.SetActive(true);
            yield return SysalinLMSAPI.GetSpecificCoursesData(data);
            LMS.Instance.LoadingLayer.SetActive(false);

            // The new rating is read from the shared course collection by uuid after the fetch
            // finishes.
            courseHeader.SetRating(SysalinLMSAPI.CollectionOfCourseData[data.uuid].rating);
        }

        public void Open(CourseData courseData)
        {
            // The isInit guard makes the CanvasGroup-based effect initialize only on the first
            // Open.
            if (!isInit)
            {
                isInit = true;
                effect.Initalize(new object[] { GetComponent<CanvasGroup>() });
            }
            gameObject.SetActive(true);
            effect.OnStart(null);

            _courseData = courseData;
            // Must be set before the lessons list opens, because each LessonButton reads
            // CurrentCourse to decide its lock state.
            LMS.Instance.CurrentCourse = _courseData;

            courseHeader.Set(_courseData);
            _uiSectionController.SelectSectionAt(0);

            lessonsContainer.Open(_courseData);
        }

        public void Close()
        {
            _courseData = null;
            effect.OnEnd(() => { gameObject.SetActive(false); });
        }

        public void Back()
        {
            // Index 2 for a completed course and 1 otherwise. It is read before Close, because
            // Close sets _courseData to null.
            int index = _courseData.isCompleted ? 2 : 1;
            Close();

            LMS.Instance.OpenMainView(index);
        }

        public void ReviewButtonClicked()
        {
            LMS.Instance.reviewPopup.Open();
        }
    }
}
