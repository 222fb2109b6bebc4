/*
 * Seeds the test backend's activity records before sign-in, then reads each dashboard widget's
 * private serialized fields to check the figures it draws from them: statistics by period, goals,
 * conversion ratios, commission, sales funnel, the team summary table, chart, progress, metrics
 * list, end of shift and widget view modes. Each test builds a fresh App, replaces the seeded
 * activity, signs in, and waits until the widget shows the expected value, because widgets fill
 * asynchronously after their fetches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using API;
using Core;
using TMPro;
using UI;
using UI.Widget;
using UnityEngine;
using UnityEngine.UI;
using Widgets;
using Xunit;

namespace Program.Tests
{
    /// <summary>Dashboard widgets and statistics: what each widget shows from the backend's activity records.</summary>
    public class DashboardTests
    {
        /// <summary>A serialized (or private) field of a component, as the scene holds it.</summary>
        internal static T F<T>(object o, string name)
        {
            // Walks up the class chain with DeclaredOnly, so private fields declared on base
            // classes are found too. It returns the first level that declares the name and throws
            // ArgumentException when no level does.
            for (var t = o.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                    return (T)f.GetValue(o);
            throw new ArgumentException("no field " + name);
        }

        /// <summary>Replaces the seed's activity with one record per (user, days back) given; pins still count as doors.</summary>
        internal static void Activity(App app, params (string user, int daysBack, string key, double value)[] rows)
        {
            var list = app.Backend.Store.List("activity");
            list.Clear();
            // Rows with the same user and days back merge into one record. For example, ("u-demo",
            // 0, "sits", 3) and ("u-demo", 0, "sales", 2) become one record dated today with sits
            // 3 and sales 2. A repeated key within a group keeps the last value.
            foreach (var g in rows.GroupBy(r => (r.user, r.daysBack)))
            {
                // The date is today minus the given days, written as MM/dd/yyyy.
                var rec = new JsonObject { ["userUuid"] = g.Key.user, ["date"] = DateTime.Today.AddDays(-g.Key.daysBack).ToString("MM/dd/yyyy") };
                foreach (var r in g) rec[r.key] = r.value;
                list.Add(rec);
            }
        }

        static string Text(Component c, string field) => F<TMP_Text>(c, field).text;

        [Fact]
        public void StatisticsShowTheServerFiguresOfThePickedPeriod()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "appointments", 7), ("u-demo", 0, "sits", 3), ("u-demo", 0, "sales", 2), ("u-demo", 0, "assistedSales", 1),
                ("u-demo", 1, "appointments", 5), ("u-demo", 1, "sits", 4), ("u-sam", 0, "sits", 9));
            App.SignInToMap();
            var stats = App.Get<Statistics>();
            // Only the signed-in user's figures for today count here, so u-sam's 9 sits and
            // yesterday's rows are left out.
            Assert.True(App.Run(() => Text(stats, "sits") == "3", 20));
            Assert.Equal("7", Text(stats, "appointments"));
            Assert.Equal("2", Text(stats, "totalSales"));
            Assert.Equal("1", Text(stats, "assistedSales"));

            // Yesterday's figures are u-demo's records one day back: 4 sits and 5 appointments.
            F<TMP_Dropdown>(stats, "periodDropdown").value = 1; // Yesterday
            Assert.True(App.Run(() => Text(stats, "sits") == "4", 20));
            Assert.Equal("5", Text(stats, "appointments"));
        }

        [Fact]
        public void ACustomRangeAsksForThePickedDates()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "sits", 3), ("u-demo", 3, "sits", 4), ("u-demo", 4, "sits", 5), ("u-demo", 9, "sits", 6));
            App.SignInToMap();
            var stats = App.Get<Statistics>();
            Assert.True(App.Run(() => Text(stats, "sits") == "3", 20));

            // Index 7 is the custom period. The range tab is selected, then the range is set from
            // four days back to three days back.
            F<TMP_Dropdown>(stats, "periodDropdown").value = 7; // Custom: the date picker opens
            var custom = F<CustomDate>(stats, "customDate");
            F<TabToggle>(custom, "isRange").Select(1);
            F<DateInput>(custom, "rangeStartDate").SetValue(DateTime.Today.AddDays(-4));
            F<DateInput>(custom, "rangeEndDate").SetValue(DateTime.Today.AddDays(-3));
            custom.OnOkClick();
            // The two in-range records give 4 + 5 = 9 sits. The records from today and nine days
            // back fall outside the range.
            Assert.True(App.Run(() => Text(stats, "sits") == "9", 20));
            Assert.Equal(DateTime.Today.AddDays(-4).ToString("MM/dd/yyyy") + "\n" + DateTime.Today.AddDays(-3).ToString("MM/dd/yyyy"), Text(stats, "periodLabel"));

            // Hidden and shown again, the widget reloads the range that its label still shows.
            stats.gameObject.SetActive(false);
            stats.gameObject.SetActive(true);
            // Reactivation must show the loading indicator and then clear it, which proves the
            // widget fetched again and did not just keep its old text.
            Assert.True(App.Run(() => F<GameObject>(stats, "loading").activeSelf, 5));
            Assert.True(App.Run(() => !F<GameObject>(stats, "loading").activeSelf, 20));
            Assert.Equal("9", Text(stats, "sits"));
        }

        [Fact]
        public void GoalsWidgetShowsTheDayAgainstTheDailyTargets()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "appointments", 2), ("u-demo", 0, "sales", 1));
            App.SignInToMap();
            var goals = App.Get<Goals>();
            string Progress(string slider) => F<TMP_Text>(F<GoalSlider>(goals, slider), "progress").text;
            Assert.True(App.Run(() => GamificationAlgorithmManager.Instance.gamificationInitialized && Progress("appt").StartsWith("2/"), 30));
            var targets = GamificationAlgorithmManager.Instance.baseDistribution;
            // Targets are truncated to int before comparing, matching the "done/target" text form.
            Assert.Equal("2/" + (int)targets.appointments.perDay, Progress("appt"));
            Assert.Equal("1/" + (int)targets.sales.perDay, Progress("sales"));

            F<TMP_Dropdown>(goals, "periodDropdown").value = 1; // Week
            // Index 1 switches the divisor to the weekly target while the count stays 2.
            Assert.True(App.Run(() => Progress("appt") == "2/" + (int)targets.appointments.perWeek, 30));
        }

        [Fact]
        public void StatRatioBarsFollowTheCountedStats()
        {
            using var app = new App();
            // With the pins cleared, doors come only from the knocked figure.
            app.Backend.Store.List("pins").Clear();
            Activity(app, ("u-demo", 0, "knocked", 20), ("u-demo", 0, "decision", 5), ("u-demo", 0, "appointments", 4), ("u-demo", 0, "sits", 2), ("u-demo", 0, "sales", 1));
            App.SignInToMap();
            var ratio = App.Get<StatRatio>();
            string Percent(string bar) => F<TMP_Text>(F<SimpleSlider>(ratio, bar), "percent").text;
            // Each bar is the next stage over the previous one: 5/20 = 25%, 4/5 = 80%, 2/4 = 50%
            // and 1/2 = 50%.
            Assert.True(App.Run(() => StatManager.IsInitialized && Percent("doors2convos") == "25%", 20));
            Assert.Equal("80%", Percent("convos2appt"));
            Assert.Equal("50%", Percent("appt2sits"));
            Assert.Equal("50%", Percent("sits2sales"));
        }

        [Fact]
        public void CommissionSplitsTheTotalIntoPaidApprovedAndPending()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "compensation", 200), ("u-sam", 0, "compensation", 400));
            // These two records sit beside the 200 record that has no status. Together they are
            // the user's paid, approved and pending amounts, while u-sam's 400 must be ignored.
            foreach (var (value, status) in new[] { (500, "paid"), (300, "approved") })   // the user's records, each with its state
                app.Backend.Store.List("activity").Add(new JsonObject { ["userUuid"] = "u-demo", ["date"] = DateTime.Today.ToString("MM/dd/yyyy"), ["compensation"] = value, ["commissionStatus"] = status });
            App.SignInToMap();
            var c = App.Get<Comission>();
            Assert.True(App.Run(() => F<TextMeshProUGUI>(c, "paidTxt").text == "$500.00", 20));
            Assert.Equal("$300.00", F<TextMeshProUGUI>(c, "approvedTxt").text);
            Assert.Equal("$200.00", F<TextMeshProUGUI>(c, "pendingTxt").text);
            // Fill amounts are compared to three decimal places.
            Assert.Equal(0.26f, F<Image>(c, "pendingImg").fillAmount, 3);
            Assert.Equal(0.5f, F<Image>(c, "approvedImg").fillAmount, 3);
        }

        [Fact]
        public void SalesFunnelShowsTheUserOrTheWholeCompany()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "appointments", 4), ("u-demo", 0, "sits", 3), ("u-demo", 0, "sales", 2), ("u-demo", 0, "cancels", 1),
                ("u-sam", 0, "appointments", 6));
            App.SignInToMap();
            var funnel = App.Get<SalesFunnel>();
            string Number(string item) => F<TMP_Text>(F<StatisticItem>(funnel, item), "number").text;
            Assert.True(App.Run(() => Number("appointments") == "4", 20));
            Assert.Equal("3", Number("sits"));
            Assert.Equal("1", Number("lost"));
            // The user's lost count is expected to equal the seeded cancels, and the ratio is
            // expected to be shown as a whole number without a percent sign.
            Assert.Equal("50", Number("retentionRatio"));

            F<TMP_Dropdown>(funnel, "teamDropdown").value = 1; // Total
            // Index 1 totals the company: 4 + 6 = 10 appointments.
            Assert.True(App.Run(() => Number("appointments") == "10", 20));
        }

        [Fact]
        public void SummaryTableListsTeamsAndTheirUsersAndSortsByAColumn()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "appointments", 7), ("u-mgr", 0, "appointments", 2), ("u-sam", 0, "appointments", 4));
            App.SignInToMap();
            var summary = App.Get<Summary>();
            var parent = F<RectTransform>(summary, "_canvasRowParent");
            List<SummaryCanvasRow> Rows() => parent.GetComponentsInChildren<SummaryCanvasRow>(true).ToList();
            string Name(SummaryCanvasRow r) => F<TMP_Text>(r, "userName").text;
            // Column 2 of each row's labels holds appointments, matching the header label checked
            // below.
            string Appts(SummaryCanvasRow r) => F<TMP_Text[]>(r, "_labels")[2].text;
            // Six rows are two team rows plus their four users. The rows are read including
            // inactive ones, and loading must be over before they are checked.
            Assert.True(App.Run(() => Rows().Count == 6 && !F<GameObject>(summary, "loading").activeSelf, 20));
            Assert.Equal("Appointments", F<TMP_Text[]>(summary, "_labels")[2].text);
            var north = Rows().Single(r => Name(r) == "North Team");
            // The team row sums its members: 7 for Dana Reyes plus 2 for Morgan Hale gives 9.
            Assert.Equal("9", Appts(north));
            Assert.Equal("7", Appts(Rows().Single(r => Name(r) == "Dana Reyes")));
            Assert.Equal("4", Appts(Rows().Single(r => Name(r) == "Sam Ortiz")));

            // The header button sorts each level by that column: ascending first, descending on the second click.
            F<TMP_Text[]>(summary, "_labels")[2].transform.parent.GetComponent<Button>().onClick.Invoke();
            Assert.True(App.Run(() => Rows().Count == 6 && !F<GameObject>(summary, "loading").activeSelf, 20));
            // A team's user rows sit under its row, in the sorted order.
            List<string> Team(string team) => Rows().Single(r => Name(r) == team).transform.Cast<Transform>()
                .Select(t => t.GetComponent<SummaryCanvasRow>()).Where(r => r).Select(Name).ToList();
            // Ascending by appointments: Morgan Hale 2 before Dana Reyes 7, and Eli Stone 0 before
            // Sam Ortiz 4.
            Assert.Equal(new[] { "Morgan Hale", "Dana Reyes" }, Team("North Team"));
            Assert.Equal(new[] { "Eli Stone", "Sam Ortiz" }, Team("South Team"));
            F<TMP_Text[]>(summary, "_labels")[2].transform.parent.GetComponent<Button>().onClick.Invoke();
            Assert.True(App.Run(() => Rows().Count == 6 && !F<GameObject>(summary, "loading").activeSelf && Team("North Team")[0] == "Dana Reyes", 20));
            Assert.Equal(new[] { "Sam Ortiz", "Eli Stone" }, Team("South Team"));
        }

        [Fact]
        public void ChartAddsAndRemovesPickedUsers()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "appointments", 7), ("u-sam", 0, "appointments", 4));
            App.SignInToMap();
            var chart = App.Get<Chart>();
            var content = F<Transform>(chart, "userContent");
            List<ChartElement> Rows() => content.GetComponentsInChildren<ChartElement>().ToList();
            // At first the chart holds one row, the signed-in user's.
            Assert.True(App.Run(() => Rows().Count == 1, 20));

            Player.Commands.Call("Chart.OpenUserSelection");
            var picker = F<UserMultiPicker>(chart, "users");
            // The user presses two rows of the picker (it offers the others) and closes it: both get their bars.
            var rows = picker.GetComponentsInChildren<UserSelectToggle>(true);
            Assert.DoesNotContain(rows, t => (t.Item as SysalinUser)?.uuid == "u-demo");
            foreach (var uuid in new[] { "u-sam", "u-mgr" }) rows.Single(t => (t.Item as SysalinUser)?.uuid == uuid).GetComponent<Button>().onClick.Invoke();
            Player.Commands.Call("UserMultiPicker#0.Close");
            Assert.True(App.Run(() => Rows().Count == 3, 20));
            // The chosen users are kept in PlayerPrefs under "usersChart" as a JSON array, here in
            // sorted uuid order.
            Assert.Equal("[\"u-demo\",\"u-mgr\",\"u-sam\"]", PlayerPrefs.GetString("usersChart"));

            // The third row by sibling order is taken as Sam's, following the stored order.
            var samRow = Rows().Single(r => r.transform.GetSiblingIndex() == 2);
            samRow.removeButton.onClick.Invoke();
            App.Run(() => false, 0.2f);
            Assert.Equal(2, Rows().Count);
            Assert.DoesNotContain("u-sam", PlayerPrefs.GetString("usersChart"));
        }

        [Fact]
        public void ProgressAndCompletionShowTheDayAgainstTheDailyGoals()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "appointments", 6), ("u-demo", 0, "sales", 1));
            App.SignInToMap();
            // Both widgets sit on the home page, which opens once the map is ready.
            var progress = App.Get<ProgressWidgetController>();
            var completion = App.Get<CompletionController>();
            progress.gameObject.SetActive(true);
            completion.gameObject.SetActive(true);
            var items = F<Transform>(progress, "progressContentWindow");
            var gauges = F<Transform>(completion, "completionContentWindow");
            // Each widget is expected to build five entries.
            Assert.True(App.Run(() => items.childCount == 5 && gauges.childCount == 5, 20));
            var texts = items.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToList();
            Assert.Contains("Appointments", texts);
            Assert.Contains("Doors Knocked", texts);
        }

        [Fact]
        public void SalesMetricsListRepsAndOpenTheWebPage()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "sales", 2), ("u-sam", 0, "sales", 5));
            App.SignInToMap();
            var list = F<SuperScrollView.LoopListView2>(App.Get<MetricsListVC>(), "_metricsitemLoopList");
            // Rows are sorted by sibling index because the list view's component order need not
            // follow the screen order. The first row is the "Name" header.
            List<string> Names() => list.GetComponentsInChildren<MetricsItemListTVC>().OrderBy(r => r.transform.GetSiblingIndex()).Select(r => F<TMP_Text>(r, "label1").text).ToList();
            Assert.True(App.Run(() => Names().Count == 5, 20));
            Assert.Equal("Name", Names()[0]);
            Assert.Contains("Sam Ortiz", Names());

            Player.Commands.Call("SalesMetricsButton.OpenMetrics");
            // The metrics button opens a page under the API's base URL.
            Assert.StartsWith(SysalinAPI.BaseUrl + "/index.jsp?page=", Application.LastOpenedURL);
        }

        [Fact]
        public void EndingTheShiftSavesTheDayStatistics()
        {
            using var app = new App();
            Activity(app, ("u-demo", 0, "appointments", 3), ("u-demo", 0, "sits", 2));
            App.SignInToMap();
            Assert.True(App.Run(() => StatManager.IsInitialized, 20));
            Player.Commands.Call("ShiftControls.EndShift");
            Player.Commands.Call("UI.Confirmation.Confirm");
            JsonObject saved = null;
            // The assignment inside the condition keeps the record the app sent, which is the one
            // marked with source "app". The null-conditional covers seeded records that have no
            // source key.
            Assert.True(App.Run(() => (saved = app.Backend.Store.Items("activity").FirstOrDefault(a => a["source"]?.ToString() == "app")) != null, 20));
            Assert.Equal("u-demo", saved["userUuid"].ToString());
            Assert.Equal(3, (int)saved["appointments"]);
            // The saved figures equal today's seeded ones.
            Assert.Equal(2, (int)saved["sits"]);
        }

        [Fact]
        public void WidgetZoomsCollapsesAndReturnsToItsDefaultView()
        {
            using var app = new App();
            App.SignInToMap();
            var w = App.Get<WidgetViewManager>();
            var normal = F<GameObject>(w, "normalView");
            var zoom = F<GameObject>(w, "zoomView");
            var rect = (RectTransform)w.transform;
            var size = rect.sizeDelta;
            var views = new List<bool>();
            w.OnViewChange += views.Add;

            w.Zoom();
            App.Run(() => false, 0.5f);
            Assert.False(normal.activeSelf);
            Assert.True(zoom.activeSelf);
            // Zooming resizes the widget's rect to 1480 by 1024.
            Assert.Equal(new Vector2(1480, 1024), rect.sizeDelta);

            w.ToggleWithCollapse(); // not from the zoomed view: back to default
            App.Run(() => false, 0.5f);
            Assert.True(normal.activeSelf);
            // The rect is back to the size recorded before zooming.
            Assert.Equal(size, rect.sizeDelta);

            w.ToggleWithCollapse();
            Assert.All(F<GameObject[]>(w, "toHide"), h => Assert.False(h.activeSelf));
            w.Zoom(); // a collapsed widget does not zoom
            Assert.True(normal.activeSelf);
            // Four calls raised three view events: true, then false twice.
            Assert.Equal(new[] { true, false, false }, views);

            var dashboard = App.Get<DashBoardWidgetsController>();
            // The dashboard's landscape container is 1435 wide and the portrait list holds five
            // item prefabs.
            Assert.Equal(1435, F<RectTransform>(dashboard, "_landscapeModeWidgetContainer").sizeDelta.x);
            Assert.Equal(5, F<SuperScrollView.LoopListView2>(dashboard, "_portraiteModeWidgetContainer").ItemPrefabDataList.Count);
        }
    }
}
