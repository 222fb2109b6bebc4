// Stand-in of the company backend (the Sysalin JSP server, its load balancer, its chat SSE server and
// its file hosts): an ASP.NET Core app on 127.0.0.1 that answers the paths the app builds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Server
{
    /// <summary>The running backend stand-in. Start one with <see cref="Start"/>.</summary>
    public sealed class Backend : IAsyncDisposable, IDisposable
    {
        /// <summary>Host names the stand-in answers for (map each of them to <see cref="BaseAddress"/>).</summary>
        public static readonly IReadOnlyList<string> Hosts = new[]
        {
            "server2.appserver.example",    // company backend: https://server2.appserver.example/sysalin/...
            "server2.maps-service.example", // load balancer: /maps/loadbalance.jsp
            "qa2.chat-backend.example",     // chat stream: /sse/subscribe (port 3000 in the code)
            "server2.example",              // portal downloads: /portal/{download}
            "files.example",                // portal thumbnails: /portal/{thumbnail}
            "media.example", "cdn.example", "content.example", // static images (placeholders)
            "api.example",                  // older API of the legacy screens: /app/{path} (APIcaller.BASE_URL)
            "api.radar.io",                 // geocoding: /v1/geocode/forward|reverse, /v1/search/autocomplete (Radar.cs)
        };

        public const string LoginPageMarker = "id=\"loginForm\"";

        public int Port { get; private set; }
        public string BaseAddress => "http://127.0.0.1:" + Port;
        /// <summary>The in-memory records (seeded from seed.json).</summary>
        public Store Store { get; }
        public Sessions Sessions { get; }
        /// <summary>Sessions older than this are answered with the login page (default 12 h; env SERVER_SESSION_HOURS).</summary>
        public TimeSpan SessionLifetime { get => Sessions.Lifetime; set => Sessions.Lifetime = value; }
        /// <summary>Interval of the SSE heartbeat.</summary>
        public TimeSpan Heartbeat { get; set; } = TimeSpan.FromSeconds(15);

        private WebApplication _app;
        private readonly Dictionary<string, Handler> _routes = new();
        private readonly List<(string prefix, Handler h)> _prefixRoutes = new();

        private Backend(string seedPath)
        {
            Store = new Store(seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(Backend).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json"));
            Sessions = new Sessions();
            var hours = Environment.GetEnvironmentVariable("SERVER_SESSION_HOURS");
            if (double.TryParse(hours, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var h))
                Sessions.Lifetime = TimeSpan.FromHours(h);
            // The newest build it offers (default: the seed's, the player's own version; env SERVER_APP_VERSION).
            if (Environment.GetEnvironmentVariable("SERVER_APP_VERSION") is { Length: > 0 } latest) Store.Doc("versions")[0]["value"] = latest;
            Routes.Register(this);
            Radar.Register(this);
        }

        /// <summary>Starts the backend on 127.0.0.1:port (0 = a free port) with the given seed file.</summary>
        public static Backend Start(int port = 0, string seedPath = null)
        {
            var b = new Backend(seedPath);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            b._app = builder.Build();
            b._app.Run(b.Dispatch);
            Task.Run(() => b._app.StartAsync()).GetAwaiter().GetResult();   // off the caller's context (a test's frames)
            var addr = b._app.Services.GetService(typeof(Microsoft.AspNetCore.Hosting.Server.IServer)) is Microsoft.AspNetCore.Hosting.Server.IServer srv
                ? srv.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault() : null;
            b.Port = addr != null ? new Uri(addr).Port : port;
            return b;
        }

        public void Stop()
        {
            if (_app == null) return;
            var app = _app;
            _app = null;
            Store.CloseStreams();
            Task.Run(() => app.StopAsync()).GetAwaiter().GetResult();
            Task.Run(() => app.DisposeAsync().AsTask()).GetAwaiter().GetResult();
        }

        public void Dispose() => Stop();

        public ValueTask DisposeAsync()
        {
            Stop();
            return ValueTask.CompletedTask;
        }

        internal void Map(string path, Handler h) => _routes[path] = h;
        internal void MapPrefix(string prefix, Handler h) => _prefixRoutes.Add((prefix, h));

        // Paths that answer without a session.
        private static readonly string[] PublicPaths =
        {
            "maps/loadbalance.jsp", "login_cmd.jsp", "sse/", "files/", "img/", "portal/api/versions.jsp",
            "homeowners/", "FileUploader/", "media/", "intro-video/", "images/", "favicon", "v1/",
        };

        private async Task Dispatch(HttpContext http)
        {
            var path = (http.Request.Path.Value ?? "/").TrimStart('/');
            if (path.StartsWith("sysalin/", StringComparison.Ordinal)) path = path.Substring(8);
            else if (path.StartsWith("portal/files/", StringComparison.Ordinal)) path = path.Substring(7);
            if (path == "sse/subscribe")
            {
                await ChatStream(http);
                return;
            }
            var req = await Req.Read(http, path, this);
            Reply reply;
            try
            {
                bool isPublic = PublicPaths.Any(p => path.StartsWith(p, StringComparison.Ordinal)) || IsImagePath(path);
                req.Session = Sessions.Resolve(http.Request);
                if (req.Session == null && !isPublic)
                    reply = Reply.LoginPage();
                else
                {
                    lock (Store.Sync)
                    {
                        req.User = req.Session == null ? null : Store.Find("users", req.Session.UserUuid);
                        reply = Route(req);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[server] {http.Request.Method} {http.Request.Path}{http.Request.QueryString}: {e}");
                reply = Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Server failure" }, 500);
            }
            await reply.Write(http);
        }

        private Reply Route(Req r)
        {
            if (_routes.TryGetValue(r.Path, out var h)) return h(r);
            foreach (var (prefix, ph) in _prefixRoutes)
                if (r.Path.StartsWith(prefix, StringComparison.Ordinal)) return ph(r);
            if (IsImagePath(r.Path)) return Reply.Bytes(Png.Solid(32, 32, Png.Hex(r.Q("color"), Png.ColorFor(r.Path))), "image/png");
            Console.Error.WriteLine($"[server] no route: {r.Http.Request.Method} {r.Path}{r.Http.Request.QueryString}");
            return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown path " + r.Path }, 404);
        }

        private static bool IsImagePath(string p)
        {
            var e = Path.GetExtension(p).ToLowerInvariant();
            return e == ".png" || e == ".jpg" || e == ".jpeg" || e == ".gif";
        }

        // GET /sse/subscribe?schema=&userId=U : text/event-stream with heartbeats and chat events.
        private async Task ChatStream(HttpContext http)
        {
            var userId = http.Request.Query["userId"].ToString();
            http.Response.StatusCode = 200;
            http.Response.ContentType = "text/event-stream";
            http.Response.Headers["Cache-Control"] = "no-cache";
            var sub = Store.Subscribe(userId);
            var ct = http.RequestAborted;
            try
            {
                await http.Response.WriteAsync(": connected\n\n", ct);
                await http.Response.Body.FlushAsync(ct);
                while (!ct.IsCancellationRequested && !sub.Closed.IsCancellationRequested)
                {
                    string data;
                    using (var wait = CancellationTokenSource.CreateLinkedTokenSource(ct, sub.Closed))
                    {
                        wait.CancelAfter(Heartbeat);
                        try { data = await sub.Queue.Reader.ReadAsync(wait.Token); }
                        catch (OperationCanceledException) { data = null; }
                    }
                    if (ct.IsCancellationRequested || sub.Closed.IsCancellationRequested) break;
                    data ??= "{\"type\":\"heartbeat\"}";
                    await http.Response.WriteAsync("data: " + data + "\n\n", ct);
                    await http.Response.Body.FlushAsync(ct);
                }
            }
            catch (OperationCanceledException) { }
            catch (IOException) { }
            finally { Store.Unsubscribe(sub); }
        }

        /// <summary>Runs the stand-in until Ctrl-C. Port: --port N, else env SERVER_PORT, else 5080.</summary>
        public static void Main(string[] args)
        {
            int port = 5080;
            var env = Environment.GetEnvironmentVariable("SERVER_PORT");
            if (int.TryParse(env, out var ep)) port = ep;
            string seed = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port" && int.TryParse(args[i + 1], out var ap)) port = ap;
                if (args[i] == "--seed") seed = args[i + 1];
            }
            using var b = Start(port, seed);
            Console.WriteLine($"Backend stand-in on {b.BaseAddress} for {string.Join(", ", Hosts)}. Ctrl-C stops it.");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
            b._app.Lifetime.ApplicationStopping.Register(done.Set); // SIGTERM
            done.Wait();
        }
    }

    internal delegate Reply Handler(Req r);

    /// <summary>One request: path relative to the /sysalin context, parameters from query, form and JSON body.</summary>
    internal sealed class Req
    {
        public HttpContext Http;
        public string Path;
        public Backend Backend;
        public Store S => Backend.Store;
        public Session Session;
        public JsonObject User;
        public IFormCollection Form;
        public byte[] RawBody = Array.Empty<byte>();
        public JsonNode Body;

        public string UserUuid => User?["uuid"]?.ToString() ?? "";
        public string Cmd => Q("cmd");
        public string Method => Http.Request.Method;

        public static async Task<Req> Read(HttpContext http, string path, Backend b)
        {
            var r = new Req { Http = http, Path = path, Backend = b };
            var rq = http.Request;
            if (rq.HasFormContentType)
                r.Form = await rq.ReadFormAsync();
            else if (rq.ContentLength != 0 && (rq.Method == "POST" || rq.Method == "PUT"))
            {
                using var ms = new MemoryStream();
                await rq.Body.CopyToAsync(ms);
                r.RawBody = ms.ToArray();
                var text = Encoding.UTF8.GetString(r.RawBody).Trim();
                if (text.StartsWith("{") || text.StartsWith("["))
                    try { r.Body = JsonNode.Parse(text); } catch (JsonException) { }
            }
            return r;
        }

        /// <summary>First value of a parameter: query, then form, then the JSON body (strings of scalars).</summary>
        public string Q(string name)
        {
            var q = Http.Request.Query;
            if (q.TryGetValue(name, out var v) && v.Count > 0) return v[0] ?? "";
            if (Form != null && Form.TryGetValue(name, out var f) && f.Count > 0) return f[0] ?? "";
            if (Body is JsonObject o && o[name] is JsonValue jv) return jv.ToString();
            return "";
        }

        public bool Has(string name) => Http.Request.Query.ContainsKey(name) || (Form != null && Form.ContainsKey(name)) || (Body is JsonObject o && o.ContainsKey(name));

        /// <summary>All values of a repeated parameter (query and form), blanks dropped.</summary>
        public List<string> All(string name)
        {
            var list = new List<string>();
            if (Http.Request.Query.TryGetValue(name, out var v)) list.AddRange(v);
            if (Form != null && Form.TryGetValue(name, out var f)) list.AddRange(f);
            return list.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        }

        public int Int(string name, int def = 0) => int.TryParse(Q(name), out var i) ? i : def;
        public double Dbl(string name, double def = double.NaN) => Util.ParseD(Q(name), def);

        /// <summary>All query and form parameters (first values).</summary>
        public IEnumerable<KeyValuePair<string, string>> Params()
        {
            foreach (var kv in Http.Request.Query) yield return new(kv.Key, kv.Value.ToString());
            if (Form != null) foreach (var kv in Form) yield return new(kv.Key, kv.Value.ToString());
        }
    }

    /// <summary>A response: status, content type, body bytes and extra headers.</summary>
    internal sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body;
        public List<KeyValuePair<string, string>> Headers = new();

        private static readonly JsonSerializerOptions JsonOpts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static Reply Json(JsonNode node, int status = 200)
        {
            var text = node == null ? "{}" : node.ToJsonString(JsonOpts);
            if (status == 200 && text.Contains("error", StringComparison.OrdinalIgnoreCase))
                Console.Error.WriteLine("[server] warning: success body contains the word 'error': " + Util.Cut(text, 200));
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Reply Ok(string message = "OK") => Json(new JsonObject { ["status"] = true, ["statusText"] = message });
        public static Reply Text(string text, int status = 200) => new() { Status = status, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
        public static Reply Bytes(byte[] bytes, string type) => new() { ContentType = type, Body = bytes };

        /// <summary>The login page, answered with 200 for an unknown or expired session.</summary>
        public static Reply LoginPage() => new()
        {
            ContentType = "text/html; charset=utf-8",
            Body = Encoding.UTF8.GetBytes(
                "<!DOCTYPE html><html><head><title>Sysalin Login</title></head><body>\n" +
                "<form " + Backend.LoginPageMarker + " method=\"post\" action=\"/sysalin/login_cmd.jsp?cmd=login\">\n" +
                "<input type=\"text\" name=\"username\" placeholder=\"Email\"/>\n" +
                "<input type=\"password\" name=\"password\" placeholder=\"Password\"/>\n" +
                "<button type=\"submit\">Login</button>\n</form></body></html>\n"),
        };

        public Reply Cookie(string name, string value)
        {
            Headers.Add(new("Set-Cookie", $"{name}={value}; Path=/"));
            return this;
        }

        public async Task Write(HttpContext http)
        {
            http.Response.StatusCode = Status;
            http.Response.ContentType = ContentType;
            foreach (var h in Headers) http.Response.Headers.Append(h.Key, h.Value);
            http.Response.ContentLength = Body.Length;
            await http.Response.Body.WriteAsync(Body);
        }
    }
}
