/*
 * End-to-end tests of the learning area. Each test signs in and opens the LMS scene with OpenLms.
 * It then clicks course, lesson and tab buttons or calls player commands, and checks what the show
 * output prints, which URL the app asked to open and what the backend store records. Shown finds
 * live objects by a predicate, Lesson picks a lesson button by order number and Tab presses a
 * section's button through a controller field. ResumeDoorKnocking opens the seeded course already
 * in progress, so later tests start inside it.
 */
using System.Linq;
using API;
using Sysalin.LMS;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    /// <summary>Job S: the learning area (its own scene "LMS").</summary>
    public class LmsTests
    {
        /// <summary>Signs in, presses the map's LMS button and waits until the catalogue has loaded.</summary>
        static void OpenLms()
        {
            App.SignInToMap();
            Player.Commands.Call("LMSLauncher.Open");
            // The wait needs the scene name, a live LMS instance whose main view is enabled, and
            // the loading layer hidden; testing LMS.Instance as a boolean also rules out a
            // destroyed instance.
            Assert.True(App.Run(() => App.Scene == "LMS" && LMS.Instance && LMS.Instance.mainView.isActiveAndEnabled
                                      && !LMS.Instance.LoadingLayer.activeSelf, 30));
        }

        /// <summary>
        /// Returns the first active object of type T that matches, or null; FindObjectsOfType skips
        /// inactive objects, so hidden buttons are never found.
        /// </summary>
        static T Shown<T>(System.Func<T, bool> which) where T : Object => Object.FindObjectsOfType<T>().FirstOrDefault(which);
        /// <summary>
        /// A button with no lesson data yet gives null, which the ?. turns into no match.
        /// </summary>
        static LessonButton Lesson(int order) => Shown<LessonButton>(b => b.GetLessonData()?.orderNumber == order);
        static string Screen => Player.Commands.Show();
        /// <summary>
        /// Tab reads the named UISectionController field through DashboardTests.F and invokes the
        /// click of the button bound to that section index.
        /// </summary>
        static void Tab(Component view, string controller, int tab) => DashboardTests.F<UI.UISectionController>(view, controller).sections[tab].connectedButton.onClick.Invoke();
        /// <summary>Waits until the toast shows this message (its text appears once the toast has faded in).</summary>
        static bool Toast(string message) => App.Run(() => Screen.Contains("Notification/messageTxt: " + message), 30);
        /// <summary>
        /// Every Notification line of the screen, joined for failure messages.
        /// </summary>
        static string Toasts => string.Join("\n", Screen.Split('\n').Where(l => l.StartsWith("Notification")));

        /// <summary>Opens a course that the demo user has joined (Door Knocking 101: lesson 1 of 3 done).</summary>
        static void ResumeDoorKnocking()
        {
            Tab(LMS.Instance.mainView, "_sectionController", 1); // In progress
            // Resume on the enrolled course co-1 opens it, and the wait for lesson 3's button
            // shows the lesson list is drawn.
            Shown<EnrolledCourseButton>(b => b.GetData()?.uuid == "co-1").Resume();
            Assert.True(App.Run(() => Lesson(3) != null, 30));
        }

        [Fact]
        public void OpeningTheLmsListsTheCoursesAndClosingReturnsToTheMap()
        {
            using var app = new App();
            OpenLms();

            // The loading view must be hidden once the catalogue is up.
            Assert.False(UI.LoadingView.Instance.gameObject.activeSelf);
            // The catalogue text is taken before switching tabs and joined with the in-progress
            // page, so the checks see both pages though only one is shown at a time.
            var screen = Screen;
            Tab(LMS.Instance.mainView, "_sectionController", 1);
            App.Run(() => Screen.Contains("_inprogressCourseLoopListView2/EnrolledCourseButton"), 5); // the page fades in
            screen += Screen;
            Assert.Contains("courseDisplayButton(Clone)/courseName: Solar Basics", screen);
            Assert.Contains("courseDisplayButton(Clone)/totalLectureCount: 2 Lectures", screen);
            // A course the user has joined is not offered in the catalogue.
            Assert.DoesNotContain("courseDisplayButton(Clone)/courseName: Door Knocking 101", screen);
            Assert.Contains("_inprogressCourseLoopListView2/EnrolledCourseButton/courseName: Door Knocking 101", screen);
            // 33% is one lesson done out of three.
            Assert.Contains("_inprogressCourseLoopListView2/EnrolledCourseButton/progressText: 33%", screen);

            Player.Commands.Call("LMS.Close");
            // Closing must reach MapScene with the API ready and the launcher present again.
            Assert.True(App.Run(() => App.Scene == "MapScene" && SysalinAPI.IsReady && App.Get<LMSLauncher>() != null, 30));
        }

        [Fact]
        public void SearchingTheCatalogueShowsOnlyMatchingCourses()
        {
            using var app = new App();
            OpenLms();
            var solar = Shown<CatalogCourseButton>(b => b.GetData()?.uuid == "co-2");

            // The query has spaces and capitals, so matching must trim and ignore case for the
            // door course to stay while the solar course hides.
            LMS.Instance.mainView.OnSearchTyping("  DOOR ");
            Assert.False(solar.gameObject.activeSelf);
            Assert.Contains(Object.FindObjectsOfType<CatalogCourseButton>(), b => b.GetData()?.uuid == "co-1");

            // After the reset the solar course is active again, while co-1 is no longer among the
            // active catalogue buttons.
            LMS.Instance.mainView.OnSearchReset();
            // 0.2 seconds for the list to redraw.
            App.Run(() => false, 0.2f);
            Assert.True(solar.gameObject.activeSelf);
            Assert.DoesNotContain(Object.FindObjectsOfType<CatalogCourseButton>(), b => b.GetData()?.uuid == "co-1");
        }

        [Fact]
        public void EnrollingOpensTheCourseWithOnlyItsFirstLessonOpen()
        {
            using var app = new App();
            OpenLms();

            // Clicking the solar catalogue entry opens the enroll drawer.
            Shown<CatalogCourseButton>(b => b.GetData()?.uuid == "co-2").OnClick();
            Assert.True(App.Run(() => Screen.Contains("EnrollCourseView/drawer/courseDisplayHeader/courseName: Solar Basics"), 5));   // the drawer fades in
            // The course view is up once lesson 2's button exists.
            Player.Commands.Call("EnrollCourseView.EnrolledCourse");
            Assert.True(App.Run(() => Lesson(2) != null, 30));

            // The enrollment must be stored for this user and course.
            Assert.Contains(app.Backend.Store.Items("enrollments"), e => (string)e["courseUuid"] == "co-2" && (string)e["userUuid"] == "u-demo");
            // Screen is taken before waiting for the toast, so the course text checked below comes
            // from that moment.
            var screen = Screen;
            Assert.True(Toast("Enrolled successfully."), Toasts);
            Assert.Contains("CourseViewUI/courseHeader/courseName: Solar Basics", screen);
            Assert.Contains("LessonButton/lessonName: How panels work", screen);
            Assert.Contains("LessonButton/lessonName: Reading a utility bill", screen);

            // Nothing is taken yet: lesson 1 opens, lesson 2 is locked.
            Application.LastOpenedURL = null;
            Lesson(2).OnClick();
            // A locked lesson opens no URL.
            Assert.Null(Application.LastOpenedURL);
            Lesson(1).OnClick();
            // The wait lets the opening of lesson 1's video happen after the click.
            Assert.True(App.Run(() => Application.LastOpenedURL == "https://media.example/lessons/how-panels-work.mp4", 30));
        }

        [Fact]
        public void TheCourseTabsListItsReviewsAndStudents()
        {
            using var app = new App();
            OpenLms();
            ResumeDoorKnocking();

            Tab(App.Get<CourseViewUI>(), "_uiSectionController", 1); // Reviews
            Assert.True(App.Run(() => Object.FindObjectsOfType<ReviewDisplayUnit>().FirstOrDefault() != null, 30));
            // Each page's text is taken while it is shown, because opening Students closes the
            // reviews page; both are checked together.
            var screen = Screen;
            Tab(App.Get<CourseViewUI>(), "_uiSectionController", 2); // Students: the reviews page closes
            Assert.True(App.Run(() => Object.FindObjectsOfType<StudentEnrollmentUnit>().FirstOrDefault() != null && Object.FindObjectsOfType<ReviewDisplayUnit>().FirstOrDefault() == null, 30));
            screen += Screen;
            Assert.Contains("ReviewDisplayUnit/usernameText: Sam Ortiz", screen);
            Assert.Contains("ReviewDisplayUnit/reviewText: Very practical.", screen);
            Assert.Contains("ReviewDisplayUnit/starRatingDisplay/reviewNumber: 5", screen);
            Assert.Contains("StudentEnrollmentUnit/usernameText: Sam Ortiz", screen);
            Assert.Contains("StudentEnrollmentUnit/usernameText: Dana Reyes", screen);
        }

        [Fact]
        public void MarkingTheLastLessonDoneCompletesTheCourse()
        {
            using var app = new App();
            OpenLms();
            ResumeDoorKnocking();
            // Single throws unless exactly one enrollment joins this user to co-1; the entry is
            // kept to read its fields after the app updates them.
            var enrollment = app.Backend.Store.Items("enrollments").Single(e => (string)e["userUuid"] == "u-demo" && (string)e["courseUuid"] == "co-1");

            // Lesson 1 is done, so lessons 1 and 2 open and lesson 3 is locked.
            Application.LastOpenedURL = null;
            Lesson(3).OnClick();
            Assert.Null(Application.LastOpenedURL);
            Lesson(2).OnClick();
            // Lesson 2 opens a lesson page ending in its key le-2 rather than a video file.
            Assert.True(App.Run(() => Application.LastOpenedURL?.EndsWith("lesson.jsp?key=le-2") == true, 30));

            // Marking lesson 2 done raises the completed lessons from one to two, while
            // complete_time stays empty because lesson 3 is still open.
            Player.Commands.Call("LessonSectionUI.MarkCurrentLessonComplete");
            Assert.True(App.Run(() => enrollment["completed"].AsArray().Count == 2, 30));
            Assert.True(Toast("Lesson marked as completed."), Toasts);
            Assert.Equal("", (string)enrollment["complete_time"]);

            // LoadNextLesson moves to lesson 3 and opens its video at once, since the check does
            // not wait.
            Player.Commands.Call("LessonSectionUI.LoadNextLesson");
            Assert.Equal("https://media.example/lessons/setting-the-appointment.mp4", Application.LastOpenedURL);
            // Completing the last lesson sets complete_time, after which the API's course reports
            // completion and the completion popup's modal must be active; the popup's transform
            // names go into the failure message.
            Player.Commands.Call("LessonSectionUI.MarkCurrentLessonComplete");
            Assert.True(App.Run(() => (string)enrollment["complete_time"] != "", 30));
            Assert.True(App.Run(() => SysalinLMSAPI.GetCourse("co-1").isCompleted, 30));
            Assert.True(App.Get<CourseCompletionPopup>().GetComponentInChildren<Sysalin.UI.Animations.UIModalTweenerController>(true).IsActive(), string.Join(",", App.Get<CourseCompletionPopup>().GetComponentsInChildren<Transform>(true).Select(t => t.name)));

            // Going to the main menu reloads the catalogue, and the Completed tab must then list
            // the course.
            Player.Commands.Call("CourseCompletionPopup.GoToMainMenu");
            Assert.True(App.Run(() => !LMS.Instance.LoadingLayer.activeSelf, 30));
            Tab(LMS.Instance.mainView, "_sectionController", 2); // Completed
            Assert.True(App.Run(() => Screen.Contains("_completedCourseLoopListView2/EnrolledCourseButton/courseName: Door Knocking 101"), 30));
        }

        /// <summary>
        /// Each case gives the stars, an optional note and the expected toast; zero stars is
        /// refused and stores no review.
        /// </summary>
        [Theory]
        [InlineData(4, "Nice one", "Thanks for rating us.")]
        [InlineData(2, "", "Thanks for the feedback. We will try to improve the course more.")]
        [InlineData(0, "", "You haven't given rating, please do rate or click cancel.")]
        public void ReviewingACourse(int stars, string note, string message)
        {
            using var app = new App();
            OpenLms();
            ResumeDoorKnocking();
            // The review count is taken first so a refused review can be shown to add none.
            int before = app.Backend.Store.Items("reviews").Count();

            Player.Commands.Call("CourseViewUI.ReviewButtonClicked");
            Player.Commands.Call("ReviewPopup.StarRating " + stars);
            // The note is set only when given, so the empty cases leave the field as it is.
            if (note != "") Player.Commands.Set("ReviewPopup.reviewDescriptionText " + note);
            Player.Commands.Call("ReviewPopup.PostReview");
            // One second lets the post finish before the toast is checked.
            App.Run(() => false, 1);

            Assert.True(Toast(message), Toasts);
            var reviews = app.Backend.Store.Items("reviews").ToList();
            if (stars == 0) { Assert.Equal(before, reviews.Count); return; }
            // The newest review is taken as the one just posted, with the employee name the seed
            // data gives the signed-in user.
            var mine = reviews.Last();
            Assert.Equal(("co-1", stars, note, "Dana Reyes"), ((string)mine["courseUuid"], (int)mine["rating"], (string)mine["comments"], (string)mine["employee"]));
        }
    }
}
