// Stand-in of EvtSource (3ventic): EventSourceReader reads a real server-sent-event stream over HTTP.
// The host goes through the engine stand-in's host map (an unmapped host fails as offline); the events
// are raised on the frame loop.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace EvtSource
{
    public class EventSourceMessageEventArgs : EventArgs
    {
        public EventSourceMessageEventArgs(string data, string type, string id)
        {
            Message = data;
            Event = type;
            Id = id;
        }

        public string Message { get; }
        public string Event { get; }
        public string Id { get; }
    }

    public class DisconnectEventArgs : EventArgs
    {
        public DisconnectEventArgs(int reconnectDelay, Exception exception)
        {
            ReconnectDelay = reconnectDelay;
            Exception = exception;
        }

        /// <summary>Milliseconds to wait before reconnecting (the stream's "retry:" or 3000).</summary>
        public int ReconnectDelay { get; }
        /// <summary>Why the stream ended; null when the server closed it.</summary>
        public Exception Exception { get; }
    }

    public delegate void MessageReceivedHandler(object sender, EventSourceMessageEventArgs e);
    public delegate void DisconnectEventHandler(object sender, DisconnectEventArgs e);

    public class EventSourceReader : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Uri uri;
        private CancellationTokenSource cancel;
        private int reconnectDelay = 3000;
        private string lastEventId = "";

        public EventSourceReader(Uri url) { uri = url; }

        public event MessageReceivedHandler MessageReceived;
        public event DisconnectEventHandler Disconnected;

        public bool IsDisposed { get; private set; }

        /// <summary>Opens the stream on a background task (ending any earlier one) and returns this reader.
        /// A disposed reader stays closed.</summary>
        public EventSourceReader Start()
        {
            if (IsDisposed) return this;
            cancel?.Cancel();
            var source = cancel = new CancellationTokenSource();
            Task.Run(() => Read(source.Token));
            return this;
        }

        public void Dispose()
        {
            IsDisposed = true;
            cancel?.Cancel();
        }

        private async Task Read(CancellationToken token)
        {
            Exception failure = null;
            try
            {
                var target = HostMap.Resolve(uri)
                             ?? throw new HttpRequestException($"No such host is known. ({uri.Host}:{uri.Port})");
                using var request = new HttpRequestMessage(HttpMethod.Get, target);
                request.Headers.Accept.ParseAdd("text/event-stream");
                request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                if (lastEventId.Length > 0) request.Headers.TryAddWithoutValidation("Last-Event-ID", lastEventId);
                using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();
                using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(token), Encoding.UTF8);

                string type = "";
                var data = new StringBuilder();
                bool hasData = false;
                string line;
                while ((line = await reader.ReadLineAsync(token)) != null)
                {
                    if (line.Length == 0)
                    {
                        // A blank line dispatches the event gathered so far.
                        if (hasData) Raise(new EventSourceMessageEventArgs(data.ToString(), type.Length > 0 ? type : "message", lastEventId), token);
                        type = "";
                        data.Clear();
                        hasData = false;
                        continue;
                    }
                    if (line[0] == ':') continue; // comment
                    int colon = line.IndexOf(':');
                    string field = colon < 0 ? line : line.Substring(0, colon);
                    string value = colon < 0 ? "" : line.Substring(colon + 1);
                    if (value.StartsWith(' ')) value = value.Substring(1);
                    switch (field)
                    {
                        case "event": type = value; break;
                        case "data":
                            if (hasData) data.Append('\n');
                            data.Append(value);
                            hasData = true;
                            break;
                        case "id": if (!value.Contains('\0')) lastEventId = value; break;
                        case "retry": if (int.TryParse(value, out var ms) && ms >= 0) reconnectDelay = ms; break;
                    }
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return;
            }
            catch (Exception e)
            {
                failure = e;
            }
            if (token.IsCancellationRequested) return;
            var args = new DisconnectEventArgs(reconnectDelay, failure);
            UnityEngine.Engine.Post(() =>
            {
                if (!IsDisposed) Disconnected?.Invoke(this, args);
            });
        }

        /// <summary>
        /// Here, events wait for the engine's frame loop and are dropped if the reader was disposed
        /// or restarted before they run. The library itself has no engine to post to and raises
        /// them straight from its reading task.
        /// </summary>
        private void Raise(EventSourceMessageEventArgs args, CancellationToken token) =>
            UnityEngine.Engine.Post(() =>
            {
                if (!IsDisposed && !token.IsCancellationRequested) MessageReceived?.Invoke(this, args);
            });
    }
}
