/*
 * Tests the forms screens end to end inside an in-process App whose fake backend keeps records in
 * a Store, and each test checks both what the UI shows and what the server stored. Each test
 * creates and disposes its own App, signs in, then drives controllers directly or through
 * Player.Commands. Loads and saves finish asynchronously, so every check on them waits with
 * App.Run, which polls a condition up to a timeout in seconds. Field<T> finds an input by the
 * start of its label text, so the tests depend on the labels of the seeded templates.
 */
using System.Linq;
using System.Text.Json.Nodes;
using AdvancedInputFieldPlugin;
using Sysalin.Common.Forms;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>Forms of a record: the list, adding a form of a type, filling and saving its pages.</summary>
    public class FormTests
    {
        /// <summary>
        /// Passing true includes inactive children, so a field on a page that is not shown can
        /// still be found. StartsWith lets a short label such as "Roof age" match the full "Roof
        /// age (years) (Required)". First throws if no field of type T carries a matching TMP_Text.
        /// </summary>
        static T Field<T>(string label) where T : FormBase =>
            App.Get<FormsController>().GetComponentsInChildren<T>(true).First(f => f.GetComponentsInChildren<TMPro.TMP_Text>(true).Any(t => t.text.StartsWith(label)));

        [Fact]
        public void AddingAFormOfATypeListsItAndCreatesItOnTheServer()
        {
            using var app = new App();
            App.SignInToMap();
            App.Get<FormListController>().ShowAllForms("c-1");
            // Waiting for an add option proves the form types for c-1 have arrived before the list
            // is read; at that point the list holds only the one seeded form.
            Assert.True(App.Run(() => Ui.Lines("FormListController/formsWindow/addOptions").Any(l => l.Contains("Customer survey")), 10));
            Assert.Equal(new[] { "Site inspection" }, Ui.Lines("formListPrefab(Clone)/title"));

            // Set selects index 1 of the addOptions dropdown, which the stored formUuid below
            // shows is the survey type.
            Player.Commands.Set("FormListController.addOptions 1");
            App.Get<FormListController>().AddForm();
            // A count of 2 is the seeded form plus the one just added; polling is needed because
            // the create request is asynchronous.
            Assert.True(App.Run(() => app.Backend.Store.Items("forms").Count() == 2, 10));

            Assert.Equal(new[] { "Site inspection", "Customer survey" }, Ui.Lines("formListPrefab(Clone)/title"));
            var added = app.Backend.Store.Items("forms").Last();
            // The new record must be tied to record c-1 as its parent and to the chosen template
            // ft-survey.
            Assert.Equal(("c-1", "ft-survey"), (added["parentUuid"]?.ToString(), added["formUuid"]?.ToString()));
            // the new row opens the form the server now holds under the same id
            App.Get<FormListController>().GetComponentsInChildren<FormListItem>().Last().button.onClick.Invoke();
            // The label reading "Forms: Survey" proves the row opened the survey and not the first
            // form.
            Assert.True(App.Run(() => Ui.Lines("FormsController/label").FirstOrDefault() == "Forms: Survey", 10));
        }

        [Fact]
        public void FillingInAFormShowsTheSavedAnswersAndSavesTheNewOnes()
        {
            using var app = new App();
            App.SignInToMap();
            // The answer is seeded before LoadForms so that the form starts with it. The later
            // check that notes became the new text shows the save overwrote it.
            app.Backend.Store.Find("forms", "f-1")["data"]!["notes"] = "Error code E4 on the inverter"; // an answer that holds the word
            App.Get<FormsController>().LoadForms("c-1", "f-1");
            Assert.True(App.Run(() => Ui.Lines("FormsController/label").FirstOrDefault() == "Forms: Roof", 10));
            // Ui.Lines renders an input as "[input]" followed by its text, so this is the stored
            // roof age of 6.
            Assert.Equal("[input] 6", Ui.Lines("formsHolder/prefab(Clone)/input")[0]);
            // The dropdown's line marks the chosen option with an asterisk; Shingle is saved
            // unchanged at the end.
            Assert.Contains("*Shingle", Ui.Lines("formsHolder/prefab(Clone)/dropdown")[0]);
            Assert.Contains("Roof age (years) (Required)", Ui.Lines("formsHolder/prefab(Clone)/label"));

            // Setting Text on the AdvancedInputField changes the answer without simulated typing.
            Field<NumberForm>("Roof age").GetComponentInChildren<AdvancedInputField>().Text = "9";
            Player.Commands.Set("SwitchForm#0.checkBox true");                // a field of its base class
            // Moving to the second page must keep the page-one answers, because SaveForms below
            // sends the answers of both pages.
            App.Get<FormsController>().NextPage();
            Assert.Equal("Forms: Sign-off", Ui.Lines("FormsController/label")[0]);
            Assert.DoesNotContain("Roof type", Ui.Lines("formsHolder/prefab(Clone)/label"));   // page 1's fields are hidden
            Field<TextAreaForm>("Notes").GetComponentInChildren<AdvancedInputField>().Text = "South roof only";
            App.Get<FormsController>().SaveForms();

            // Polls the stored notes because the save is asynchronous. The other values are read
            // only after this condition holds.
            Assert.True(App.Run(() => app.Backend.Store.Find("forms", "f-1")["data"]?["notes"]?.ToString() == "South roof only", 10));
            var data = app.Backend.Store.Find("forms", "f-1")["data"]!;
            // The switch set through its base class is saved as "yes" under shading, and roof_type
            // keeps its loaded value.
            Assert.Equal(("9", "Shingle", "yes", "South roof only"), (data["roof_age"]?.ToString(), data["roof_type"]?.ToString(), data["shading"]?.ToString(), data["notes"]?.ToString()));
        }
    
        [Fact]
        public void AFileFieldUploadsItsFileUnderTheFieldAndShowsIt()
        {
            using var app = new App();
            App.SignInToMap();
            App.Get<FormsController>().LoadForms("c-1", "f-1");
            Assert.True(App.Run(() => Ui.Lines("FormsController/label").FirstOrDefault() == "Forms: Roof", 10));

            var file = System.IO.Path.Combine(app.Data, "roof.pdf");
            // Any bytes serve here: the test only needs a real file at that path for the upload to
            // send.
            System.IO.File.WriteAllBytes(file, new byte[2048]);
            Field<FileForm>("Roof photo").LoadFile();                 // the field's button: the form hides, the form's attachments open
            // No labels under formsHolder means the form has been hidden while the attachments are
            // open.
            Assert.Empty(Ui.Lines("formsHolder/prefab(Clone)/label"));
            // NextPaths sets the path that the next file-browser dialog returns, so no dialog
            // needs a user.
            Crosstales.FB.FileBrowser.NextPaths = new[] { file };
            App.Get<Sysalin.Attachments.AttachmentPopup>().OpenFileManager();
            // A false condition makes App.Run simply let half a second of frames pass, so the
            // picked file is taken in before upload.
            App.Run(() => false, 0.5f);
            App.Get<Sysalin.Attachments.AttachmentPopup>().UploadButtonClicked();
            // The attachment is stored with the field's id roof_photo as filecode; this ties the
            // file to the field.
            Assert.True(App.Run(() => app.Backend.Store.Items("attachments").Any(a => a["filecode"]?.ToString() == "roof_photo"), 15));
            // Closing the attachments brings the form back, and it then counts the uploaded file.
            App.Get<Sysalin.Attachments.AttachmentSection>().Close();

            Assert.Contains("Files: 1", Ui.Lines("formsHolder/prefab(Clone)/fileName"));
            var stored = app.Backend.Store.Items("attachments").Single(a => a["filecode"]?.ToString() == "roof_photo");
            Assert.Equal(("c-1", "roof"), (stored["parentUuid"]?.ToString(), stored["label"]?.ToString()));
        }

        /// <summary>The legacy screens reach the backend through APIcaller's base: the forms list, a form, its save, the attachments.</summary>
        [Fact]
        public void TheLegacyFormScreensListOpenSaveAndShowAttachments()
        {
            using var app = new App();
            App.SignInToMap();
            // Call invokes the named method on the component with the rest of the string as its
            // argument.
            Player.Commands.Call("SimpleFormsListController.LoadList c-1");
            Assert.True(App.Run(() => Ui.Lines("SimpleFormsListController/ContentWindow/f-1/Title").SequenceEqual(new[] { "Site inspection" }), 10));
            // The template is changed in the store before the form is loaded, so the new heading
            // can appear only if the template is fetched afresh. Inserting its id at index 0 of
            // order places it first on the page.
            var page = app.Backend.Store.Find("formTemplates", "ft-inspect")["pages"][0];
            page["elements"]["roof_head"] = new JsonObject { ["id"] = "roof_head", ["label"] = "Roof details", ["type"] = "h1" };
            page["order"].AsArray().Insert(0, "roof_head");
            Player.Commands.Call("SysalinForms.LoadSimpleForms c-1 f-1");
            Assert.True(App.Run(() => Ui.Lines("roof_age/Input").SequenceEqual(new[] { "[input] 6" }), 10));
            Assert.Equal(new[] { "Roof details" }, Ui.Lines("roof_head/Label"));
            Assert.Equal(new[] { "Notes" }, Ui.Lines("notes/Label"));
            // Input objects are named after their element id under ContentWindow, so the path
            // reaches the roof_age input directly.
            App.Get<SysalinForms>().transform.Find("ContentWindow/roof_age/Input").GetComponent<AdvancedInputField>().Text = "7";
            Player.Commands.Call("SysalinForms.SaveForm");
            // The explicit string cast reads the JsonNode's value; the poll ends once the save
            // reaches the store.
            Assert.True(App.Run(() => (string)app.Backend.Store.Find("forms", "f-1")["data"]["roof_age"] == "7", 10));
            Player.Commands.Call("AttachmentsController.OpenAttachments c-1");
            // Showing at-1's label proves the attachments of c-1 were fetched through the same
            // base.
            Assert.True(App.Run(() => Ui.Lines("at-1/Properties/Label").SequenceEqual(new[] { "Roof front" }), 10));
        }
    }
}
