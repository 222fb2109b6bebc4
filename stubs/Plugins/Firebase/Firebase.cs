// Stand-in of the Firebase Unity SDK (Firebase, Firebase.Extensions, Firebase.Messaging, Firebase.Crashlytics).
// It answers as a desktop without Google Play services: dependencies are unavailable and messaging calls fail.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available, UnavailableDisabled, UnavailableInvalid, UnavailableMissing,
        UnavailablePermission, UnavailableUpdating, UnavailableUpdaterequired, UnavailableOther
    }

    public enum LogLevel { Verbose, Debug, Info, Warning, Error, Assert }

    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }

    public static class FirebaseApp
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// Always completes with UnavailableOther and checks nothing. The SDK checks Google Play
        /// services, tries to fix them on Android, and completes with Available where they can be
        /// used.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() =>
            Task.Run(() => DependencyStatus.UnavailableOther);
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the frame loop once the task is done.</summary>
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation) =>
            OnMainThread(task, () => continuation(task));

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation) =>
            OnMainThread(task, () => continuation(task));

        private static Task OnMainThread(Task task, Action run)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            task.ContinueWith(_ => UnityEngine.Engine.Post(() =>
            {
                try { run(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }), TaskScheduler.Default);
            return done.Task;
        }
    }
}

namespace Firebase.Messaging
{
    public enum Error { None = 0, Unknown = 1, Unavailable = 2 }

    public class AndroidNotificationParams
    {
        public string ChannelId { get; set; }
    }

    public class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public AndroidNotificationParams Android { get; set; }
    }

    public class FirebaseMessage
    {
        public string From { get; set; } = "";
        public Uri Link { get; set; }
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public FirebaseNotification Notification { get; set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; }
    }

    /// <summary>No device service: nothing is ever received and every call fails.</summary>
    public static class FirebaseMessaging
    {
        /// <summary>
        /// Nothing raises these events in this stub. The SDK raises them when a registration token
        /// arrives or a message is received.
        /// </summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public static Task SubscribeAsync(string topic) => Unavailable<bool>();
        public static Task<string> GetTokenAsync() => Unavailable<string>();
        public static Task RequestPermissionAsync() => Unavailable<bool>();

        private static Task<T> Unavailable<T>() =>
            Task.FromException<T>(new FirebaseException((int)Error.Unavailable, "Firebase Messaging is not available on this platform."));
    }
}

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static bool ReportUncaughtExceptionsAsFatal { get; set; }

        /// <summary>
        /// Only writes to the Unity console. The SDK adds the message to the log sent with crash
        /// reports.
        /// </summary>
        public static void Log(string message) => UnityEngine.Debug.Log("[Crashlytics] " + message);
    }
}
