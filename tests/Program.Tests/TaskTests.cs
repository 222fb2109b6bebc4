/*
 * Runs the app end to end through its task screens. Each test builds an App and signs in, then
 * opens one customer's task lists through Player console commands. It then acts on the UI and
 * polls with App.Run until the screen and the in-process backend store reach the expected state.
 * Helpers find the drawn list rows and task items by their label text, read private fields by
 * reflection, and read stored task items. OpenDetails clicks the "Install checklist" row, so
 * OpenLists, which waits for that row, has to run first.
 */
using System;
using System.Linq;
using System.Reflection;
using API;
using UI;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class TaskTests
    {
        /// <summary>
        /// Walks from the runtime type up through each base type and asks each one only for its own
        /// instance fields, so a private field declared on a base class is still found. If no type
        /// in the chain declares the name, it throws ArgumentException with that name. A value of
        /// another type fails at the cast.
        /// </summary>
        internal static T Field<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                    return (T)f.GetValue(o);
            throw new ArgumentException(name);
        }

        /// <summary>
        /// Reads the notification's private message label, so each check sees whatever text the
        /// last shown message left there.
        /// </summary>
        internal static string Toast => Field<TMPro.TextMeshProUGUI>(Notification.Instance, "messageTxt").text;

        static TasksListTVC[] Lists() => Engine.FindObjectsOfType<TasksListTVC>(false);
        /// <summary>
        /// Gives null when no drawn row carries that label, and the waits below treat that as not
        /// yet shown.
        /// </summary>
        static TasksListTVC List(string name) => Lists().FirstOrDefault(r => r.taskNameLbl.text == name);
        /// <summary>
        /// Only items that are currently drawn are found, which is why the delete test scrolls the
        /// rows back before looking again.
        /// </summary>
        static TaskItemTVC Item(string name) => Engine.FindObjectsOfType<TaskItemTVC>(false).FirstOrDefault(i => i.taskNameLbl.text == name);
        /// <summary>
        /// The null-conditional covers only a stored value that is null. A missing item makes the
        /// indexer fail instead.
        /// </summary>
        static string Stored(App app, string item, string key) => (string)app.Backend.Store.Find("taskItems", item)[key]?.ToString();

        /// <summary>Signs in (demo user unless given), opens Taylor Brooks's card and its task lists, which it asks for by the job j-3 (seed: "Install checklist", 1 of 3 done).</summary>
        static void OpenLists(string email = "demo@example.com", string password = "demo123")
        {
            // The default account takes the direct sign-in shortcut. Any other account signs in
            // normally and waits up to 60 seconds for the map scene and a ready API.
            if (email == "demo@example.com") App.SignInToMap();
            else
            {
                App.SignIn(email, password);
                Assert.True(App.Run(() => App.Scene == "MapScene" && SysalinAPI.IsReady, 60));
            }
            Player.Commands.Call("ActionScreenLoader.LoadCustomer c-3");
            // The quick menu reporting job j-3 and a loaded card together mean the customer's
            // screen is ready before the tasks are opened.
            Assert.True(App.Run(() => App.Get<UI.ActionsScreen.ActionScreenQuickMenu>().GetJobUuid() == "j-3" && CardTests.CardLoaded(), 10));
            Player.Commands.Call("ActionFeatureButtons.OpenTasks");
            Assert.True(App.Run(() => List("Install checklist") != null, 10));
        }

        static TasksDetailVC OpenDetails()
        {
            List("Install checklist").btn.onClick.Invoke();
            // Waits for all three seeded items before handing back the detail controller.
            Assert.True(App.Run(() => Item("Schedule crew") != null && Item("Confirm permit") != null && Item("Order panels") != null, 10));
            return App.Get<TasksDetailVC>();
        }

        [Fact]
        public void ACustomersTaskListOpensAndACompletedTaskIsSaved()
        {
            using var app = new App();
            OpenLists();
            var row = List("Install checklist");
            Assert.Equal("1/3", row.taskNumberLbl.text);
            // One of three done gives a fill of 1/3 ≈ 0.333, which matches 0.33 at two decimal
            // places.
            Assert.Equal(0.33f, row.image.fillAmount, 2);

            var detail = OpenDetails();
            Assert.True(App.Run(() => Field<TMPro.TMP_Text>(detail, "userNameLbl").text == "Taylor Brooks", 10));
            Assert.StartsWith("408 Congress Ave, Austin", Field<TMPro.TMP_Text>(detail, "userAddressLbl").text);
            Assert.Equal("MARK AS INCOMPLETE", Item("Confirm permit").markAsCompete.text);
            Assert.Equal("MARK AS COMPLETE", Item("Schedule crew").markAsCompete.text);

            Item("Schedule crew").MarkAsComplete();
            Player.Commands.Call("TasksDetailVC.onSaveClicked");
            // Saving has finished once the detail view is hidden and the row count has moved from
            // 1/3 to 2/3.
            Assert.True(App.Run(() => !detail.gameObject.activeSelf && List("Install checklist")?.taskNumberLbl.text == "2/3", 10));
            Assert.Equal("Task updated successfully", Toast);
            // ti-3 is the "Schedule crew" item. Its completion date is stored as MM-dd-yyyy.
            Assert.Equal(DateTime.Today.ToString("MM-dd-yyyy"), Stored(app, "ti-3", "itemCompDate"));
        }

        [Fact]
        public void ATaskAddedFromTheListIsStoredWithItsAssigneeAndDueDateAndListed()
        {
            using var app = new App();
            OpenLists();
            Player.Commands.Call("TaskListVC.AddTaskClicked");
            var add = App.Get<AddNewTaskVC>();
            Assert.True(add.gameObject.activeSelf);
            // Waits half a second on a condition that never holds, which gives the view's Start
            // time to fill the assignee options.
            App.Run(() => false, 0.5f); // its Start fills the assignees
            var assignees = Field<CustomDropdown.TMP_Dropdown_Modified>(add, "assigneUserDropDown");
            // The options are "None" followed by each sales and setter user in order, so a user's
            // option index is its list index plus one.
            Assert.Equal(SysalinAPI.SalesAndSetterUsers.Select(u => u.uuid).Prepend("None"), assignees.options.Select(o => o.text));
            // Everything after the field name becomes the value, including the spaces, "&" and
            // "#".
            Player.Commands.Set("AddNewTaskVC._tasknameLbl Call Bob & Sue #2");
            Player.Commands.Set("AddNewTaskVC.assigneUserDropDown " + (SysalinAPI.SalesAndSetterUsers.FindIndex(u => u.uuid == "u-sam") + 1));
            Field<DateInput>(add, "dueDateTVC").OnDatePicked(new DateTime(2031, 3, 7));
            Player.Commands.Call("AddNewTaskVC.SaveClicked");

            Assert.True(App.Run(() => List("Call Bob & Sue #2") != null, 10));
            Assert.False(add.gameObject.activeSelf);
            Assert.Equal("0/1", List("Call Bob & Sue #2").taskNumberLbl.text);
            var stored = app.Backend.Store.Items("taskItems").Single(t => (string)t["taskName"] == "Call Bob & Sue #2");
            Assert.Equal("u-sam", (string)stored["assignedUserUuid"]);
            // The due date is stored as yyyy-MM-dd, unlike the completion date.
            Assert.Equal("2031-03-07", (string)stored["itemDateDue"]);
        }

        [Fact]
        public void PickingATemplateInTheDropdownAddsItsTaskListToTheCustomer()
        {
            using var app = new App();
            OpenLists();
            var dropdown = Field<DropDownTask>(App.Get<TaskListVC>(), "taskListDropDown").dropdown;
            // Setting the value fires the dropdown's change handling, and that handling creates
            // the list. A missing template would give index -1.
            dropdown.value = dropdown.options.FindIndex(o => o.text == "Sale paperwork");
            Assert.True(App.Run(() => List("Sale paperwork") != null, 10));
            Assert.Equal("0/3", List("Sale paperwork").taskNumberLbl.text);
            Assert.Equal("New task list created successfully", Toast);
            // Exactly one stored list may match both the job j-3 and the template's name.
            Assert.Single(app.Backend.Store.Items("taskLists"), l => (string)l["parentUuid"] == "j-3" && (string)l["taskName"] == "Sale paperwork");
        }

        /// <summary>
        /// Each case leaves one required field empty. The save must then show the matching message,
        /// keep the form open and store nothing.
        /// </summary>
        [Theory]
        [InlineData("", "03-07-2031", "Task name is Empty")]
        [InlineData("Site photos", "", "Due date is Empty")]
        public void ANewTaskNeedsANameAndADueDate(string name, string due, string error)
        {
            using var app = new App();
            OpenLists();
            var tasks = app.Backend.Store.Items("taskItems").Count();
            Player.Commands.Call("TaskListVC.AddTaskClicked");
            Player.Commands.Set("AddNewTaskVC._tasknameLbl " + name);
            // An empty due date means no date is picked at all.
            if (due != "") Field<DateInput>(App.Get<AddNewTaskVC>(), "dueDateTVC").OnDatePicked(DateTime.ParseExact(due, "MM-dd-yyyy", null));
            Player.Commands.Call("AddNewTaskVC.SaveClicked");
            // Nothing should change here, so the test waits a fixed two seconds instead of
            // polling.
            App.Run(() => false, 2);
            Assert.Equal(error, Toast);
            Assert.True(App.Get<AddNewTaskVC>().gameObject.activeSelf);
            Assert.Equal(tasks, app.Backend.Store.Items("taskItems").Count());
        }

        [Fact]
        public void EveryChangeInATasksRowIsPostedOnSave()
        {
            using var app = new App();
            OpenLists();
            OpenDetails();
            var row = Item("Schedule crew");
            row.MarkAsStarted();
            // The status, assignee and due date of the same row are all changed before one save,
            // so each change has to reach the stored item.
            row.statusDropDown.dropdown.value = row.statusDropDown.dropdown.options.FindIndex(o => o.text == "In Progress");
            Field<CustomDropdown.TMP_Dropdown_Modified>(row, "assigneUserDropDown").value = SysalinAPI.SalesAndSetterUsers.FindIndex(u => u.uuid == "u-sam") + 1;
            row.dueDateTVC.OnDatePicked(new DateTime(2031, 3, 7));
            // A task the server reports as started can't be stopped from the app.
            Item("Order panels").MarkAsStarted();
            Player.Commands.Call("TasksDetailVC.onSaveClicked");

            Assert.True(App.Run(() => !App.Get<TasksDetailVC>().gameObject.activeSelf, 10));
            Assert.Equal("true", Stored(app, "ti-3", "isStarted"));
            Assert.Equal("In Progress", Stored(app, "ti-3", "status"));
            Assert.Equal("u-sam", Stored(app, "ti-3", "assignedUserUuid"));
            Assert.Equal("2031-03-07", Stored(app, "ti-3", "itemDateDue"));
            // ti-2 is "Order panels". It stays started, and its completion date stays empty.
            Assert.Equal("true", Stored(app, "ti-2", "isStarted"));
            Assert.Equal("", Stored(app, "ti-2", "itemCompDate"));
        }

        [Theory]
        [InlineData("demo@example.com", "demo123", false)]
        [InlineData("manager@example.com", "manager123", true)]
        public void OnlyAnAdminCanDeleteATask(string email, string password, bool admin)
        {
            using var app = new App();
            OpenLists(email, password);
            OpenDetails();
            // Only the manager account sees the delete button.
            Assert.Equal(admin, Item("Confirm permit").deleteBtn.gameObject.activeSelf);
            if (!admin) return;

            // A delete that is cancelled, or that the server does not take, leaves the rows drawn as the list scrolls.
            var rows = Field<SuperScrollView.LoopListView2>(App.Get<TasksDetailVC>(), "_loopListView2Detail");
            Item("Confirm permit").OnDeleteClicked();
            Player.Commands.Call("UI.Confirmation.Cancel");
            // Scrolling back to the top redraws the rows, so a row that was wrongly dropped would
            // now be missing.
            rows.MovePanelToItemIndex(0);
            Assert.NotNull(Item("Confirm permit"));
            // A fresh Commands instance with a discarding writer runs the console command without
            // printing its output.
            new Player.Commands(System.IO.TextWriter.Null).Run("network off");
            Item("Confirm permit").OnDeleteClicked();
            Player.Commands.Call("UI.Confirmation.Confirm");
            App.Run(() => false, 2);
            rows.MovePanelToItemIndex(0);
            Assert.NotNull(Item("Confirm permit"));
            new Player.Commands(System.IO.TextWriter.Null).Run("network on");

            Item("Confirm permit").OnDeleteClicked();
            Player.Commands.Call("UI.Confirmation.Confirm");
            Assert.True(App.Run(() => Item("Confirm permit") == null && Item("Schedule crew") != null, 10));
            // ti-1 is "Confirm permit". Once it is gone from the store, the list count drops to
            // 0/2 because the only completed task was deleted.
            Assert.Null(app.Backend.Store.Find("taskItems", "ti-1"));
            Assert.True(App.Run(() => List("Install checklist")?.taskNumberLbl.text == "0/2", 10));

            // the last task left goes from the rows too
            app.Backend.Store.Remove("taskItems", "ti-2");
            Item("Schedule crew").OnDeleteClicked();
            Player.Commands.Call("UI.Confirmation.Confirm");
            Assert.True(App.Run(() => Item("Schedule crew") == null && Item("Order panels") == null, 10));
        }

        [Fact]
        public void ASaveTheServerDoesNotTakeShowsAnErrorAndKeepsTheTasksOpen()
        {
            using var app = new App();
            OpenLists();
            var detail = OpenDetails();
            Item("Schedule crew").MarkAsComplete();
            // Stopping the backend makes the save fail. The test then waits up to 20 seconds for
            // the error message and checks that the detail view and its row stay open.
            app.Backend.Stop();
            Player.Commands.Call("TasksDetailVC.onSaveClicked");
            Assert.True(App.Run(() => Toast == "Error in Task update", 20));
            Assert.True(detail.gameObject.activeSelf);
            Assert.NotNull(Item("Schedule crew"));
        }
    }
}
