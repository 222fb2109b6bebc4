/*
 * These tests cover the solar design-request list and its editing, proposals on a pin, the
 * estimator's fallback and receipt capture. They act through Player.Commands: Call runs a method,
 * Set fills a control, and Show returns the screen as lines of the form "path: value". The tests
 * then check the app's backend store, which is also seeded and edited directly. Most waits poll
 * with App.Run under a timeout, and the notification lines are passed as the failure message so
 * that an unexpected toast can be seen.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using API;
using Sysalin.Common.Solar;
using Sysalin.ReceiptCapture;
using Sysalin.SolarDesignRequest;
using UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    /// <summary>Jobs U (solar design requests, proposals, estimate) and V (receipt capture).</summary>
    public class SolarTests
    {
        /// <summary>
        /// The screen is read again on every access, so polled checks see new text.
        /// </summary>
        static string Screen => Player.Commands.Show();
        /// <summary>Waits until the toast shows this message (its text appears once the toast has faded in).</summary>
        static bool Toast(string message) => App.Run(() => Screen.Contains("Notification/messageTxt: " + message), 30);
        /// <summary>
        /// Used only as an assertion message: when a Toast check fails, it lists the notification
        /// lines that were on screen.
        /// </summary>
        static string Toasts => string.Join("\n", Screen.Split('\n').Where(l => l.StartsWith("Notification")));

        /// <summary>A picture on disk, as the file browser would hand it over.</summary>
        static string Picture(App app, string name)
        {
            // A blank 16×16 PNG in the app's data folder is enough because only the file path
            // reaches the app, through FileBrowser.NextPaths.
            var path = Path.Combine(app.Data, name);
            File.WriteAllBytes(path, new Texture2D(16, 16).EncodeToPNG());
            return path;
        }

        /// <summary>Opens the card of a customer and presses its Design Request button.</summary>
        static void OpenDesignRequests(string customer)
        {
            Player.Commands.Call("ActionScreenLoader.LoadCustomer " + customer);
            // Waits until the action screen holds this customer before opening its requests, then
            // waits for the loading layer to hide so that the list is filled.
            Assert.True(App.Run(() => App.Get<UI.ActionsScreen.ActionScreen>().LastId == customer, 30));
            Player.Commands.Call("ActionFeatureButtons.OpenSolarDesignRequest");
            Assert.True(App.Run(() => !SolarDesignRequestManager.Instance.LoadingLayer.activeSelf, 30));
        }

        [Fact]
        public void TheCustomersDesignRequestsAreListed()
        {
            using var app = new App();
            App.SignInToMap();
            OpenDesignRequests("c-2");

            var screen = Screen;
            // The seeded customer c-2 has one request, named Chen residence with status New, and
            // exactly one record object is built for it.
            Assert.Contains("_requestPrefab(Clone)/_recordNameText: Chen residence", screen);
            Assert.Contains("_requestPrefab(Clone)/_requestStatusText: New", screen);
            Assert.Single(Object.FindObjectsOfType<SolarRequestRecord>());
        }

        [Fact]
        public void ANewDesignRequestIsStoredWithItsBillPhoto()
        {
            using var app = new App();
            App.SignInToMap();
            OpenDesignRequests("c-1");
            Player.Commands.Call("SolarDesignRequestManager.CreateNewRequest");
            // Dropdown and field values map onto the stored record checked below: panel index 1
            // becomes p430, January usage 840 becomes bulk_u1, and deal index 2 becomes lease.
            Player.Commands.Set("DesignRequestDetailsSection._panelDropdown 1");
            Player.Commands.Set("DesignRequestDetailsSection._additionalNotesForDesignRequestField South roof, 20% shade");
            Player.Commands.Set("DesignRequestUsageSection._januUsageInfo 840");
            Player.Commands.Set("DesignRequestUsageSection._dealDropdown 2");
            Crosstales.FB.FileBrowser.NextPaths = new[] { Picture(app, "bill.png") };
            Player.Commands.Call("DesignRequestUsageSection.PickBillImagesFromDevice");
            // Gives the picked bill time to be taken in before submitting.
            App.Run(() => false, 0.5f);
            Player.Commands.Call("CreateDesignRequestPopup.Submit");

            // The store already holds the seeded request, so a count of 2 means the new one has
            // been written, and Last takes it.
            Assert.True(App.Run(() => app.Backend.Store.Items("designRequests").Count() == 2, 30));
            var stored = app.Backend.Store.Items("designRequests").Last();
            Assert.Equal(("c-1", "Design Request #1", "South roof, 20% shade", "p430", "840", "lease", "Requested"),
                ((string)stored["parentUuid"], (string)stored["projectName"], (string)stored["notes"], (string)stored["panel"],
                 (string)stored["bulk_u1"], (string)stored["#deal"], (string)stored["status"]));
            // The bill is stored as a separate attachment that is linked by parentUuid to the new
            // request's uuid, with filecode util_bill.
            Assert.True(App.Run(() => app.Backend.Store.Items("attachments").Any(a => (string)a["parentUuid"] == (string)stored["uuid"] && (string)a["filecode"] == "util_bill"), 30));
            Assert.True(App.Run(() => Screen.Contains("_requestPrefab(Clone)/_recordNameText: Design Request #1"), 30));
            Assert.True(Toast("Design Request is submitted. We will notify you on progress."), Toasts);
        }

        [Theory]
        [InlineData("Missing Info", "UpdateRecord", "In Design")]
        [InlineData("Ready for Review", "RequestRedesign", "Redesign")]
        [InlineData("Ready for Review", "MarkAsComplete", "Completed")]
        public void AnOpenedRequestMovesOnByItsStatus(string status, string action, string next)
        {
            using var app = new App();
            // The seeded item is changed before sign-in so that the app loads it with the test's
            // status. The same item is read again after the action, so it shows the status that
            // the app writes back.
            var request = app.Backend.Store.Find("designRequests", "dr-1");
            request["status"] = status;
            App.SignInToMap();
            OpenDesignRequests("c-2");

            Object.FindObjectsOfType<SolarRequestRecord>().FirstOrDefault().Edit();
            Assert.True(App.Run(() => Screen.Contains("CreateDesignRequestPopup/_uiModalTweenerController/_popupHeading: Edit Design Request"), 30));
            // Up to five seconds, because the panel text appears only after the popup page fades
            // in.
            Assert.True(App.Run(() => Screen.Contains("_detailsSection/_panelDropdown: [dropdown] *Helios 400 W"), 5)); // once its page fades in
            Assert.Contains("_usageSection/_januUsageInfo: [input] 840", Screen);
            Player.Commands.Call("CreateDesignRequestPopup." + action);

            Assert.True(App.Run(() => (string)request["status"] == next, 30));
            // Only the status moves; the name, the notes and the owning customer stay as seeded.
            Assert.Equal(("Chen residence", "South-facing roof", "c-2"), ((string)request["projectName"], (string)request["notes"], (string)request["parentUuid"]));
            Assert.True(Toast("Design Request data is updated."), Toasts);
        }

        [Fact]
        public void DeletingARequestAsksFirstAndEmptiesTheList()
        {
            using var app = new App();
            App.SignInToMap();
            OpenDesignRequests("c-2");

            Object.FindObjectsOfType<SolarRequestRecord>().FirstOrDefault().Delete();
            // Deleting only asks for confirmation, so the request is still stored until Confirm.
            Assert.NotNull(app.Backend.Store.Find("designRequests", "dr-1"));
            Player.Commands.Call("Confirmation.Confirm");

            Assert.True(App.Run(() => Screen.Contains("SolarDesignRequestManager/_emptyViewText: No Record Found."), 30));
            Assert.Null(app.Backend.Store.Find("designRequests", "dr-1"));
            Assert.Empty(Object.FindObjectsOfType<SolarRequestRecord>());
        }

        [Fact]
        public void AProposalIsAddedToThePinAndDeleted()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("ActionScreenLoader.LoadCardPin p-1");
            Assert.True(App.Run(() => App.Get<UI.ActionsScreen.ActionScreen>().LastId == "p-1", 30));
            Player.Commands.Call("ActionFeatureButtons.Proposal");
            Assert.True(App.Run(() => SysalinAPI.proposalType.Count == 2, 30)); // the list has loaded
            App.Run(() => false, 0.5f);
            Player.Commands.Call("AddProposalPopup.Open");
            App.Run(() => false, 0.5f);

            Player.Commands.Call("AddProposalPopup.Save");
            // Save checks the proposal type before the roof type, so each missing choice gives its
            // own toast in that order.
            Assert.True(Toast("Please select proposal type"), Toasts);
            Player.Commands.Set("AddProposalPopup.proposalTypeDropDown 1");
            Player.Commands.Call("AddProposalPopup.Save");
            Assert.True(Toast("Please select Roof type"), Toasts);
            Player.Commands.Set("AddProposalPopup.roofTypeDropDown 2");
            Player.Commands.Call("AddProposalPopup.Save");

            Assert.True(App.Run(() => Object.FindObjectsOfType<ProposalViewList>().FirstOrDefault() != null, 30));
            var stored = app.Backend.Store.Items("proposals").Single();
            // Roof dropdown index 2 is stored as roofType 1, and proposal type index 1 is stored
            // as solar.
            Assert.Equal(("p-1", "solar", 1), ((string)stored["parentUuid"], (string)stored["type"], (int)stored["roofType"]));
            Assert.Contains("proposalViewPrefab(Clone)/label: Solar proposal", Screen);

            Player.Commands.Press("ProposalViewList.delete");
            Player.Commands.Call("Confirmation.Confirm");
            Assert.True(App.Run(() => !app.Backend.Store.Items("proposals").Any(), 30));
            // A short run lets the view list close after the store has emptied.
            App.Run(() => false, 0.2f);
            Assert.Null(Object.FindObjectsOfType<ProposalViewList>().FirstOrDefault());
        }

        [Fact]
        public void TheEstimateFallsBackWhenTheSolarServiceIsUnreachable()
        {
            using var app = new App();
            App.SignInToMap();

            Player.Commands.Call("MarkerPlacer.RunEstimator");

            Assert.True(Toast("Sorry, This area is not analyzed yet"), Toasts);
            var estimator = App.Get<SunroofEstimator>();
            // Searches inactive children too, and asserts that neither a body nor a loading view
            // is left active after the fallback toast.
            Assert.DoesNotContain(estimator.GetComponentsInChildren<Transform>(true), t => (t.name == "body" || t.name == "loading") && t.gameObject.activeSelf);
        }

        [Theory]
        [InlineData("12.5", 2, true)]
        [InlineData("", 0, false)]
        public void AReceiptIsFiledWithItsPhoto(string debit, int category, bool photo)
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Call("CreateReceiptCapture.Open");
            // The book dropdown must show its first book selected before the form is used;
            // receipts are filed under rb-1.
            Assert.True(App.Run(() => Screen.Contains("CreateReceiptCapture/_uiAnimationPlayer/_bookDropdown: [dropdown] *Field expenses"), 30));

            // Saving the empty form first checks that a missing label is rejected with a toast.
            Player.Commands.Call("CreateReceiptCapture.Save");
            Assert.True(Toast("Label cannot be empty."), Toasts);
            if (photo)
            {
                Crosstales.FB.FileBrowser.NextPaths = new[] { Picture(app, "receipt.png") };
                Player.Commands.Call("CreateReceiptCapture.OpenGallery");
                Assert.True(App.Run(() => Screen.Contains("_selectedPictureViewPrefab(Clone)") || Object.FindObjectsOfType<SelectedPictureView>().FirstOrDefault() != null, 30));
            }
            Player.Commands.Set("CreateReceiptCapture._labelText Lunch with client");
            Player.Commands.Set("CreateReceiptCapture._debitAmountInput " + debit);
            Player.Commands.Set("CreateReceiptCapture._categoryDropdown " + category);
            Player.Commands.Call("CreateReceiptCapture.Save");

            Assert.True(App.Run(() => app.Backend.Store.Items("receipts").Any(), 30));
            var r = app.Backend.Store.Items("receipts").Single();
            // Category 2 is stored as meals and category 0 as an empty string; an empty debit
            // stays empty, and the date is today's in MM/dd/yyyy form.
            Assert.Equal(("rb-1", "Lunch with client", debit, category == 2 ? "meals" : "", System.DateTime.Now.ToString("MM/dd/yyyy")),
                ((string)r["parentUuid"], (string)r["name"], (string)r["debit"], (string)r["category"], (string)r["itemDate"]));
            // A file uuid is set only when a photo was picked.
            Assert.Equal(photo, (string)r["fileUuid"] != "");
            Assert.True(Toast("Receipt uploaded."), Toasts);
        }
    }
}
