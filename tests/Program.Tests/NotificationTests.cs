/*
 * Drives the notification centre, the send-notification popup and the announcement popup through
 * the running app, and checks each effect on screen and in the backend's store. Each test builds
 * an App, signs in, opens a window by command, then acts through Player.Commands the way the
 * player would. It then polls with App.Run until the UI or the stored record shows the result, or
 * until the time limit runs out. Rows are found by their message text and addressed by their index
 * among the live NotificationsItem objects, which is the form the player's commands use.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using API;
using Notifications;
using PageHistory;
using UnityEngine;
using Xunit;
using static Program.Tests.TaskTests;

namespace Program.Tests
{
    public class NotificationTests
    {
        // The app keeps its notification cache for the life of the process; each test is a fresh run of the app.
        public NotificationTests()
        {
            // xUnit runs this before each test. Emptying the list and zeroing both counts lets the
            // paging test count from nothing, so 40 loaded and 48 total refer to that test's own
            // pages and not to pages from an earlier test.
            SysalinNotificationsAPI.notifications.Clear();
            SysalinNotificationsAPI.notificationsCount = SysalinNotificationsAPI.totalCount = 0;
        }

        /// <summary>
        /// Every row count in these tests is this array's length, so Rows().Length == 3 means three
        /// live rows.
        /// </summary>
        static NotificationsItem[] Rows() => Engine.FindObjectsOfType<NotificationsItem>(false);
        /// <summary>
        /// This matches the exact text of the private message label. It gives null when no row
        /// shows that text, and the delete tests rely on that null.
        /// </summary>
        static NotificationsItem Row(string text) => Rows().FirstOrDefault(r => Field<TMPro.TMP_Text>(r, "message").text == text);
        /// <summary>A part of the row that shows text, as the player's lines name it (NotificationsItem#N.field).</summary>
        static string Of(string text, string field) => "NotificationsItem#" + Array.IndexOf(Rows(), Row(text)) + "." + field;
        /// <summary>
        /// This is the unread count label, compared as a string; with the seed's two unread it
        /// reads "2".
        /// </summary>
        static string Counter => Field<TMPro.TMP_Text>(App.Get<NotificationsController>(), "numberOfNotificatons").text;

        /// <summary>Signs in as the demo user and opens the notification centre (seed: two unread, one read).</summary>
        static void OpenNotifications()
        {
            App.SignInToMap();
            Player.Commands.Call("NotificationsController.Open");
            // App.Run returns false when the limit passes without the condition holding, so
            // Assert.True turns a timeout into a failure.
            Assert.True(App.Run(() => Rows().Length == 3, 10));
            // The predicate never holds, so App.Run only advances the app for the full second.
            App.Run(() => false, 1);   // the window has opened
            // Opening asks for the first page again: its reply is in before the user's first tap.
            Assert.True(App.Run(() => !Field<bool>(App.Get<NotificationsController>(), "_isRunnung"), 10));
        }

        /// <summary>
        /// This writes a record straight into the backend store: unread, not hidden, assigned to
        /// u-demo and sent from u-mgr. createTime uses en-US month/day order and a 12-hour clock,
        /// so the text does not depend on the machine's culture. hoursAgo spaces the records out;
        /// for example, 3 stamps a record three hours before now.
        /// </summary>
        static void AddNotification(App app, string uuid, string type, string text, string reference, int hoursAgo) =>
            app.Backend.Store.Add("notifications", new JsonObject
            {
                ["uuid"] = uuid, ["assignedUuid"] = "u-demo", ["hidden"] = false, ["readFlag"] = false, ["link"] = "", ["typeCode"] = type,
                ["description"] = text, ["referenceUuid"] = reference, ["fromUserUuid"] = "u-mgr",
                ["createTime"] = DateTime.Now.AddHours(-hoursAgo).ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.GetCultureInfo("en-US")),
            });

        [Fact]
        public void TheCentreListsTheNotificationsAndMarksOneRead()
        {
            using var app = new App();
            OpenNotifications();
            // Rows are sorted by their list item index before comparing. The order in which
            // objects are found is not the order on screen.
            Assert.Equal(new[] { "New appointment: Jamie Chen today at 2:00 PM", "Morgan Hale mentioned you in a note", "Spring Sprint has started" },
                Rows().OrderBy(r => r.GetComponent<SuperScrollView.LoopListViewItem2>().ItemIndex).Select(r => Field<TMPro.TMP_Text>(r, "message").text));
            Assert.Equal("2", Counter);
            var row = Row("Morgan Hale mentioned you in a note");
            // The highlight is on because this seeded row is one of the two unread.
            Assert.True(Field<GameObject>(row, "highlightObj").activeSelf);

            Player.Commands.Press(Of("Morgan Hale mentioned you in a note", "readBtn"));
            // nt-1 is the stored record behind this row. The test waits for its readFlag before
            // checking that the counter drops from 2 to 1 and the highlight goes off.
            Assert.True(App.Run(() => (bool)app.Backend.Store.Find("notifications", "nt-1")["readFlag"], 10));
            Assert.Equal("1", Counter);
            Assert.False(Field<GameObject>(row, "highlightObj").activeSelf);
        }

        [Fact]
        public void ADeletedNotificationLeavesTheListAndTheServer()
        {
            using var app = new App();
            OpenNotifications();
            Player.Commands.Press(Of("Morgan Hale mentioned you in a note", "deleteBtn"));
            // The delete only goes through after the confirmation dialog is confirmed.
            Player.Commands.Call("UI.Confirmation.Confirm");
            Assert.True(App.Run(() => app.Backend.Store.Find("notifications", "nt-1") == null, 10));
            Assert.True(App.Run(() => Rows().Length == 2 && Row("Morgan Hale mentioned you in a note") == null, 10));
            // The deleted row was unread, so the count goes from 2 to 1.
            Assert.Equal("1", Counter);
        }

        [Fact]
        public void ClearingAllEmptiesTheCentre()
        {
            using var app = new App();
            OpenNotifications();
            Player.Commands.Call("NotificationsController.ClearAllNotifications");
            Player.Commands.Call("UI.Confirmation.Confirm");
            Assert.True(App.Run(() => Rows().Length == 0, 10));
            Assert.Equal("0", Counter);
            // Clearing keeps the records and sets hidden on every one assigned to the demo user.
            Assert.True(App.Run(() => app.Backend.Store.Items("notifications").Where(n => (string)n["assignedUuid"] == "u-demo").All(n => (bool)n["hidden"]), 10));
        }

        [Fact]
        public void ScrollingTowardsTheEndLoadsTheNextPage()
        {
            using var app = new App();
            // The 45 added plus the 3 seeded give the total of 48. hoursAgo i + 1 makes Message 0
            // the newest.
            for (int i = 0; i < 45; i++) AddNotification(app, "np-" + i, "MSG", "Message " + i, "", i + 1);
            App.SignInToMap();
            Player.Commands.Call("NotificationsController.Open");
            Assert.True(App.Run(() => Row("Message 0") != null, 10));
            // Only the first page of 40 is cached at first, so 8 of the 48 are still on the
            // server.
            Assert.Equal(40, SysalinNotificationsAPI.notifications.Count);
            Assert.Equal(48, SysalinNotificationsAPI.totalCount);

            App.Run(() => false, 3); // the user reads the first page
            // Index 35 is near the end of the 40 loaded items. Scrolling there asks for the next
            // page, and the cache reaching 48 shows that the page arrived.
            Field<SuperScrollView.LoopListView2>(App.Get<NotificationsController>(), "mLoopListView").MovePanelToItemIndex(35);
            Assert.True(App.Run(() => SysalinNotificationsAPI.notifications.Count == 48, 10));
            Field<SuperScrollView.LoopListView2>(App.Get<NotificationsController>(), "mLoopListView").MovePanelToItemIndex(40);
            // Index 40 is the first item past the first page. A seeded row being drawn there shows
            // that the second page's items are listed.
            Assert.True(App.Run(() => Row("Spring Sprint has started") != null, 10));
        }

        [Fact]
        public void TappingARowsSwipeHandleOpensThatNotification()
        {
            using var app = new App();
            OpenNotifications();
            // A plain tap on the swipe handle counts as opening the row, which the read flag on
            // nt-1 confirms.
            Player.Commands.Press(Of("Morgan Hale mentioned you in a note", "draggableItem"));
            Assert.True(App.Run(() => (bool)app.Backend.Store.Find("notifications", "nt-1")["readFlag"], 10));
        }

        /// <summary>A row swiped left (onto its read button) is marked read, and swiped left again deleted; swiped right (onto its
        /// delete button), deleted.</summary>
        [Fact]
        public void SwipingARowLeftReadsThenDeletesItAndRightDeletesIt()
        {
            using var app = new App();
            OpenNotifications();
            const string note = "Morgan Hale mentioned you in a note", appt = "New appointment: Jamie Chen today at 2:00 PM";
            Player.Commands.DragUi(Of(note, "draggableItem") + " onto " + Of(note, "readBtn"));
            Assert.True(App.Run(() => (bool)app.Backend.Store.Find("notifications", "nt-1")["readFlag"], 10));
            // The first left swipe only marks the row read; the row stays in the list.
            Assert.NotNull(Row(note));
            Player.Commands.DragUi(Of(note, "draggableItem") + " onto " + Of(note, "readBtn"));
            // On a row that is already read, the same swipe removes it from the list and from the
            // store.
            Assert.True(App.Run(() => Row(note) == null && app.Backend.Store.Find("notifications", "nt-1") == null, 10));
            Player.Commands.DragUi(Of(appt, "draggableItem") + " onto " + Of(appt, "deleteBtn"));
            // Three seeded rows minus the two deleted leaves one.
            Assert.True(App.Run(() => Rows().Length == 1, 10));
        }

        [Fact]
        public void TappingATaskNotificationMarksItReadAndOpensTheTasks()
        {
            using var app = new App();
            // TASK rows carry tl-1 as their reference. hoursAgo 0 stamps the row with the current
            // time.
            AddNotification(app, "nt-task", "TASK", "Morgan Hale assigned you Install checklist", "tl-1", 0);
            App.SignInToMap();
            Player.Commands.Call("NotificationsController.Open");
            Assert.True(App.Run(() => Row("Morgan Hale assigned you Install checklist") != null, 10));
            App.Run(() => false, 1);   // the window has opened

            Player.Commands.Press(Of("Morgan Hale assigned you Install checklist", "onRowClick"));
            // Three TaskItemTVC rows showing means the task detail for the referenced list has
            // opened.
            Assert.True(App.Run(() => Engine.FindObjectsOfType<TaskItemTVC>(false).Length == 3, 10));
            // The detail screen records that it was reached from a notification.
            Assert.True(App.Get<TasksDetailVC>()._isFromNotification);
            Assert.True(App.Run(() => (bool)app.Backend.Store.Find("notifications", "nt-task")["readFlag"], 10));
        }

        [Theory]
        [InlineData("u-sam", "Bring the ladder & tape #2", "Notification sent successfully.")]
        [InlineData(null, "Anyone?", "Error, user not found.")]
        public void ANotificationIsSentToThePickedUser(string user, string text, string toast)
        {
            using var app = new App();
            App.SignInToMap();
            var before = app.Backend.Store.Items("notifications").Count();
            Player.Commands.Call("AddNotificationController.Open");
            App.Run(() => false, 0.5f); // the popup opens
            // The dropdown index is the user's position plus one, which skips the first option.
            // With no user, the dropdown is left as it opened.
            if (user != null) Player.Commands.Set("AddNotificationController.dropdown " + (SysalinAPI.SalesAndSetterUsers.FindIndex(u => u.uuid == user) + 1));
            Player.Commands.Set("AddNotificationController.description " + text);
            Player.Commands.Call("AddNotificationController.SendNotification");
            // Push messages go to Firebase, which a desktop doesn't have: the send still completes.
            Assert.True(App.Run(() => Toast == toast, 20));
            // With no user picked, nothing may be stored, so the count must match the one taken
            // before the send.
            if (user == null) { Assert.Equal(before, app.Backend.Store.Items("notifications").Count()); return; }
            // Exactly one record must hold the picked user and the text unchanged, including the &
            // and #.
            Assert.Single(app.Backend.Store.Items("notifications"), n => (string)n["assignedUuid"] == user && (string)n["description"] == text);
        }

        [Fact]
        public void AnAnnouncementIsAcknowledgedOnlyWithTheBoxTicked()
        {
            using var app = new App();
            App.SignInToMap();
            var vc = App.Get<AnnocementVC>();
            // The announcement popup opens by itself after sign-in, with no command.
            Assert.True(App.Run(() => Field<GameObject>(vc, "_annoucnementHolder").activeSelf, 10));
            Assert.Equal(2, SysalinAnnoucementAPI.ListOfAnnoucementData.Count);
            var first = SysalinAnnoucementAPI.ListOfAnnoucementData[0];
            Assert.Equal(first.title, Field<TMPro.TMP_Text>(vc, "title").text);
            // The body is shown with its HTML tags stripped by the controller's own helper.
            Assert.Equal(AnnocementVC.StripHtmlTags(first.content), Field<TMPro.TMP_Text>(vc, "content").text);
            Assert.DoesNotContain("<p>", Field<TMPro.TMP_Text>(vc, "content").text);
            Assert.True(Field<GameObject>(vc, "footer").activeSelf);

            Player.Commands.Call("AnnocementVC.AknowledgeClicked");
            // Without the box ticked, only a toast appears, and the record's acknowledgedBy list
            // stays empty.
            Assert.Equal("Please acknowledge the message below to proceed.", Toast);
            Assert.Empty(app.Backend.Store.Find("announcements", first.uuid)["acknowledgedBy"].AsArray());

            Player.Commands.Set("AnnocementVC.termsAndCondition true");
            Player.Commands.Call("AnnocementVC.AknowledgeClicked");
            // Once the box is ticked, the footer hides, the demo user is added to acknowledgedBy,
            // and the cached copy is flagged acknowledged.
            Assert.True(App.Run(() => !Field<GameObject>(vc, "footer").activeSelf, 10));
            Assert.Equal("u-demo", (string)app.Backend.Store.Find("announcements", first.uuid)["acknowledgedBy"][0]);
            Assert.True(SysalinAnnoucementAPI.ListOfAnnoucementData[0].is_acknowledged);
        }
    }
}
