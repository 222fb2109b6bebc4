// Stand-in of Unity: UnityEngine.Networking (UnityWebRequest, handlers, multipart sections, WWWForm) doing real HTTP
// through one shared HttpClient. As Unity does, it keeps its own cookie jar per host (Set-Cookie is stored, including on
// redirects, and replayed unless the request sets its own Cookie header; ClearCookieCache empties it) and follows
// redirects itself up to redirectLimit. Stand-in only: HostMap maps the host names the code uses to local targets;
// any other host (loopback aside) fails at once as offline ("Cannot resolve destination host").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>Stand-in only: a hosts file for UnityWebRequest (and the SSE stand-in). Loads env var UNITY_HOSTS
    /// ("host=http://127.0.0.1:5080;host2=http://127.0.0.1:5081") at first use.</summary>
    public static class HostMap
    {
        /// <summary>
        /// Requests run as follows: SendWebRequest starts RunAsync on a worker thread. RunAsync
        /// reads file URLs directly and maps other hosts through HostMap, then builds each message
        /// with jar cookies and loops on 3xx replies. It reads the body in chunks, hands it to the
        /// download handler, and records the outcome through Finish. The async operation is then
        /// completed on the engine side through Engine.Post, so isDone on the request can turn true
        /// before the operation's completion has run.
        /// </summary>
        static readonly Dictionary<string, Uri> s_Map = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);
        static HostMap()
        {
            var env = Environment.GetEnvironmentVariable("UNITY_HOSTS");
            if (string.IsNullOrWhiteSpace(env)) return;
            foreach (var part in env.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) Set(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim());
            }
        }
        /// <summary>Requests to <paramref name="host"/> (any port) go to <paramref name="targetBase"/>, e.g. "http://127.0.0.1:5080".</summary>
        public static void Set(string host, string targetBase) { lock (s_Map) s_Map[host.Trim()] = new Uri(targetBase, UriKind.Absolute); }
        public static void Remove(string host) { lock (s_Map) s_Map.Remove(host); }
        public static void Clear() { lock (s_Map) s_Map.Clear(); }
        public static bool IsMapped(string host) { lock (s_Map) return s_Map.ContainsKey(host); }
        /// <summary>The URI to really contact, or null when the host is unknown or Application.internetReachability says offline.
        /// Loopback hosts pass unchanged.</summary>
        public static Uri Resolve(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri) return null;
            if (uri.IsFile) return uri;
            if (Application.internetReachability == NetworkReachability.NotReachable) return null;
            Uri target;
            lock (s_Map) s_Map.TryGetValue(uri.Host, out target);
            if (target == null) return uri.IsLoopback ? uri : null;
            var b = new UriBuilder(target.Scheme, target.Host, target.Port) { Path = target.AbsolutePath.TrimEnd('/') + uri.AbsolutePath, Query = uri.Query.TrimStart('?') };
            return b.Uri;
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        readonly string m_Name, m_Type; readonly byte[] m_Data;
        /// <summary>
        /// Null data becomes an empty array in this stub, where Unity throws an ArgumentException
        /// when a data section is created without body data (null or empty).
        /// </summary>
        public MultipartFormDataSection(string name, byte[] data, string contentType) { m_Name = name; m_Data = data ?? Array.Empty<byte>(); m_Type = contentType; }
        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
        public MultipartFormDataSection(byte[] data) : this(null, data) { }
        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType) : this(name, (encoding ?? Encoding.UTF8).GetBytes(data ?? ""), contentType) { }
        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType) { }
        public MultipartFormDataSection(string name, string data) : this(name, data, null) { }
        public MultipartFormDataSection(string data) : this(null, data) { }
        public string sectionName => m_Name;
        public byte[] sectionData => m_Data;
        public string fileName => null;
        public string contentType => m_Type;
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        readonly string m_Name, m_File, m_Type; readonly byte[] m_Data;
        /// <summary>
        /// Null data becomes an empty array here, while Unity throws an ArgumentException for a
        /// file section without body data; the name, file name and content type defaults match
        /// Unity's.
        /// </summary>
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        { m_Name = string.IsNullOrEmpty(name) ? "file" : name; m_Data = data ?? Array.Empty<byte>(); m_File = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName; m_Type = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType; }
        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }
        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null) { }
        public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName) : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data ?? ""), fileName, "text/plain; charset=" + (dataEncoding ?? Encoding.UTF8).WebName) { }
        public MultipartFormFileSection(string data, Encoding dataEncoding, string fileName) : this(null, data, dataEncoding, fileName) { }
        public MultipartFormFileSection(string data, string fileName) : this(null, data, null, fileName) { }
        public string sectionName => m_Name;
        public byte[] sectionData => m_Data;
        public string fileName => m_File;
        public string contentType => m_Type;
    }

    public abstract class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        internal bool Validate(byte[] data) => ValidateCertificate(data);
        public void Dispose() { }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public float progress { get; internal set; }
        public virtual void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data ?? Array.Empty<byte>(); }
    }
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal string m_ContentType;
        volatile bool m_Done;
        public bool isDone => m_Done;
        public string error { get; internal set; }
        // The app tests handlers as conditions (`if (www.downloadHandler)`): true when there is one.
        public static implicit operator bool(DownloadHandler h) => h is not null;
        public byte[] data => GetData();
        public string text => GetText();
        protected virtual byte[] GetData() => m_Data;
        protected virtual string GetText()
        {
            var d = GetData(); if (d == null || d.Length == 0) return "";
            var enc = Encoding.UTF8;
            try { var cs = m_ContentType == null ? null : MediaTypeHeaderValue.Parse(m_ContentType).CharSet; if (!string.IsNullOrEmpty(cs)) enc = Encoding.GetEncoding(cs.Trim('"')); } catch { }
            return enc.GetString(d);
        }
        // Called on the request's worker thread when the body has arrived; returns an error text or null.
        internal virtual string Receive(byte[] body, string contentType, bool success) { m_Data = body; m_ContentType = contentType; m_Done = true; return null; }
        internal void MarkDone() => m_Done = true;
        public virtual void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_Readable;
        Texture2D m_Texture;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }
        // Built on first use (on the caller's thread) from the downloaded PNG/JPEG bytes.
        public Texture2D texture
        {
            get
            {
                if (m_Texture != null || m_Data == null) return m_Texture;
                var t = new Texture2D(2, 2);
                if (t.LoadImage(m_Data, !m_Readable)) m_Texture = t;
                return m_Texture;
            }
        }
        internal override string Receive(byte[] body, string contentType, bool success)
        {
            base.Receive(body, contentType, success);
            return success && !ImageSize.TryRead(body, out _, out _, out _) ? "Failed to decode texture" : null;
        }
        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (www.downloadHandler is not DownloadHandlerTexture h) throw new InvalidOperationException("Cannot get content from an unsupported DownloadHandler");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            return h.texture;
        }
    }
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path; readonly bool m_Append;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append) { m_Path = path; m_Append = append; }
        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
        protected override string GetText() => throw new NotSupportedException("String access is not supported");
        /// <summary>
        /// The whole body is written in one go after the download has finished, whereas Unity's
        /// file handler writes to disk as data arrives.
        /// </summary>
        internal override string Receive(byte[] body, string contentType, bool success)
        {
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                using (var f = new FileStream(m_Path, m_Append ? FileMode.Append : FileMode.Create)) f.Write(body, 0, body.Length);
                MarkDone(); return null;
            }
            catch (Exception e) { MarkDone(); return "Failed to write file: " + e.Message; }
        }
        internal void Aborted() { if (removeFileOnAbort) try { File.Delete(m_Path); } catch { } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest == null || webRequest.isDone;
        public override float progress => webRequest == null ? 1f : webRequest.isDone ? 1f : webRequest.downloadProgress;
        internal void Finish() => Complete();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        /// <summary>
        /// The request's certificateHandler is never consulted here: a server certificate passes
        /// when the platform accepts it or the host is loopback, while Unity calls the handler's
        /// ValidateCertificate for HTTPS requests that have one.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler
        {
            UseCookies = false, AllowAutoRedirect = false, AutomaticDecompression = DecompressionMethods.All,
            ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None || (msg.RequestUri?.IsLoopback ?? false),
        }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_ReqHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_RespHeaders;
        CancellationTokenSource m_Cts;
        UnityWebRequestAsyncOperation m_Op;
        string m_Url = "";
        volatile bool m_Done, m_Sent, m_Aborted;
        volatile Result m_Result = Result.InProgress;
        long m_Code; string m_Error;
        float m_DownProgress, m_UpProgress;
        ulong m_DownBytes, m_UpBytes;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(uri, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        // A URL without a scheme is taken relative to http://localhost/ (Unity's initial-URL rule).
        public string url
        {
            get => m_Url;
            set { CheckNotSent(); m_Url = MakeUrl(value); }
        }
        public Uri uri { get => Uri.TryCreate(m_Url, UriKind.Absolute, out var u) ? u : null; set { CheckNotSent(); m_Url = value?.AbsoluteUri ?? ""; } }
        static string MakeUrl(string u)
        {
            if (string.IsNullOrEmpty(u)) return "";
            if (u.Contains("://") || u.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return u;
            if (u.StartsWith("//")) return "http:" + u;
            return Uri.TryCreate(new Uri("http://localhost/"), u, out var r) ? r.AbsoluteUri : u;
        }
        string m_Method = kHttpVerbGET;
        public string method { get => m_Method; set { CheckNotSent(); m_Method = string.IsNullOrEmpty(value) ? kHttpVerbGET : value.ToUpperInvariant(); } }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool useHttpContinue { get; set; } = true;
        public bool chunkedTransfer { get; set; }
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public bool isDone => m_Done;
        public bool isModifiable => !m_Sent;
        public Result result => m_Result;
        public long responseCode => m_Code;
        public string error => m_Error;
        [Obsolete] public bool isNetworkError => m_Result == Result.ConnectionError;
        [Obsolete] public bool isHttpError => m_Result == Result.ProtocolError;
        public float downloadProgress => m_Done ? 1f : m_DownProgress;
        public float uploadProgress => m_Done ? 1f : m_UpProgress;
        public ulong downloadedBytes => m_DownBytes;
        public ulong uploadedBytes => m_UpBytes;

        void CheckNotSent() { if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent and its URL cannot be altered"); }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            CheckNotSent();
            m_ReqHeaders[name] = value;
        }
        public string GetRequestHeader(string name) => m_ReqHeaders.TryGetValue(name, out var v) ? v : "";
        public string GetResponseHeader(string name) => m_RespHeaders != null && m_RespHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_RespHeaders == null ? null : new Dictionary<string, string>(m_RespHeaders, StringComparer.OrdinalIgnoreCase);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its properties cannot be altered");
            m_Sent = true;
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cts = new CancellationTokenSource();
            if (timeout > 0) m_Cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            var op = m_Op;
            Interlocked.Increment(ref s_InFlight);
            Task.Run(() => RunAsync(m_Cts.Token)).ContinueWith(_ => { Interlocked.Decrement(ref s_InFlight); Engine.Post(op.Finish); });
            return op;
        }

        static int s_InFlight;
        /// <summary>Stand-in only: requests sent and not yet answered (tests wait for them, as engine time outruns the clock).</summary>
        public static int InFlight => Volatile.Read(ref s_InFlight);
        [Obsolete] public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public void Abort()
        {
            if (!m_Sent || m_Done) return;
            m_Aborted = true;
            try { m_Cts?.Cancel(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        void Finish(Result r, long code, string err)
        {
            downloadHandler?.MarkDone();
            m_Code = code; m_Error = err; m_Result = r; m_Done = true;
        }

        async Task RunAsync(CancellationToken ct)
        {
            try
            {
                if (!Uri.TryCreate(m_Url, UriKind.Absolute, out var original)) { Finish(Result.ConnectionError, 0, "Cannot resolve destination host"); return; }
                if (original.IsFile) { RunFile(original); return; }
                byte[] body = uploadHandler?.data;
                string method = m_Method;
                int redirects = 0;
                while (true)
                {
                    var target = HostMap.Resolve(original);
                    if (target == null) { Finish(Result.ConnectionError, 0, "Cannot resolve destination host"); return; }
                    using var msg = BuildMessage(method, original, target, body);
                    m_UpBytes = (ulong)(body?.Length ?? 0);
                    using var resp = await s_Client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
                    m_UpProgress = 1f; if (uploadHandler != null) uploadHandler.progress = 1f;
                    if (resp.Headers.TryGetValues("Set-Cookie", out var cookies)) CookieJar.Store(original, cookies);
                    int code = (int)resp.StatusCode;
                    var location = resp.Headers.Location;
                    if (code >= 300 && code < 400 && location != null && redirectLimit > 0)
                    {
                        if (++redirects > redirectLimit) { Finish(Result.ConnectionError, code, "Redirect limit exceeded"); return; }
                        original = location.IsAbsoluteUri ? location : new Uri(original, location);
                        if (code == 303 || ((code == 301 || code == 302) && method == kHttpVerbPOST)) { method = kHttpVerbGET; body = null; }
                        continue;
                    }
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                    m_RespHeaders = headers;
                    var data = await ReadBody(resp, ct).ConfigureAwait(false);
                    bool ok = code < 400;
                    string handlerError = downloadHandler?.Receive(data, resp.Content.Headers.ContentType?.ToString(), ok);
                    if (!ok) Finish(Result.ProtocolError, code, $"HTTP/1.1 {code} {resp.ReasonPhrase ?? ((HttpStatusCode)code).ToString()}");
                    else if (handlerError != null) Finish(Result.DataProcessingError, code, handlerError);
                    else Finish(Result.Success, code, null);
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                if (downloadHandler is DownloadHandlerFile f) f.Aborted();
                Finish(Result.ConnectionError, 0, m_Aborted ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e)
            {
                var se = e.InnerException as SocketException ?? e.InnerException?.InnerException as SocketException;
                Finish(Result.ConnectionError, 0, se != null && se.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, 0, "Unknown Error: " + e.Message);
            }
            finally
            {
                if (!m_Done) Finish(Result.ConnectionError, 0, "Unknown Error");
            }
        }

        async Task<byte[]> ReadBody(HttpResponseMessage resp, CancellationToken ct)
        {
            long? total = resp.Content.Headers.ContentLength;
            using var s = await resp.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var ms = new MemoryStream(); var buf = new byte[81920]; int n;
            while ((n = await s.ReadAsync(buf, 0, buf.Length, ct).ConfigureAwait(false)) > 0)
            {
                ms.Write(buf, 0, n); m_DownBytes = (ulong)ms.Length;
                if (total > 0) m_DownProgress = Math.Min(1f, (float)ms.Length / total.Value);
            }
            return ms.ToArray();
        }

        void RunFile(Uri u)
        {
            var path = u.LocalPath;
            if (!File.Exists(path)) { Finish(Result.ConnectionError, 0, "Cannot connect to destination host"); return; }
            var data = File.ReadAllBytes(path);
            m_DownBytes = (ulong)data.Length;
            var err = downloadHandler?.Receive(data, null, true);
            Finish(err == null ? Result.Success : Result.DataProcessingError, 200, err);
        }

        HttpRequestMessage BuildMessage(string method, Uri original, Uri target, byte[] body)
        {
            var msg = new HttpRequestMessage(new HttpMethod(method == kHttpVerbCREATE ? "PUT" : method), target);
            if (!string.Equals(original.Host, target.Host, StringComparison.OrdinalIgnoreCase) || original.Port != target.Port)
            {
                msg.Headers.Host = original.IsDefaultPort ? original.Host : original.Authority;
                msg.Headers.TryAddWithoutValidation("X-Original-Host", original.Authority);
            }
            // Both headers are fixed strings in this stub, whereas Unity reports the running
            // player's own platform and version.
            msg.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/2022.3 (UnityWebRequest/1.0, libcurl/8.5.0-DEV)");
            msg.Headers.TryAddWithoutValidation("X-Unity-Version", "2022.3.0f1");
            if (body != null || method == kHttpVerbPOST || method == kHttpVerbPUT)
            {
                msg.Content = new ByteArrayContent(body ?? Array.Empty<byte>());
                string ct = m_ReqHeaders.TryGetValue("Content-Type", out var h) ? h : uploadHandler?.contentType ?? (body != null ? "application/octet-stream" : null);
                if (ct != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
            }
            foreach (var kv in m_ReqHeaders)
            {
                if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) || kv.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                if (kv.Key.Equals("User-Agent", StringComparison.OrdinalIgnoreCase)) msg.Headers.Remove("User-Agent");
                if (!msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) msg.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
            }
            if (!useHttpContinue) msg.Headers.ExpectContinue = false;
            if (!m_ReqHeaders.ContainsKey("Cookie"))
            {
                var c = CookieJar.Header(original);
                if (c != null) msg.Headers.TryAddWithoutValidation("Cookie", c);
            }
            return msg;
        }

        // ---- factories ----
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Delete(Uri uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Head(Uri uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(Uri uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(Uri uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));

        static UnityWebRequest PostRaw(string uri, byte[] data, string contentType)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), data != null && data.Length > 0 ? new UploadHandlerRaw(data) { contentType = contentType } : null);
        }
        /// <summary>As Unity: the string is URL-escaped and sent as a form body.</summary>
        public static UnityWebRequest Post(string uri, string postData) => PostWwwForm(uri, postData);
        public static UnityWebRequest PostWwwForm(string uri, string form)
            => PostRaw(uri, string.IsNullOrEmpty(form) ? null : Encoding.UTF8.GetBytes(WWWTranscoder.DataEncode(form)), "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, string postData, string contentType) => PostRaw(uri, Encoding.UTF8.GetBytes(postData ?? ""), contentType);
        public static UnityWebRequest Post(Uri uri, string postData, string contentType) => Post(uri.AbsoluteUri, postData, contentType);
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = PostRaw(uri, formData?.data, null);
            if (formData != null) foreach (var h in formData.headers) r.m_ReqHeaders[h.Key] = h.Value;
            return r;
        }
        public static UnityWebRequest Post(Uri uri, WWWForm formData) => Post(uri.AbsoluteUri, formData);
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => Post(uri, multipartFormSections, GenerateBoundary());
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
            => PostRaw(uri, SerializeFormSections(multipartFormSections, boundary), "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary));
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) => PostRaw(uri, SerializeSimpleForm(formFields), "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(Uri uri, Dictionary<string, string> formFields) => Post(uri.AbsoluteUri, formFields);

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string EscapeURL(string s, Encoding e) => s == null ? null : WWWTranscoder.URLEncode(s, e);
        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        /// <summary>
        /// The encoding argument is ignored here and the text is always decoded as UTF-8, while
        /// Unity decodes with the given encoding.
        /// </summary>
        public static string UnEscapeURL(string s, Encoding e) => s == null ? null : WebUtility.UrlDecode(s);
        public static void ClearCookieCache() => CookieJar.Clear(null);
        public static void ClearCookieCache(Uri uri) => CookieJar.Clear(uri);

        public static byte[] GenerateBoundary()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var b = new byte[40]; var rng = System.Random.Shared;
            for (int i = 0; i < b.Length; i++) b[i] = (byte)chars[rng.Next(chars.Length)];
            return b;
        }
        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
            => Encoding.UTF8.GetBytes(string.Join("&", (formFields ?? new Dictionary<string, string>()).Select(kv => EscapeURL(kv.Key) + "=" + EscapeURL(kv.Value ?? ""))));
        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            var ms = new MemoryStream(); string b = Encoding.UTF8.GetString(boundary);
            void W(string s) { var x = Encoding.UTF8.GetBytes(s); ms.Write(x, 0, x.Length); }
            foreach (var s in multipartFormSections ?? new List<IMultipartFormSection>())
            {
                W("--" + b + "\r\nContent-Disposition: form-data");
                if (!string.IsNullOrEmpty(s.sectionName)) W($"; name=\"{s.sectionName}\"");
                if (!string.IsNullOrEmpty(s.fileName)) W($"; filename=\"{s.fileName}\"");
                W("\r\n");
                if (!string.IsNullOrEmpty(s.contentType)) W("Content-Type: " + s.contentType + "\r\n");
                W("\r\n"); var d = s.sectionData ?? Array.Empty<byte>(); ms.Write(d, 0, d.Length); W("\r\n");
            }
            W("--" + b + "--\r\n");
            return ms.ToArray();
        }
    }

    // Unity's cookie jar: per host, process wide.
    internal static class CookieJar
    {
        sealed class Entry { public string name, value, path = "/"; public DateTime? expires; public bool secure; }
        static readonly Dictionary<string, List<Entry>> s_Jar = new Dictionary<string, List<Entry>>(StringComparer.OrdinalIgnoreCase);

        public static void Clear(Uri uri) { lock (s_Jar) { if (uri == null) s_Jar.Clear(); else s_Jar.Remove(uri.Host); } }

        public static void Store(Uri uri, IEnumerable<string> setCookies)
        {
            lock (s_Jar)
            {
                if (!s_Jar.TryGetValue(uri.Host, out var list)) s_Jar[uri.Host] = list = new List<Entry>();
                foreach (var sc in setCookies)
                {
                    var parts = sc.Split(';');
                    int eq = parts[0].IndexOf('=');
                    if (eq <= 0) continue;
                    var e = new Entry { name = parts[0].Substring(0, eq).Trim(), value = parts[0].Substring(eq + 1).Trim() };
                    string defPath = uri.AbsolutePath; int slash = defPath.LastIndexOf('/'); e.path = slash > 0 ? defPath.Substring(0, slash) : "/";
                    foreach (var p in parts.Skip(1))
                    {
                        var kv = p.Split('=', 2); var k = kv[0].Trim().ToLowerInvariant(); var v = kv.Length > 1 ? kv[1].Trim() : "";
                        if (k == "path" && v.StartsWith("/")) e.path = v;
                        else if (k == "secure") e.secure = true;
                        else if (k == "max-age" && int.TryParse(v, out int s)) e.expires = DateTime.UtcNow.AddSeconds(s);
                        else if (k == "expires" && e.expires == null && DateTime.TryParse(v, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d)) e.expires = d;
                    }
                    list.RemoveAll(x => x.name == e.name && x.path == e.path);
                    if (e.expires == null || e.expires > DateTime.UtcNow) list.Add(e);
                }
            }
        }

        public static string Header(Uri uri)
        {
            lock (s_Jar)
            {
                if (!s_Jar.TryGetValue(uri.Host, out var list)) return null;
                var now = DateTime.UtcNow;
                list.RemoveAll(x => x.expires != null && x.expires <= now);
                var path = uri.AbsolutePath;
                var use = list.Where(x => (!x.secure || uri.Scheme == "https") && (x.path == "/" || path == x.path || path.StartsWith(x.path.TrimEnd('/') + "/")))
                    .OrderByDescending(x => x.path.Length).Select(x => x.name + "=" + x.value).ToList();
                return use.Count == 0 ? null : string.Join("; ", use);
            }
        }
    }

    internal static class WWWTranscoder
    {
        // Letters, digits and -_.~ stay; space becomes '+'; the rest is %XX of its UTF-8 bytes.
        public static string URLEncode(string s, Encoding e)
        {
            var sb = new StringBuilder();
            foreach (var b in (e ?? Encoding.UTF8).GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
        public static string DataEncode(string s) => URLEncode(s, Encoding.UTF8);
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    // Form data: url-encoded fields, or multipart/form-data once binary data is added.
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string type)> m_Fields = new List<(string, byte[], string, string)>();
        readonly byte[] m_Boundary = UnityWebRequest.GenerateBoundary();
        bool m_HasFiles;
        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => m_Fields.Add((fieldName, (e ?? Encoding.UTF8).GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_HasFiles = true;
            m_Fields.Add((fieldName, contents ?? Array.Empty<byte>(), string.IsNullOrEmpty(fileName) ? fieldName + ".dat" : fileName, string.IsNullOrEmpty(mimeType) ? "application/octet-stream" : mimeType));
        }
        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = m_HasFiles ? "multipart/form-data; boundary=" + Encoding.UTF8.GetString(m_Boundary) : "application/x-www-form-urlencoded"
        };
        public byte[] data
        {
            get
            {
                if (m_HasFiles)
                    return UnityWebRequest.SerializeFormSections(m_Fields.Select(f => f.file == null
                        ? (IMultipartFormSection)new MultipartFormDataSection(f.name, f.data)
                        : new MultipartFormFileSection(f.name, f.data, f.file, f.type)).ToList(), m_Boundary);
                return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => UnityWebRequest.EscapeURL(f.name) + "=" + UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(f.data)))));
            }
        }
    }

}

namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri.AbsoluteUri, false);
        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable) => GetTexture(uri.AbsoluteUri, nonReadable);
    }
}
