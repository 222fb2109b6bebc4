// Stand-in of the company backend: its database, kept in memory and seeded from seed.json; uploaded
// files; the chat stream subscribers; small helpers (dates, numbers, paging, a PNG writer).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;

namespace Server
{
    /// <summary>An uploaded file, served back under /files/{Uuid}/{Name}.</summary>
    public sealed class StoredFile
    {
        public string Uuid;
        public string Name;
        public string ContentType;
        public byte[] Bytes;
        public string Url => $"files/{Uuid}/{Uri.EscapeDataString(Name)}";
    }

    /// <summary>
    /// The records. Each collection ("users", "pins", "areas", "customers", "jobs", "notes" …) is a
    /// JSON array of objects with a "uuid"; single documents ("menu", "config" …) are JSON values.
    /// Lock <see cref="Sync"/> when reading from another thread while the server runs.
    /// </summary>
    public sealed class Store
    {
        public readonly object Sync = new();
        public JsonObject Data { get; }
        public ConcurrentDictionary<string, StoredFile> Files { get; } = new();

        public Store(string seedPath)
        {
            if (!File.Exists(seedPath)) throw new FileNotFoundException("Seed file of the backend stand-in not found", seedPath);
            Data = JsonNode.Parse(File.ReadAllText(seedPath)) as JsonObject ?? new JsonObject();
            ResolveDates(Data);
        }

        /// <summary>A collection, created empty when missing.</summary>
        public JsonArray List(string name)
        {
            if (Data[name] is JsonArray a) return a;
            a = new JsonArray();
            Data[name] = a;
            return a;
        }

        public IEnumerable<JsonObject> Items(string name) => List(name).OfType<JsonObject>();

        public JsonObject Find(string name, string uuid, string key = "uuid")
        {
            if (string.IsNullOrEmpty(uuid)) return null;
            return Items(name).FirstOrDefault(o => Util.S(o, key) == uuid);
        }

        public JsonObject Add(string name, JsonObject rec)
        {
            if (string.IsNullOrEmpty(Util.S(rec, "uuid"))) rec["uuid"] = NewId();
            List(name).Add(rec);
            return rec;
        }

        public bool Remove(string name, string uuid)
        {
            var o = Find(name, uuid);
            return o != null && List(name).Remove(o);
        }

        /// <summary>A single document (object or array) by name.</summary>
        public JsonNode Doc(string name) => Data[name];

        public static string NewId() => Guid.NewGuid().ToString();

        public StoredFile AddFile(string name, string contentType, byte[] bytes)
        {
            var f = new StoredFile { Uuid = NewId(), Name = string.IsNullOrWhiteSpace(name) ? "file.bin" : Path.GetFileName(name.Replace('\\', '/')), ContentType = contentType ?? "application/octet-stream", Bytes = bytes };
            if (string.IsNullOrWhiteSpace(f.Name)) f.Name = "file.bin";
            Files[f.Uuid] = f;
            return f;
        }

        // "@+2d 10:30" → that day at 10:30 as "MM/dd/yyyy hh:mm tt"; "@-1d" → "MM/dd/yyyy".
        private static readonly Regex RelDate = new(@"^@([+-]?\d+)d(?: (\d{1,2}):(\d{2}))?$");

        private static void ResolveDates(JsonNode node)
        {
            if (node is JsonObject o)
            {
                foreach (var key in o.Select(kv => kv.Key).ToList())
                {
                    if (o[key] is JsonValue v && v.TryGetValue(out string s) && RelDate.Match(s) is { Success: true } m)
                        o[key] = RelativeDate(m);
                    else ResolveDates(o[key]);
                }
            }
            else if (node is JsonArray a)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    if (a[i] is JsonValue v && v.TryGetValue(out string s) && RelDate.Match(s) is { Success: true } m)
                        a[i] = RelativeDate(m);
                    else ResolveDates(a[i]);
                }
            }
        }

        private static string RelativeDate(Match m)
        {
            var d = DateTime.Today.AddDays(int.Parse(m.Groups[1].Value));
            if (!m.Groups[2].Success) return d.ToString("MM/dd/yyyy", Util.Us);
            return d.AddHours(int.Parse(m.Groups[2].Value)).AddMinutes(int.Parse(m.Groups[3].Value)).ToString(Util.DateTimeFormat, Util.Us);
        }

        // ---- chat stream subscribers ----
        public sealed class Subscriber
        {
            public string UserId;
            public Channel<string> Queue = Channel.CreateUnbounded<string>();
            public CancellationToken Closed;
        }

        private readonly ConcurrentDictionary<Subscriber, byte> _subs = new();
        private CancellationTokenSource _closeAll = new();

        internal Subscriber Subscribe(string userId)
        {
            var s = new Subscriber { UserId = userId, Closed = _closeAll.Token };
            _subs[s] = 0;
            return s;
        }

        internal void Unsubscribe(Subscriber s) => _subs.TryRemove(s, out _);

        /// <summary>Sends one SSE data line to every open stream of the given users.</summary>
        public void Publish(string json, IEnumerable<string> userIds)
        {
            var set = new HashSet<string>(userIds);
            foreach (var s in _subs.Keys)
                if (set.Contains(s.UserId)) s.Queue.Writer.TryWrite(json);
        }

        public int SubscriberCount => _subs.Count;

        internal void CloseStreams() => _closeAll.Cancel();
    }

    internal static class Util
    {
        public static readonly CultureInfo Us = CultureInfo.GetCultureInfo("en-US");
        public const string DateTimeFormat = "MM/dd/yyyy hh:mm tt";

        public static string S(JsonNode o, string key)
        {
            var v = o?[key];
            if (v == null) return "";
            return v is JsonValue jv && jv.TryGetValue(out string s) ? s : v.ToJsonString();
        }

        public static double D(JsonNode o, string key, double def = double.NaN) => ParseD(S(o, key), def);
        public static int I(JsonNode o, string key, int def = 0) => int.TryParse(S(o, key), NumberStyles.Any, Us, out var i) ? i : (int)Math.Round(ParseD(S(o, key), def));
        public static bool B(JsonNode o, string key) => S(o, key).ToLowerInvariant() is "true" or "1" or "yes";

        public static double ParseD(string s, double def = double.NaN) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : def;

        public static DateTime ParseDate(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return DateTime.MinValue;
            if (long.TryParse(s, out var epoch)) return epoch <= 0 ? DateTime.MinValue : epoch > 100000000000 ? DateTimeOffset.FromUnixTimeMilliseconds(epoch).LocalDateTime : DateTimeOffset.FromUnixTimeSeconds(epoch).LocalDateTime;
            return DateTime.TryParse(s, Us, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
        }

        public static string Now() => DateTime.Now.ToString(DateTimeFormat, Us);
        public static string Cut(string s, int n) => s.Length <= n ? s : s.Substring(0, n) + "…";

        public static JsonObject Clone(JsonObject o) => (JsonObject)o.DeepClone();

        public static JsonArray Arr(IEnumerable<JsonNode> items)
        {
            var a = new JsonArray();
            foreach (var i in items) a.Add(i?.Parent != null ? i.DeepClone() : i);
            return a;
        }

        public static JsonArray Strings(IEnumerable<string> items) => Arr(items.Select(s => (JsonNode)JsonValue.Create(s)));

        /// <summary>True when any of the keys of o contains the text (case-insensitive).</summary>
        public static bool Matches(JsonObject o, string text, params string[] keys)
        {
            if (string.IsNullOrWhiteSpace(text)) return true;
            var ks = keys.Length > 0 ? keys : o.Select(kv => kv.Key).ToArray();
            return ks.Any(k => S(o, k).Contains(text.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static bool InBounds(double lat, double lng, double swLat, double swLng, double neLat, double neLng)
        {
            if (double.IsNaN(swLat) || double.IsNaN(neLat) || double.IsNaN(swLng) || double.IsNaN(neLng)) return true;
            return lat >= Math.Min(swLat, neLat) && lat <= Math.Max(swLat, neLat) && lng >= Math.Min(swLng, neLng) && lng <= Math.Max(swLng, neLng);
        }

        /// <summary>Page of a list (1-based page, rp rows) and the page count.</summary>
        public static (List<T> rows, int maxPages) Page<T>(IList<T> all, int page, int rp)
        {
            if (rp <= 0) rp = 10;
            if (page <= 0) page = 1;
            var max = Math.Max(1, (all.Count + rp - 1) / rp);
            return (all.Skip((page - 1) * rp).Take(rp).ToList(), max);
        }
    }

    /// <summary>Writes small solid-colour PNG images (pin icons, avatars, thumbnails).</summary>
    internal static class Png
    {
        public static (byte r, byte g, byte b) ColorFor(string key)
        {
            int h = 17;
            foreach (var c in key ?? "") h = h * 31 + c;
            return ((byte)(64 + (h & 127)), (byte)(64 + ((h >> 7) & 127)), (byte)(64 + ((h >> 14) & 127)));
        }

        public static (byte r, byte g, byte b) Hex(string hex, (byte, byte, byte) def)
        {
            hex = (hex ?? "").TrimStart('#');
            if (hex.Length < 6 || !int.TryParse(hex.Substring(0, 6), NumberStyles.HexNumber, null, out var v)) return def;
            return ((byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public static byte[] Solid(int w, int h, (byte r, byte g, byte b) c)
        {
            var raw = new byte[h * (1 + w * 3)];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = y * (1 + w * 3) + 1 + x * 3;
                    raw[i] = c.r; raw[i + 1] = c.g; raw[i + 2] = c.b;
                }
            using var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BE(ihdr, 0, w); BE(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(ms, "IHDR", ihdr);
            using (var z = new MemoryStream())
            {
                using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
                Chunk(ms, "IDAT", z.ToArray());
            }
            Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        private static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; BE(len, 0, data.Length); s.Write(len);
            var td = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, td, 4, data.Length);
            s.Write(td);
            var crc = new byte[4]; BE(crc, 0, (int)Crc(td)); s.Write(crc);
        }

        private static uint Crc(byte[] d)
        {
            uint c = 0xffffffff;
            foreach (var b in d)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xffffffff;
        }
    }
}
