// Stand-in of the company backend: login sessions (JSESSIONID cookie) and auth tokens (authtoken cookie).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public sealed class Session
    {
        public string Id;
        public string Token;
        public string UserUuid;
        public DateTime Created;
        public DateTime LastSeen;
        public bool Ended;
    }

    /// <summary>
    /// Open sessions. A request is in a session when its JSESSIONID cookie, or its authtoken cookie,
    /// names a session younger than <see cref="Lifetime"/>. The literal placeholder cookie
    /// "&lt;SESSION_COOKIE&gt;" (sent by the app's APIcaller) counts as the latest open session.
    /// A token stays valid for a token login until its user logs out.
    /// </summary>
    public sealed class Sessions
    {
        public TimeSpan Lifetime { get; set; } = TimeSpan.FromHours(12);
        private readonly List<Session> _all = new();

        public IReadOnlyList<Session> All { get { lock (_all) return _all.ToList(); } }

        public Session Open(string userUuid, string token = null)
        {
            var s = new Session { Id = Guid.NewGuid().ToString("N").ToUpperInvariant(), Token = token ?? Guid.NewGuid().ToString("N"), UserUuid = userUuid, Created = DateTime.UtcNow, LastSeen = DateTime.UtcNow };
            lock (_all) _all.Add(s);
            return s;
        }

        public void End(Session s)
        {
            lock (_all)
                foreach (var o in _all.Where(o => o.Token == s.Token)) o.Ended = true;
        }

        /// <summary>Makes every session look older than the lifetime (for tests).</summary>
        public void ExpireAll()
        {
            lock (_all) foreach (var s in _all) s.Created = DateTime.MinValue;
        }

        private bool Fresh(Session s) => !s.Ended && DateTime.UtcNow - s.Created < Lifetime;

        public Session Resolve(HttpRequest req)
        {
            var cookies = ParseCookies(req.Headers["Cookie"].ToString());
            lock (_all)
            {
                Session s = null;
                if (cookies.TryGetValue("JSESSIONID", out var id)) s = _all.FirstOrDefault(x => x.Id == id);
                if (s == null && cookies.TryGetValue("authtoken", out var tok)) s = _all.LastOrDefault(x => x.Token == tok && Fresh(x));
                if (s == null && cookies.ContainsKey("<SESSION_COOKIE>")) s = _all.LastOrDefault(Fresh);
                if (s == null || !Fresh(s)) return null;
                s.LastSeen = DateTime.UtcNow;
                return s;
            }
        }

        public static Dictionary<string, string> ParseCookies(string header)
        {
            var d = new Dictionary<string, string>();
            foreach (var part in (header ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var p = part.Trim();
                if (p.Length == 0) continue;
                var eq = p.IndexOf('=');
                if (eq < 0) d[p] = "";
                else d[p.Substring(0, eq).Trim()] = p.Substring(eq + 1).Trim();
            }
            return d;
        }
    }
}
