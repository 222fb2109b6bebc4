/*
 * Covers map appointments, the My Day dashboard and schedule, the needs-update editor, calendar
 * availability and sync, the punch clock, shifts, overtime and the date and time pickers. Each
 * test starts a fresh App and sometimes seeds or edits store records before signing in. It then
 * calls UI members by name through Player.Commands and waits for the screen or the store to
 * change. Helpers imported from CardTests (Until, Shows, Field, Toast) are used to wait on a
 * condition, read a screen value, read a named field and read the current toast.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using API;
using Core;
using My_Day.Widget.Dashboard;
using My_Day.Widget.Schedule;
using UI;
using UnityEngine;
using Widgets;
using Xunit;
using static Program.Tests.CardTests;

namespace Program.Tests
{
    /// <summary>Appointments, My Day and the calendar, the punch clock and shifts.</summary>
    public class ScheduleTests
    {
        /// <summary>
        /// Returns one string for each active child component, in hierarchy order, so assertions on
        /// it check both the content and the order of the rows.
        /// </summary>
        static string[] Rows<T>(Component parent, Func<T, string> text) where T : Component =>
            parent.GetComponentsInChildren<T>().Select(text).ToArray();

        /// <summary>
        /// Reads the child text named "title", even when that child is inactive.
        /// </summary>
        static string Title(DashboardAppointmentsController row) => row.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == "title").text;

        [Fact]
        public void TheAppointmentsLayerShowsTheJobsInView()
        {
            using var app = new App();
            App.SignInToMap();
            // Puts the map at this longitude and latitude with zoom 15, so the seeded jobs fall in
            // view.
            OnlineMaps.instance.SetPositionAndZoom(-97.7445, 30.268, 15);
            // The layer follows the list controller (hidden while it is closed or in area mode): the list is open here.
            App.Get<Core.ListController>().gameObject.SetActive(true);
            Player.Commands.Call("ApptLoader.LoadData");
            Assert.True(Until(() => App.Get<ApptSpawner>().AllAppts.Count > 0));
            // Keys are sorted before comparing, so the order in which they load does not matter.
            Assert.Equal(new[] { "j-3", "p-1", "p-2", "p-4", "p-5" }, App.Get<ApptSpawner>().AllAppts.Keys.OrderBy(k => k));   // appointments by their pins, the job by itself
        }

        [Fact]
        public void TappingAnAppointmentPinOpensItsPopupAndItsCard()
        {
            using var app = new App();
            App.SignInToMap();
            // Zoom 17 gives a closer view, so the tap below lands on a single pin.
            OnlineMaps.instance.SetPositionAndZoom(-97.7445, 30.268, 17);
            App.Get<Core.ListController>().gameObject.SetActive(true);
            Player.Commands.Call("ApptLoader.LoadData");
            Assert.True(Until(() => App.Get<ApptSpawner>().AllAppts.ContainsKey("p-2")));
            // Gives the spawned pins 0.5 to settle before the tap.
            App.Run(() => false, 0.5f);
            MapTests.Touch("tap -97.7455 30.269");
            // The radial menu shows the customer's name, last name first.
            Assert.True(Until(() => Shows("Appt3dEdit/apptRadialMenu/nameText") == "Chen,Jamie"));
            Player.Commands.Call("Appt3dEdit.ShowActions");
            Assert.True(Until(() => Shows("ActionScreen/_uiModalAnimationController/subtitle") == "215 W 6th St, Austin"));
        }

        [Fact]
        public void MyDayListsTodaysAppointmentsAndTheChipsSwitchTheList()
        {
            using var app = new App();
            // Today at 23:59, written with the invariant culture and a 12-hour clock as 11:59 PM,
            // so the string is the same on any machine.
            var tonight = DateTime.Today.AddMinutes(23 * 60 + 59).ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            foreach (var job in new[] { "j-1", "j-2" }) app.Backend.Store.Find("jobs", job)["apptTime"] = tonight;   // today's, not yet past at any hour of the run
            App.SignInToMap();
            Player.Commands.Call("NavigationMenu.OpenPage 2"); // My Day
            var dashboard = App.Get<MayDayDashboard>();
            Assert.True(Until(() => dashboard.GetComponentsInChildren<DashboardAppointmentsController>().Length == 2));
            Assert.Equal(new[] { "Alex Morgan", "Jamie Chen" }, Rows<DashboardAppointmentsController>(dashboard, Title));
            // Presses the chip by its full screen path, which ends in the chip's text.
            Player.Commands.Press("MayDayDashboard/chipManager/contentTransform/chipPrefab(Clone)/chipSelectButton/chipText: NEEDS UPDATE");
            // The title and the row count must both change before the test reads the filtered
            // rows.
            Assert.True(Until(() => Shows("MayDayDashboard/titleText") == "NEEDS UPDATE" && dashboard.GetComponentsInChildren<DashboardAppointmentsController>().Length == 1));
            Assert.Equal(new[] { "Jordan Patel" }, Rows<DashboardAppointmentsController>(dashboard, Title));
        }

        [Fact]
        public void SortingMyDayReversesTheOrder()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("NavigationMenu.OpenPage 2"); // My Day
            var dashboard = App.Get<MayDayDashboard>();
            Assert.True(Until(() => dashboard.GetComponentsInChildren<DashboardAppointmentsController>().Length == 2));
            // Sort reverses the two rows, so the row that was second comes first.
            Player.Commands.Call("MayDayDashboard.Sort");
            Assert.True(Until(() => Rows<DashboardAppointmentsController>(dashboard, Title).FirstOrDefault() == "Jamie Chen"));
            Assert.Equal(new[] { "Jamie Chen", "Alex Morgan" }, Rows<DashboardAppointmentsController>(dashboard, Title));
        }

        [Fact]
        public void AMyDayRowOpensTheCustomersCard()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("NavigationMenu.OpenPage 2"); // My Day
            var dashboard = App.Get<MayDayDashboard>();
            Assert.True(Until(() => dashboard.GetComponentsInChildren<DashboardAppointmentsController>().Length == 2));
            // Presses the private button of the second row, and the card must show that row's
            // customer.
            Field<UnityEngine.UI.Button>(dashboard.GetComponentsInChildren<DashboardAppointmentsController>()[1], "button").onClick.Invoke();
            Assert.True(Until(() => Shows("ActionScreen/_uiModalAnimationController/title") == "Jamie Chen" && Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/jobCardjobStatus") == "[input] SOLD" && CardLoaded()));
        }

        [Fact]
        public void UpdatingANeedsUpdateItemStoresTheStatusAndTheComment()
        {
            using var app = new App();
            App.SignInToMap();
            // Opens the update editor for customer c-4 directly.
            App.Get<ActionScreenLoader>().LoadCustomerUpdate("c-4");
            // A dropdown line longer than 20 characters shows that the options have been filled
            // in.
            Assert.True(Until(() => Shows("NeedsUpdateEditor/updateScreen/dropdown")?.Length > 20));
            Assert.Equal("[dropdown] *New | Contacted | Qualified | Appointment Set | Closed Won | Closed Lost", Shows("NeedsUpdateEditor/updateScreen/dropdown"));
            // Index 2 counts from zero in the option list (New, Contacted, Qualified), so it picks
            // Qualified, as the store check confirms.
            Player.Commands.Set("NeedsUpdateEditor.dropdown 2");
            Player.Commands.Set("NeedsUpdateEditor.description Came back later");
            Player.Commands.Call("NeedsUpdateEditor.Save");
            Assert.True(Until(() => Toast == "Status updated"));
            Assert.Equal("Qualified", (string)app.Backend.Store.Find("customers", "c-4")["status"]);
            // A note stores the status change together with the comment.
            Assert.Contains(app.Backend.Store.Items("notes"), n => n.ToJsonString().Contains("Status changed to Qualified: Came back later"));
        }

        [Fact]
        public void TheDayScheduleListsTheDaysItemsAndAnotherDayLoadsItsOwn()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("NavigationMenu.OpenPage 2"); // the menu's My Day page holds the schedule
            var schedule = App.Get<MyDaySchedule>();
            Assert.True(Until(() => schedule.GetComponentsInChildren<ScheduleItemController>().Length == 2));
            // Schedule rows are named by job id.
            Assert.Equal(new[] { "j-1", "j-2" }, Rows<ScheduleItemController>(schedule, r => r.name));
            // Picks the week-day button for tomorrow. It is missing when tomorrow falls in the
            // next week.
            var tomorrow = schedule.GetComponentsInChildren<ScheduleWeekDayController>().FirstOrDefault(d => d._day.Date == DateTime.Today.AddDays(1));
            if (tomorrow == null) return; // today is Saturday: tomorrow is in the next week
            Field<UnityEngine.UI.Button>(tomorrow, "button").onClick.Invoke();
            Assert.True(Until(() => Rows<ScheduleItemController>(schedule, r => r.name).SequenceEqual(new[] { "j-5" })));
            // The header shows the date in the current culture's long date form.
            Assert.Equal(DateTime.Today.AddDays(1).ToLongDateString(), Shows("MayDayDashboard/MyDaySchedule/datePlacement"));
        }

        [Fact]
        public void SavingAvailabilityCreatesARecordAndThenUpdatesIt()
        {
            using var app = new App();
            App.SignInToMap();
            var availability = App.Get<CalendarAvailability>();
            // Activating the parent opens the editor, and the default shift starts at 08:00 AM.
            availability.transform.parent.gameObject.SetActive(true); // the profile page's button opens it
            Assert.True(Until(() => Shows("ProfileManager/profilePage/CalendarAvailability/baseTimes/shifts0/startTime") == "[input] 08:00 AM"));
            var days = Field<System.Collections.Generic.List<UnityEngine.UI.Toggle>>(availability, "daysToggle");
            // Toggles 1 and 3 are stored as "M, W,", and adding toggle 5 later makes "M, W, F,".
            days[1].isOn = days[3].isOn = true;
            Player.Commands.Call("CalendarAvailability.SaveAvailability");
            Assert.True(Until(() => app.Backend.Store.Items("availability").Any(a => (string)a["employee_uuid"] == "u-demo")));
            var record = app.Backend.Store.Items("availability").Single(a => (string)a["employee_uuid"] == "u-demo");
            // The default shift runs from hour 8 to hour 17.
            Assert.Equal(("M, W,", 8, 17), ((string)record["days"], (int)record["start_hour"], (int)record["end_hour"]));

            // Reopened, the editor shows the stored days and a save updates that record.
            availability.gameObject.SetActive(false);
            // Turning the editor off and on makes it load the stored record again, and running the
            // app for 1 lets that load finish.
            availability.gameObject.SetActive(true);
            App.Run(() => false, 1);
            Assert.True(days[1].isOn && days[3].isOn && !days[0].isOn);
            days[5].isOn = true;
            Player.Commands.Call("CalendarAvailability.SaveAvailability");
            // record is the live store node, so the same record changes in place. The next check
            // confirms no second record was added.
            Assert.True(Until(() => (string)record["days"] == "M, W, F,"));
            Assert.Single(app.Backend.Store.Items("availability"), a => (string)a["employee_uuid"] == "u-demo");
        }

        [Fact]
        public void CalendarSyncSignsInThroughTheBrowserAndSyncsBothWays()
        {
            using var app = new App();
            App.SignInToMap();
            var oauth = App.Get<OAuth.OAuthController>();
            oauth.gameObject.SetActive(true); // the user opens the calendar sync page
            App.Run(() => false, 1);
            // The sign-in opens an authorization URL in the browser and records it as the last
            // opened URL.
            Player.Commands.Call("OAuthController.GoogleSignIn");
            var url = Application.LastOpenedURL;
            Assert.StartsWith("https://accounts.google.com/o/oauth2/auth?client_id=", url);
            Assert.Contains("&redirect_uri=https%3A%2F%2Fserver2.appserver.example%3A443%2Fsysalin%2Faddons%2Fgcal%2Foauth2callback.jsp", url);
            var state = Uri.UnescapeDataString(url.Split("&state=")[1].Split('&')[0]);
            // The state parameter must equal the controller's own encryption of the account,
            // schema and user id joined with "~".
            Assert.Equal(Field<OAuth.CryptoLibrary>(oauth, "cryptoLibrary").Encrypt("demo@example.com~sysalin~u-demo"), state);

            // Google calls the backend back; the app checks again when its window gets the focus.
            app.Backend.Store.Data["calendarSync"] = new JsonObject { ["u-demo"] = new JsonObject { ["google"] = true } };
            // Simulates the window getting focus again, which makes the app check the stored sync
            // state.
            Engine.SendApplicationFocus(true);
            Assert.True(Until(() => Toast == "Google Calendar connected successfully"));
            oauth.ToggleTwoWaySync(true);
            Assert.True(Until(() => Toast == "Successfully synced"));
            // Two-way sync is stored as the JSON value true.
            Assert.Equal("true", app.Backend.Store.Data["calendarSync"]["u-demo"]["googleSync"].ToJsonString());
        }

        [Fact]
        public void PunchingInAndOutRecordsTheShift()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("PunchClock.CheckIn");
            // A fresh punch shows a timer that starts at 00:00:.
            Assert.True(Until(() => Shows("PunchClock/timerTextRow/timerText")?.StartsWith("00:00:") == true));
            // Checking in adds exactly one punch with an empty check-out time.
            var punch = app.Backend.Store.Items("punches").Single();
            Assert.Equal(("u-demo", ""), ((string)punch["userUuid"], (string)punch["out"]));
            Player.Commands.Call("PunchClock.CheckOut");
            // Checking out fills in the same record's out field.
            Assert.True(Until(() => (string)punch["out"] != ""));
            App.Run(() => false, 0.5f);
            // After check-out the timer line is gone from the screen, so Shows gives null.
            Assert.Null(Shows("PunchClock/timerTextRow/timerText"));
        }

        [Fact]
        public void AnOpenShiftShowsTheCheckOutButtonAtStart()
        {
            using var app = new App();
            // Seeds an open punch from two hours ago in US format before sign-in, so the app finds
            // it at start.
            app.Backend.Store.Add("punches", new JsonObject { ["userUuid"] = "u-demo", ["in"] = DateTime.Now.AddHours(-2).ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.GetCultureInfo("en-US")), ["out"] = "" });
            App.SignInToMap();
            var clock = App.Get<PunchClock>();
            Assert.True(Until(() => Field<UnityEngine.UI.Button>(clock, "checkOutButton").gameObject.activeSelf));
            Assert.False(Field<UnityEngine.UI.Button>(clock, "checkInButton").gameObject.activeSelf);
            // Only the hours and minutes are fixed; the seconds depend on how long the run takes.
            Assert.StartsWith("02:00:", Shows("PunchClock/timerTextRow/timerText"));
        }

        [Fact]
        public void EndingAShiftShowsTheDaysStatistics()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("ShiftControls.SwitchPlayback");
            Assert.Equal("Shift started", Toast);
            Assert.False(ShiftControls.IsPaused);
            // Ending a shift asks for confirmation, and Confirm pauses the shift.
            Player.Commands.Call("ShiftControls.EndShift");
            Player.Commands.Call("Confirmation.Confirm");
            Assert.True(ShiftControls.IsPaused);
            // Taken after the shift ends, so the end screen should show exactly this value.
            var inField = TimeController.Instance.TimeInField;
            Assert.True(Until(() => Shows("EndShiftScreen/screen/doorsKnockedText") == StatManager.Instance.GetStatVal("DoorsKnocked").ToString("0")));
            // Hours come from TotalHours, so 1 hour 5 minutes 9 seconds reads 01:05:09 and a span
            // past one day does not wrap.
            Assert.Equal($"{(int)inField.TotalHours:00}:{inField.Minutes:00}:{inField.Seconds:00}", Shows("EndShiftScreen/screen/timeInFieldText"));
        }

        [Fact]
        public void ADoubleTapOnPlayStartsTheShiftOnce()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("ShiftControls.SwitchPlayback");
            // Two calls in a row start the shift once. After 0.6 has passed, the third call pauses
            // it.
            Player.Commands.Call("ShiftControls.SwitchPlayback");
            Assert.False(ShiftControls.IsPaused);
            App.Run(() => false, 0.6f);
            Player.Commands.Call("ShiftControls.SwitchPlayback");
            Assert.True(ShiftControls.IsPaused);
            Assert.Equal("Shift paused", Toast);
        }

        [Fact]
        public void OvertimeExtendsTheTimeLeftAndASecondPressClearsIt()
        {
            using var app = new App();
            App.SignInToMap();
            App.Run(() => false, 0.5f);
            // The first press adds 30 minutes of overtime, and the second press clears it back to
            // zero.
            Player.Commands.Call("TodayCardController.AddTime30");
            App.Run(() => false, 0.1f);
            Assert.Equal("00:30:00", Shows("TodayCardController/overtime/timeText"));
            Assert.Equal(TimeSpan.FromMinutes(30), TimeController.Instance.OverTimeHours);
            Player.Commands.Call("TodayCardController.AddTime30");
            App.Run(() => false, 0.1f);
            Assert.Equal("00:00:00", Shows("TodayCardController/overtime/timeText"));
        }

        /// <summary>
        /// The cases are a 12-hour afternoon time, a 12-hour morning time and a 24-hour evening
        /// time.
        /// </summary>
        [Theory]
        [InlineData(false, 15, 30)]
        [InlineData(false, 9, 45)]
        [InlineData(true, 21, 5)]
        public void TheTimePickerGivesBackTheTimeItWasOpenedOn(bool hours24, int hour, int minute)
        {
            using var app = new App();
            App.SignInToMap();
            DateTime picked = default;
            DateTimePicker.Instance.SelectTime(hours24, hour, minute, t => picked = t);
            // Gives the picker 0.5 to open before Apply returns the time through the callback.
            App.Run(() => false, 0.5f);

            DateTimePicker.Instance.Apply();

            // Only the hour and minute are compared; the date part of the result is not checked.
            Assert.Equal((hour, minute), (picked.Hour, picked.Minute));
        }

        [Fact]
        public void TheDatePickerGivesBackTheDateItWasOpenedOn()
        {
            using var app = new App();
            App.SignInToMap();
            var date = DateTime.Today.AddDays(3);
            DateTime picked = default;
            DateTimePicker.Instance.SelectDate(false, date, d => picked = d);
            App.Run(() => false, 0.5f);

            DateTimePicker.Instance.Apply();

            // Only the date part is compared, so any time of day in the result passes.
            Assert.Equal(date, picked.Date);
        }
    }
}
