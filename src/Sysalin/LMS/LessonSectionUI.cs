/*
 * Runs the lesson screen for the current course. It shows the lesson list beside a web view,
 * highlights the selected lesson, opens its URL, and sets the next, previous and mark-complete
 * buttons from the lesson's order number and the course's progress. Course data is re-read from
 * the API cache by the uuid of LMS.Instance.CurrentCourse, while next and previous lessons are
 * looked up on CurrentCourse itself. Marking a lesson complete sends a request and updates the
 * cached course counters in its callback. Once every lesson is done, it marks the course complete
 * and opens the completion popup.
 */
using System.Collections;
using AssetKits.ParticleImage;
using Orientation;
using SimpleJSON;
using Sysalin.SimpleVideoManager;
using TMPro;
using UI;
using UI.Effect;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Sysalin.LMS
{
    public class LessonSectionUI : UIBehaviour
    {
        //Lesson sections are where all the videos are played and played
        //This holds the lesson sections which have different sections
        public static LessonButton CurrentHighlightedButton;

        [SerializeField] private CourseDisplayHeader _courseHeader;

        [Space(10)] [SerializeField] private UIDrawer _uiDrawer;

        [SerializeField] private SuperScrollView.LoopListView2 _lessonListView;

        [SerializeField] private LessonsContainer _lessonContainer;
        [SerializeField] private TMP_Text lessonsText;

        [Space(10)] [SerializeField] private GameObject _markAsCompleteButton;

        [SerializeField] private GameObject _nextLessonButton;

        [SerializeField] private GameObject _previousLessonButton;

        [Space(10)] [SerializeField] private VideoURLManager _videoPlayer;

        private Orientation.OrientationType _orientationType;
        
        
        /// <summary>
        /// Fade effect, bound to this object's CanvasGroup on the first Open; Back deactivates the
        /// screen only from the effect's end callback.
        /// </summary>
        private IUIEffect effect = new UIEffectFadeInOut();

        /// <summary>
        /// Only the first lesson selection waits two seconds before it looks up the list item.
        /// </summary>
        private bool _isFirstTime = true;
        
        [Space(10)]
        [SerializeField]
        ParticleImage confettiPS;

        private bool isInit = false;

        private CourseData _courseData;
        private LessonData _lessonData;

        protected override void OnEnable()
        {
            OrientationManager.OnOrientationChange += OnOrientationChange;
        }

        protected override void OnDisable()
        {
            OrientationManager.OnOrientationChange -= OnOrientationChange;
        }

        /// <summary>
        /// In landscape the drawer opens to its own current width. The list is refreshed in both
        /// orientations so its items match the new layout.
        /// </summary>
        private void OnOrientationChange(OrientationType type)
        {
            if (type == OrientationType.Portrait)
            {
                _uiDrawer.CloseDrawer();
            }
            else
            {
                _uiDrawer.SetExpensionSize(_uiDrawer.GetComponent<RectTransform>().sizeDelta.x);
                _uiDrawer.OpenDrawer();
            }

            _lessonContainer.RefreshList();
        }

        public void Open(LessonData selectedLesson)
        {
            if (!isInit)
            {
                isInit = true;
                effect.Initalize(GetComponent<CanvasGroup>());
            }

            _lessonData = selectedLesson;

            // Taken from the API course cache by the current course's uuid, which is the same
            // lookup the completion callback writes through.
            _courseData = API.SysalinLMSAPI.GetCourse(LMS.Instance.CurrentCourse.uuid);

            _courseHeader.Set(_courseData);
            lessonsText.text = selectedLesson.lessonName;

            gameObject.SetActive(true);
            effect.OnStart();
            _lessonContainer.Open(_courseData);
            StartCoroutine(SelectLessonFromList(_courseData, selectedLesson));
        }

        private IEnumerator SelectLessonFromList(CourseData data, LessonData selectedLesson)
        {
            // The wait on first use gives the lesson list time to fill before an item is looked
            // up.
            yield return new WaitForSeconds(_isFirstTime ? 2f : 0f);
            _isFirstTime = false;
            SelectLesson(GetLessonDisplayFor(selectedLesson));
        }

        private LessonButton GetLessonDisplayFor(LessonData lesson)
        {
            // Falls back to the first lesson when no uuid matches.
            int index = 0;
            int count = _courseData.ListOfLessons.Count;
            for (int i = 0; i < count; i++)
            {
                if (_courseData.ListOfLessons[i].uuid == lesson.uuid)
                {
                    index = i;
                    break;
                }
            }

            // The list is scrolled to the item first because GetShownItemByItemIndex finds only
            // items that are currently shown.
            _lessonListView.MovePanelToItemIndex(index, 10f);
            _lessonListView.UpdateAllShownItemSnapData();
            return _lessonListView.GetShownItemByItemIndex(index).GetComponent<LessonButton>();
        }

        private void SelectLesson(LessonButton lesson)
        {
            if (CurrentHighlightedButton != null)
            {
                CurrentHighlightedButton.RemoveHighlight();
            }

            CurrentHighlightedButton = lesson;
            CurrentHighlightedButton.HighlightButton();

            _lessonData = lesson.GetLessonData();

            if (_lessonData.lessonType == "video")
            {
                // 動画表示場所
                string videoUrl = _lessonData.dataURL;
                Debug.Log(_lessonData.dataURL);
                
                // Both lesson types hide the video player and open the lesson URL and name in the
                // shared web view.
                _videoPlayer.gameObject.SetActive(false);
                LMS.Instance.WebViewController.StartWebView(videoUrl, _lessonData.lessonName);
            }
            else
            {
                // ドキュメント List of SOPsなどでドキュメント表示場所
                _videoPlayer.gameObject.SetActive(false);
                LMS.Instance.WebViewController.StartWebView(_lessonData.dataURL, _lessonData.lessonName);
            }

            // Next is allowed only when the next lesson's order number is at most one past the
            // taken count. With 2 lessons taken, a next lesson numbered 3 passes (2 + 1 >= 3) and
            // one numbered 4 does not.
            bool isTaken = false;
            var data = LMS.Instance.CurrentCourse.GetNextLesson(_lessonData.orderNumber);
            if (data != null)
            {
                isTaken = _courseData.GetTakenLessonsCount() + 1 >= data.orderNumber;
            }

            lessonsText.text = lesson.GetLessonData().lessonName;
            // Compared with the lesson total, so the lesson whose order number equals the count is
            // treated as the last one.
            bool last_lesson = lesson.GetLessonData().orderNumber == _courseData.GetTotalLessonsCount();
            _nextLessonButton.SetActive(!last_lesson && isTaken);
            _previousLessonButton.SetActive(lesson.GetLessonData().orderNumber > 1);
            _markAsCompleteButton.SetActive(!lesson.GetLessonData().isCompleted);
        }

        public void Back()
        {
            effect.OnEnd(() =>
            {
                _videoPlayer.Pause();
                LMS.Instance.OpenCourseView(LMS.Instance.CurrentCourse);
                gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Lesson Section UIコンポーネント: Data Updater
        /// </summary>
        public void MarkCurrentLessonComplete()
        {
            // The loading layer stays up until the completion callback runs or the request ends.
            LMS.Instance.LoadingLayer.SetActive(true);
            // Lets HideLoadingWhenDone tell whether the callback has already hidden the loading
            // layer.
            bool callbackRan = false;
            StartCoroutine(HideLoadingWhenDone(_lessonData.MarkAsCompleted(delegate(bool success)
            {
                callbackRan = true;
                var currentCourseData = API.SysalinLMSAPI.GetCourse(LMS.Instance.CurrentCourse.uuid);
                // The counters are raised locally on the cached course inside the request's
                // callback.
                currentCourseData.Sequence++;
                currentCourseData.ClassTaken++;
                currentCourseData.TimeSpent += _lessonData.duration;
                currentCourseData.GetLesson(_lessonData.uuid).isCompleted = true;

                Notification.Instance.ShowMessage("Lesson marked as completed.");
                LMS.Instance.LoadingLayer.SetActive(false);

                _markAsCompleteButton.SetActive(false);
                confettiPS.Play();
                _lessonContainer.RefreshList();
                
                // すべてのレッスンが終了した時の処理
                int completedLessonCount = 0;
                foreach (var l in currentCourseData.ListOfLessons)
                {
                    if (l.isCompleted) completedLessonCount++;
                }
                // Either test ends the course. With 5 lessons, a fifth completed flag or a
                // sequence that reaches 5 each triggers MarkCourseAsCompleted.
                if (completedLessonCount >= currentCourseData.GetTotalLessonsCount() ||
                    currentCourseData.Sequence >= currentCourseData.GetTotalLessonsCount())
                {
                    //Course complete
                    StartCoroutine(currentCourseData.MarkCourseAsCompleted(() => { OnCourseComplete(); }));
                    // Returns without showing the next button, because completion hands over to
                    // the popup.
                    return;
                }
                else if (currentCourseData.Sequence <= currentCourseData.GetTotalLessonsCount() - 1)
                {
                    //Next lesson available
                    _nextLessonButton.SetActive(true);
                }
            }), () => callbackRan));
        }

        /// <summary>
        /// Wraps the request so that one which ends without invoking its callback still hides the
        /// loading layer.
        /// </summary>
        private IEnumerator HideLoadingWhenDone(IEnumerator routine, System.Func<bool> callbackRan)
        {
            yield return StartCoroutine(routine);
            if (!callbackRan())
            {
                LMS.Instance.LoadingLayer.SetActive(false);
            }
        }

        /// <summary>
        /// Lesson Section UIコンポーネント: Done（全レッスンを終了時処理）
        /// </summary>
        private void OnCourseComplete()
        {
            // Sets the completed flag on the cached course, so the main view lists it as completed
            // on its next rebuild.
            API.SysalinLMSAPI.GetCourse(LMS.Instance.CurrentCourse.uuid).isCompleted = true;
            LMS.Instance.completionPopup.Open();
        }

        /// <summary>
        /// Lesson Section UIコンポーネント: Next Lesson Button
        /// </summary>
        public void LoadNextLesson()
        {
            // Lessons are stepped by order number on CurrentCourse; a null result at either end
            // leaves the selection as it is.
            var nextLesson = LMS.Instance.CurrentCourse.GetNextLesson(_lessonData.orderNumber);
            if (nextLesson != null)
            {
                var lessonData = GetLessonDisplayFor(nextLesson);
                if (lessonData != null)
                {
                    SelectLesson(lessonData);
                }
            }
        }
        
        /// <summary>
        /// Lesson Section UIコンポーネント: Previous Lesson Button
        /// </summary>
        public void LoadPreviousLesson()
        {
            var prevLesson = LMS.Instance.CurrentCourse.GetPreviousLesson(_lessonData.orderNumber);
            if (prevLesson != null)
            {
                var lessonData = GetLessonDisplayFor(prevLesson);
                if (lessonData != null)
                {
                    SelectLesson(lessonData);
                }
            }
        }
    }
}
