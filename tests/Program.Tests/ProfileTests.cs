/*
 * Drives the signed-in app's profile features: the profile page and its goals, the intro card with
 * its sections, picture upload and video, the public-page link, the business-card QR page and a
 * colleague's employee card. Each test makes its own App and acts through named commands, presses,
 * drags or direct component calls. It then waits with App.Run and checks the screen text, the
 * backend store's records or files written to disk. Screen renders the whole screen afresh on each
 * read, so Toast and the other helpers always poll a current view. OpenIntroCard must run before a
 * test reads or edits the card's fields.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using API;
using Sysalin;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    /// <summary>Job W: profile and goals, the intro card (public profile page), the business-card QR, the employee card.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// Each read renders the whole screen again, so a test that checks several lines at one
        /// moment keeps a copy in a local.
        /// </summary>
        static string Screen => Player.Commands.Show();
        /// <summary>Waits until the toast shows this message (its text appears once the toast has faded in).</summary>
        static bool Toast(string message) => App.Run(() => Screen.Contains("Notification/messageTxt: " + message), 30);
        /// <summary>
        /// All notification lines, used as the failure message when an expected toast does not
        /// appear.
        /// </summary>
        static string Toasts => string.Join("\n", Screen.Split('\n').Where(l => l.StartsWith("Notification")));
        /// <summary>
        /// Includes inactive objects; First throws if no component of that type has the name.
        /// </summary>
        static T Named<T>(string name) where T : Component => Engine.FindObjectsOfType<T>(true).First(c => c.name == name);

        static void OpenIntroCard()
        {
            Player.Commands.Call("IntroCardController.OpenIntroCard");
            // The card counts as open once its first-name field shows the stored user's name,
            // waited for up to 30 seconds.
            Assert.True(App.Run(() => Screen.Contains("IntroCardController/introCardUI/firstName: [input] Dana"), 30));
            // One more second lets the rest of the card fill in.
            App.Run(() => false, 1);
        }

        [Fact]
        public void TheProfileShowsTheStoredGoalsAndSavesTheEditedOnes()
        {
            using var app = new App();
            App.SignInToMap();
            Player.Commands.Find("KnockingSchedule").transform.parent.gameObject.SetActive(true); // the profile page's button opens it
            // The stored goal shows as "$ 60,000" once the profile has loaded.
            Assert.True(App.Run(() => Screen.Contains("ProfileManager/profilePage/financialGoals/currentSlider: $ 60,000"), 30));
            // The screen is captured once, so both toggle checks read the same state.
            var screen = Screen;
            Assert.Contains("ProfileManager/profilePage/expSelection1: [toggle] True", screen);
            Assert.Contains("ProfileManager/profilePage/speedSelection1: [toggle] True", screen);

            // The user picks the third experience level (the toggle group switches the second off) and moves the goal up two steps.
            Named<Toggle>("expSelection2").isOn = true;
            // The goal slider is the one whose parent is financialGoals, searched among inactive
            // children too.
            var slider = App.Get<UI.Profile.ProfileManager>().GetComponentsInChildren<Slider>(true).First(x => x.transform.parent.name == "financialGoals");
            // Two steps raise the goal from 60,000 to 70,000, so each step is 5,000.
            slider.value += 2;
            Player.Commands.Call("ProfileManager.SaveProfile");
            // Saving asks for confirmation before anything is sent.
            Player.Commands.Call("Confirmation.Confirm");

            var profile = app.Backend.Store.Find("profiles", "u-demo");
            // expSelection2 is the third toggle, counting from 0, and is stored as experience 3.
            Assert.True(App.Run(() => (int)profile["experience"] == 3, 30));
            // Speed stays 2, matching speedSelection1 being on.
            Assert.Equal((70000, 2), ((int)profile["financialGoals"], (int)profile["speed"]));
            // The knocking schedule is saved along with the goals: Monday's first slot starts at
            // 10:00 and Friday's ends at 18:00.
            Assert.Equal("10:00", (string)profile["knockingSchedule"]["mon"]["0"]["startTime"]);
            Assert.Equal("18:00", (string)profile["knockingSchedule"]["fri"]["0"]["endTime"]);
        }

        [Theory]
        [InlineData("", "", "")]
        [InlineData("2024-03-01", "03-01-2024", "2024-03-01")]
        public void TheIntroCardIsSavedAndShownAgain(string storedDate, string shownDate, string savedDate)
        {
            using var app = new App();
            App.SignInToMap();
            // An empty date leaves the backend's own intro card in place; otherwise a card with
            // the given license date and an empty section list replaces it.
            if (storedDate != "")
            {
                // Creates the introCards collection if the store has none.
                var cards = (JsonObject)(app.Backend.Store.Data["introCards"] ??= new JsonObject());
                cards["u-demo"] = new JsonObject { ["userUuid"] = "u-demo", ["firstName"] = "Dana", ["licenseDate"] = storedDate, ["dynamicSection"] = new JsonArray() };
            }
            OpenIntroCard();
            // A stored year-month-day date is shown month-day-year, and an empty one shows empty.
            Assert.Contains("IntroCardController/introCardUI/licenceDateInput/dateInput: [input] " + shownDate, Screen);

            Player.Commands.Set("IntroCardController.subtitle Solar pro since 2019");
            Player.Commands.Call("IntroCardController.SaveIntroCard");
            Assert.True(Toast("Profile saved"), Toasts);
            var saved = app.Backend.Store.Data["introCards"]["u-demo"];
            // The subtitle is saved, and the date goes back in its stored year-month-day form.
            Assert.Equal(("Solar pro since 2019", savedDate), ((string)saved["subtitle"], (string)saved["licenseDate"]));
            // One section for the backend's own card, none for the replacing card with its empty
            // list.
            Assert.Equal(storedDate == "" ? 1 : 0, saved["dynamicSection"].AsArray().Count);

            Player.Commands.Call("IntroCardController.CloseIntroCard");
            App.Run(() => false, 1);
            OpenIntroCard();
            Assert.Contains("IntroCardController/introCardUI/subtitle: [input] Solar pro since 2019", Screen);
            // The reopened card shows that same number of section items.
            Assert.Equal(storedDate == "" ? 1 : 0, Object.FindObjectsOfType<SectionItem>().Length);
        }

        [Fact]
        public void TheIntroCardsLoaderHidesOnceThePictureLoadsAndASlideIsAdded()
        {
            using var app = new App();
            App.SignInToMap();
            var card = App.Get<IntroCardController>();
            OpenIntroCard();
            // Loaded once the picture's sprite is no longer the one named blank and the loading
            // overlay is hidden.
            Assert.True(App.Run(() => card.profilePicture.GetComponent<Image>().sprite?.name != "blank" && !card.loadingUI.activeSelf, 30));

            Player.Commands.Press("IntroCardController.addSectionButton");
            Player.Commands.Set("IntroCardController.sectionDropdown 2"); // a slideshow
            // Setting a slide URL adds exactly one Slides item to the slideshow section.
            Player.Commands.Call("IntroCardController.SetSlideURL img/banner-u-demo.png");
            Assert.Single(DashboardTests.F<GameObject>(card, "slideshowSection").GetComponentsInChildren<Slides>(true));
        }

        /// <summary>A bio section added through the card's add and save buttons, then renamed through its edit button.</summary>
        [Fact]
        public void ASectionIsAddedAndEditedThroughTheCardsButtons()
        {
            using var app = new App();
            App.SignInToMap();
            OpenIntroCard();
            // Joins the values of the section lines with "|", so adding a section appends "|" and
            // its title.
            string Sections() => string.Join("|", Screen.Split('\n').Where(l => l.StartsWith("IntroCardController/introCardUI/sectionsContainer/")).Select(l => l.Split(": ")[1]));
            var before = Sections();
            Player.Commands.Press("IntroCardController.addSectionButton");
            Player.Commands.Set("IntroCardController.sectionDropdown 0"); // a bio
            Player.Commands.Set("SectionPopupController.bioTitleINPT My story");
            Player.Commands.Press("IntroCardController.saveSectionPopupButton");
            Assert.Equal(before + "|My story", Sections());
            // The index among active SectionItems, which is how "SectionItem#n" addresses one.
            var added = Engine.FindObjectsOfType<SectionItem>(false).ToList().FindIndex(i => CardTests.Field<TMPro.TMP_Text>(i, "title").text == "My story");
            // Edit reopens the popup with the section's title filled in.
            Player.Commands.Press("SectionItem#" + added + ".editButton");
            Assert.Contains("bioSection/bioTitleINPT: [input] My story", Screen);
            Player.Commands.Set("SectionPopupController.bioTitleINPT Our story");
            Player.Commands.Press("IntroCardController.saveSectionPopupButton");
            Assert.Equal(before + "|Our story", Sections());

            // dragged below the others (nothing lays them out here), a section goes last and takes the last order
            var items = Engine.FindObjectsOfType<SectionItem>(false);
            // The section earliest among its siblings.
            var first = items.OrderBy(i => i.transform.GetSiblingIndex()).First();
            Player.Commands.DragUi("SectionItem#" + System.Array.IndexOf(items, first) + " onto SectionItem#" + added);
            App.Run(() => false, 0.1f);   // the placeholder goes at the frame's end
            // It ends last among its parent's children, with Order equal to the count minus one;
            // three sections give 2.
            Assert.Equal(first.transform.parent.childCount - 1, first.transform.GetSiblingIndex());
            Assert.Equal(items.Length - 1, first.Order);

            // after a deletion, a new section takes an order of its own
            Player.Commands.Press("SectionItem#" + System.Array.FindIndex(items, i => i.Order == 0) + ".deleteButton");
            Player.Commands.Call("UI.Confirmation.Confirm");
            Player.Commands.Press("IntroCardController.addSectionButton");
            Player.Commands.Set("IntroCardController.sectionDropdown 0");
            Player.Commands.Set("SectionPopupController.bioTitleINPT Last story");
            Player.Commands.Press("IntroCardController.saveSectionPopupButton");
            var shown = Engine.FindObjectsOfType<SectionItem>(false);
            // After the addition, every shown section's Order differs from every other's.
            Assert.Equal(shown.Length, shown.Select(i => i.Order).Distinct().Count());
        }

        [Fact]
        public void ANewProfilePictureIsUploadedAndSavedWithTheCard()
        {
            using var app = new App();
            App.SignInToMap();
            OpenIntroCard();
            var picture = Path.Combine(app.Data, "me.png");
            // A blank 32 by 32 PNG serves as the picked file.
            File.WriteAllBytes(picture, new Texture2D(32, 32).EncodeToPNG());

            // The player's pick command supplies this file to the upload that follows.
            new Player.Commands(TextWriter.Null).Run("pick " + picture);
            Player.Commands.Press("IntroCardAttachment.profileUploadButton");
            Assert.True(Toast("Image Uploaded Successfully."), Toasts);
            Player.Commands.Call("IntroCardController.SaveIntroCard");

            // After the save, the user's profile URL points into the backend's files.
            Assert.True(App.Run(() => ((string)app.Backend.Store.Find("users", "u-demo")["profileUrl"])?.Contains("/files/") == true, 30));
        }

        [Fact]
        public void TheIntroCardsVideoPlaysWhenPlayIsPressed()
        {
            using var app = new App();
            App.SignInToMap();
            OpenIntroCard();
            var popup = DashboardTests.F<GameObject>(App.Get<IntroCardController>(), "videoSection").GetComponent<SectionPopupController>();
            App.Get<IntroCardController>().OpenEditSectionPopup(null, TypesOfSection.Video, "Meet Dana", "", "https://server2.appserver.example/sysalin/files/v-1/intro.mp4", "");   // a video section's edit button
            // Reads the popup's non-public videoPlayer field by reflection.
            var intro = (IntroVideoPlayerController)typeof(SectionPopupController).GetField("videoPlayer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(popup);
            intro.replyBtn.onClick.Invoke();   // Play
            var video = intro.VideoPlayer.GetComponentInChildren<UnityEngine.Video.VideoPlayer>(true);
            // Playback must start within 5 seconds, on the URL given to the section.
            Assert.True(App.Run(() => video.isPlaying, 5));
            Assert.Equal("https://server2.appserver.example/sysalin/files/v-1/intro.mp4", video.url);
        }

        [Fact]
        public void TheIntroCardLinkOpensThePublicPage()
        {
            using var app = new App();
            App.SignInToMap();

            // Before the card has been opened there is no link, only a toast.
            Player.Commands.Call("IntroCardController.OnRequestOpenLink");
            Assert.True(Toast("There is no link to open."), Toasts);

            OpenIntroCard();
            Player.Commands.Call("IntroCardController.OnRequestOpenLink");
            // Once the card is open, the link is this user's public page, recorded by the test
            // Application.
            Assert.Equal("https://server2.appserver.example/sysalin/portal/bizcard/index.jsp?schema=sysalin&uuid=u-demo", Application.LastOpenedURL);
        }

        [Fact]
        public void TheBusinessCardShowsAQrCodeOfTheChosenUsersPage()
        {
            using var app = new App();
            App.SignInToMap();
            var qr = App.Get<BizcardQRController>();
            qr.gameObject.SetActive(true); // its page opens
            // Ready once a link is set and the QR texture is wider than 100 pixels.
            Assert.True(App.Run(() => !string.IsNullOrEmpty(qr.Link) && qr.GetComponentInChildren<RawImage>(true).texture is Texture2D { width: > 100 }, 30));

            Assert.EndsWith("/portal/bizcard/index.jsp?schema=sysalin&uuid=u-demo", qr.Link);
            var choices = qr.GetComponentInChildren<CustomDropdown.TMP_Dropdown_Modified>(true).options.Select(o => o.text).ToList();
            // The dropdown lists exactly the known users, order aside.
            Assert.Equal(SysalinAPI.users.Keys.OrderBy(k => k), choices.OrderBy(k => k));
            Player.Commands.Call("BizcardQRController.OnRequestCopyLink");
            // Copying puts the link on the system clipboard.
            Assert.Equal(qr.Link, GUIUtility.systemCopyBuffer);
            Player.Commands.Call("BizcardQRController.OnRequestSaveQR");
            // Saving writes a single PNG into the Gallery folder under persistent data, which is
            // decoded to check it is an image over 100 pixels wide.
            var saved = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Gallery"), "*.png").Single();
            var png = new Texture2D(2, 2);
            Assert.True(png.LoadImage(File.ReadAllBytes(saved)));
            Assert.True(png.width > 100);
        }

        [Fact]
        public void TheEmployeeCardShowsTheColleague()
        {
            using var app = new App();
            App.SignInToMap();

            Player.Commands.Call("EmployeePreviewCardController.ShowEmployeeCard u-sam");

            // The card's name and email come from the colleague's record, waited for up to 30
            // seconds.
            Assert.True(App.Run(() => Screen.Contains("EmployeePreviewCardController/_uiModalTweenerController/nameText: Sam Ortiz"), 30));
            Assert.Contains("EmployeePreviewCardController/_uiModalTweenerController/emailInputField: [input] sam@example.com", Screen);
            // The card's QR image is drawn too.
            Assert.True(App.Run(() => App.Get<EmployeePreviewCardController>().GetComponentsInChildren<RawImage>(true).Any(i => i.name == "qrImage" && i.texture is Texture2D { width: > 100 }), 30));
        }
    }
}
