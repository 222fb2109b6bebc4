// Stand-in of the Radar geocoding service (https://api.radar.io/v1/): forward geocoding, reverse geocoding and
// autocomplete, as the app's MapsRadarAPI asks for them, served by the backend stand-in (the host map sends api.radar.io
// here; its paths start with v1/). It answers from the addresses the backend holds: pins, customers and jobs, homeowners,
// and the seed's "geocoding" list of streets (house numbers placed along them) and places (towns, each with a reach).
// The key in the Authorization header must be the seed config's radarApiKey.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static Server.Util;

namespace Server
{
    internal static class Radar
    {
        /// <summary>How far (metres) from a known address or street a point still gets a street address.</summary>
        const double AddressReach = 100;

        /// <summary>One answerable address: a record, a number on a seed street, or a place (a town: no street).</summary>
        sealed class Spot
        {
            public string Number = "", Street = "", City = "", County = "", StateCode = "", StateName = "", Zip = "", Layer = "address";
            public double Lat, Lon, Distance = double.NaN, Reach;
        }

        public static void Register(Backend b)
        {
            b.Map("v1/geocode/forward", r => Answer(r, "query", () => Find(r.S, r.Q("query"), false, double.NaN, double.NaN)));
            b.Map("v1/geocode/reverse", r => Answer(r, "coordinates", () =>
            {
                var (lat, lon) = Point(r.Q("coordinates"));
                return double.IsNaN(lat) ? null : Nearest(r.S, lat, lon);
            }));
            b.Map("v1/search/autocomplete", r => Answer(r, "query", () =>
            {
                var (lat, lon) = Point(r.Q("near"));
                var layers = r.Q("layers").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                return Find(r.S, r.Q("query"), true, lat, lon).Where(s => layers.Length == 0 || layers.Contains(s.Layer)).Take(r.Int("limit", 10)).ToList();
            }));
        }

        /// <summary>Radar's answers: 401 without the right key, 400 without the parameter, else the addresses found.</summary>
        static Reply Answer(Req r, string param, Func<List<Spot>> find)
        {
            var key = r.S.Doc("config")?["radarApiKey"]?.ToString() ?? "";
            if (key == "" || r.Http.Request.Headers.Authorization.ToString() != key) return Meta(401, "Unauthorized");
            var found = r.Q(param).Trim() == "" ? null : find();
            if (found == null) return Meta(400, "Bad request: " + param + " is missing or not valid");
            var json = new JsonObject { ["meta"] = new JsonObject { ["code"] = 200 }, ["addresses"] = new JsonArray() };
            foreach (var s in found) json["addresses"].AsArray().Add(Json(s));
            return Reply.Json(json);
        }

        static Reply Meta(int code, string message) => Reply.Json(new JsonObject { ["meta"] = new JsonObject { ["code"] = code, ["message"] = message } }, code);

        static JsonObject Json(Spot s)
        {
            var label = (s.Number + " " + s.Street).Trim();
            var o = new JsonObject
            {
                ["latitude"] = Math.Round(s.Lat, 6), ["longitude"] = Math.Round(s.Lon, 6),
                ["geometry"] = new JsonObject { ["type"] = "Point", ["coordinates"] = new JsonArray(Math.Round(s.Lon, 6), Math.Round(s.Lat, 6)) },
                ["country"] = "United States", ["countryCode"] = "US", ["county"] = s.County, ["city"] = s.City, ["state"] = s.StateName == "" ? s.StateCode : s.StateName,
                ["stateCode"] = s.StateCode, ["postalCode"] = s.Zip, ["layer"] = s.Layer,
                ["formattedAddress"] = (label == "" ? "" : label + ", ") + s.City + ", " + s.StateCode + " " + s.Zip + " US",
            };
            if (s.Number != "") o["number"] = s.Number;
            if (s.Street != "") { o["street"] = s.Street; o["addressLabel"] = label; }
            if (!double.IsNaN(s.Distance)) o["distance"] = Math.Round(s.Distance);
            return o;
        }

        // ---------------- the addresses held ----------------

        static IEnumerable<Spot> Records(Store s) =>
            s.Items("pins").Select(o => Of(o, "address1", "city", "county", "state", "zip", "latitude", "longitude"))
                .Concat(s.Items("customers").Concat(s.Items("jobs")).Select(o => Of(o, "address", "city", "county", "state", "zip", "latitude", "longitude")))
                .Concat(s.Items("homeowners").Select(o => Of(o, "ADDRESS", "CITY", "COUNTY", "STATE", "ZIP", "LATITUDE", "LONGITUDE")))
                .Where(x => x != null).Select(x => Named(s, x));

        /// <summary>Gives an address its state's full name, as the seed's places tell it.</summary>
        static Spot Named(Store s, Spot x)
        {
            x.StateName = Places(s).FirstOrDefault(p => p.StateCode == x.StateCode)?.StateName ?? "";
            return x;
        }

        /// <summary>A record's address split into number and street; null without an address or a position.</summary>
        static Spot Of(JsonObject o, string address, string city, string county, string state, string zip, string lat, string lon)
        {
            var a = Title(S(o, address).Trim());
            double la = D(o, lat), lo = D(o, lon);
            if (a == "" || double.IsNaN(la) || double.IsNaN(lo) || la == 0 && lo == 0) return null;
            var sp = a.IndexOf(' ');
            bool numbered = sp > 0 && char.IsDigit(a[0]);
            return new Spot
            {
                Number = numbered ? a.Substring(0, sp) : "", Street = numbered ? a.Substring(sp + 1) : a, City = Title(S(o, city)), County = Title(S(o, county)),
                StateCode = S(o, state).ToUpperInvariant(), Zip = S(o, zip), Lat = la, Lon = lo,
            };
        }

        /// <summary>Text kept in capitals ("907 W 12TH ST") reads as a label does ("907 W 12th St").</summary>
        static string Title(string t) => t.Any(char.IsLower) ? t : string.Join(' ', t.ToLowerInvariant().Split(' ').Select(w => w == "" ? w : char.ToUpperInvariant(w[0]) + w[1..]));

        static JsonObject Geo(Store s) => s.Doc("geocoding") as JsonObject;

        static IEnumerable<JsonObject> Streets(Store s) => (Geo(s)?["streets"] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

        /// <summary>The seed's places: towns, each answered within its reach (metres).</summary>
        static IEnumerable<Spot> Places(Store s) => (Geo(s)?["places"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(o => new Spot
        {
            City = S(o, "city"), County = S(o, "county"), StateCode = S(o, "state"), Zip = S(o, "zip"), Layer = "locality",
            Lat = D(o, "latitude"), Lon = D(o, "longitude"), StateName = S(o, "stateName"), Reach = D(o, "radius"),
        });

        /// <summary>The point of a seed street at the fraction t of its length from its "from" end, with its house number.</summary>
        static Spot Along(JsonObject st, double t, bool numbered = true)
        {
            JsonNode a = st["from"], b = st["to"];
            double n = D(a, "number") + t * (D(b, "number") - D(a, "number"));
            return new Spot
            {
                Number = numbered ? ((int)Math.Round(n)).ToString(CultureInfo.InvariantCulture) : "", Street = S(st, "street"), City = S(st, "city"),
                County = S(st, "county"), StateCode = S(st, "state"), Zip = S(st, "zip"), Layer = numbered ? "address" : "street",
                Lat = D(a, "latitude") + t * (D(b, "latitude") - D(a, "latitude")), Lon = D(a, "longitude") + t * (D(b, "longitude") - D(a, "longitude")),
            };
        }

        // ---------------- reverse: the nearest address, else the town ----------------

        static List<Spot> Nearest(Store s, double lat, double lon)
        {
            var near = Records(s).Concat(Streets(s).Select(st => Named(s, Along(st, Projection(st, lat, lon)))))
                .Select(x => { x.Distance = Metres(lat, lon, x.Lat, x.Lon); return x; })
                .Where(x => x.Distance <= AddressReach).OrderBy(x => x.Distance).FirstOrDefault()
                ?? Places(s).Select(x => { x.Distance = Metres(lat, lon, x.Lat, x.Lon); return x; })
                .Where(x => x.Distance <= x.Reach).OrderBy(x => x.Distance).FirstOrDefault();
            return near == null ? new List<Spot>() : new List<Spot> { near };
        }

        /// <summary>Where along the street (0 = its "from" end, 1 = its "to" end) the point's nearest point lies.</summary>
        static double Projection(JsonObject st, double lat, double lon)
        {
            JsonNode a = st["from"], b = st["to"];
            double k = Math.Cos(D(a, "latitude") * Math.PI / 180);
            double ax = D(a, "longitude") * k, ay = D(a, "latitude"), bx = D(b, "longitude") * k - ax, by = D(b, "latitude") - ay;
            double t = ((lon * k - ax) * bx + (lat - ay) * by) / (bx * bx + by * by);
            return Math.Clamp(t, 0, 1);
        }

        static double Metres(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        static (double lat, double lon) Point(string text)
        {
            var p = text.Split(',');
            return p.Length == 2 && !double.IsNaN(ParseD(p[0].Trim())) && !double.IsNaN(ParseD(p[1].Trim())) ? (ParseD(p[0].Trim()), ParseD(p[1].Trim())) : (double.NaN, double.NaN);
        }

        // ---------------- forward and autocomplete: the words of the query ----------------

        static readonly Dictionary<string, string> Short = new()
        {
            ["street"] = "st", ["avenue"] = "ave", ["drive"] = "dr", ["boulevard"] = "blvd", ["road"] = "rd", ["lane"] = "ln",
            ["west"] = "w", ["east"] = "e", ["north"] = "n", ["south"] = "s", ["usa"] = "us",
        };

        static List<string> Words(params string[] texts) => Regex.Split(string.Join(' ', texts).ToLowerInvariant(), "[^a-z0-9]+")
            .Where(w => w != "").Select(w => Short.TryGetValue(w, out var s) ? s : w).ToList();

        /// <summary>
        /// Every address whose words hold all the query's words (the last one may be cut short while typing), the closest fits
        /// first: a record, a numbered house on a seed street (the query's number within the street's range), a place.
        /// </summary>
        static List<Spot> Find(Store s, string query, bool typing, double lat, double lon)
        {
            var q = Words(query);
            var found = new List<(Spot spot, int extra)>();
            List<string> WordsOf(Spot x) => Words(x.Number, x.Street, x.City, x.County, x.StateName, x.StateCode, x.Zip, "US United States");
            void Try(Spot x, List<string> rest)
            {
                var words = WordsOf(x);
                bool Fits(string w, int i) => words.Contains(w) || typing && i == rest.Count - 1 && words.Any(v => v.StartsWith(w, StringComparison.Ordinal));
                if (rest.Where((w, i) => !Fits(w, i)).Any()) return;
                if (!double.IsNaN(lat)) x.Distance = Metres(lat, lon, x.Lat, x.Lon);
                found.Add((x, words.Distinct().Count(w => !rest.Contains(w))));
            }
            foreach (var x in Records(s)) Try(x, q);
            foreach (var st in Streets(s))
            {
                var words = WordsOf(Named(s, Along(st, 0.5, false)));
                var number = q.FirstOrDefault(w => !words.Contains(w) && int.TryParse(w, out _));
                double from = D(st["from"], "number"), to = D(st["to"], "number");
                double t = number == null ? 0.5 : (int.Parse(number) - from) / (to - from);
                if (t >= 0 && t <= 1) Try(Named(s, Along(st, t, number != null)), q.Where(w => w != number).ToList());
            }
            foreach (var p in Places(s)) Try(p, q);
            return found.GroupBy(f => (f.spot.Number + " " + f.spot.Street + " " + f.spot.City + " " + f.spot.StateCode).ToLowerInvariant()).Select(g => g.First())
                .OrderBy(f => f.extra).ThenBy(f => f.spot.Distance).Select(f => f.spot).ToList();
        }
    }
}
