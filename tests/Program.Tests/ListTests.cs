/*
 * Drives the running app through its list screen and checks the rows, totals and filters it shows.
 * Each test builds an App, signs in and opens the list with OpenList, then acts through
 * controllers, filter options and player commands. It then polls the rendered text with App.Run
 * until the expected rows and totals appear. Settle waits out requests still in flight so a late
 * answer cannot overwrite the result of the next filter or ordering. Ui.Lines reads what the
 * player's show prints, and the tests assert on those strings, the backend store and the map
 * position.
 */
using System.Linq;
using Core;
using UI.Filter;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>The list screen and its filters: customers and appointments, search, filter tabs, areas, the My Areas widget.</summary>
    public class ListTests
    {
        /// <summary>The list is a page of its own; opening it (as the bottom bar does) loads the first page.</summary>
        static void OpenList()
        {
            App.SignInToMap();
            // the home screen's My Areas pages the list API's rows and total too: its answer is in before the user opens the list
            App.Run(() => Ui.Lines("MyAreasWidget/areasCount")[0] != "0", 10);
            // Settling after the widget's count keeps its list API answer, which also sets the row
            // total, from being taken for the list's own first page by the wait below.
            Settle();
            App.Get<ListController>().gameObject.SetActive(true);
            // Both parts are needed: totalRows above zero shows the server answered, and the
            // 'Total ' text shows the controller drew it. FirstOrDefault covers the moment before
            // the label exists, when Lines returns an empty array.
            App.Run(() => API.SysalinListAPI.totalRows > 0 && Ui.Lines("ListController/totalText").FirstOrDefault()?.StartsWith("Total ") == true, 10);
            // A last Settle lets follow-up requests of the first page finish before the test acts.
            Settle();
        }

        /// <summary>Lets the answers still on their way in, so none comes in after the next filter or order.</summary>
        static void Settle()
        {
            // A predicate that is never true makes App.Run just pass time, here half a second, so
            // a load that starts late has sent its request before the in-flight count is checked.
            App.Run(() => false, 0.5f);   // a load that waits a frame or two before it asks
            App.Run(() => UnityEngine.Networking.UnityWebRequest.InFlight == 0, 10);
        }

        /// <summary>
        /// Every shown firstName label on the marker rows, each still carrying its 'First Name: '
        /// prefix, which the tests strip where they compare bare names.
        /// </summary>
        static string[] FirstNames => Ui.Lines("MarkerRow/firstName");

        [Fact]
        public void TheListShowsTheCustomersAndFindsOneByName()
        {
            using var app = new App();
            OpenList();
            Assert.True(App.Run(() => Ui.Lines("ListController/totalText")[0] == "Total 5", 10), Ui.Lines("ListController/totalText")[0]);
            // Names are sorted before comparing, so this checks which five customers are listed
            // and not the order the list shows them in.
            Assert.Equal(new[] { "Alex", "Casey", "Jamie", "Jordan", "Taylor" }, FirstNames.Select(n => n.Replace("First Name: ", "")).OrderBy(n => n));

            // The search text is set through a player command first; Search then sends it, and the
            // check waits for the total to drop from 5 to 1.
            Player.Commands.Set("SarchFilter.search Jamie");
            App.Get<SarchFilter>().Search();                                // the keyboard's Done key
            Assert.True(App.Run(() => Ui.Lines("ListController/totalText")[0] == "Total 1", 10));
            Assert.Equal(new[] { "First Name: Jamie" }, FirstNames);
            Assert.Equal(new[] { "Jamie" }, Ui.Lines("selectedOptionPrefab(Clone)/Text"));   // the search chip
        }

        /// <summary>
        /// Each case picks a tab by id, clicks one option in it and expects those first names; tab
        /// and option ids must match the FilterID values in the scene.
        /// </summary>
        [Theory]
        [InlineData("jobs", "Scheduled", new[] { "Taylor" })]
        [InlineData("appt", "Completed", new[] { "Taylor" })]
        [InlineData("myDay", "Appointments", new[] { "Alex", "Jamie" })]
        [InlineData("myDay", "Needs Status", new[] { "Jordan" })]
        public void AStatusFilterTabNarrowsTheList(string tab, string option, string[] names)
        {
            using var app = new App();
            OpenList();
            var filter = App.Get<ListScreen.FilterController>().GetFilter(tab);
            API.SysalinListAPI.totalRows = -1;   // until the server answers the filter
            // Inactive options are included by the true argument, so an option on a tab that is
            // not shown can still be clicked; First throws if the id is missing.
            filter.GetComponentsInChildren<FilterOptionBase>(true).First(o => o.FilterID == option).OnClicked();

            Assert.True(App.Run(() => FirstNames.Length == names.Length && API.SysalinListAPI.totalRows == names.Length, 10));   // the server's total too
            Assert.Equal(names, FirstNames.Select(n => n.Replace("First Name: ", "")).OrderBy(n => n));
            // The tab's value must then hold exactly the clicked option, so one click selects a
            // single option.
            Assert.Equal(new[] { option }, filter.GetValue());
        }

        /// <summary>Once the list has moved to a tapped appointment's row, a filter that leaves fewer rows than that index still shows them.</summary>
        [Fact]
        public void AFilterAfterTheListMovedToATappedPinShowsItsRows()
        {
            using var app = new App();
            OpenList();
            // Zooming in over the seeded area lets the appointment loader fetch the pins there.
            OnlineMaps.instance.SetPositionAndZoom(-97.7445, 30.268, 17);
            // Loading is started directly, and the wait holds until appointment p-1 has a spawned
            // entry keyed by its id.
            Player.Commands.Call("ApptLoader.LoadData");
            Assert.True(App.Run(() => App.Get<ApptSpawner>().AllAppts.ContainsKey("p-1"), 10));
            // Half a second more lets the pins be placed before the tap.
            App.Run(() => false, 0.5f);
            MapTests.Touch("tap -97.7447 30.2668");   // Alex Morgan's appointment
            App.Get<ListScreen.FilterController>().GetFilter("myDay").GetComponentsInChildren<TaskFilter>(true).First(o => o.FilterID == "Appointments").OnClicked();
            // Two rows are expected from both the server total and the drawn rows; the drawn names
            // go into the failure message.
            Assert.True(App.Run(() => API.SysalinListAPI.totalRows == 2 && FirstNames.Length == 2, 10), string.Join("|", FirstNames));
        }

        [Fact]
        public void TheMyDayTabCountsTodaysAppointmentsFollowUpsAndStaleStatuses()
        {
            using var app = new App();
            // Midnight today in the invariant culture, for example '12:00 AM' after the date, is
            // today yet already past, which puts both jobs into the counts checked below.
            var midnight = System.DateTime.Today.ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            // The store is changed before OpenList so the first load already sees the new times.
            foreach (var job in new[] { "j-1", "j-2" }) app.Backend.Store.Find("jobs", job)["apptTime"] = midnight;   // today, already past
            OpenList();
            var options = App.Get<ListScreen.FilterController>().GetFilter("myDay").GetComponentsInChildren<TaskFilter>(true);
            // Count reads the countPlacement label inside one option; the label is empty until the
            // counts arrive, and the wait below relies on that.
            string Count(string id) => options.First(o => o.FilterID == id).GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == "countPlacement").text;
            Assert.True(App.Run(() => Count("Appointments") != "", 10));

            // Comparing a tuple checks all three counts in one assertion, so a failure shows them
            // together.
            Assert.Equal(("2", "2", "3"), (Count("Appointments"), Count("Follow Up"), Count("Needs Status")));
        }

        [Fact]
        public void TheCentreButtonOfARowMovesTheMapToIt()
        {
            using var app = new App();
            OpenList();
            // The map is moved away first so the centre button has to move it back.
            OnlineMaps.instance.SetPositionAndZoom(-97.70, 30.30, 15);
            // The row is found by its drawn text, not by its index, since the list order plays no
            // part here.
            var row = App.Get<ListController>().GetComponentsInChildren<MarkerDynamicScroll>().First(r => r.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == "First Name: Jordan"));
            row.centerButton.onClick.Invoke();
            // Three seconds of run time for the map's move to finish.
            App.Run(() => false, 3);

            var c = app.Backend.Store.Find("customers", "c-4");
            // Customer c-4's stored coordinates must match the map position within 0.005 degrees
            // on each axis.
            Assert.Equal((double)c["longitude"], OnlineMaps.instance.position.x, 0.005);   // the row's card covers part of the view
            Assert.Equal((double)c["latitude"], OnlineMaps.instance.position.y, 0.005);
        }

        [Fact]
        public void TheAreasTabListsTheAreas()
        {
            using var app = new App();
            OpenList();
            // FillAreas switches the list to areas; the total then counts areas, two in the seed
            // data.
            App.Get<ListController>().FillAreas();

            Assert.True(App.Run(() => Ui.Lines("ListController/totalText")[0] == "Total 2", 10));
            Assert.Equal(new[] { "Clarksville", "Downtown North" }, Ui.Lines("AreaRow/areaLabel").OrderBy(n => n));
        }

        [Fact]
        public void AscendingAndDescendingOrderTheAppointmentsAndTheAreasAsNamed()
        {
            using var app = new App();
            OpenList();
            var list = App.Get<ListController>();
            // Rows reads one named label from each list item ordered by ItemIndex, so it gives the
            // order the list holds and not the order the objects were created in.
            string[] Rows(string text) => list.GetComponentsInChildren<SuperScrollView.LoopListViewItem2>().OrderBy(i => i.ItemIndex)
                .SelectMany(i => i.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.name == text)).Select(t => t.text.Replace("First Name: ", "")).ToArray();
            list.SetAscending();
            Assert.True(App.Run(() => Rows("firstName").SequenceEqual(new[] { "Taylor", "Jordan", "Alex", "Jamie", "Casey" }), 10));   // by creation
            // Settling between the two orders keeps the ascending answer from arriving after the
            // descending request and undoing it.
            Settle();
            list.SetDescending();
            Assert.True(App.Run(() => Rows("firstName").SequenceEqual(new[] { "Casey", "Jamie", "Alex", "Jordan", "Taylor" }), 10));

            list.FillAreas();
            Settle();
            list.SetAscending();
            // The two areas swap places between the orders, and ascending puts Downtown North
            // first.
            Assert.True(App.Run(() => Rows("areaLabel").SequenceEqual(new[] { "Downtown North", "Clarksville" }), 10));
            Settle();
            list.SetDescending();
            Assert.True(App.Run(() => Rows("areaLabel").SequenceEqual(new[] { "Clarksville", "Downtown North" }), 10));
        }

        [Fact]
        public void ChoosingAStateListsItsCountiesAndACountyItsCities()
        {
            using var app = new App();
            OpenList();
            var popup = App.Get<UI.FilterPopupOld>();
            Player.Commands.Find("FilterPopupOld").gameObject.SetActive(true); // the filter button opens the popup
            // Half a second lets the popup set up its dropdowns.
            App.Run(() => false, 0.5f);
            // Dropdown reads the field named dropdown from a popup filter through CardTests.Field.
            TMPro.TMP_Dropdown Dropdown(string id) => CardTests.Field<TMPro.TMP_Dropdown>(popup.GetFilter(id), "dropdown");
            // Options joins the choices with ' | ', so one string compare checks both the 'All'
            // entry and the loaded places.
            string Options(string id) => string.Join(" | ", Dropdown(id).options.Select(o => o.text));
            // Setting value selects TX by its index; the county dropdown is then refilled, which
            // the wait checks.
            Dropdown("state").value = Dropdown("state").options.FindIndex(o => o.text == "TX");
            Assert.True(App.Run(() => Options("county") == "All | Travis", 10));
            // Index 1 is the first place after 'All'.
            Dropdown("county").value = 1;
            Assert.True(App.Run(() => Options("city") == "All | Austin", 10));
            Dropdown("city").value = 1;
            Assert.Equal("Austin", popup.GetFilter("city").GetValue());
            Settle();
            popup.OnSearchButtonClicked();
            Assert.True(App.Run(() => Ui.Lines("ListController/totalText")[0] == "Total 5", 10));   // the list filters by them
            Settle();
            // Switching the state to CA, where the seed customers do not match, brings the total
            // to zero.
            Dropdown("state").value = Dropdown("state").options.FindIndex(o => o.text == "CA");
            popup.OnSearchButtonClicked();
            Assert.True(App.Run(() => Ui.Lines("ListController/totalText")[0] == "Total 0", 10));
        }

        [Fact]
        public void MyAreasShowsTheAreasOfTheUserAndOfTheirTeam()
        {
            using var app = new App();
            App.SignInToMap();
            // The count leaving '0' shows the widget has loaded; at first only the user's own area
            // is listed.
            Assert.True(App.Run(() => Ui.Lines("MyAreasWidget/areasCount")[0] != "0", 10));
            Assert.Equal(new[] { "Downtown North" }, Ui.Lines("WidgetAreaList/label"));

            // an area of the user's team counts too
            app.Backend.Store.Find("areas", "a-2")["assignedTeams"] = "t-north";
            App.Get<Widgets.MyAreasWidget>().ReloadList();   // what pulling the list down does
            // Once area a-2 is assigned to team t-north, the reloaded widget lists two labels.
            Assert.True(App.Run(() => Ui.Lines("WidgetAreaList/label").Length == 2, 10));
        }
    }
}

namespace Program.Tests
{
    /// <summary>What the active screens show (the player's "show"), by a part of the object's path.</summary>
    static class Ui
    {
        /// <summary>
        /// Splits the show output into lines and drops trailing carriage returns. It keeps lines
        /// whose text before the first ': ' contains pathPart and returns what follows, so
        /// 'ListController/totalText: Total 5' with part 'totalText' gives 'Total 5'. Matching is a
        /// substring test, so one part can match several paths. Lines without ': ', or with it at
        /// the very start, are skipped.
        /// </summary>
        public static string[] Lines(string pathPart) => Player.Commands.Show().Split('\n')
            .Select(l => l.TrimEnd('\r')).Where(l => l.IndexOf(": ") is var i && i > 0 && l.Substring(0, i).Contains(pathPart))
            .Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();

        /// <summary>
        /// Finds the label named messageTxt in the notification, inactive children included, and
        /// returns its text; First throws if none exists.
        /// </summary>
        public static string Toast => Notification.Instance.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == "messageTxt").text;
    }
}
