/*
 * Keeps a server-sent events connection open for the signed-in user and passes each chat event to
 * ChatUserListHandler. Start waits until SysalinAPI is ready, opens the stream with the user's
 * uuid appended to the subscribe address, and attaches the message and disconnect handlers.
 * Heartbeats are dropped, events tagged "chat" are parsed into a Message, and a dropped connection
 * is restarted after the delay the reader reports.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using API;
using Chat.Parsers;
using EvtSource;
using SimpleJSON;
using UnityEngine;

namespace Chat
{
    public class ChatSSE : MonoBehaviour
    {
        [SerializeField] private ChatUserListHandler userList;

        /// <summary>
        /// Subscribe address; the user uuid is appended as the last query value.
        /// </summary>
        private const string SseURL = "https://qa2.chat-backend.example:3000/sse/subscribe?schema=&userId=";

        private EventSourceReader _evt = null;

        IEnumerator Start()
        {
            // The subscribe URL ends in the user id, so it waits until the session has its user.
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            _evt = new EventSourceReader(new Uri(SseURL + SysalinAPI.DefaultUser.uuid)).Start();
            _evt.MessageReceived += OnMessageRecievedInternal;
            _evt.Disconnected += OnDisconnect;
        }

        private void OnMessageRecievedInternal(object sender, EventSourceMessageEventArgs e)
        {
            Debug.Log(">> SSE Data Recieved: " + e.Event + " -> " + e.Message);

            // Each event payload is parsed as JSON before its keys are checked.
            JSONNode data = JSON.Parse(e.Message);

            // To check if the SSE was not a heart beat.
            if (data.HasKey("type") && data["type"].Value == "heartbeat") return;

            // Check if the SSE is a chat message
            if (data.HasKey("sse_event") && data["sse_event"].Value == "chat")
            {
                Message newChatMessage = Message.Parse(data);
                // Message.Parse has already stripped paragraph tags before the list handler sees
                // the text.
                userList.OnRecieveNewMessage(newChatMessage);
                return;
            }

            Debug.Log("Unlisted SSE event");
        }

        private async void OnDisconnect(object sender, DisconnectEventArgs e)
        {
            Debug.Log($"Retry: {e.ReconnectDelay} - Error: {e.Exception}");
            // An async void handler lets the reconnect delay pass without blocking; the same
            // reader is restarted afterwards.
            await Task.Delay(e.ReconnectDelay);
            _evt.Start();
        }

        private void OnDestroy()
        {
            // Null-conditional because Start may not yet have created the reader.
            _evt?.Dispose();
            Debug.Log(">> SSE Event Destroyed");
        }
    }
}
