/*
 * Tests the goals widget, bar graphs, gameplan, leaderboard and competitions section against the
 * fake backend's stored records. Activity and F come in through the using static on
 * DashboardTests: Activity seeds per-user metric counts before sign-in, and F reads a named field
 * of a component. Because loading is asynchronous, nearly every check polls with App.Run. The
 * competition tests open the section through OpenCompetitions. They find rows with Tabs and
 * TabName and read stored records with Competition and Strings, so assertions can compare what is
 * on screen with what the store holds after each create, edit, delete, invite answer or join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using API;
using Leaderboard;
using TMPro;
using UI;
using UI.CompetitionSection;
using UnityEngine;
using Xunit;
using static Program.Tests.DashboardTests;

namespace Program.Tests
{
    /// <summary>Gamification, leaderboard and competitions.</summary>
    public class GamificationTests
    {
        /// <summary>
        /// A missing node or a non-array yields an empty list instead of null. That lets the tests
        /// count or search invites, participants and declined even after a list has been emptied or
        /// was never written.
        /// </summary>
        static List<string> Strings(JsonNode n) => (n as JsonArray)?.Select(x => x.ToString()).ToList() ?? new List<string>();

        /// <summary>
        /// Returns null until a record with that name exists, which makes it usable as a polling
        /// condition.
        /// </summary>
        static JsonObject Competition(App app, string name) => app.Backend.Store.Items("competitions").FirstOrDefault(c => c["name"]?.ToString() == name);

        /// <summary>
        /// Reads the container's _loopListView2 field and collects the CompetitionTab rows
        /// currently under it. Counts are therefore taken only after waiting for the list to fill.
        /// </summary>
        static List<CompetitionTab> Tabs(MonoBehaviour container) =>
            F<SuperScrollView.LoopListView2>(container, "_loopListView2").GetComponentsInChildren<CompetitionTab>().ToList();

        static string TabName(CompetitionTab t) => F<TMP_Text>(t, "nameText").text;

        /// <summary>The menu's "Competition" page.</summary>
        static CompetitionSection OpenCompetitions()
        {
            // Waits for the default screen before opening the Competition page. The assert on
            // activeInHierarchy makes the helper fail if the section is not actually shown.
            var menu = Sysalin.NavigationMenu.NavigationMenu.Instance;
            Assert.True(App.Run(() => F<TMP_Text>(menu, "_headingText").text == "Canvassing", 10)); // the menu has opened the default screen
            menu.OpenPage("Competition");
            var section = App.Get<CompetitionSection>();
            Assert.True(section.gameObject.activeInHierarchy);
            return section;
        }

        [Fact]
        public void GoalsWidgetShowsTodayAgainstTheTargetsAndSwitchesPeriodsAndPanels()
        {
            using var app = new App();
            // The demo user is seeded with 2 appointments, 1 sit and 50 compensation; the widget
            // must show these as its current values.
            Activity(app, ("u-demo", 0, "appointments", 2), ("u-demo", 0, "sits", 1), ("u-demo", 0, "compensation", 50));
            App.SignInToMap();
            var goals = App.Get<GoalsWidgetManager>();
            // The hidden loader marks the end of loading; the timeout is long because several
            // requests feed the widget.
            Assert.True(App.Run(() => !goals.loader.activeSelf, 30));
            Assert.True(goals.goalsPanel.activeSelf);
            Assert.Equal(2, goals.appointmentsCurrentData);
            Assert.Equal(1, goals.sitsCurrentData);
            Assert.Equal(50, goals.compensationCurrentData);
            // The target comes from unseeded data, so only a positive value is required. Later
            // checks are written relative to it.
            Assert.True(goals.appointmentsMaxData > 0);
            Assert.Equal("ROOKIE", goals.rankText.text);
            var core = App.Get<CoreDataManager>();
            // Each radial fill is the current count divided by the target; with 2 appointments and
            // a target of 8 the fill would be 0.25. Float results are compared within 1e-3.
            Assert.True(App.Run(() => Math.Abs(core.appointmentsRadialImage.fillAmount - 2 / goals.appointmentsMaxData) < 1e-3, 5));
            // The third argument compares to 3 decimal places.
            Assert.Equal(1 / goals.sitsMaxData, core.sitsRadialImage.fillAmount, 3);

            // The bar graph tiles: the appointments tile's daily brief (target, pace, actual, share of the target, period).
            var appts = App.Get<BarGraphsManager>().graphTilesList[3];
            // The brief texts are read only after GraphValuesDerivationManager reports its values
            // are computed.
            Assert.True(App.Run(() => GraphValuesDerivationManager.Instance.graphDataCalculated, 10));
            Assert.Equal("Appointments", appts.graphsList[0].headingText.text);
            var brief = appts.graphsList[0].dataBriefPanelManager.briefTextsList.Select(t => t.text).ToList();
            // Brief index 2 holds the actual count of 2, and index 4 holds the period "/Day".
            Assert.Equal(new[] { "2", "/Day" }, new[] { brief[2], brief[4] });
            Assert.NotEqual("0", brief[0]);                                  // the target
            // The share of the target must not show Infinity, as a division by a zero target would
            // give.
            Assert.DoesNotContain("Infinity", brief[3]);
            Assert.True(appts.graphsList[0].gameObject.activeSelf && !appts.graphsList[1].gameObject.activeSelf);

            // Setting the dropdown value alone is not relied on; OnTimeFilterChange is then called
            // explicitly to apply it.
            goals.timeFilterDropdown.value = 1; // Weekly
            Player.Commands.Call("GoalsWidgetManager.OnTimeFilterChange");
            // The weekly target must exceed 4, and the weekly graph replaces the daily one.
            Assert.True(goals.appointmentsMaxData > 2 * 2);
            Assert.True(appts.graphsList[1].gameObject.activeSelf && !appts.graphsList[0].gameObject.activeSelf);

            // Dropdown index 2 switches the panels to badges and hides the goals panel.
            Player.Commands.Set("GoalsUIManager.uiStatesDropdown 2"); // Badges
            var ui = App.Get<GoalsUIManager>();
            Assert.True(ui.badgesPanel.activeSelf);
            Assert.False(ui.goalsPanel.activeSelf);
        }

        [Fact]
        public void LeaderboardRanksByTheChosenMetricAndGroup()
        {
            using var app = new App();
            // With appointment counts of 9, 4 and 2, the expected top three are u-sam, then u-mgr,
            // then u-demo.
            Activity(app, ("u-demo", 0, "appointments", 2), ("u-sam", 0, "appointments", 9), ("u-mgr", 0, "appointments", 4));
            App.SignInToMap();
            Player.Commands.Call("NavigationMenu.OpenPage 3"); // Leaderboard
            var board = App.Get<LeaderboardController>();
            var metrics = F<TMP_Dropdown>(board, "metrics");
            var top = F<List<LeaderBoardItem>>(board, "top3ranks");
            string Name(int i) => F<TMP_Text>(top[i], "userName").text;
            // Four metric options show the board's setup has loaded before a metric is chosen.
            Assert.True(App.Run(() => metrics.options.Count == 4, 30));

            metrics.value = 1; // Appointments
            // Both the heading and first place are polled together, because the board refetches
            // after the metric changes.
            Assert.True(App.Run(() => F<TMP_Text>(board, "_pointsText").text == "Appointments" && Name(0) == "Sam Ortiz", 30));
            Assert.Equal("Morgan Hale", Name(1));
            Assert.Equal("Dana Reyes", Name(2));

            // Grouping by team ranks teams instead of users, so the top rows become team names.
            F<TMP_Dropdown>(board, "_groupByDropdown").value = 1; // Team
            Assert.True(App.Run(() => Name(0) == "South Team", 30));
            Assert.Equal("North Team", Name(1));

            Player.Commands.Call("LeaderboardController.OpenSetupMetrixPage");
            // Application.LastOpenedURL holds the last URL the app asked to open; only the path's
            // end is checked.
            Assert.EndsWith("/modules/zadmin/assign_leaderboard_names.jsp", Application.LastOpenedURL);
        }

        [Fact]
        public void CompetitionListsAndScoreboardShowTheStoredCompetitions()
        {
            using var app = new App();
            // The knocked counts give the scoreboard participants distinct scores.
            Activity(app, ("u-sam", 0, "knocked", 50), ("u-demo", 0, "knocked", 20));
            App.SignInToMap();
            var section = OpenCompetitions();
            // The seeded store holds one active, one finished and one invitation competition, one
            // for each container.
            Assert.True(App.Run(() => Tabs(section.activeCompetitionContainer).Count == 1, 30));
            Assert.Equal("Spring Sprint", TabName(Tabs(section.activeCompetitionContainer)[0]));
            Assert.Equal("Winter Wrap-up", TabName(Tabs(section.historyContainer).Single()));
            Assert.Equal("Appointment Duel", TabName(Tabs(section.invitationContainer).Single()));
            // The counter shows the single pending invitation.
            Assert.Equal("1", F<TMP_Text>(section, "p_NotificationCounterText").text);

            App.Run(() => false, 0.1f); // the list is on screen
            Tabs(section.activeCompetitionContainer)[0].OnClick();
            var board = section.scoreboardContainer;
            var rows = F<SuperScrollView.LoopListView2>(board, "_participantScrollView");
            // Three UserScoreTab rows are the three participants of the seeded competition.
            Assert.True(App.Run(() => rows.GetComponentsInChildren<UserScoreTab>().Length == 3, 30));
            Assert.Equal("Spring Sprint", F<TMP_Text>(board, "tournamentNameText").text);
            Assert.Equal("3", F<TMP_Text>(board, "participantsCountText").text);
            Assert.False(F<GameObject>(board, "editButton").activeSelf); // created by the manager

            // A scoreboard that can't be fetched leaves the section usable.
            new Player.Commands(System.IO.TextWriter.Null).Run("network off");
            Tabs(section.activeCompetitionContainer)[0].OnClick();
            // The failed fetch must clear both the section's blocking layer and the board's
            // spinner.
            Assert.True(App.Run(() => !section.loadingBlockLayer.activeSelf && !F<GameObject>(board, "loadingSymbol").activeSelf, 10));
            // Turns the network back on so the rest of the test can reach the backend.
            new Player.Commands(System.IO.TextWriter.Null).Run("network on");

            // A competition that no longer exists (e.g. from an old notification) only says so.
            section.ShowCompetitionScorebard("cmp-gone");
            Assert.True(App.Run(() => F<TextMeshProUGUI>(Notification.Instance, "messageTxt").text == "Competition not found.", 10));
        }

        [Fact]
        public void ACompetitionIsCreatedWithItsInvitesThenEditedAndDeleted()
        {
            using var app = new App();
            App.SignInToMap();
            var section = OpenCompetitions();
            Assert.True(App.Run(() => Tabs(section.activeCompetitionContainer).Count == 1, 30));

            // The method and class names are used exactly as the components declare them.
            Player.Commands.Call("ActiveCompeitionContainer.OnCreateButtonClicked");
            var panel = section.createCompetitionPanel;
            Player.Commands.Set("CreateCompetitionPanel.nameText Door Dash");
            // Dropdown index 1 is stored as stats_parameter "appt".
            Player.Commands.Set("CreateCompetitionPanel.statsParameterDropdown 1"); // Appointments
            Player.Commands.Set("CreateCompetitionPanel.winnerText 300");
            Player.Commands.Call("CreateCompetitionPanel.OpenInvitePopup");
            var picker = F<UserMultiPicker>(panel, "userPicker");
            // Selects the toggle whose item is the user u-sam. Closing the picker then carries the
            // choice back to the panel.
            picker.GetComponentsInChildren<UserSelectToggle>(true).Single(t => (t.Item as SysalinUser)?.uuid == "u-sam").SetSelected(true);
            picker.Close();
            Player.Commands.Call("CreateCompetitionPanel.PostCompetition");

            JsonObject stored = null;
            Assert.True(App.Run(() => (stored = Competition(app, "Door Dash")) != null, 30));
            Assert.Equal("appt", stored["stats_parameter"].ToString());
            Assert.Equal(300, (int)stored["winner_reward"]);
            // The creator becomes the sole participant, while the invited user stays in invites
            // until answering.
            Assert.Equal(new[] { "u-demo" }, Strings(stored["participants"]));
            Assert.Equal(new[] { "u-sam" }, Strings(stored["invites"]));
            Assert.True(App.Run(() => Tabs(section.activeCompetitionContainer).Any(t => TabName(t) == "Door Dash"), 30));

            // Its owner edits it from the scoreboard, then deletes it.
            App.Run(() => false, 0.1f);
            Tabs(section.activeCompetitionContainer).Single(t => TabName(t) == "Door Dash").OnClick();
            // Unlike the seeded competition, this one was created by the signed-in user, so the
            // scoreboard shows its edit button.
            Assert.True(App.Run(() => F<GameObject>(section.scoreboardContainer, "editButton").activeSelf, 30));
            Player.Commands.Call("ScoreboardContainer.EditCompetition");
            Player.Commands.Set("CreateCompetitionPanel.nameText Door Dash II");
            Player.Commands.Call("CreateCompetitionPanel.PostChanges");
            // Polls the record object captured above; editing the name must leave invites
            // unchanged.
            Assert.True(App.Run(() => stored["name"].ToString() == "Door Dash II", 30));
            Assert.Equal(new[] { "u-sam" }, Strings(stored["invites"]));

            Player.Commands.Call("ScoreboardContainer.DeleteCompetition");
            // Deletion goes through the confirmation dialog and is sent only after Confirm.
            Player.Commands.Call("UI.Confirmation.Confirm");
            Assert.True(App.Run(() => app.Backend.Store.Find("competitions", stored["uuid"].ToString()) == null, 30));
            Assert.True(App.Run(() => !Tabs(section.activeCompetitionContainer).Any(t => TabName(t).StartsWith("Door Dash")), 30));

            // the dates go in the fixed US form on a device whose dates read 17.12.2026
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // GetCreateJson is called directly on a CompetitionData, with no UI or network
            // involved.
            var sent = new CompetitionData { start_time = new DateTime(2026, 12, 17) }.GetCreateJson();
            System.Globalization.CultureInfo.CurrentCulture = culture;
            Assert.Contains("12/17/2026 12:00 AM", sent);

        }

        [Fact]
        public void TheScoreboardsInvitesTabShowsThePendingInvites()
        {
            using var app = new App();
            App.SignInToMap();
            var section = OpenCompetitions();
            // Opens the scoreboard by id, without clicking a list row.
            section.ShowCompetitionScorebard("cmp-2"); // Appointment Duel: the user's own invite is pending
            var board = section.scoreboardContainer;
            var invites = F<SuperScrollView.LoopListView2>(board, "_invitesScrollView");
            Assert.True(App.Run(() => F<TMP_Text>(board, "tournamentNameText").text == "Appointment Duel", 30));
            Assert.False(invites.gameObject.activeSelf); // the participants tab is open first
            // sections[1] is the invites tab; its button is clicked the way a user would.
            F<UISectionController>(board, "_tabSectionController").sections[1].connectedButton.onClick.Invoke();
            Assert.True(App.Run(() => invites.GetComponentsInChildren<InviteStatusTab>().Length == 1, 30));
            Assert.Equal("Dana Reyes", F<TMP_Text>(invites.GetComponentInChildren<InviteStatusTab>(), "usernameText").text);
            // Switching to the invites tab hides the participants list.
            Assert.True(App.Run(() => !F<SuperScrollView.LoopListView2>(board, "_participantScrollView").gameObject.activeSelf, 5));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnInviteCanBeAcceptedOrDeclined(bool accept)
        {
            using var app = new App();
            App.SignInToMap();
            var section = OpenCompetitions();
            Assert.True(App.Run(() => Tabs(section.invitationContainer).Count == 1, 30));
            // AcceptInvite and CancelInvites are the two answers; the theory runs each once.
            if (accept) Tabs(section.invitationContainer)[0].AcceptInvite(); else Tabs(section.invitationContainer)[0].CancelInvites();
            var duel = app.Backend.Store.Find("competitions", "cmp-2");
            // Either answer empties invites. Accepting adds u-demo to participants, and declining
            // adds u-demo to declined.
            Assert.True(App.Run(() => Strings(duel["invites"]).Count == 0, 30));
            Assert.Equal(accept, Strings(duel["participants"]).Contains("u-demo"));
            Assert.Equal(!accept, Strings(duel["declined"]).Contains("u-demo"));
            // An accepted competition moves to the upcoming list, since cmp-2 has not started yet.
            Assert.True(App.Run(() => Tabs(section.invitationContainer).Count == 0 && Tabs(section.upcomingContainer).Count == (accept ? 1 : 0), 30));
            Assert.True(App.Run(() => F<TMP_Text>(section, "p_NotificationCounterText").text == "0", 10)); // by the next invite poll at the latest
        }

        [Fact]
        public void JoiningAnUpcomingPublicCompetitionAddsTheUser()
        {
            using var app = new App();
            // A public competition starting in 3 days and ending in 9, with only the manager
            // joined. Its dates use the same "MM/dd/yyyy hh:mm tt" form that the app sends.
            app.Backend.Store.Add("competitions", new JsonObject
            {
                ["uuid"] = "cmp-9", ["name"] = "Open Cup", ["created_by_uuid"] = "u-mgr", ["scope"] = "public", ["stats_parameter"] = "sales",
                ["competition_type"] = "tournament", ["start_time"] = DateTime.Today.AddDays(3).ToString("MM/dd/yyyy hh:mm tt"),
                ["end_time"] = DateTime.Today.AddDays(9).ToString("MM/dd/yyyy hh:mm tt"), ["created_ts"] = DateTime.Today.ToString("MM/dd/yyyy hh:mm tt"),
                ["max_users"] = 10, ["participants"] = new JsonArray("u-mgr"), ["invites"] = new JsonArray(),
            });
            App.SignInToMap();
            var section = OpenCompetitions();
            Assert.True(App.Run(() => Tabs(section.upcomingContainer).Any(t => TabName(t) == "Open Cup"), 30));
            var tab = Tabs(section.upcomingContainer).Single(t => TabName(t) == "Open Cup");
            Assert.True(F<GameObject>(tab, "upcomingView").activeSelf); // the join button
            tab.Join();
            Assert.True(App.Run(() => Strings(app.Backend.Store.Find("competitions", "cmp-9")["participants"]).Contains("u-demo"), 30));
            // Once the user has joined, the tab is redrawn without the join view.
            Assert.True(App.Run(() => Tabs(section.upcomingContainer).Any(t => TabName(t) == "Open Cup" && !F<GameObject>(t, "upcomingView").activeSelf), 30));
        }

        [Theory]
        [InlineData("", 7, "tournament", 1, "Please enter a tournament name.")]
        [InlineData("Sprint", -2, "tournament", 1, "End date is in past. Please change it.")]
        [InlineData("Duel", 7, "challenge", 2, "Challenge can only have 2 persons. Please invite only 1 person.")]
        public void ACompetitionWithAFaultyFormIsNotSent(string name, int endInDays, string type, int invites, string error)
        {
            using var app = new App();
            App.SignInToMap();
            var section = OpenCompetitions();
            Assert.True(App.Run(() => Tabs(section.activeCompetitionContainer).Count == 1, 30));
            var before = app.Backend.Store.Items("competitions").Count();

            Player.Commands.Call("ActiveCompeitionContainer.OnCreateButtonClicked");
            var panel = section.createCompetitionPanel;
            Player.Commands.Set("CreateCompetitionPanel.nameText " + name);
            Player.Commands.Set("CreateCompetitionPanel.typeDropdown " + (type == "challenge" ? 1 : 0));
            // The start is now plus min(0, endInDays - 1): for 7 it is now, and for -2 it is three
            // days ago. The start therefore stays before the end, and only the rule under test can
            // trip.
            F<DateInput>(panel, "startDateText").SetValue(DateTime.Now.AddDays(Math.Min(0, endInDays - 1)));
            F<DateInput>(panel, "endDateText").SetValue(DateTime.Now.AddDays(endInDays));
            Player.Commands.Call("CreateCompetitionPanel.OpenInvitePopup");
            var picker = F<UserMultiPicker>(panel, "userPicker");
            // Take selects up to `invites` users other than the signed-in one.
            foreach (var t in picker.GetComponentsInChildren<UserSelectToggle>(true).Where(t => t.Item is SysalinUser u && u.uuid != "u-demo").Take(invites)) t.SetSelected(true);
            picker.Close();
            Player.Commands.Call("CreateCompetitionPanel.PostCompetition");
            // Lets a second of frames pass so that the validation notice is on screen.
            App.Run(() => false, 1);
            Assert.Equal(error, F<TextMeshProUGUI>(Notification.Instance, "messageTxt").text);
            // An unchanged record count shows that nothing reached the backend.
            Assert.Equal(before, app.Backend.Store.Items("competitions").Count());
        }

        [Fact]
        public void GameplanShowsThePickedRepsDayAgainstTheirTargets()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "appointments", 2), ("u-sam", 0, "appointments", 5));
            App.SignInToMap();
            // Activating the parent starts the gameplan page without going through the menu.
            App.Get<GameplanParentEnableManager>().gameObject.SetActive(true); // the gameplan's button opens its page
            var plan = App.Get<GameplanDataManager>();
            string DayActual(int tile) => plan.listOfGameplanDataTiles[tile].dayActualText.text;
            // Six data objects means all tiles have loaded; tile 3 is appointments and shows the
            // signed-in user's seeded 2.
            Assert.True(App.Run(() => plan.listOfGameplanDataObjects.Count == 6 && DayActual(3) == "2" && plan.listOfGameplanDataObjects[3].totalCurrent == 2, 30));
            Assert.Equal("Appointments", plan.listOfGameplanDataTiles[3].headingText.text);
            Assert.Equal("Dana Reyes", plan.userDropdownLabel.text);

            // Dropdown index 2 picks u-sam; the tiles must reload with that user's seeded 5.
            Player.Commands.Set("GameplanDataManager.userDropdown 2"); // Sam
            Assert.True(App.Run(() => plan.uuid == "u-sam" && DayActual(3) == "5" && plan.listOfGameplanDataObjects[3].totalCurrent == 5, 30));
            Assert.Equal("Sam Ortiz", plan.userDropdownLabel.text);
            Assert.False(plan.financialGoalPanel.activeSelf); // only for the signed-in rep

            // Index 1 of the time dropdown is a week; OnDropDownChanged is called to apply the new
            // value.
            Player.Commands.Set("MetricsContainerPanelManager.timeChangeDropdown 1");
            Player.Commands.Call("MetricsContainerPanelManager.OnDropDownChanged");
            Assert.Equal(MetricsContainerPanelManager.CurrentTimeState.WEEK, App.Get<MetricsContainerPanelManager>().currentTimeState);
        }
    }
}
