/*
 * Drives a record's attachment and document screens end to end through the running app. Each test
 * checks both what the lists show and what the in-process backend store holds. Each test builds a
 * fresh App, signs in and opens a record's attachments through OpenAttachments, then acts through
 * screen components or Player.Commands. The file browser's result is set in FileBrowser.NextPaths
 * before the popup opens it, so the picked paths are fixed. App.Run steps the app until its
 * condition holds or the limit passes; with a condition of false it is a plain fixed wait.
 */
using System.IO;
using System.Linq;
using API;
using Sysalin.Attachments;
using Sysalin.Documents;
using UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>Attachments and documents of a record: browse, upload from the file browser, filter, search, delete.</summary>
    public class AttachmentTests
    {
        static void OpenAttachments(string uuid)
        {
            App.SignInToMap();
            App.Get<AttachmentSection>().Open(uuid);
            // The wait ends as soon as one row shows. Its result is not checked here, so a list
            // that never loads surfaces in the caller's assertions.
            App.Run(() => Ui.Lines("AttachmentListRecord/_fileNameText").Length > 0, 10);
        }

        /// <summary>
        /// Gives the position of a type label in the loaded attachment types, which is the index
        /// the type dropdown and the filter take; a label not in the list gives -1.
        /// </summary>
        static int TypeIndex(string label) => SysalinAttachmentAPI.AttachmentTypesData.Types.FindIndex(t => t.Label == label);

        [Fact]
        public void UploadingAFileFromTheFileBrowserAddsItToTheRecordsList()
        {
            using var app = new App();
            OpenAttachments("c-1");
            // The seed holds one attachment on c-1 and one on another record, so the store starts
            // at two items.
            Assert.Equal(new[] { "Roof front" }, Ui.Lines("AttachmentListRecord/_fileNameText"));
            Assert.Equal(new[] { "12kb" }, Ui.Lines("AttachmentListRecord/fileSizeField"));

            var file = Path.Combine(app.Data, "quote.pdf");
            // 3000 zero bytes must show as 2kb: 3000 / 1024 is 2.93, and the shown size is rounded
            // down.
            File.WriteAllBytes(file, new byte[3000]);
            App.Get<AttachmentSection>().UploadNewFile();
            // Set after the popup exists and before OpenFileManager, which reads it when it opens
            // the browser.
            Crosstales.FB.FileBrowser.NextPaths = new[] { file };
            App.Get<AttachmentPopup>().OpenFileManager();
            // The label field is filled from the file name without its extension before the type
            // is chosen.
            App.Run(() => Ui.Lines("AttachmentPopup/_uiModalTweenerController/lableInputField").FirstOrDefault() == "[input] quote", 5);
            Player.Commands.Set("AttachmentPopup.tagsDropdown " + TypeIndex("Contract"));
            App.Get<AttachmentPopup>().UploadButtonClicked();

            Assert.True(App.Run(() => Ui.Lines("AttachmentListRecord/_fileNameText").Length == 2, 15));
            Assert.Contains("quote", Ui.Lines("AttachmentListRecord/_fileNameText"));
            Assert.Contains("2kb", Ui.Lines("AttachmentListRecord/fileSizeField"));
            var stored = app.Backend.Store.Items("attachments").Single(a => a["label"]?.ToString() == "quote");
            // The filecode is the lower-case code of the Contract type, and the creator is the
            // signed-in user.
            Assert.Equal(("c-1", "contract", ".pdf", "Dana Reyes"), (stored["parentUuid"]?.ToString(), stored["filecode"]?.ToString(), stored["extension"]?.ToString(), stored["creator"]?.ToString()));
            // The stored item points through fileUuid to the uploaded bytes, which must be the
            // full 3000.
            Assert.Equal(3000, app.Backend.Store.Files[stored["fileUuid"]!.ToString()].Bytes.Length);
        }

        [Fact]
        public void ACancelledPickLeavesNothingToUpload()
        {
            using var app = new App();
            OpenAttachments("c-1");
            App.Get<AttachmentSection>().UploadNewFile();
            Crosstales.FB.FileBrowser.NextPaths = null;               // the dialog was closed without a file
            App.Get<AttachmentPopup>().OpenFileManager();
            // Nothing signals a cancel, so the test waits a fixed time before checking that
            // nothing happened.
            App.Run(() => false, 1);

            Assert.Empty(Ui.Lines("AttachmentPopup/_uiModalTweenerController/uploadButton"));   // the upload button stays hidden
            // Still only the two seeded items.
            Assert.Equal(2, app.Backend.Store.Items("attachments").Count());
        }

        [Fact]
        public void APhotoFromTheCameraIsUploadedAndNoCameraPictureCancels()
        {
            using var app = new App();
            OpenAttachments("c-1");
            App.Get<AttachmentSection>().UploadNewFile();
            Player.Commands.Call("AttachmentPopup.OpenCamera");              // the camera sees nothing: a cancel
            App.Run(() => false, 0.5f);
            Assert.Empty(Ui.Lines("AttachmentPopup/_uiModalTweenerController/uploadButton"));
            var photo = Path.Combine(app.Data, "porch.png");
            // A real 40 by 30 PNG is handed to the camera through the player's photo command;
            // TextWriter.Null discards the command's output.
            File.WriteAllBytes(photo, new UnityEngine.Texture2D(40, 30).EncodeToPNG());
            new Player.Commands(TextWriter.Null).Run("photo " + photo);
            Player.Commands.Call("AttachmentPopup.OpenCamera");
            // A camera picture gets a label starting with Photo-, while the gallery pictures below
            // get Img-.
            Assert.True(App.Run(() => Ui.Lines("AttachmentPopup/_uiModalTweenerController/lableInputField").FirstOrDefault()?.StartsWith("[input] Photo-") == true, 5));
            Player.Commands.Set("AttachmentPopup.tagsDropdown " + TypeIndex("Photos"));
            Player.Commands.Call("AttachmentPopup.UploadButtonClicked");
            Assert.True(App.Run(() => Ui.Lines("AttachmentListRecord/_fileNameText").Length == 2, 15));
            // The last item is the new one, and the Photos type stores the code photo.
            Assert.Equal("photo", app.Backend.Store.Items("attachments").Last()["filecode"]?.ToString());

            App.Get<AttachmentSection>().GetComponentInChildren<AttachmentListRecord>().OnEditAttachmentClicked();
            Crosstales.FB.FileBrowser.NextPaths = new[] { photo };          // an edit picks one picture, then is dropped
            Player.Commands.Call("AttachmentPopup.OpenGallery");
            App.Run(() => false, 1);
            App.Get<AttachmentPopup>().Close();
            App.Get<AttachmentSection>().UploadNewFile();                   // then two pictures from the gallery, each sent once
            Crosstales.FB.FileBrowser.NextPaths = new[] { photo, photo };
            Player.Commands.Call("AttachmentPopup.OpenGallery");
            Assert.True(App.Run(() => Ui.Lines("AttachmentPopup/_uiModalTweenerController/lableInputField").FirstOrDefault()?.StartsWith("[input] Img-") == true, 5));
            App.Run(() => false, 1);
            Player.Commands.Call("AttachmentPopup.UploadButtonClicked");
            Assert.True(App.Run(() => Ui.Lines("AttachmentListRecord/_fileNameText").Length >= 4, 15));
            // Waiting for every request to finish lets any extra upload reach the store before the
            // count.
            App.Run(() => UnityEngine.Networking.UnityWebRequest.InFlight == 0, 5);
            // Two seeded items, one camera photo and two gallery pictures make five. The dropped
            // edit pick adds none, and neither gallery picture is sent twice.
            Assert.Equal(5, app.Backend.Store.Items("attachments").Count());
        }

        /// <summary>
        /// Row counts follow the single attachment on c-1, a png in the Photos type labelled Roof
        /// front. The lower-case search roof must still find it, and the other type and extension
        /// find nothing.
        /// </summary>
        [Theory]
        [InlineData("Utility bill", "", 0)]
        [InlineData("Photos", "", 1)]
        [InlineData("All", ".png", 1)]
        [InlineData("All", ".pdf", 0)]
        [InlineData("All", "roof", 1)]
        public void TheTypeFilterAndTheSearchNarrowTheList(string type, string search, int rows)
        {
            using var app = new App();
            OpenAttachments("c-1");
            // The fixed waits let the filter and then the search settle before the rows are
            // counted.
            App.Get<AttachmentSection>().OnFilterApply(TypeIndex(type));
            App.Run(() => false, 1);
            if (search != "") App.Get<AttachmentSection>().OnSearchTermUpdated(search);
            App.Run(() => false, 1);

            Assert.Equal(rows, Ui.Lines("AttachmentListRecord/_fileNameText").Length);
        }

        [Fact]
        public void DeletingAnAttachmentAfterConfirmingRemovesItEverywhere()
        {
            using var app = new App();
            OpenAttachments("c-1");
            var row = App.Get<AttachmentSection>().GetComponentInChildren<AttachmentListRecord>();
            // Unity objects test as false when missing, so this waits until an image holds a
            // sprite with a loaded texture.
            Assert.True(App.Run(() => row.GetComponentsInChildren<UnityEngine.UI.Image>(true).Any(i => i.sprite && i.sprite.texture), 10), "the thumbnail did not load");
            row.OnEditAttachmentClicked();                              // a first look, then the one to delete
            App.Get<AttachmentPopup>().Close();
            App.Run(() => false, 0.5f);
            row.OnEditAttachmentClicked();
            Assert.Equal("Edit Attachment", Ui.Lines("AttachmentPopup/_uiModalTweenerController/title")[0]);
            App.Get<AttachmentPopup>().DeleteFile();
            Confirmation.Instance.Confirm();

            Assert.True(App.Run(() => Ui.Lines("AttachmentListRecord/_fileNameText").Length == 0, 10));
            // at-1 is the seeded attachment of c-1.
            Assert.Null(app.Backend.Store.Find("attachments", "at-1"));
        }

        [Fact]
        public void TheDocumentsListOpensADocumentInTheBrowser()
        {
            using var app = new App();
            App.SignInToMap();
            App.Get<DocumentsListView>().Open("c-3");
            Assert.True(App.Run(() => Ui.Lines("DocumentListRecord/_label").Length == 1, 10));
            Assert.Equal("Installation agreement", Ui.Lines("DocumentListRecord/_label")[0]);
            Assert.Equal("Signed", Ui.Lines("DocumentListRecord/_statusText")[0]);

            App.Get<DocumentsListView>().GetComponentInChildren<DocumentListRecord>().OnClick();
            // The page to open is passed inside the page parameter, so its question mark is
            // escaped as %3F, and the document key d-1 ends the URL.
            Assert.EndsWith("/index.jsp?page=modules/plugins/document/document_view.jsp%3Fkey=d-1", UnityEngine.Application.LastOpenedURL);
        }
    }
}
