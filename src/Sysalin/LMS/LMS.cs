/*
 * Hub of the LMS screen. A single static instance holds the shared course state, the loading
 * layer, the popups and the icons. It switches between the main catalogue view, the course view
 * and the lesson view. Other LMS components reach it through Instance, so it must be awake before
 * they call into it. Opening a course hides the main view, and opening a lesson closes the course
 * view, so only one of these screens is up at a time.
 */
using SimpleJSON;
using TMPro;
using UI.Effect;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sysalin.LMS
{
    public class LMS : MonoBehaviour
    {
        // カタログなどのUIと一緒にいます。
        
        public static LMS Instance;
        /// <summary>
        /// The course the user is currently in; the lesson and review screens read its uuid and its
        /// lessons from here.
        /// </summary>
        public CourseData CurrentCourse;
        public LMSMainView mainView;

        [SerializeField]
        private CourseViewUI courseView;
        [SerializeField]
        private LessonSectionUI lessonsView;
        [SerializeField]
        private EnrollCourseView enrollCourseView;
    
        [Space(10)]
        public ReviewPopup reviewPopup;
    
        public CourseCompletionPopup completionPopup;
        public ListScreen.WebViewController WebViewController;

        [Space(10)]
        public GameObject LoadingLayer;
        
        [Header("Icons")]
        public Sprite lessonCompleteIcon;
        public Sprite docLessonIcon;
        public Sprite videoLessonIcon;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            OpenMainView();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Destroy(Instance);
                Instance = null;
            }
        }
        
        private void OnEnable()
        {
            OpenMainView();
        }

        public void Close()
        {
            mainView.CleanUp();
            if (ResourceManager.Instance)
            {
                ResourceManager.Instance.UnloadLMS();
            }
        }
        
        public void OpenMainView(int section = 0)
        { 
            mainView.ActiveSection(section);
            mainView.Open();
        }

        public void OpenEnrolledView(CourseData courseData)
        {
            enrollCourseView.Open(courseData);
        }

        public void OpenCourseView(CourseData courseData)
        {
            mainView.gameObject.SetActive(false);
            courseView.Open(courseData);
        }

        public void OpenLessonsView(LessonData selectedLesson)
        {
            courseView.Close();
            lessonsView.Open(selectedLesson);
        }

    }
}
