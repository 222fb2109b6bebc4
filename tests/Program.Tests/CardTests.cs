/*
 * Drives the customer, job and pin cards, the schedulers, proposals, the employee card and the
 * homeowner filters through the same commands the user's screen takes, and checks what the screen
 * shows and what the test backend stores. Each test builds a fresh App and signs in to the map
 * before it opens a card. The helpers read screen text by object path, wait on conditions, and
 * read private fields by reflection. The open helpers wait until the card is filled and no card
 * handler is still subscribed to the API's static fetch events.
 */
using System;
using System.Linq;
using API;
using Scheduler;
using UI;
using UI.ActionsScreen;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>The customer and job card and the homeowner filters, as the user reaches them from the map.</summary>
    public class CardTests
    {
        /// <summary>What the screen shows at an object path (first match), or null.</summary>
        internal static string Shows(string path) =>
            Player.Commands.Show().Split('\n').Where(l => l.StartsWith(path + ": ")).Select(l => l.Substring(path.Length + 2).TrimEnd('\r')).FirstOrDefault();

        /// <summary>
        /// The notification text, or null while no notification line is in the dump.
        /// </summary>
        internal static string Toast => Shows("Notification/messageTxt");

        /// <summary>
        /// Wraps App.Run with a ten-second default. The tests assert its result as the condition
        /// having held within that time.
        /// </summary>
        internal static bool Until(Func<bool> cond, float seconds = 10) => App.Run(cond, seconds);

        internal static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);

        /// <summary>True when no card waits for a fetch: its handlers sit on the API's static events, where a test's leftover
        /// would get the next test's fetch.</summary>
        internal static bool CardLoaded() => new[] { "onPinFetch", "onCustomerFetch", "onJobFetch" }.All(n =>
            (typeof(SysalinAPI).GetField(n, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null) as Delegate)?
            .GetInvocationList().All(d => !(d.Target is ActionScreenQuickMenu)) ?? true);

        static void OpenCustomer(string uuid)
        {
            Player.Commands.Call("ActionScreenLoader.LoadCustomer " + uuid);
            // `&&` binds tighter than `||`, so the wait ends either when the saved note is shown
            // and the card is loaded, or when the "No card found" toast appears. The second case
            // lets the unknown-record test use this helper too.
            Assert.True(Until(() => Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_loopListView2/SavedNotes/noteString") != null && CardLoaded() || Toast == "No card found"));
        }

        static void OpenPin(string uuid)
        {
            Player.Commands.Call("ActionScreenLoader.LoadCardPin " + uuid);
            // A pin card is taken as open once the title no longer reads "Customer", the job
            // status input shows "None", and no card handler is left on the fetch events.
            Assert.True(Until(() => Shows("ActionScreen/_uiModalAnimationController/title") != "Customer" && Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_jobStatusInputField") == "[input] None" && CardLoaded()));
        }

        static SchedulerSelect FreeSlot(int column) =>
            App.Get<MainScheduler>().GetComponentsInChildren<SchedulerSelect>().Where(s => s.text.text == "2").ElementAt(column);

        [Fact]
        public void OpeningACustomerShowsTheCardWithItsJobStatusesAndNotes()
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-1");
            Assert.Equal("Alex Morgan", Shows("ActionScreen/_uiModalAnimationController/title"));
            Assert.Equal("101 Lavaca St,Austin,TX,78701", Shows("ActionScreen/_uiModalAnimationController/subtitle"));
            Assert.Equal("[input] SURVEY", Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/jobCardjobStatus"));
            // The check-in dropdown starts with a blank option, so Travel is index 1, On site is
            // index 2 and Complete is index 3. The check-in tests set these indexes.
            Assert.Equal("[dropdown]  | Travel | On site | Complete", Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/checkinDropdown"));
            Assert.Equal("Checked roof age: 6 years, good for install.", Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_loopListView2/SavedNotes/noteString"));
            // A customer opened this way is shown as a job card, which the lead-card test expects
            // to be off for a pin.
            Assert.True(App.Get<ActionScreenQuickMenu>().jobCardEnabled);
        }

        [Fact]
        public void OpeningAJobShowsTheJobWithItsAppointment()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("ActionScreenLoader.LoadJob j-1");
            Assert.True(Until(() => Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_appointmentTimeInput/timeInput") == "[input] 10:00 AM" && CardLoaded()));
            Assert.Equal("Morgan solar 7.2 kW", Shows("ActionScreen/_uiModalAnimationController/title"));
            Assert.Equal("[input] " + DateTime.Today.ToString("MM-dd-yyyy"), Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_appointmentDateInput/dateInput"));
            Assert.Contains("*Scheduled", Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_dealStageDropdown"));
            // It opens as a job card of its customer.
            Assert.True(App.Get<ActionScreenQuickMenu>().jobCardEnabled);
            // Opening the job also selects its customer's uuid for the preview card API.
            Assert.Equal("c-1", SysalinPreviewCardAPI.SelectedCustomerUuid);
        }

        [Fact]
        public void SavingALeadCardStoresTheDealStageOnTheServer()
        {
            using var app = new App();
            App.SignInToMap();
            OpenPin("p-6");
            Assert.False(App.Get<ActionScreenQuickMenu>().jobCardEnabled);
            // Deal stage index 2 is expected to end up as "Completed" in appt_status on the job
            // that the save attaches to the pin's customer.
            Player.Commands.Set("ActionScreenQuickMenu._dealStageDropdown 2");
            Player.Commands.Call("ActionScreenQuickMenu.Save");
            Assert.True(Until(() => Toast == "Changes Saved."));
            var customer = app.Backend.Store.Items("customers").Single(c => (string)c["pinUuid"] == "p-6");
            // The pin's customer is looked up by pinUuid, and its single job by that customer's
            // uuid. Single fails if the save created no job or more than one.
            Assert.Equal("Completed", (string)app.Backend.Store.Items("jobs").Single(j => (string)j["customerUuid"] == (string)customer["uuid"])["appt_status"]);
        }

        [Fact]
        public void AFollowUpSetOnTheCardIsShownWhenItIsOpenedAgain()
        {
            using var app = new App();
            App.SignInToMap();
            OpenPin("p-6");
            // Three days from today at 14.5 hours, that is 2:30 PM. The stored value and the
            // reopened time input below are checked against this.
            var followUp = DateTime.Today.AddDays(3).AddHours(14.5);
            var menu = App.Get<ActionScreenQuickMenu>();
            // The inputs are set through their private fields rather than screen commands. The
            // date gets only the date part, and the time gets the whole DateTime.
            Field<DateInput>(menu, "_appointmentFollowUpDateInput").OnDatePicked(followUp.Date);
            Field<TimeInput>(menu, "_appointmentFollowUpTimeInput").SetValue(followUp);
            Player.Commands.Call("ActionScreenQuickMenu.Save");
            Assert.True(Until(() => Toast == "Changes Saved."));
            // The server value is expected in US month/day/year form with a 12-hour clock, for
            // example "03:30 PM" style times with an AM/PM marker.
            Assert.Equal(followUp.ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.GetCultureInfo("en-US")),
                (string)app.Backend.Store.Items("customers").Single(c => (string)c["pinUuid"] == "p-6")["appt_followup"]);
            Player.Commands.Call("ActionScreen.Close");
            // A short pause after closing, before the card is opened again and refilled from the
            // server.
            App.Run(() => false, 0.5f);
            OpenPin("p-6");
            Assert.Equal("[input] " + followUp.ToString("MM-dd-yyyy"), Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_appointmentFollowUpDateInput/dateInput"));
            Assert.Equal("[input] 02:30 PM", Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_appointmentFollowUpTimeInput/timeInput"));
        }

        [Fact]
        public void SavingAnUnchangedCardSendsNothing()
        {
            using var app = new App();
            App.SignInToMap();
            OpenPin("p-6");
            // A JSON snapshot of the pin's customer taken before saving, so any field the save
            // might change shows up in the comparison.
            var before = app.Backend.Store.Items("customers").Single(c => (string)c["pinUuid"] == "p-6").ToJsonString();
            Player.Commands.Call("ActionScreenQuickMenu.Save");
            // The condition is always false, so this waits the full two seconds, which gives an
            // unwanted request time to land.
            App.Run(() => false, 2);
            Assert.NotEqual("Changes Saved.", Toast);
            Assert.Equal(before, app.Backend.Store.Items("customers").Single(c => (string)c["pinUuid"] == "p-6").ToJsonString());
            // An unchanged save must not create a job for the pin's customer either.
            Assert.DoesNotContain(app.Backend.Store.Items("jobs"), j => (string)j["customerUuid"] == (string)app.Backend.Store.Items("customers").Single(c => (string)c["pinUuid"] == "p-6")["uuid"]);
        }

        [Fact]
        public void AnUnknownRecordShowsNoCard()
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-404");
            Assert.Equal("No card found", Toast);
        }

        [Fact]
        public void ChangingTheCheckInStatusIsSavedForTheJob()
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-1");
            Player.Commands.Set("ActionScreenQuickMenu.checkinDropdown 2");
            Player.Commands.Call("ActionScreenQuickMenu.Save");
            // Index 2 is "On site" in the dropdown's option list, and the job is expected to store
            // it as "onsite".
            Assert.True(Until(() => (string)app.Backend.Store.Find("jobs", "j-1")["checkin_mode"] == "onsite"));
            Assert.True(Until(() => Toast == "Changes Saved."));
        }

        [Fact]
        public void PickingTheBlankCheckInStatusIsRefusedAndNothingIsSaved()
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-1");
            // Travel is picked first so that there is a previous choice. Picking the blank option
            // then must raise the toast and leave Travel marked with the asterisk.
            Player.Commands.Set("ActionScreenQuickMenu.checkinDropdown 1");
            Player.Commands.Set("ActionScreenQuickMenu.checkinDropdown 0");
            App.Run(() => false, 0.2f);
            Assert.Equal("Can't select no CheckInType", Toast);
            Assert.Contains("*Travel", Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/checkinDropdown"));
        }

        [Theory]
        [InlineData(true, null)]
        [InlineData(false, "travel")]
        public void TheUndoCardSendsTheNextStatusOnlyWhenNotUndone(bool undo, string stored)
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-2");
            // Pressing next on the undo card is expected to move c-2's job to travel.
            Player.Commands.Press("UndoCardController.nextButton");   // the job's next status
            App.Run(() => false, 1);
            Assert.Equal("Travel started", Shows("UndoCardController/detailText"));
            if (undo) Player.Commands.Press("UndoCardController.undoButton");
            // Waits four seconds so that the status would have reached the server if it were going
            // to. When the undo button was pressed, checkin_mode is expected to stay null.
            App.Run(() => false, 4);
            Assert.Equal(stored, (string)app.Backend.Store.Find("jobs", "j-2")["checkin_mode"]);
        }

        [Fact]
        public void GroupCheckInChecksTheWholeCrewIn()
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-1");
            Player.Commands.Call("ActionScreenQuickMenu.OpenGroupCheckin");
            Assert.True(Until(() => Shows("GroupCheckinController/groupCheckinUI/availableMemberContainer/userPrefab(Clone)/userName") != null));
            Player.Commands.Call("GroupCheckinController.CheckAll");
            Player.Commands.Call("GroupCheckinController.GroupCheckin");
            Assert.True(Until(() => Shows("GroupCheckinController/groupCheckinUI/checkedInMemberContainer/userPrefab(Clone)/userStatusText") == "Checked in at travel"));
            var checkins = app.Backend.Store.Find("jobs", "j-1")["checkins"].AsObject();
            // Keys of the job's checkins object are user uuids. They are sorted before comparing,
            // so the stored order does not matter.
            Assert.Equal(new[] { "u-demo", "u-mgr", "u-old", "u-sam" }, checkins.Select(c => c.Key).OrderBy(k => k));
            Assert.All(checkins, c => Assert.Equal("travel", (string)c.Value["type"]));
        }

        [Theory]
        [InlineData("Call", "tel:512-555-0210")]
        [InlineData("SendEmail", "mailto:alex.morgan@example.net?subject=&body=")]
        [InlineData("SendSms", "sms:512-555-0210")]
        [InlineData("SetDirection", "http://maps.google.com/maps?q=101 Lavaca St Austin 78701")]
        [InlineData("OpenCrm", "https://server2.appserver.example/sysalin/index.jsp?page=modules/crm/customer.jsp%3Fkey=c-1")]
        public void TheCardButtonsOpenTheSystemHandlers(string button, string url)
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-1");
            Player.Commands.Call("ActionScreen." + button);
            // Compares the exact URL that the app last asked the platform to open for each button.
            Assert.Equal(url, Application.LastOpenedURL);
        }

        [Theory]
        [InlineData("c-1", true)]  // customer: phone and e-mail
        [InlineData("p-6", false)] // pin without an e-mail
        public void TheCardShowsOnlyTheContactButtonsItHasDataFor(string uuid, bool email)
        {
            using var app = new App();
            App.SignInToMap();
            // Uuids starting with 'c' are opened as customers, and all others as pins.
            if (uuid[0] == 'c') OpenCustomer(uuid); else OpenPin(uuid);
            GameObject Button(string name) => Field<GameObject>(App.Get<ActionScreen>(), name);
            Assert.True(Button("call").activeSelf);
            Assert.True(Button("text").activeSelf);
            // Call and text buttons are expected for both records, while the email button follows
            // whether the record has an e-mail.
            Assert.Equal(email, Button("email").activeSelf);
        }

        [Fact]
        public void GoToPinShowsThePinOnTheMapAndClosesTheCard()
        {
            using var app = new App();
            App.SignInToMap();
            OpenPin("p-6");
            Player.Commands.Call("ActionScreen.GoToPin");
            App.Run(() => false, 1);
            // After going to the pin, the map is at zoom 20 and centred within a 0.0002-wide
            // window around the pin's longitude (x) and latitude (y).
            Assert.Equal(20, OnlineMaps.instance.zoom);
            Assert.InRange(OnlineMaps.instance.position.x, -97.7531, -97.7529);
            Assert.InRange(OnlineMaps.instance.position.y, 30.2764, 30.2766);
            Assert.False(Field<Sysalin.UI.Animations.UIModalTweenerController>(App.Get<ActionScreen>(), "_uiModalAnimationController").IsActive());
            // The card's modal is closed, but the screen keeps the pin's id.
            Assert.Equal("p-6", App.Get<ActionScreen>().LastId);
        }

        [Fact]
        public void HomeownerDetailsWithoutOwnerDataShowTheNoDataWarning()
        {
            using var app = new App();
            App.SignInToMap();
            OpenPin("p-6");
            // Waits for the homeowner loader to finish initialising before asking for details, so
            // that the warning reflects the missing owner data and not a load still in progress.
            Assert.True(Until(() => Owners.GridHomeOwnerLoader.Instance.HasInit));
            Player.Commands.Call("ActionScreen.ShowHomeowerDetails");
            Assert.True(Field<GameObject>(App.Get<OwnerInfoDisplayController>(), "noDataWarning").activeSelf);
        }

        [Fact]
        public void BookingAnAppointmentFillsTheCardWithThePickedSlot()
        {
            using var app = new App();
            App.SignInToMap();
            OpenPin("p-6");
            Player.Commands.Call("ActionScreenQuickMenu.OpenAppointmentScheduler");
            // The scheduler shows five hourly rows once loaded, two hours apart from 9:00 AM.
            Assert.True(Until(() => App.Get<MainScheduler>().GetComponentsInChildren<SchedulerRow>().Length == 5));
            Assert.Equal(new[] { "9:00 AM", "11:00 AM", "1:00 PM", "3:00 PM", "5:00 PM" }, App.Get<MainScheduler>().GetComponentsInChildren<SchedulerRow>().Select(r => r.time.text));
            Assert.Equal("Dana Reyes", Shows("MainScheduler/_uiModalTweenerController/assignedLabel"));
            FreeSlot(1).button.onClick.Invoke(); // 9:00 tomorrow
            Assert.Equal("[input] " + DateTime.Today.AddDays(1).ToString("MM-dd-yyyy"), Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_appointmentDateInput/dateInput"));
            Assert.Equal("[input] 09:00 AM", Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_appointmentTimeInput/timeInput"));
        }

        [Fact]
        public void ABookedHourShowsOneFreeSlotLess()
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-1");
            Player.Commands.Call("ActionFeatureButtons.OpenAppointmentSurvey");
            Assert.True(Until(() => App.Get<MainScheduler>().GetComponentsInChildren<SchedulerRow>().Length == 5));
            // Row 1 is the 11:00 AM row and slot 1 is tomorrow's column. Its count is one lower
            // than a free cell's "2".
            var elevenTomorrow = App.Get<MainScheduler>().GetComponentsInChildren<SchedulerRow>()[1].slots[1]; // j-5 is booked then
            Assert.Equal("1", elevenTomorrow.text.text);
        }

        [Fact]
        public void BookingASiteSurveyStoresItOnTheJob()
        {
            using var app = new App();
            App.SignInToMap();
            OpenCustomer("c-1");
            Player.Commands.Call("ActionScreenQuickMenu.OpenSiteSurveyScheduler");
            Assert.True(Until(() => App.Get<MainScheduler>().GetComponentsInChildren<SchedulerRow>().Length == 5));
            FreeSlot(2).button.onClick.Invoke(); // 9:00 the day after tomorrow
            Player.Commands.Call("ActionScreenQuickMenu.Save");
            Assert.True(Until(() => Toast == "Site survey updated."));
            // The job stores the site survey as a month/day/year date followed by a 12-hour time.
            Assert.Equal(DateTime.Today.AddDays(2).ToString("MM/dd/yyyy") + " 09:00 AM", (string)app.Backend.Store.Find("jobs", "j-1")["sitesurvey_time"]);
            Assert.Equal("[input] 09:00 AM", Shows("ActionScreen/_uiModalAnimationController/ActionScreenQuickMenu/_siteSurveyTimeInput/timeInput"));
        }

        [Fact]
        public void AddingAProposalStoresItAndListsIt()
        {
            using var app = new App();
            App.SignInToMap();
            OpenPin("p-6");
            Player.Commands.Call("ActionFeatureButtons.Proposal");
            App.Run(() => false, 1);
            Player.Commands.Call("AddProposalPopup.Open");
            App.Run(() => false, 1);
            Assert.Equal("[dropdown] *Please select | Solar proposal | Roof proposal", Shows("AddProposalPopup/proposalTypeDropDown"));
            // Type index 2 is "Roof proposal", stored as type "roof". Roof dropdown index 1 is
            // expected to be stored as roofType 0.
            Player.Commands.Set("AddProposalPopup.proposalTypeDropDown 2");
            Player.Commands.Set("AddProposalPopup.roofTypeDropDown 1");
            Player.Commands.Call("AddProposalPopup.Save");
            Assert.True(Until(() => App.Get<ProposalController>().GetComponentsInChildren<ProposalViewList>().Length == 1));
            var proposal = app.Backend.Store.Items("proposals").Single();
            // Compares parent uuid, type and roof type in one tuple, so a mismatch reports all
            // three together.
            Assert.Equal(("p-6", "roof", 0), ((string)proposal["parentUuid"], (string)proposal["type"], (int)proposal["roofType"]));
            // The proposal's latitude is checked to three decimal places against the pin's
            // position.
            Assert.Equal(30.2765, (double)proposal["lat"], 3);
            Assert.Equal("Proposal Type: roof", App.Get<ProposalController>().GetComponentInChildren<ProposalViewList>().GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "type").text);
        }

        [Fact]
        public void AProposalNeedsATypeAndARoof()
        {
            using var app = new App();
            App.SignInToMap();
            OpenPin("p-6");
            Player.Commands.Call("ActionFeatureButtons.Proposal");
            App.Run(() => false, 1);
            Player.Commands.Call("AddProposalPopup.Open");
            App.Run(() => false, 1);
            // Saving with nothing picked gives the type toast first. After the Solar type is
            // picked, the roof toast shows that a roof is required for that type too.
            Player.Commands.Call("AddProposalPopup.Save");
            Assert.Equal("Please select proposal type", Toast);
            Player.Commands.Set("AddProposalPopup.proposalTypeDropDown 1");
            Player.Commands.Call("AddProposalPopup.Save");
            Assert.Equal("Please select Roof type", Toast);
            App.Run(() => false, 1);
            // Waits a second to make sure neither refused save reached the server late.
            Assert.Empty(app.Backend.Store.Items("proposals"));
        }

        [Fact]
        public void TheEmployeeCardShowsTheEmployee()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("EmployeePreviewCardController.ShowEmployeeCard u-sam");
            Assert.True(Until(() => Shows("EmployeePreviewCardController/_uiModalTweenerController/nameText") == "Sam Ortiz"));
            Assert.Equal("Canvasser", Shows("EmployeePreviewCardController/_uiModalTweenerController/positionText"));
            Assert.Equal("[input] sam@example.com", Shows("EmployeePreviewCardController/_uiModalTweenerController/emailInputField"));
            // The employee card fills from the fetched user, including the manager's name.
            Assert.Equal("[input] Morgan Hale", Shows("EmployeePreviewCardController/_uiModalTweenerController/managerInputField"));
        }

        [Fact]
        public void SavedHomeownerFiltersHoldTheTickedOptions()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("OwnerFilterController.OnFilterMenuButtonClick");
            // Two filters are expected once the menu has loaded.
            Assert.True(Until(() => App.Get<OwnerFilterController>().GetComponentsInChildren<OwnerFilterPrefab>().Length == 2));
            var pool = App.Get<OwnerFilterController>().GetComponentsInChildren<OwnerFilterPrefab>().Single(f => f.GetFilterName() == "Pool");
            pool.GetComponentsInChildren<LabelSetter>().Single(l => l.Id == "Y").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            Player.Commands.Call("OwnerFilterController.Save");
            // The saved options are keyed by the filter's upper-case key "POOL", not by its
            // display name "Pool". A filter with no ticked option gets no key at all.
            Assert.Equal(new[] { "Y" }, OwnerFilterController.SelectedOptions["POOL"]);
            Assert.False(OwnerFilterController.SelectedOptions.ContainsKey("ADDR_TYPE"));
        }
    }
}
