using System;
using System.IO;
using System.Linq;
using API;
using Server;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>The app as the player starts it: the backend stand-in, the host map, the scenes, scene 0; time steps by hand.</summary>
    public sealed class App : IDisposable
    {
        public readonly Backend Backend;
        public readonly string Data;

        public App(string data = null)
        {
            Engine.Reset();
            Debug.WriteToConsole = false;
            Data = data ?? Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
            Backend = Backend.Start();
            Player.Program.Boot(Backend, Data);
            Engine.ManualTime = true;
            Engine.ManualStep = 0.05f;
            SysalinAPI.IsInitialized = SysalinAPI.IsLoggedIn = SysalinAPI.IsReady = SysalinAPI.IsManualLogin = SysalinAPI.IsExpired = SysalinAPI.AreaManager = false;
            // A new process starts with no handlers on the API's static events (the last test's objects are gone).
            foreach (var e in typeof(SysalinAPI).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                if (typeof(Delegate).IsAssignableFrom(e.FieldType)) e.SetValue(null, null);
            UnityWebRequest.ClearCookieCache();
            FreshStatics();
            SceneManager.LoadScene(0);
            Run(() => Get<LoginController>() != null, 5);
            System.Threading.SynchronizationContext.SetSynchronizationContext(new Frames());
        }

        /// <summary>As on Unity's main thread, an await in what the test calls goes on in the frames, not on another thread.</summary>
        sealed class Frames : System.Threading.SynchronizationContext
        {
            public override void Post(System.Threading.SendOrPostCallback d, object state) => Engine.Post(() => d(state));
            public override System.Threading.SynchronizationContext CreateCopy() => this;
        }

        /// <summary>A new process starts with the app's static map state empty (the last test's pins, queues and modes are gone).</summary>
        static void FreshStatics()
        {
            SysalinListAPI.totalRows = 0;
            foreach (var rows in SysalinListAPI.dataList?.Values ?? Enumerable.Empty<System.Collections.Generic.List<IScrollData>>()) rows.Clear();
            SysalinListAPI.appts?.Clear(); SysalinListAPI.apptsAll?.Clear(); SysalinListAPI.myDay?.Clear();
            SysalinAPI.currentPins.Clear(); SysalinAPI.currentAreas.Clear(); SysalinAPI.sysalinMapUsers.Clear(); SysalinAPI.clusters.Clear();
            foreach (var f in typeof(ApiBuffer).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
                if (f.GetValue(null) is { } v) v.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(v, null);
            Map.MapMover.IsZooming = Markers.AreaInteraction.IsAreaMode = Markers.AreaInteraction.IsEditMode = false;
            OwnerFilterController.SelectedOptions.Clear();
            foreach (var f in new[] { "_isInWeatherMode", "drawMode" })
                typeof(HailTrace.HailTraceController).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>Steps frames until the condition holds or the engine time runs out; engine time outruns the clock here, so a
        /// request still on its way holds the limit off (for up to a minute).</summary>
        public static bool Run(Func<bool> until, float seconds = 30)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!Engine.RunUntil(until, seconds))
                if (UnityWebRequest.InFlight == 0 || clock.Elapsed.TotalSeconds > 60) return false;
            return true;
        }
        public static T Get<T>() where T : Object => Engine.FindObjectsOfType<T>(true).FirstOrDefault();
        public static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>Types the login and password and presses the sign-in button.</summary>
        public static void SignIn(string email, string password)
        {
            Player.Commands.Set("LoginController.login " + email);
            Player.Commands.Set("LoginController.pass " + password);
            Player.Commands.Call("LoginController.SignIn");
        }

        /// <summary>Signs in as the seed's sales rep and waits until the map scene is ready.</summary>
        public static void SignInToMap()
        {
            SignIn("demo@example.com", "demo123");
            if (!Run(() => Scene == "MapScene" && SysalinAPI.IsReady, 60)) throw new Exception("the map scene did not get ready");
        }

        public void Dispose()
        {
            Run(() => UnityWebRequest.InFlight == 0, 10);   // no answer of this run comes in during the next
            Run(() => false, 0.1f);                          // and what the last answers posted has run
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Engine.Reset();
            Backend.Stop();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
