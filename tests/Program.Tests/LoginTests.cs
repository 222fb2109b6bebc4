/*
 * Tests of signing in, staying signed in and signing out. They drive the login form and menus
 * through player commands and run the app with App.Run until a condition holds. They check the
 * scene, SysalinAPI's flags, the loading screen and the backend's sessions and store. Restart
 * stops the backend, starts a new App on the same data folder and reopens the sessions that had
 * not ended, so a test can see what a fresh start does with stored details and tokens. Several
 * tests change the backend between runs, ending, expiring or dropping sessions or marking the user
 * expired, and check how the app recovers.
 */
using System.Linq;
using API;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests
{
    public class LoginTests
    {
        /// <summary>What the screen shows at a path ("Notification/messageTxt", "LoginController/login"), as the player's show prints it.</summary>
        internal static string Shown(string path) =>
            Player.Commands.Show().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(path + ": "))
                .Select(l => l.Substring(path.Length + 2)).FirstOrDefault();

        /// <summary>Closes the app and starts it again on the same data folder; the server keeps running and knows the sessions it opened.</summary>
        internal static App Restart(App app)
        {
            // Only sessions that had not ended are carried over, collected before the backend
            // stops.
            var sessions = app.Backend.Sessions.All.Where(s => !s.Ended).ToList();
            app.Backend.Stop();
            // The new App reuses the data folder, so the stored login details and tokens are still
            // there.
            var next = new App(app.Data);
            // Each kept session is reopened on the new backend with its user and token, so a
            // stored token is still accepted after the restart.
            foreach (var s in sessions) next.Backend.Sessions.Open(s.UserUuid, s.Token);
            // The caller disposes the returned App.
            return next;
        }

        [Fact]
        public void SigningInReachesTheMapAndHidesTheLoadingScreen()
        {
            using var app = new App();
            App.SignInToMap();
            Assert.Equal("u-demo", SysalinAPI.DefaultUser.uuid);
            // The loading screen must go off within sixty seconds.
            Assert.True(App.Run(() => !LoadingScreenManager.Instance.IsScreenEnabled, 60));
        }

        /// <summary>
        /// A wrong password and an unknown email share one message; an expired account has its own.
        /// </summary>
        [Theory]
        [InlineData("demo@example.com", "wrong-pass", "Invalid email or password")]
        [InlineData("nobody@example.com", "demo123", "Invalid email or password")]
        [InlineData("expired@example.com", "expired123", "Your account has expired")]
        public void ARefusedSignInStaysOnTheLoginScreenWithTheServersReason(string email, string pass, string shown)
        {
            using var app = new App();
            App.SignIn(email, pass);
            Assert.True(App.Run(() => Shown("Notification/messageTxt") == shown, 60));
            // One more second lets a late scene change or request show up before the negative
            // checks.
            App.Run(() => false, 1);
            Assert.False(SysalinAPI.IsLoggedIn);
            // IsExpired must follow the message, set only for the expired account.
            Assert.Equal(shown.Contains("expired"), SysalinAPI.IsExpired);
            Assert.NotEqual("MapScene", App.Scene);
            Assert.False(LoadingScreenManager.Instance.IsScreenEnabled);
            // No session was opened for any refused sign-in.
            Assert.Empty(app.Backend.Sessions.All);
        }

        /// <summary>
        /// Each case has one field of two characters, under the minimum of three.
        /// </summary>
        [Theory]
        [InlineData("ab", "demo123")]
        [InlineData("demo@example.com", "12")]
        public void AFieldShorterThanThreeCharactersIsRefusedBeforeAnyRequest(string email, string pass)
        {
            using var app = new App();
            App.SignIn(email, pass);
            // The message is the app's own WrongLogin text, and no session exists, so the check
            // happened before any request.
            Assert.True(App.Run(() => Shown("Notification/messageTxt") == Data.ErrorMessages.WrongLogin, 60));
            App.Run(() => false, 1);
            Assert.Empty(app.Backend.Sessions.All);
            Assert.False(LoadingScreenManager.Instance.IsScreenEnabled);
        }

        /// <summary>A QA login ("/qa" after the email) always stops at the login form; remember me decides whether it comes back filled in.</summary>
        [Theory]
        [InlineData(true, "demo@example.com/qa", "demo123")]
        [InlineData(false, "", "")]
        public void RememberMeBringsTheDetailsBackAfterARestart(bool remember, string login, string pass)
        {
            // The first App is not in a using; Restart stops its backend, and the App it returns
            // is disposed.
            var first = new App();
            Player.Commands.Set("LoginController.remember " + remember);
            // Both cases sign in with the QA suffix; the case data holds what the form should show
            // after the restart.
            App.SignIn("demo@example.com/qa", "demo123");
            Assert.True(App.Run(() => App.Scene == "MapScene" && SysalinAPI.IsReady, 60));
            // The QA flag must be recorded from the '/qa' suffix.
            Assert.True(SysalinAPI.LastLoginDetails.IsQALogin);
            using (Restart(first))
            {
                // Two seconds give the restarted app time to decide whether to resume.
                App.Run(() => false, 2);
                Assert.NotEqual("MapScene", App.Scene);
                // Shown prefixes each field by its kind, '[input] ' or '[toggle] '; with remember
                // off both text fields come back empty.
                Assert.Equal("[input] " + login, Shown("LoginController/login"));
                Assert.Equal("[input] " + pass, Shown("LoginController/pass"));
                Assert.Equal("[toggle] " + remember, Shown("LoginController/remember"));
            }
        }

        [Fact]
        public void ARestartResumesTheSessionWithItsTokenWithoutTheLoginForm()
        {
            var first = new App();
            App.SignInToMap();
            // The first session's token is kept to find the sessions opened with it after the
            // restart.
            var token = first.Backend.Sessions.All.First().Token;
            using (var app = Restart(first))
            {
                Assert.True(App.Run(() => App.Scene == "MapScene" && SysalinAPI.IsReady, 60));
                Assert.True(SysalinAPI.IsLoggedIn);
                // IsManualLogin false shows the resume used the token and not the form.
                Assert.False(SysalinAPI.IsManualLogin);
                Assert.Equal("u-demo", SysalinAPI.DefaultUser.uuid);
                Assert.True(app.Backend.Sessions.All.Count(s => s.Token == token) >= 2); // a token sign-in opened a new session
            }
        }

        [Theory]
        [InlineData("LogoutController")]
        [InlineData("UserInfoSection")]
        public void LoggingOutEndsTheSessionAndReturnsToTheLoginForm(string from)
        {
            using var app = new App();
            App.SignInToMap();
            var token = app.Backend.Sessions.All.First().Token;
            if (from == "UserInfoSection") Player.Commands.Call("NavigationMenu.Toggle"); // the user's card sits in the menu
            Player.Commands.Call(from + ".Logout");
            // Logout asks for a confirmation, which Confirm accepts.
            Player.Commands.Call("Confirmation.Confirm");
            Assert.True(App.Run(() => App.Scene != "MapScene" && App.Get<LoginController>() != null, 60));
            App.Run(() => false, 2);
            // The active scene must be the first one in the build.
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
            // Every session with the old token must be ended on the backend.
            Assert.All(app.Backend.Sessions.All.Where(s => s.Token == token), s => Assert.True(s.Ended));
            // Logging out must record an activity entry for the user with source 'app'.
            Assert.Contains(app.Backend.Store.Items("activity"), a => (string)a["userUuid"] == "u-demo" && (string)a["source"] == "app");
            // The email stays filled in on the form after logout.
            Assert.Equal("[input] demo@example.com", Shown("LoginController/login"));
            Assert.False(LoadingScreenManager.Instance.IsScreenEnabled);
            // Restart reopens only sessions that had not ended, so the app must stay on the form.
            using (Restart(app))
            {
                App.Run(() => false, 3);
                Assert.NotEqual("MapScene", App.Scene);
                Assert.NotNull(App.Get<LoginController>());
            }
        }

        [Theory]
        [InlineData("LoginController")]
        [InlineData("LogoutController")]
        [InlineData("UserInfoSection")]
        public void ExitQuitsAfterTheConfirmation(string from)
        {
            using var app = new App();
            // Exit is tried from the login form without signing in, and from the two map-side
            // controls after signing in.
            if (from != "LoginController") App.SignInToMap();
            if (from == "UserInfoSection") Player.Commands.Call("NavigationMenu.Toggle");
            Player.Commands.Call(from + ".Exit");
            App.Run(() => false, 1);
            // Exit alone must not quit; QuitRequested stays false until the confirmation.
            Assert.False(Engine.QuitRequested);
            Player.Commands.Call("Confirmation.Confirm");
            Assert.True(App.Run(() => Engine.QuitRequested, 60));
        }

        /// <summary>The server no longer knows the stored token: after three refusals the app starts offline from the stored data.</summary>
        [Fact]
        public void ARestartWhoseTokenIsRefusedStartsOfflineFromTheStoredData()
        {
            // The first backend is stopped without carrying its sessions over, so the new backend
            // does not know the stored token.
            var first = new App();
            App.SignInToMap();
            first.Backend.Stop();
            using var app = new App(first.Data);
            // The app still reaches the map, but not logged in, with the stored user and the
            // Offline notice.
            Assert.True(App.Run(() => App.Scene == "MapScene" && SysalinAPI.IsReady, 60));
            Assert.False(SysalinAPI.IsLoggedIn);
            Assert.Equal("u-demo", SysalinAPI.DefaultUser.uuid);
            Assert.Equal(Data.NotificationMessages.Offline, Shown("Notification/messageTxt"));
        }

        /// <summary>The account expires while a session is stored: the restart shows the server's text and goes back to the form, and signing in stays refused.</summary>
        [Fact]
        public void AnAccountThatExpiredIsNotResumedNorSignedInAgain()
        {
            var first = new App();
            App.SignInToMap();
            using (var app = Restart(first))
            {
                // Marking the user expired right after the restart makes the token resume fail
                // with the expired text on the loading screen.
                app.Backend.Store.Find("users", "u-demo")["expired"] = true;
                Assert.True(App.Run(() => LoadingScreenManager.Instance.IsScreenEnabled && Shown("LoadingScreenManager/loadingScreen/loadingText") == "Your account has expired", 60));
                Assert.True(App.Run(() => App.Scene != "MapScene" && App.Get<LoginController>() != null, 60));
                App.Run(() => false, 2);
                Assert.True(SysalinAPI.IsExpired);
                // A manual sign-in with the right password must then be refused too.
                App.SignIn("demo@example.com", "demo123");
                Assert.True(App.Run(() => Shown("Notification/messageTxt") == "Your account has expired", 60));
                App.Run(() => false, 2);
                Assert.NotEqual("MapScene", App.Scene);
            }
        }

        /// <summary>The session runs out while the map is open: the next pin load meets the login page, signs in again and loads the pins.</summary>
        [Fact]
        public void AnExpiredSessionIsRenewedByTheNextRequest()
        {
            using var app = new App();
            App.SignInToMap();
            // The map move is queued with Engine.Post, over the area of the seeded pins.
            Engine.Post(() => OnlineMaps.instance.SetPositionAndZoom(-97.7447, 30.2668, 16));
            Assert.True(App.Run(() => SysalinAPI.currentPins.Count > 0, 60));
            // Six seconds let the first load finish before the sessions expire.
            App.Run(() => false, 6);
            // The backend expires every session, and clearing currentPins lets the next check see
            // only newly loaded pins.
            app.Backend.Sessions.ExpireAll();
            SysalinAPI.currentPins.Clear();
            // A shift of 0.0001 degrees in longitude starts a new pin load.
            Engine.Post(() => OnlineMaps.instance.SetPositionAndZoom(-97.7448, 30.2668, 16));
            // A session created within the last five minutes shows the app signed in again.
            Assert.True(App.Run(() => app.Backend.Sessions.All.Count(s => s.Created > System.DateTime.UtcNow.AddMinutes(-5)) > 0, 60));
            // The answer that met the login page is dropped; the next load runs in the new session.
            App.Run(() => false, 6);
            // Moving back to the first position asks for pins once more, now in the new session.
            Engine.Post(() => OnlineMaps.instance.SetPositionAndZoom(-97.7447, 30.2668, 16));
            Assert.True(App.Run(() => SysalinAPI.currentPins.Count > 0, 60));
            Assert.Equal("MapScene", App.Scene);
            Assert.True(SysalinAPI.IsLoggedIn);
        }
    }
}
