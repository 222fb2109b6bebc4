/*
 * Opens the job boards on the signed-in seed data and drags cards between status columns the way
 * the player does. The tests then check the column titles and counts, the cards in each column and
 * the status stored in the backend. A drop on another column opens ChangeJobStatusPopup, whose
 * save writes the new status and whose close puts the card back; a drop on its own column opens
 * nothing. The sales rep filter and the sub-board dropdown narrow which cards are shown.
 */
using System.Linq;
using Sysalin.JobBoard;
using Xunit;

namespace Program.Tests
{
    /// <summary>The job board: columns and cards, moving a card to another status, filters and sub-boards.</summary>
    public class BoardTests
    {
        static void OpenJobBoard()
        {
            App.SignInToMap();
            Player.Commands.Call("NavigationMenu.OpenPage 7"); // the menu's Dispatch Board page
            // At least five card titles mean the dispatch board's cards are loaded; the short run
            // after lets each card's Start run before anything drags it.
            App.Run(() => Ui.Lines("JobCard/_titleText").Length >= 5, 10);
            App.Run(() => false, 0.2f);   // the cards get their Start
        }

        /// <summary>
        /// Columns are matched by the status code in their data, not by the title shown; First
        /// throws if no column has that status.
        /// </summary>
        static JobBoardCardsContainer Column(string status) => App.Get<JobsKanbanBoard>().GetComponentsInChildren<JobBoardCardsContainer>(true).First(c => c.Data.Status == status);

        /// <summary>
        /// A card is named by the text of its _titleText, read in the column's hierarchy order.
        /// </summary>
        static string[] Cards(string status) => Column(status).GetComponentsInChildren<JobCard>()
            .Select(c => c.GetComponentsInChildren<TMPro.TMP_Text>().First(t => t.name == "_titleText").text).ToArray();

        /// <summary>The player's line that drags a card by its title onto another column.</summary>
        static void Drag(string title, string fromStatus, string toStatus)
        {
            const string drop = "JobsKanbanBoard/_boardColumnContainerRow/_boardColumnContainer/_boardColumnPrefab(Clone)/_dropArea";
            // Every column's drop area has the same path, so the target is picked by its index
            // among all JobCardDropArea objects, which the #index in the player's line selects.
            var to = UnityEngine.Object.FindObjectsOfType<JobCardDropArea>().ToList().IndexOf(Column(toStatus).GetComponentInChildren<JobCardDropArea>());
            // The title must be in the source column, or the drag would start from no card.
            Assert.Contains(title, Cards(fromStatus));
            Player.Commands.DragUi($"{drop}/ContentArea/JobCard/_titleText: {title} onto {drop}#{to}");
        }

        [Fact]
        public void MovingACardToAnotherColumnSavesTheChosenStatus()
        {
            using var app = new App();
            OpenJobBoard();
            Assert.Equal(new[] { "Sold", "Site Survey", "Design", "Permitting", "Install", "Complete" }, Ui.Lines("_boardColumnPrefab(Clone)/_titleText"));
            // The seed data puts two, one, one, zero, one and zero jobs in the six columns, in
            // that order.
            Assert.Equal(new[] { "2 Jobs", "1 Jobs", "1 Jobs", "0 Jobs", "1 Jobs", "0 Jobs" }, Ui.Lines("_boardColumnPrefab(Clone)/_jobsCountText"));
            Assert.Equal(new[] { "Alex Morgan" }, Cards("SURVEY"));

            Drag("Alex Morgan", "SURVEY", "DESIGN");
            App.Run(() => false, 0.5f);
            // The popup offers the target column's status as its only chip.
            Assert.Equal(new[] { "DESIGN" }, Ui.Lines("ChangeJobStatusPopup/chipManager/contentTransform/chipPrefab(Clone)/chipSelectButton/chipText"));
            App.Get<ChangeJobStatusPopup>().OnSave();

            Assert.True(App.Run(() => Cards("DESIGN").Length == 2, 10));
            // The saved status reaches the backend's j-1 record, the job that the seed data shows
            // as Alex Morgan.
            Assert.Equal("DESIGN", app.Backend.Store.Find("jobs", "j-1")["status"]?.ToString());
            Assert.Empty(Cards("SURVEY"));
        }

        [Fact]
        public void CancellingTheStatusPopupPutsTheCardBack()
        {
            using var app = new App();
            OpenJobBoard();
            Drag("Alex Morgan", "SURVEY", "INSTALL");
            App.Run(() => false, 0.5f);
            App.Get<ChangeJobStatusPopup>().ClosePopup();

            // Closing puts the card back in SURVEY, the INSTALL column keeps only its own card,
            // and the backend status stays SURVEY.
            Assert.True(App.Run(() => Cards("SURVEY").Length == 1, 10));
            Assert.Equal(new[] { "Taylor Brooks" }, Cards("INSTALL"));
            Assert.Equal("SURVEY", app.Backend.Store.Find("jobs", "j-1")["status"]?.ToString());
        }

        [Fact]
        public void ACardDroppedBackOnItsOwnColumnAsksNothing()
        {
            using var app = new App();
            OpenJobBoard();
            Drag("Alex Morgan", "SURVEY", "SURVEY");
            App.Run(() => false, 0.5f);

            // No popup opened, so it is still inactive and the card stays where it was.
            Assert.False(App.Get<ChangeJobStatusPopup>().gameObject.activeInHierarchy);
            Assert.Equal(new[] { "Alex Morgan" }, Cards("SURVEY"));
        }

        [Fact]
        public void TheSalesAndServiceBoardsShowTheirOwnColumnsAndCards()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("NavigationMenu.OpenPage 6");        // the menu's Job Board page: the leads by lead status
            // The lead board, unlike the dispatch board, is waited on for exactly five cards, so a
            // partial load cannot pass.
            Assert.True(App.Run(() => Ui.Lines("JobCard/_titleText").Length == 5, 10));
            Assert.Equal(new[] { "New", "Contacted", "Qualified", "Appointment Set", "Closed Won", "Closed Lost" }, Ui.Lines("_boardColumnPrefab(Clone)/_titleText"));
            Assert.Equal(new[] { "Alex Morgan" }, Cards("Qualified"));

            App.Get<JobsKanbanBoard>().openServiceBoard();             // the serviced jobs by service status
            // Both the three service columns and the single serviced job must be there before the
            // drag; the short run after lets the card's Start run.
            Assert.True(App.Run(() => Ui.Lines("_boardColumnPrefab(Clone)/_titleText").SequenceEqual(new[] { "Scheduled", "In progress", "Completed" }) && Ui.Lines("JobCard/_titleText").Length == 1, 10));
            App.Run(() => false, 0.2f);
            Drag("Taylor Brooks", "Scheduled", "Completed");
            App.Run(() => false, 0.5f);
            App.Get<ChangeJobStatusPopup>().OnSave();
            Assert.True(App.Run(() => Cards("Completed").Length == 1, 10));
            // A move on the service board writes service_status only; the job's main status stays
            // INSTALL.
            Assert.Equal(("Completed", "INSTALL"), (app.Backend.Store.Find("jobs", "j-3")["service_status"]?.ToString(), app.Backend.Store.Find("jobs", "j-3")["status"]?.ToString()));
        }

        [Fact]
        public void TheSalesRepFilterAndTheSubBoardNarrowTheCards()
        {
            using var app = new App();
            OpenJobBoard();
            App.Get<JobsKanbanBoard>().openAdvancedFilterPopup();
            var rep = App.Get<AdvancedFilterPopup>().GetComponentsInChildren<TMPro.TMP_Dropdown>().First();
            // The option is found by its text, so the option order does not matter; FindIndex
            // gives -1 if no option has that name.
            rep.value = rep.options.FindIndex(o => o.text == "Morgan Hale");
            App.Get<AdvancedFilterPopup>().OnSave();
            Assert.True(App.Run(() => Ui.Lines("JobCard/_titleText").Length == 1, 10));
            Assert.Equal(new[] { "Taylor Brooks" }, Cards("INSTALL"));

            // Index 2 of the sub-board dropdown is My jobs; switching to it drops the rep filter,
            // and four cards come back, none of them under INSTALL.
            Player.Commands.Set("JobsKanbanBoard.subboardDropdown 2");   // "My jobs" (the filter is dropped)
            Assert.True(App.Run(() => Ui.Lines("JobCard/_titleText").Length == 4, 10));
            Assert.Empty(Cards("INSTALL"));
        }
    }
}
