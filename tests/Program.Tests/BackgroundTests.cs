/*
 * Drives the signed-in app through work that has no screen of its own, and checks the results on
 * the backend's store, the queues, PlayerPrefs and the player's screen text. With the network off,
 * pins, notes and files are queued in ApiBuffer and APIFileUploader, then sent once it is back.
 * Notes saved to the buffer file are read back after they are removed from memory. The version
 * popup and badge are checked against the LaterUpdate preference, and the day's statistics against
 * a pause. Each test makes its own App and steps engine time with App.Run instead of waiting on
 * the clock.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using API;
using Sysalin.Attachments;
using Sysalin.VersionControl;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests
{
    /// <summary>Job Y: work with no UI entry (the offline buffers and their sync, the version check).</summary>
    public class BackgroundTests
    {
        /// <summary>
        /// The player's text dump of the current screen; the offline tests look in it for the
        /// upload badge's loadNumber line.
        /// </summary>
        static string Screen => Player.Commands.Show();

        /// <summary>The player's airplane mode: network off or on.</summary>
        static void Online(App app, bool on) => new Player.Commands(TextWriter.Null).Run(on ? "network on" : "network off");

        /// <summary>
        /// A fresh uuid lets the backend store be searched for this pin afterwards; the first
        /// loaded pin type fills both pinType and code, so SysalinAPI.pinTypes must already be
        /// filled, which SignInToMap gives.
        /// </summary>
        static SysalinMarker NewPin(string name) => new SysalinMarker
        {
            uuid = Guid.NewGuid().ToString(), firstname = name, address1 = "1 Main St", latitude = 30.27, longitude = -97.74,
            pinType = SysalinAPI.pinTypes.First(), code = SysalinAPI.pinTypes.First().code, createUserUuid = "u-demo",
        };

        [Fact]
        public void PinsAndFilesMadeOfflineAreSentOnceTheServerAnswers()
        {
            using var app = new App();
            App.SignInToMap();
            // From here requests fail, so everything made below stays in the local queues.
            Online(app, false);

            // Made while offline: two pins, and a photo of the first one.
            var first = NewPin("Offline One");
            var second = NewPin("Offline Two");
            ApiBuffer.AddMarkerToCreate(first);
            ApiBuffer.AddMarkerToCreate(second);
            var photo = new AttachmentData { uuid = Guid.NewGuid().ToString(), parentUuid = first.uuid, name = "porch", extension = ".png", label = "Porch", filecode = "photo" };
            // Queuing is a task, and the file is only in the queue once it has completed, hence
            // the wait on IsCompleted.
            var queued = APIFileUploader.AddFileToQueue(photo, new Texture2D(8, 8).EncodeToPNG());
            App.Run(() => queued.IsCompleted, 5);
            // An upload round while offline must leave both queues as they are; the three seconds
            // let any failed request come back first.
            Player.Commands.Call("BufferUploader.Upload");
            App.Run(() => false, 3);

            Assert.Equal(2, ApiBuffer.MarkersToCreate.Count);
            Assert.True(APIFileUploader.HasElement(photo.uuid));
            // Two pins plus one file give the badge's count of three.
            Assert.Contains("loadNumber: 3", Screen);

            Online(app, true);
            Player.Commands.Call("BufferUploader.Upload");

            // Both queues must be empty within 30 s of engine time; the photo goes out too,
            // although its parent pin existed only in the local buffer until now.
            Assert.True(App.Run(() => !APIFileUploader.HasElements() && ApiBuffer.MarkersToCreate.Count == 0, 30));
            Assert.NotNull(app.Backend.Store.Find("pins", first.uuid));
            Assert.Equal("Offline Two", (string)app.Backend.Store.Find("pins", second.uuid)["firstname"]);
            var stored = app.Backend.Store.Find("attachments", photo.uuid);
            Assert.Equal((first.uuid, "Porch"), ((string)stored["parentUuid"], (string)stored["label"]));
            // The badge is counted again on the uploader's next round (every 30 s).
            Assert.True(App.Run(() => !Screen.Contains("loadNumber:"), 35));
        }

        [Fact]
        public void EveryNoteQueuedOfflineComesBackFromTheBufferFileWithItsDateAndUsers()
        {
            using var app = new App();
            App.SignInToMap();
            Online(app, false);
            // A fixed moment, so the round trip through the file can be checked by exact equality.
            var when = new DateTime(2031, 3, 7, 9, 30, 0);
            var notes = new[] { "First", "Second" }.Select(t => new NoteData { uuid = Guid.NewGuid().ToString(), parentUuid = "c-1", title = t, date = when, users = new System.Collections.Generic.List<string> { "u-sam" } }).ToList();
            foreach (var note in notes) ApiBuffer.AddNote(note);
            // Save writes the buffer to the file asynchronously, and it has to finish before the
            // notes are removed from memory below.
            var saved = ApiBuffer.Save();
            App.Run(() => saved.IsCompleted, 5);

            // As after a restart: only the buffer file holds them.
            foreach (var note in notes) ApiBuffer.RemoveNote(note.uuid);
            // LoadData rebuilds NotesToCreate from the file and sets IsInitialized when it is
            // done, which the next line waits for.
            ApiBuffer.LoadData();
            Assert.True(App.Run(() => ApiBuffer.IsInitialized, 5));
            foreach (var note in notes)
            {
                // SingleOrDefault also fails the test if a note came back twice.
                var loaded = ApiBuffer.NotesToCreate.SingleOrDefault(n => n.uuid == note.uuid);
                Assert.NotNull(loaded);
                Assert.Equal(when, loaded.date);
                Assert.Equal(new[] { "u-sam" }, loaded.users);
            }
        }

        [Fact]
        public void AFileWhosePinIsStillQueuedWaitsForThePin()
        {
            using var app = new App();
            App.SignInToMap();
            Online(app, false);
            var pin = NewPin("Later");
            ApiBuffer.AddMarkerToCreate(pin);
            // The network is back but no upload round has run yet, so the pin is still only in the
            // buffer when the photo is queued.
            Online(app, true);

            var photo = new AttachmentData { uuid = Guid.NewGuid().ToString(), parentUuid = pin.uuid, name = "roof", extension = ".png", label = "Roof", filecode = "photo" };
            var queued = APIFileUploader.AddFileToQueue(photo, new Texture2D(8, 8).EncodeToPNG());
            App.Run(() => queued.IsCompleted, 5);
            App.Run(() => false, 3);
            // Even online, the photo stays queued and nothing reaches the backend while its parent
            // pin is not stored there.
            Assert.True(APIFileUploader.HasElement(photo.uuid));
            Assert.Null(app.Backend.Store.Find("attachments", photo.uuid));

            // This round sends the pin, and the photo follows; the pin is checked after the photo,
            // so both have arrived.
            Player.Commands.Call("BufferUploader.Upload");
            Assert.True(App.Run(() => app.Backend.Store.Find("attachments", photo.uuid) != null, 30));
            Assert.NotNull(app.Backend.Store.Find("pins", pin.uuid));
        }

        [Fact]
        public void ANewerBuildIsOfferedUntilTheUserSaysLater()
        {
            using var app = new App();
            // The backend's offered version is changed in place; the test changes it again before
            // the last reload.
            var offered = app.Backend.Store.Doc("versions")[0];
            offered["value"] = "1.2.0";
            App.SignInToMap();
            // Effects are looked up on each call because a reloaded scene holds new objects; a
            // panel counts as shown only when it is both active and IsShowed.
            UiShowUpEffectBase Effect(string name) => App.Get<VersionUpdateController>().GetComponentsInChildren<UiShowUpEffectBase>(true).First(e => e.name == name);
            bool Shown(string name) => Effect(name).gameObject.activeSelf && Effect(name).IsShowed;
            void ReloadMap()
            {
                var before = App.Get<VersionUpdateController>();
                SceneManager.LoadScene("MapScene");
                // Waits for a VersionUpdateController other than the one before, so no check after
                // this can pass on the old scene's objects.
                Assert.True(App.Run(() => SysalinAPI.IsReady && App.Get<VersionUpdateController>() is var now && now != null && now != before, 30));
            }

            Assert.True(App.Run(() => Shown("updatePopup"), 30));
            Assert.False(Shown("updateAvailable"));
            Player.Commands.Call("VersionUpdateController.UpdateApp");
            // Application.LastOpenedURL holds the last link the app opened, here the download page
            // that UpdateApp opens.
            Assert.Equal("https://server2.appserver.example/sysalin/portal/downloads/program-setup.exe", Application.LastOpenedURL);
            Player.Commands.Call("VersionUpdateController.ShowUpdateDialog");
            Player.Commands.Call("VersionUpdateController.Later");
            App.Run(() => false, 1);
            // Later stores 1 under LaterUpdate, hides the popup and leaves only the badge.
            Assert.Equal((1, false, true), (PlayerPrefs.GetInt("LaterUpdate"), Shown("updatePopup"), Shown("updateAvailable")));

            // The next time the map opens only the badge tells of the update.
            ReloadMap();
            Assert.True(App.Run(() => Shown("updateAvailable"), 30));
            Assert.False(Shown("updatePopup"));

            // Once the build is current, nothing shows and the Later choice is forgotten.
            offered["value"] = Application.version;
            // With the offered value equal to the running build, the reload has to clear
            // LaterUpdate back to 0 and show neither panel.
            ReloadMap();
            Assert.True(App.Run(() => PlayerPrefs.GetInt("LaterUpdate") == 0, 30));
            Assert.Equal((false, false), (Shown("updatePopup"), Shown("updateAvailable")));
        }

        [Fact]
        public void PausingTheAppSavesTheDaysStatistics()
        {
            using var app = new App();
            App.SignInToMap();
            Assert.True(App.Run(() => Core.StatManager.IsInitialized, 30));
            // The key is deleted first, so the check below can only pass on what the pause writes.
            PlayerPrefs.DeleteKey("statsData");

            // No frame is stepped between the pause and the check, so the save has to happen
            // within this call.
            Engine.SendApplicationPause(true);

            Assert.Contains("\"stats\"", PlayerPrefs.GetString("statsData"));
        }
    }
}
