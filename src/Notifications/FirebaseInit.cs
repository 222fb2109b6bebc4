/*
 * Sets up Firebase Cloud Messaging and sends push notifications to topics named after a user id.
 * Start runs the Firebase dependency check once per process and, when it succeeds, hooks the
 * message and token events and has Crashlytics report uncaught exceptions as fatal. SubscribeTo
 * chains the topic subscription, a token fetch and a permission request, logging each through
 * LogTaskCompletion. The static SendNotification builds a JSON payload and hands it to
 * PostJsonStringFirebase; it is a coroutine, so callers must yield it or start it. The two static
 * flags are shared by every instance, so SubscribeTo does nothing until initialisation has
 * finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Firebase.Messaging;
using Firebase;
using Firebase.Extensions;
using Firebase.Crashlytics;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace Notifications
{
    public class FirebaseInit : MonoBehaviour
    {
        private static readonly string FCM_URL = "https://fcm.googleapis.com/fcm/send";
        
        private static readonly string SERVER_KEY = "YOUR_FCM_SERVER_KEY";
        
        private static bool _isFirebaseInited = false;
        private static bool IsSubscribed = false;

        void Start()
        {
            // The flag is set only at the end of InitializeFirebase, so a Start that runs while an
            // earlier dependency check is still pending starts a second check rather than
            // returning here.
            if (_isFirebaseInited) { return; }        

            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                var dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    InitializeFirebase();                
                    Crashlytics.ReportUncaughtExceptionsAsFatal = true;
                }
                else 
                {
                    Debug.LogError(string.Format(
                        "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                }
            });

        }

        void InitializeFirebase() 
        {
            // Set a flag here to indicate whether Firebase is ready to use by your app.
            FirebaseMessaging.MessageReceived += OnMessageReceived;
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            Debug.Log($">> Firebase available ^_^");
            
            // Set after both handlers are attached; SubscribeTo refuses to run until this is true.
            _isFirebaseInited = true;
        }

        public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
        {
            Debug.Log($">> FirebaseInit | Received Registration Token: {token.Token}");
        }

        /// <summary>
        /// Virtual so a subclass can replace the handling. This version only logs: title, body and
        /// Android channel when a notification block is present, then sender, link and every data
        /// key/value pair.
        /// </summary>
        public virtual void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            Debug.Log("Received a new message");
            var notification = e.Message.Notification;
                
            if(notification != null)
            {
                Debug.Log("title: " + notification.Title);
                Debug.Log("body: " + notification.Body);
                var android = notification.Android;

                if(android != null)
                {
                    Debug.Log("android channel_id: " + android.ChannelId);
                }
            }
            
            if(e.Message.From.Length > 0)
                Debug.Log("from: " + e.Message.From);
            
            if(e.Message.Link != null)
            {
                Debug.Log("link: " + e.Message.Link);
            }
            
            if(e.Message.Data.Count > 0)
            {
                Debug.Log("data:");
                
                foreach(KeyValuePair<string, string> iter in e.Message.Data)
                {
                    Debug.Log("  " + iter.Key + ": " + iter.Value);
                }
            }
        }
        
        /// <summary>
        /// Returns silently when Firebase is not ready or a subscription has already succeeded;
        /// nothing queues or retries the call. IsSubscribed is set only in the success callback, so
        /// a failed subscription can be retried by calling again.
        /// </summary>
        public void SubscribeTo(string endpoint)
        {
            if (IsSubscribed || !_isFirebaseInited) 
            {
                return;
            }

            //FCM subscription
            FirebaseMessaging.SubscribeAsync(endpoint).ContinueWithOnMainThread(
            task =>
            {
                if (LogTaskCompletion(task, "SubscribeAsync"))
                {
                    IsSubscribed = true;
                    Debug.Log($">> FirebaseInit | Subscribed to: {endpoint}");
                }

                // Runs whether the subscription succeeded or not, so the token fetch and
                // permission request happen on every attempt that gets this far.
                FirebaseMessaging.GetTokenAsync().ContinueWithOnMainThread(
                    task1 =>
                    {
                        // On success the token itself is passed as the operation label, so the log
                        // reads "<token> completed"; otherwise it reads "GetTokenAsync canceled"
                        // or "GetTokenAsync encounted an error".
                        LogTaskCompletion(task1, task1.Status == TaskStatus.RanToCompletion ? task1.Result : "GetTokenAsync");

                        FirebaseMessaging.RequestPermissionAsync().ContinueWithOnMainThread(permissionTask => {
                                                         LogTaskCompletion(permissionTask, "RequestPermissionAsync");
                                                       });
                    });
            });
        }

        /// <summary>
        /// Returns true only when the task was neither canceled nor faulted and has completed. For
        /// a faulted task it flattens the aggregate exception and logs each inner exception,
        /// prefixed with the messaging error name when it is a FirebaseException.
        /// </summary>
        protected bool LogTaskCompletion(Task task, string operation) 
        {
            bool complete = false;
            if (task.IsCanceled) 
            {
              Debug.Log(operation + " canceled.");
            }
            else if (task.IsFaulted) 
            {
              Debug.Log(operation + " encounted an error.");
              foreach (System.Exception exception in task.Exception.Flatten().InnerExceptions) {
                string errorCode = "";
                Firebase.FirebaseException firebaseEx = exception as Firebase.FirebaseException;
                if (firebaseEx != null) {
                    errorCode = String.Format("Error.{0}: ",
                    ((Firebase.Messaging.Error)firebaseEx.ErrorCode).ToString());
                }
                Debug.Log(errorCode + exception.ToString());
              }
            }
            else if (task.IsCompleted) 
            {
              Debug.Log(operation + " completed");
              complete = true;
            }
            return complete;
        }

        /// <summary>
        /// JsonConvert.ToString quotes and escapes each value, so quotes or newlines in the text
        /// cannot break the JSON. For uuid "abc" the target becomes "/topics/abc". Title and body
        /// are sent twice: in the "notification" block shown by the system tray and in the "data"
        /// block delivered to the app.
        /// </summary>
        public static IEnumerator SendNotification(string uuid, string title, string body)
        {
            var data = "{ \"to\" : " + JsonConvert.ToString("/topics/" + uuid) + ", \"notification\" : {\"body\" : " + JsonConvert.ToString(body) + ", \"title\": " + JsonConvert.ToString(title) + "}, \"data\" : { \"body\" : " + JsonConvert.ToString(body) + ", \"title\": " + JsonConvert.ToString(title) + "}}";
            
            yield return PostJsonStringFirebase(data);
        }

        /// <summary>
        /// Posts the raw UTF-8 JSON with the server key in the Authorization header as
        /// "key=&lt;value&gt;". A failure is only logged; nothing is returned to the caller, so
        /// SendNotification's callers cannot tell success from failure.
        /// </summary>
        private static IEnumerator PostJsonStringFirebase(string data)
        {
            var request = new UnityWebRequest(FCM_URL, "POST");
            var bodyRaw = Encoding.UTF8.GetBytes(data);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            
            request.SetRequestHeader("Authorization", $"key={SERVER_KEY}");
            request.SetRequestHeader("Content-Type", "application/json");

            Debug.Log($">> FirebaseInit | POST request of --> {request}");
            yield return request.SendWebRequest();

            // Anything other than Success (connection, protocol or data-processing errors) is
            // logged with the request's error text.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($">> FirebaseInit | POST request failed: {request.error}");
            }
        }
    }
}
