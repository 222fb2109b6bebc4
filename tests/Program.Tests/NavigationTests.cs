/*
 * Tests the side navigation menu, the module record lists and the bottom bar on a signed-in app.
 * Elements are found by searching active components whose child TMP texts match a label, and many
 * are driven through Player.Commands calls and presses by dump path. Sign-in and the menu's
 * loading come first: OpenMenu waits for the map scene, the API and at least one feature button
 * before toggling the menu open. OpenList builds on an open menu by expanding the CRM entry and
 * waiting for record rows. Checks read the backend store, the screen dump through the statically
 * imported helpers, PlayerPrefs, and the last URL handed to the browser.
 */
using System.Linq;
using AdvancedInputFieldPlugin;
using API;
using Sysalin.AppNavigation;
using Sysalin.NavigationMenu;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;
using Xunit;
using static Program.Tests.LoginTests;

namespace Program.Tests
{
    /// <summary>
    /// Each test starts its own App in a using block and signs in through OpenMenu or
    /// App.SignInToMap.
    /// </summary>
    public class NavigationTests
    {
        /// <summary>The shown entry (menu button, list row) whose texts include <paramref name="label"/>.</summary>
        static T Entry<T>(string label) where T : Component =>
            Engine.FindObjectsOfType<T>(false).FirstOrDefault(b => b.GetComponentsInChildren<TMP_Text>(true).Any(t => t.text == label));

        /// <summary>
        /// This reads the text of each active T's child named field, by default _titleLabel.
        /// Transform.Find returns null for a missing child, so a T without that child makes the
        /// call throw.
        /// </summary>
        static string[] Texts<T>(string field = "_titleLabel") where T : Component =>
            Engine.FindObjectsOfType<T>(false).Select(r => r.transform.Find(field).GetComponent<TMP_Text>().text).ToArray();

        /// <summary>
        /// Only the first tweener controller under T, found including inactive objects, decides
        /// whether T counts as open.
        /// </summary>
        static bool IsOpen<T>() where T : Component => App.Get<T>().GetComponentsInChildren<UIModalTweenerController>(true).First().IsActive();

        /// <summary>Signs in (as the sales rep or another seed user), waits for the menu, opens it.</summary>
        static void OpenMenu(string email = "demo@example.com", string pass = "demo123")
        {
            App.SignIn(email, pass);
            // The wait needs three things: the map scene, the API ready, and a feature button
            // built, counting inactive ones. It allows up to 60 seconds.
            Assert.True(App.Run(() => App.Scene == "MapScene" && SysalinAPI.IsReady && Engine.FindObjectsOfType<MenuFeatureButton>(true).Length > 0, 60)); // the menu has loaded
            Player.Commands.Call("NavigationMenu.Toggle");
            // One second lets the opening animation run before tests check what is shown.
            App.Run(() => false, 1);
        }

        /// <summary>CRM → the sub-entry → its record list.</summary>
        static void OpenList(string entry)
        {
            // The sub-entry only exists after the CRM submenu is expanded, so the toggle must come
            // before the lookup.
            Entry<MenuFeatureButton>("CRM").ToggleSubmenu();
            Entry<SubMenuFeatureButton>(entry).Click();
            // The list counts as loaded once any active record row exists.
            Assert.True(App.Run(() => Engine.FindObjectsOfType<MenuListRecord>(false).Any(), 60));
        }

        [Fact]
        public void TheMenuShowsTheServersEntriesAndTheUserAndOpensAndCloses()
        {
            using var app = new App();
            OpenMenu();
            Assert.True(IsOpen<NavigationMenu>());
            // Every entry the server returned shows as a feature button, in this order.
            Assert.Equal(new[] { "Canvassing", "Chat", "Competition", "CRM", "Design Request", "Dispatch Board", "Documents", "Job Board", "Leaderboard",
                "Learning", "My Day", "Sales Metrics", "Time Clock" }, Texts<MenuFeatureButton>("_label"));
            Assert.Equal("Dana Reyes", Shown("NavigationMenu/_uiModalTweenerController/UserInfoSection/_userNameText"));
            Assert.Equal("demo@example.com", Shown("NavigationMenu/_uiModalTweenerController/UserInfoSection/_emailText"));
            Assert.Equal("Role: sales", Shown("NavigationMenu/_uiModalTweenerController/UserInfoSection/_roleText"));
            // A menu with entries marks the login's menu data as available.
            Assert.True(SysalinAPI.LastLoginDetails.IsMenuDataAvailable());
            Player.Commands.Call("NavigationMenu.Toggle");
            // One second lets the closing animation finish.
            App.Run(() => false, 1);
            Assert.False(IsOpen<NavigationMenu>());
        }

        /// <summary>"[0]" (no licensed entries) hides the other features; the next opening of the menu asks again.</summary>
        [Fact]
        public void AnEmptyMenuIsAskedForAgainWhenTheMenuOpens()
        {
            using var app = new App();
            // The seeded menu is kept so it can be restored before the menu is asked for again.
            var menu = app.Backend.Store.Data["menu"];
            // JsonArray(0) builds an array holding the number 0 through the implicit int-to-node
            // conversion, not an empty array with a capacity.
            app.Backend.Store.Data["menu"] = new System.Text.Json.Nodes.JsonArray(0);
            App.SignInToMap();
            // With no licensed entries, the other-features section is hidden.
            Assert.True(App.Run(() => !App.Get<OtherFeaturesSection>().gameObject.activeSelf, 60));
            App.Run(() => false, 2);
            Assert.Null(Entry<MenuFeatureButton>("CRM"));
            Assert.False(SysalinAPI.LastLoginDetails.IsMenuDataAvailable());
            // Restoring the seed here means the next request returns the full menu.
            app.Backend.Store.Data["menu"] = menu;
            Player.Commands.Call("NavigationMenu.Open");
            // Opening the menu requests the menu again, and the CRM entry appears.
            Assert.True(App.Run(() => Entry<MenuFeatureButton>("CRM") != null, 60));
        }

        [Fact]
        public void ABuiltInEntryOpensItsPageAndClosesTheMenu()
        {
            using var app = new App();
            OpenMenu();
            // The heading starts on the first built-in page.
            Assert.Equal("Canvassing", Shown("NavigationMenu/_headingText"));
            // Press targets the dump line of the entry's label.
            Player.Commands.Press("NavigationMenu/_uiModalTweenerController/OtherFeaturesSection/_buttonsContainer/_featureButtonPrefab(Clone)/_label: Competition"); // the entry's label, beside its button
            App.Run(() => false, 1);
            Assert.Equal("Competition", Shown("NavigationMenu/_headingText"));
            // Picking an entry closes the menu as well as switching the heading.
            Assert.False(IsOpen<NavigationMenu>());
            // the pages in the order of the built-in entries: Canvassing's is hidden, Competition's shown
            var pages = App.Get<NavigationMenu>().GetComponentsInChildren<Transform>(true).Where(t => t.name == "Page").ToArray();
            Assert.False(pages[0].gameObject.activeSelf);
            Assert.True(pages[1].gameObject.activeSelf);
        }

        /// <summary>An entry without a native page or list opens its page of the web CRM in the browser ("/sysalin/" is not doubled).</summary>
        [Theory]
        [InlineData("index.jsp?page=modules/plugins/document/document_list.jsp", "/index.jsp?page=modules/plugins/document/document_list.jsp&embed=1%26embed=1")]
        [InlineData("/sysalin/index.jsp?page=x.jsp", "/index.jsp?page=x.jsp&embed=1%26embed=1")]
        public void AWebEntryOpensTheServersPageInTheBrowser(string href, string opened)
        {
            using var app = new App();
            OpenMenu();
            // A leading-slash href is passed straight to OpenWebView, with X as its title. The
            // other case clicks the Documents entry.
            if (href.StartsWith("/")) NavigationMenu.Instance.OpenWebView("X", href);
            else Entry<MenuFeatureButton>("Documents").Click();
            // For example, /sysalin/index.jsp?page=x.jsp opens as BaseUrl +
            // /index.jsp?page=x.jsp&embed=1%26embed=1.
            Assert.Equal(SysalinAPI.BaseUrl + opened, Application.LastOpenedURL);
        }

        [Fact]
        public void AModulesListShowsItsRecordsSearchesAndOpensOne()
        {
            using var app = new App();
            OpenMenu();
            OpenList("Customers");
            Assert.True(IsOpen<MenuListView>());
            Assert.Equal("Customers", Shown("MenuListView/_uiModalTweenerController/_titleLabel"));
            // The list shows one row per customer record in the store.
            Assert.Equal(app.Backend.Store.Items("customers").Count(), Texts<MenuListRecord>().Length);
            Assert.Contains("Jamie Chen", Texts<MenuListRecord>());
            // search by last name (the second search field of the model)
            Player.Commands.Set("MenuListView.dropdown 1");
            // Setting the dropdown's value alone does not fire its event, so the handler is called
            // as well.
            Player.Commands.Call("MenuListView.OnSearchDropdownChanged 1"); // what the dropdown's event calls in the scene
            // The search text is written straight into the input field of the list's search box.
            App.Get<MenuListView>().transform.Find("_uiModalTweenerController/searchText").GetComponentInChildren<AdvancedInputField>(true).Text = "Chen";
            Player.Commands.Call("MenuListView.OnSearchButtonClick");
            // After the search, only the matching row remains.
            Assert.True(App.Run(() => Texts<MenuListRecord>().SequenceEqual(new[] { "Jamie Chen" }), 60));
            // EditCard opens the action screen titled with the record's name.
            Entry<MenuListRecord>("Jamie Chen").EditCard();
            Assert.True(App.Run(() => Shown("ActionScreen/_uiModalAnimationController/title") == "Jamie Chen", 60));
        }

        /// <summary>The advanced filters of the model (here the status) narrow the list at the server, and show the chosen status when reopened.</summary>
        [Fact]
        public void AdvancedFiltersNarrowTheList()
        {
            using var app = new App();
            OpenMenu();
            OpenList("Customers");
            Player.Commands.Call("MenuListView.OpenAdvanceFilters");
            // Single picks the status dropdown as the one offering Closed Won, and it also asserts
            // that only one does.
            var status = App.Get<AdvanceFilterPopup>().GetComponentsInChildren<TMP_Dropdown>(true).Single(d => d.options.Any(o => o.text == "Closed Won"));
            // The value is set to the option's index. FindIndex gives -1 if the option is absent.
            status.value = status.options.FindIndex(o => o.text == "Closed Won");
            Player.Commands.Call("AdvanceFilterPopup.Apply");
            // Applying the filter leaves a single matching row.
            Assert.True(App.Run(() => Texts<MenuListRecord>().SequenceEqual(new[] { "Taylor Brooks" }), 60));
            // Reopened, the filters show the status chosen before (a code with a space).
            Player.Commands.Call("MenuListView.OpenAdvanceFilters");
            // The same dropdown object is read again after reopening, so its value must still
            // point at Closed Won.
            Assert.Equal("Closed Won", status.options[status.value].text);
            Player.Commands.Call("AdvanceFilterPopup.ResetFilters");
            // Resetting the filters brings back a row for every customer.
            Assert.True(App.Run(() => Texts<MenuListRecord>().Length == app.Backend.Store.Items("customers").Count(), 60));
        }

        /// <summary>Only an admin sees the delete button; deleting asks, removes the record at the server and reloads the list.</summary>
        [Theory]
        [InlineData("demo@example.com", "demo123", false)]
        [InlineData("manager@example.com", "manager123", true)]
        public void OnlyAnAdminDeletesARecord(string email, string pass, bool admin)
        {
            using var app = new App();
            OpenMenu(email, pass);
            OpenList("Customers");
            var row = Entry<MenuListRecord>("Jamie Chen");
            // The row's delete button is active only for the admin account.
            Assert.Equal(admin, row.transform.Find("_deleteButton").gameObject.activeSelf);
            if (!admin) return;
            // The uuid is read from the store before deleting, so the record's absence can be
            // checked afterwards.
            var uuid = app.Backend.Store.Items("customers").Single(c => (string)c["lastname"] == "Chen")["uuid"].ToString();
            row.DeleteCard();
            Player.Commands.Call("Confirmation.Confirm");
            // Deletion is confirmed through the notification's message text.
            Assert.True(App.Run(() => Shown("Notification/messageTxt") == "Record deleted successfully.", 60));
            Assert.Null(app.Backend.Store.Find("customers", uuid));
            // The reloaded list no longer has the deleted row.
            Assert.True(App.Run(() => !Texts<MenuListRecord>().Contains("Jamie Chen"), 60));
        }

        /// <summary>Adding an appointment first picks the customer, then opens the add page for that customer in the browser.</summary>
        [Fact]
        public void AddingARecordPicksTheCustomerFirst()
        {
            using var app = new App();
            OpenMenu();
            OpenList("Appointments");
            Player.Commands.Call("MenuListView.AddRecord");
            // Adding a record first opens the customer picker list.
            Assert.True(App.Run(() => Entry<CustomerRecord>("Alex Morgan") != null, 60));
            Assert.True(IsOpen<CustomerListView>());
            Entry<CustomerRecord>("Alex Morgan").OnClick();
            var uuid = app.Backend.Store.Items("customers").Single(c => (string)c["lastname"] == "Morgan")["uuid"].ToString();
            // The customer's uuid goes into the page path, with its question mark encoded as %3F.
            Assert.Equal(SysalinAPI.BaseUrl + "/index.jsp?page=modules/crm/appointment_add.jsp%3Fcustomer_uuid=" + uuid + "&embed=1%26embed=1", Application.LastOpenedURL);
        }

        [Fact]
        public void QuickSearchFindsRecordsOfTheChosenSection()
        {
            using var app = new App();
            OpenMenu();
            Player.Commands.Call("NavigationMenu.OpenCustomSearch");
            // The quick search opens on the customer section and lists every customer.
            Assert.True(App.Run(() => Engine.FindObjectsOfType<SearchRecord>(false).Length == app.Backend.Store.Items("customers").Count(), 60));
            Assert.Equal("Customers", Shown("SearchItemMenu/_uiModalTweenerController/_titleLabel"));
            // The query is written straight into the search menu's input field.
            App.Get<SearchItemMenu>().transform.Find("_uiModalTweenerController/searchText").GetComponentInChildren<AdvancedInputField>(true).Text = "Lavaca";
            Player.Commands.Call("SearchItemMenu.OnSearchButtonClick");
            // Only the record matching the query is left.
            Assert.True(App.Run(() => Texts<SearchRecord>().SequenceEqual(new[] { "Alex Morgan" }), 60));
        }

        /// <summary>A default-pinned page is pinned from the start; pinning an entry adds a shortcut and keeps it in PlayerPrefs, unpinning removes both.</summary>
        [Fact]
        public void PinningAnEntryAddsAShortcutAndUnpinningRemovesIt()
        {
            using var app = new App();
            OpenMenu();
            // A single page is pinned before anything is toggled.
            Assert.Equal(new[] { "Canvassing" }, Texts<PinnedFeatureButton>("_name"));
            Entry<MenuFeatureButton>("Chat").TogglePinStatus();
            App.Run(() => false, 1);
            // The shortcuts are sorted so that only their presence is compared.
            Assert.Equal(new[] { "Canvassing", "Chat" }, Texts<PinnedFeatureButton>("_name").OrderBy(x => x));
            // Pinning stores 1 under the entry's PlayerPrefs key.
            Assert.Equal(1, PlayerPrefs.GetInt("NM_PIN_MENU_LABEL_Chat"));
            Entry<PinnedFeatureButton>("Chat").Unpin();
            App.Run(() => false, 1);
            Assert.Equal(new[] { "Canvassing" }, Texts<PinnedFeatureButton>("_name"));
            // GetInt returns 0 for a missing key too, so this holds whether unpinning wrote 0 or
            // deleted the key.
            Assert.Equal(0, PlayerPrefs.GetInt("NM_PIN_MENU_LABEL_Chat"));
        }

        /// <summary>One bottom-bar section at a time; the badge shows the count above zero; the banner follows the connection.</summary>
        [Fact]
        public void TheBottomBarSelectsOneSectionAndShowsTheBadgeAndTheOfflineBanner()
        {
            using var app = new App();
            App.SignInToMap();
            var bar = App.Get<NavigationBar>();
            // At sign-in the first section's page is active.
            Assert.True(bar.sections[0].associatedPage.IsActive());
            // The #1 suffix is zero-based, so this presses the second button.
            Player.Commands.Press("NavigationBar/connectedButton#1"); // the second button: the notification centre
            App.Run(() => false, 1);
            Assert.False(bar.sections[0].associatedPage.IsActive());
            Assert.True(bar.sections[1].associatedPage.IsActive());
            // Selecting the second section also activates the notifications panel's tweener
            // object.
            Assert.True(App.Get<Notifications.NotificationsController>().transform.Find("_uiModalTweenerController").gameObject.activeSelf);
            var badge = App.Get<NavigationController>().transform.Find("_notificationIndicator").gameObject;
            NavigationController.Instance.SetNotificationCount(3);
            // A count above zero activates the badge and shows the number.
            Assert.True(badge.activeSelf);
            Assert.Equal("3", Shown("NavigationController/_notificationCounter"));
            NavigationController.Instance.SetNotificationCount(0);
            // A count of zero hides the badge.
            Assert.False(badge.activeSelf);
            // The finally block restores reachability, so the last check runs online even if an
            // assertion fails.
            try
            {
                Application.internetReachability = NetworkReachability.NotReachable;
                // A request made while unreachable should bring up the offline banner.
                NetworkManager.GetRequest(SysalinAPI.BaseUrl + "/mobile/menu.jsp", _ => { });
                Assert.True(App.Run(() => App.Get<NavigationController>().transform.Find("_noInternetBar").GetComponent<UIModalTweenerController>().IsActive(), 60));
                Assert.Equal("No internet connection", Shown("NavigationController/_noInternetBar"));
            }
            finally { Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }
            // Once reachability is restored, the banner closes.
            Assert.True(App.Run(() => !App.Get<NavigationController>().transform.Find("_noInternetBar").GetComponent<UIModalTweenerController>().IsActive(), 60));
        }

        [Fact]
        public void EachMenuPageShowsItsScreenAloneAndPickersStartClosed()
        {
            using var app = new App();
            OpenMenu();
            // Each menu page label is paired with the component that makes up its screen.
            var pages = new (string, Component)[] { ("My Day", App.Get<My_Day.Widget.Dashboard.MayDayDashboard>()), ("Leaderboard", App.Get<Leaderboard.LeaderboardController>()),
                ("Chat", App.Get<Chat.ChatUserListHandler>()), ("Competition", App.Get<UI.CompetitionSection.CompetitionSection>()) };
            // This local Shown shadows the imported helper. It returns the labels of the pages
            // active in the hierarchy.
            string[] Shown() => pages.Where(p => p.Item2.gameObject.activeInHierarchy).Select(p => p.Item1).ToArray();
            // Right after the menu opens, none of these page screens is active.
            Assert.Empty(Shown());
            // Neither picker appears anywhere in the screen dump at the start.
            Assert.DoesNotContain("DateTimePicker/", Player.Commands.Show());
            Assert.DoesNotContain("/userPicker/", Player.Commands.Show());
            foreach (var (page, _) in pages)
            {
                App.Get<NavigationMenu>().OpenPage(page);
                App.Run(() => false, 1);
                // Opening each page activates that page's screen alone.
                Assert.Equal(new[] { page }, Shown());
            }
        }
    }
}
