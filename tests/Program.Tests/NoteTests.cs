/*
 * Tests a record's notes through NotesController and NotesPopup: the list, adding a note with
 * @mentions, dropping a mention typed over, refusing an empty note, editing, deleting, and paging
 * on after a delete. OpenNotes signs in, opens a record's notes by uuid and waits for rows. Tests
 * then read on-screen text through Ui.Lines and check the store's notes and notifications for what
 * was sent.
 */
using System.Linq;
using API;
using Sysalin.Notes;
using UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>Notes of a record: the list, adding one with @mentions, editing and deleting.</summary>
    public class NoteTests
    {
        static void OpenNotes(string uuid)
        {
            App.SignInToMap();
            App.Get<NotesController>().Open(uuid);
            // The wait's result is ignored; each test asserts on the rows itself.
            App.Run(() => Ui.Lines("NoteRecord/_descriptionText").Length > 0, 10);
        }

        [Fact]
        public void AddingANoteWithAMentionShowsItInTheListAndNotifiesTheMentionedUser()
        {
            using var app = new App();
            OpenNotes("c-1");
            // The two seeded notes of c-1 are listed in this order.
            Assert.Equal(new[] { "Checked roof age: 6 years, good for install.", "Homeowner wants a quote for a 7 kW system." }, Ui.Lines("NoteRecord/_descriptionText"));
            Assert.Contains("Morgan Hale", Ui.Lines("NoteRecord/_headingText"));

            App.Get<NotesController>().AddNote();
            var popup = App.Get<NotesPopup>();
            Player.Commands.Set("NotesPopup._noteText Call @");          // typing "@" opens the picker
            var picker = popup.GetComponentInChildren<UserMultiPicker>(true);
            picker.GetComponentsInChildren<UserSelectToggle>(true).First(u => u.Item.uuid == "u-mgr").Toggle();
            picker.Close();
            // Picking a user inserts "@" plus the name and a trailing space; the "[input] " prefix
            // Ui.Lines adds for input fields is removed before comparing.
            Assert.Equal("Call @Morgan Hale ", Ui.Lines("NotesPopup/_uIModalTweenerController/_noteText")[0].Replace("[input] ", ""));
            popup.SubmitNote();

            Assert.True(App.Run(() => Ui.Lines("NoteRecord/_descriptionText").Length == 3, 10));
            Assert.Equal("Note submitted.", Ui.Toast);
            // The body is trimmed because the inserted mention ends with a space.
            var note = app.Backend.Store.Items("notes").Single(n => n["body"]?.ToString().Trim() == "Call @Morgan Hale");
            Assert.Equal("c-1", note["parentUuid"]?.ToString());
            // Mentions are stored as a JSON array of user uuids, not names.
            Assert.Equal("[\"u-mgr\"]", note["mentions"]?.ToJsonString());
            // The mentioned user gets a NOTE notification pointing back at the note's parent
            // record.
            Assert.Contains(app.Backend.Store.Items("notifications"), n => n["assignedUuid"]?.ToString() == "u-mgr" && n["typeCode"]?.ToString() == "NOTE" && n["referenceUuid"]?.ToString() == "c-1");
        }

        [Fact]
        public void AMentionEditedOutOfTheTextIsNotSent()
        {
            using var app = new App();
            OpenNotes("c-1");
            App.Get<NotesController>().AddNote();
            var popup = App.Get<NotesPopup>();
            Player.Commands.Set("NotesPopup._noteText @");
            var picker = popup.GetComponentInChildren<UserMultiPicker>(true);
            picker.GetComponentsInChildren<UserSelectToggle>(true).First(u => u.Item.uuid == "u-sam").Toggle();
            picker.Close();
            // Overwriting the text removes the "@" tag, so the selection made in the picker must
            // not be sent.
            Player.Commands.Set("NotesPopup._noteText Sam will visit");  // the user typed over the tag
            popup.SubmitNote();

            Assert.True(App.Run(() => app.Backend.Store.Items("notes").Any(n => n["body"]?.ToString() == "Sam will visit"), 10));
            // An empty array, not a missing key, records that nobody is mentioned.
            Assert.Equal("[]", app.Backend.Store.Items("notes").Single(n => n["body"]?.ToString() == "Sam will visit")["mentions"]?.ToJsonString());
        }

        [Fact]
        public void AnEmptyNoteIsRefused()
        {
            using var app = new App();
            OpenNotes("c-1");
            var before = app.Backend.Store.Items("notes").Count();
            App.Get<NotesController>().AddNote();
            // Submitting without typing anything must be refused with a toast.
            App.Get<NotesPopup>().SubmitNote();
            App.Run(() => false, 1);

            Assert.Equal("Empty note, please type something.", Ui.Toast);
            Assert.Equal(before, app.Backend.Store.Items("notes").Count());
        }

        [Fact]
        public void EditingAndDeletingANoteChangeTheListAndTheServer()
        {
            using var app = new App();
            OpenNotes("c-1");
            var rows = App.Get<NotesController>().GetComponentsInChildren<NoteRecord>();
            // The row starting with "Homeowner" is n-1 in the store, as the body check below
            // shows.
            rows.First(r => r.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text.StartsWith("Homeowner"))).EditNote();
            Player.Commands.Set("NotesPopup._noteText Homeowner wants a 9 kW quote.");
            App.Get<NotesPopup>().UpdateNote();
            Assert.True(App.Run(() => Ui.Lines("NoteRecord/_descriptionText").Contains("Homeowner wants a 9 kW quote."), 10));
            Assert.Equal("Homeowner wants a 9 kW quote.", app.Backend.Store.Find("notes", "n-1")["body"]?.ToString());

            // The row starting with "Checked" is n-2; deleting it leaves one row.
            rows.First(r => r.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text.StartsWith("Checked"))).DeleteNote();
            Confirmation.Instance.Confirm();
            Assert.True(App.Run(() => Ui.Lines("NoteRecord/_descriptionText").Length == 1, 10));
            Assert.Null(app.Backend.Store.Find("notes", "n-2"));
        }

        [Fact]
        public void ScrollingOnAfterADeleteListsEachNoteOnce()
        {
            using var app = new App();
            for (int i = 0; i < 35; i++)
                app.Backend.Store.Add("notes", new System.Text.Json.Nodes.JsonObject { ["uuid"] = "nm-" + i, ["parentUuid"] = "c-5", ["userId"] = "u-demo",
                    ["body"] = "Note " + i, ["date"] = System.DateTime.Now.AddMinutes(-i).ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.GetCultureInfo("en-US")), ["typeCode"] = "C" });
            OpenNotes("c-5");
            var notes = App.Get<NotesController>();
            var loaded = TaskTests.Field<System.Collections.Generic.List<Sysalin.Notes.NoteData>>(notes, "_listOfData");
            // 30 of the 35 notes are loaded at first; the rest come only as the list is scrolled.
            Assert.True(App.Run(() => loaded.Count == 30, 10)); // the rows on screen have asked for three pages

            notes.GetComponentsInChildren<NoteRecord>()[0].DeleteNote();
            Confirmation.Instance.Confirm();
            // The delete leaves 29 loaded, with 34 notes still on the server.
            Assert.True(App.Run(() => loaded.Count == 29, 10));
            App.Run(() => false, 2);
            var rows = TaskTests.Field<SuperScrollView.LoopListView2>(notes, "_loopListView2");
            // Scrolling near the end of what is loaded makes the list ask for the next page.
            rows.MovePanelToItemIndex(28);
            Assert.True(App.Run(() => loaded.Count >= 30, 10));
            rows.MovePanelToItemIndex(loaded.Count - 1);
            App.Run(() => loaded.Count >= 34, 10);
            // 35 seeded minus the one deleted gives exactly 34.
            Assert.Equal(34, loaded.Count);
            // Distinct uuids catch a note listed twice when a later page overlaps rows that the
            // delete has shifted.
            Assert.Equal(34, loaded.Select(n => n.Uuid).Distinct().Count());
        }
    }
}
