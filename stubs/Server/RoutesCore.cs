// Stand-in of the company backend: login, load balancer, init, menu, pins, areas, customers and jobs,
// appointments, My Day, lists and filters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using static Server.Util;

namespace Server
{
    internal static partial class Routes
    {
        public static void Register(Backend b)
        {
            RegisterCore(b);
            RegisterWork(b);
            RegisterStats(b);
            RegisterLegacy(b);
        }

        private static void RegisterCore(Backend b)
        {
            b.Map("maps/loadbalance.jsp", r => Reply.Json(new JsonObject { ["url"] = "server2.appserver.example" }).Cookie("AWSALB", Store.NewId().Replace("-", "")));
            b.Map("login_cmd.jsp", r => r.Cmd switch
            {
                "logout" => Logout(r),
                "ping" => Reply.Json(new JsonObject { ["status"] = true }),
                _ => Login(r),
            });
            b.Map("mobile/init.jsp", Init);
            b.Map("mobile/menu.jsp", r => Reply.Json(r.S.Doc("menu")?.DeepClone() ?? new JsonArray()));
            b.Map("mobile/menu_dropdown.jsp", r => Reply.Json(r.S.Doc("menuDropdown")?.DeepClone() ?? new JsonObject { ["dropdown"] = new JsonArray(), ["default"] = "" }));
            b.Map("modules/crm/canvaslead_cmd.jsp", r => r.Cmd switch
            {
                "map" => PinsMap(r),
                "fetch" => PinFetch(r),
                "insert" => PinSave(r, true),
                "update" => PinSave(r, false),
                "move" => PinMove(r),
                "delete" => PinDelete(r),
                "list" => PinList(r),
                _ => Unknown(r),
            });
            b.Map("mobile/modules/crm/pin_history.jsp", r => Reply.Json(new JsonObject { ["data"] = Arr(r.S.Items("pinHistory").Where(h => S(h, "parentUuid") == r.Q("parent_uuid")).Reverse().Take(r.Int("rp", 20))) }));
            b.Map("modules/crm/canvasarea_cmd.jsp", r => r.Cmd switch
            {
                "map" => AreasMap(r),
                "save" => AreaSave(r),
                "update_descript" => AreaDescript(r),
                "list" => AreaList(r),
                "delete" => AreaDelete(r, r.Q("key")),
                _ => Unknown(r),
            });
            b.Map("deleteArea", r => AreaDelete(r, r.Q("uuid")));
            b.Map("modules/plugins/solar/area_cmd.jsp", r => Reply.Json(new JsonObject
            {
                ["areas"] = Arr(r.S.Items("solarAreas").Where(a => InBounds(D(a, "lat"), D(a, "lng"), r.Dbl("sw_lat"), r.Dbl("sw_lng"), r.Dbl("ne_lat"), r.Dbl("ne_lng")))),
            }));
            b.Map("modules/crm/geo_cmd.jsp", GeoLookup);
            b.Map("modules/crm/canvas_adv_cmd.jsp", r => r.Cmd switch
            {
                "fetch_customer" => Reply.Json(CustomerView(r, r.Q("key"), false)),
                "fetch_job" => Reply.Json(CustomerView(r, r.Q("key"), true)),
                "filter_appt_types" => Reply.Json(r.S.Doc("filterApptTypes")?.DeepClone() ?? new JsonObject()),
                "filter_job_types" => Reply.Json(r.S.Doc("filterJobTypes")?.DeepClone() ?? new JsonObject()),
                "list_status" => Reply.Json(new JsonObject { ["statuses"] = Strings(Statuses(r, r.Q("type")).Select(s => S(s, "label"))) }),
                "update_date" => UpdateDates(r),
                "myday_count" => MyDayCount(r),
                "list_customers" => ApptList(r),
                "gps_trail" => Reply.Json(Arr(r.S.Items("gpsTrail").Where(p => (S(p, "user") == r.Q("user") || r.Q("user") == "") && ParseDate(S(p, "time")).Date == ParseDate(r.Q("date")).Date).Select(p => (JsonNode)new JsonObject { ["lat"] = D(p, "lat"), ["lng"] = D(p, "lng") }))),
                _ => Unknown(r),
            });
            b.Map("mobile/modules/myday/myday_cmd.jsp", r => r.Cmd switch
            {
                "list" => MyDaySchedule(r),
                "group_in" or "group_out" => GroupCheck(r),
                _ => Unknown(r),
            });
            b.Map("mobile/modules/myday/myday_native.jsp", MyDayNative);
            b.Map("mobile/modules/myday/results_cmd.jsp", r =>
            {
                var c = EnsureCustomer(r, r.Q("key"));
                if (c == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown customer" });
                c["status"] = r.Q("status");
                // the needs-update rule reads the appointment's status: the job the editor's card shows
                var j = r.S.Find("jobs", r.Q("key")) ?? LatestJob(r, c);
                if (j != null) j["appt_status"] = r.Q("status");
                AddNote(r, S(c, "uuid"), "Status changed to " + r.Q("status") + (r.Q("comments") == "" ? "" : ": " + r.Q("comments")), "S");
                return Reply.Ok();
            });
            b.Map("mobile/modules/myday/job_checkin_cmd.jsp", r =>
            {
                var j = r.S.Find("jobs", r.Q("key"));
                if (j != null) { j["checkin_mode"] = r.Q("mode"); j["checkin_time"] = Now(); }
                return Reply.Json(new JsonObject { ["status"] = j != null, ["mode"] = r.Q("mode") });
            });
            b.Map("mobile/modules/myday/group_checkin_cmd.jsp", GroupCheckinInit);
            b.Map("mobile/modules/dispatch/job_summary_cmd.jsp", JobSummary);
            b.Map("modules/calendar/cal_slot_cmd.jsp", Calendar);
            // Generic module lists of the menu and the APIcaller list screens.
            foreach (var m in ModuleNames) b.Map(m.path, r => ModuleCmd(r, m.kind));
        }

        private static Reply Unknown(Req r)
        {
            Console.Error.WriteLine($"[server] unknown cmd '{r.Cmd}' on {r.Path}");
            return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown cmd " + r.Cmd }, 404);
        }

        // ---------------- login ----------------

        private static Reply Login(Req r)
        {
            string user = FirstOf(r, "username", "email", "login", "user");
            string pass = FirstOf(r, "password", "pass", "pwd");
            string token = FirstOf(r, "authToken", "authtoken", "token", "hash");
            if (token == "" && Sessions.ParseCookies(r.Http.Request.Headers["Cookie"].ToString()).TryGetValue("authtoken", out var ct) && pass == "") token = ct;
            JsonObject u = null;
            string reuseToken = null;
            if (pass != "")
                u = r.S.Items("users").FirstOrDefault(x => string.Equals(S(x, "email"), user.Trim(), StringComparison.OrdinalIgnoreCase) && S(x, "password") == pass);
            else if (token != "")
            {
                var old = r.Backend.Sessions.All.LastOrDefault(x => !x.Ended && (x.Token == token || Hash(x.Token) == token));
                u = old == null ? null : r.S.Find("users", old.UserUuid);
                if (u != null && user != "" && !string.Equals(S(u, "email"), user.Trim(), StringComparison.OrdinalIgnoreCase)) u = null;
                reuseToken = old?.Token;
            }
            if (u == null)
                return Reply.Json(new JsonObject { ["status"] = false, ["statusText"] = token != "" && pass == "" ? "Session token not valid" : "Invalid email or password" });
            if (Util.B(u, "expired"))
                return Reply.Json(new JsonObject { ["status"] = false, ["expired"] = true, ["statusText"] = "Your account has expired" });
            var s = r.Backend.Sessions.Open(S(u, "uuid"), reuseToken);
            return Reply.Json(new JsonObject
            {
                ["status"] = true,
                ["statusText"] = "OK",
                ["pretty"] = false,
                ["user_uuid"] = S(u, "uuid"),
                ["schema"] = "sysalin",
                ["baseUrl"] = "https://server2.appserver.example/sysalin",
                ["authToken"] = s.Token,
                ["hash"] = Hash(s.Token),
                ["defaultPage"] = "map",
                ["theme"] = "default",
            }).Cookie("JSESSIONID", s.Id).Cookie("authtoken", s.Token);
        }

        private static string Hash(string token) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("sysalin:" + token))).ToLowerInvariant();

        private static Reply Logout(Req r)
        {
            if (r.Session != null) r.Backend.Sessions.End(r.Session);
            return Reply.Json(new JsonObject { ["status"] = true, ["statusText"] = "Logged out" }).Cookie("JSESSIONID", "").Cookie("authtoken", "");
        }

        private static string FirstOf(Req r, params string[] names)
        {
            foreach (var n in names) { var v = r.Q(n); if (v != "") return v; }
            return "";
        }

        // ---------------- init ----------------

        /// <summary>The start-up data of the signed-in user (keys as agreed in /work/coord/init.md §7).</summary>
        private static Reply Init(Req r)
        {
            var me = r.User;
            bool manager = S(me, "role") is "admin" or "manager";
            var config = (r.S.Doc("config") as JsonObject)?.DeepClone() as JsonObject ?? new JsonObject();
            config["defaultAssigneeUuid"] ??= r.UserUuid;
            return Reply.Json(new JsonObject
            {
                ["expired"] = Util.B(me, "expired"),
                ["expiredText"] = "Your account has expired. Please contact your administrator.",
                ["user_uuid"] = r.UserUuid,
                ["users"] = Arr(r.S.Items("users").Select(u => (JsonNode)UserView(u))),
                ["teams"] = Arr(r.S.Items("teams").Select(t => (JsonNode)new JsonObject
                {
                    ["uuid"] = S(t, "uuid"),
                    ["label"] = S(t, "label"),
                    ["users"] = Strings(r.S.Items("users").Where(u => S(u, "team") == S(t, "uuid")).Select(u => S(u, "uuid"))),
                })),
                ["pinTypes"] = r.S.Doc("pinTypes")?.DeepClone() ?? new JsonArray(),
                ["customFields"] = r.S.Doc("customFields")?.DeepClone() ?? new JsonArray(),
                ["permissions"] = new JsonObject { ["areaManager"] = manager, ["canDelete"] = manager, ["onlyDropInArea"] = false, ["canAssign"] = true },
                ["config"] = config,
                ["superlative"] = new JsonObject { ["allowed"] = false, ["theme"] = "", ["latestValue"] = "" },
            });
        }

        /// <summary>A user as the app's user parser reads it (no password).</summary>
        private static JsonObject UserView(JsonObject u)
        {
            if (u == null) return new JsonObject();
            var v = new JsonObject();
            foreach (var k in new[] { "uuid", "firstname", "lastname", "label", "email", "role", "team", "color", "pinColor", "phone", "title" })
                v[k] = S(u, k);
            if (S(v, "label") == "") v["label"] = (S(u, "firstname") + " " + S(u, "lastname")).Trim();
            v["img"] = "img/user-" + S(u, "uuid") + ".png";
            v["sales"] = Util.B(u, "sales");
            v["setter"] = Util.B(u, "setter");
            return v;
        }

        private static string UserLabel(Req r, string uuid) => S(r.S.Find("users", uuid), "label") is var l && l != "" ? l : (S(r.S.Find("users", uuid), "firstname") + " " + S(r.S.Find("users", uuid), "lastname")).Trim();

        // ---------------- pins ----------------

        private static readonly HashSet<string> PinMeta = new() { "cmd", "unity", "format", "native", "key", "lat", "lng", "lon", "zoom", "req_time", "mobile" };

        private static Reply PinsMap(Req r)
        {
            double swLat = r.Dbl("sw_lat"), swLng = r.Dbl("sw_lng"), neLat = r.Dbl("ne_lat"), neLng = r.Dbl("ne_lng");
            var f = new Dictionary<string, List<string>>();
            if (r.Body is JsonObject body)
                foreach (var kv in body) if (kv.Value is JsonArray a) f[kv.Key] = a.Select(x => x?.ToString() ?? "").ToList();
            foreach (var k in new[] { "pinType", "setter", "salesRep", "appt_start", "appt_end", "pin_start", "pin_end", "cust_start", "cust_end", "my_day", "job_status", "appt_status" })
                if (!f.ContainsKey(k) && r.All(k).Count > 0) f[k] = r.All(k);
            var result = new JsonArray();
            foreach (var p in r.S.Items("pins"))
            {
                if (!InBounds(D(p, "latitude"), D(p, "longitude"), swLat, swLng, neLat, neLng)) continue;
                if (!PinPasses(r, p, f)) continue;
                result.Add(PinView(r, p));
            }
            foreach (var u in r.S.Items("users").Where(u => u["latitude"] != null && S(u, "uuid") != r.UserUuid))
            {
                if (!InBounds(D(u, "latitude"), D(u, "longitude"), swLat, swLng, neLat, neLng)) continue;
                result.Add(new JsonObject
                {
                    ["uuid"] = S(u, "uuid"), ["status"] = "user", ["address1"] = "img/user-" + S(u, "uuid") + ".png",
                    ["lastname"] = UserLabel(r, S(u, "uuid")), ["firstname"] = S(u, "color") == "" ? "#3366CC" : S(u, "color"),
                    ["latitude"] = D(u, "latitude"), ["longitude"] = D(u, "longitude"),
                });
            }
            return Reply.Json(result);
        }

        private static bool PinPasses(Req r, JsonObject p, Dictionary<string, List<string>> f)
        {
            bool In(string key, string value) => !f.TryGetValue(key, out var l) || l.Count == 0 || l.Contains(value);
            DateTime Date(string key) => f.TryGetValue(key, out var l) && l.Count > 0 ? ParseDate(l[0]) : DateTime.MinValue;
            bool Between(string value, string start, string end)
            {
                var s = Date(start); var e = Date(end);
                if (s == DateTime.MinValue && e == DateTime.MinValue) return true;
                var d = ParseDate(value);
                if (d == DateTime.MinValue) return false;
                return (s == DateTime.MinValue || d >= s) && (e == DateTime.MinValue || d < e.AddDays(1));
            }
            var status = S(p, "status");
            if (f.TryGetValue("pinType", out var types) && types.Count > 0 && !types.Contains(status) && !types.Contains(S(p, "status2"))) return false;
            if (!In("setter", S(p, "createUserUuid")) || !In("salesRep", S(p, "assignedUuid"))) return false;
            if (!Between(S(p, "apptTime"), "appt_start", "appt_end") || !Between(S(p, "createTime"), "pin_start", "pin_end")) return false;
            var job = JobOfPin(r, p);
            if (f.ContainsKey("job_status") && !In("job_status", S(job, "status"))) return false;
            if (f.ContainsKey("appt_status") && !In("appt_status", S(job, "appt_status"))) return false;
            return true;
        }

        private static JsonObject JobOfPin(Req r, JsonObject p)
        {
            var c = r.S.Find("customers", S(p, "cid")) ?? r.S.Find("customers", S(p, "uuid"), "pinUuid");
            return LatestJob(r, c);
        }

        /// <summary>The customer's latest job (none without a customer).</summary>
        private static JsonObject LatestJob(Req r, JsonObject c) => c == null ? null : r.S.Items("jobs").LastOrDefault(j => S(j, "customerUuid") == S(c, "uuid"));

        private static JsonObject PinView(Req r, JsonObject p)
        {
            var v = Clone(p);
            if (S(v, "label") == "")
            {
                var t = FindPinType(r.S.Doc("pinTypes") as JsonArray, S(p, "status"));
                v["label"] = t == null ? S(p, "status") : S(t, "label");
            }
            v["gotAddress"] = S(p, "address1") != "" || S(p, "city") != "";
            v["createUserId"] = UserLabel(r, S(p, "createUserUuid"));
            if (S(v, "click") == "") v["click"] = "index.jsp?page=modules/crm/lead.jsp%3Fkey=" + S(p, "uuid");
            return v;
        }

        private static JsonObject FindPinType(JsonArray types, string code)
        {
            if (types == null) return null;
            foreach (var t in types.OfType<JsonObject>())
            {
                if (S(t, "code") == code) return t;
                if (t["pins"] is JsonArray sub && FindPinType(sub, code) is { } st) return st;
            }
            return null;
        }

        private static Reply PinFetch(Req r)
        {
            var p = r.S.Find("pins", r.Q("uuid") != "" ? r.Q("uuid") : r.Q("key"));
            return Reply.Json(p == null ? new JsonObject() : PinView(r, p));
        }

        private static Reply PinSave(Req r, bool insert)
        {
            var uuid = FirstOf(r, "uuid", "key", "id");
            var p = r.S.Find("pins", uuid);
            if (p == null && !insert) return Reply.Text("Error: pin not found");
            bool created = p == null;
            if (p == null)
            {
                p = new JsonObject { ["uuid"] = uuid == "" ? Store.NewId() : uuid, ["createUserUuid"] = r.UserUuid, ["createTime"] = DateTime.UtcNow.ToString(DateTimeFormat, Us), ["status"] = "" };
                r.S.Add("pins", p);
            }
            foreach (var (k, v) in r.Params())
            {
                if (PinMeta.Contains(k) || k == "uuid") continue;
                p[k] = v;
            }
            foreach (var (alias, key) in new[] { ("lat", "latitude"), ("lng", "longitude"), ("lon", "longitude") })
                if (r.Q(alias) != "" && r.Q(key) == "") p[key] = r.Q(alias);
            foreach (var k in new[] { "latitude", "longitude", "userLatitude", "userLongitude" })
                if (p[k] != null && !double.IsNaN(D(p, k))) p[k] = D(p, k);
            // Pin and appointment times are kept in UTC (the app shifts them to the device's zone).
            if (created && long.TryParse(r.Q("req_time"), out var ms) && ms > 0) p["createTime"] = DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.ToString(DateTimeFormat, Us);
            if (S(p, "createUserUuid") == "") p["createUserUuid"] = r.UserUuid;
            r.S.List("pinHistory").Add(new JsonObject
            {
                ["uuid"] = Store.NewId(), ["parentUuid"] = S(p, "uuid"), ["canvasser_name"] = UserLabel(r, r.UserUuid),
                ["status"] = S(p, "status"), ["status2"] = S(p, "status2"), ["distance"] = "0 ft", ["create_ts"] = Now(),
            });
            return Reply.Json(new JsonObject { ["status"] = true, ["result"] = created ? "inserted" : "updated", ["uuid"] = S(p, "uuid") });
        }

        private static Reply PinMove(Req r)
        {
            var p = r.S.Find("pins", r.Q("key"));
            if (p == null) return Reply.Text("Error: pin not found");
            p["latitude"] = r.Dbl("lat", D(p, "latitude"));
            p["longitude"] = r.Dbl("lng", D(p, "longitude"));
            return Reply.Json(new JsonObject { ["status"] = true, ["result"] = "moved" });
        }

        private static Reply PinDelete(Req r)
        {
            if (!r.S.Remove("pins", r.Q("key"))) return Reply.Text("Error: pin not found");
            return Reply.Json(new JsonObject { ["status"] = true, ["result"] = "deleted" });
        }

        /// <summary>The pin list screen: filters, search, sort and paging.</summary>
        private static Reply PinList(Req r)
        {
            var pinFilters = r.Params().Where(kv => System.Text.RegularExpressions.Regex.IsMatch(kv.Key, @"^pins\d*1$") && kv.Value != "").Select(kv => kv.Value).ToHashSet();
            var rows = r.S.Items("pins").Where(p =>
            {
                if (pinFilters.Count > 0 && !pinFilters.Contains(S(p, "status"))) return false;
                if (r.Q("uuid_user") != "" && S(p, "createUserUuid") != r.Q("uuid_user")) return false;
                if (r.Q("rep") != "" && S(p, "assignedUuid") != r.Q("rep")) return false;
                if (!InPlace(r, p)) return false;
                if (!DateIn(S(p, "createTime"), r.Q("start_date"), r.Q("end_date"))) return false;
                if (!DateIn(S(p, "apptTime"), r.Q("appt_start_date"), r.Q("appt_end_date"))) return false;
                var qt = r.Q("qtype");
                return Matches(p, r.Q("query"), qt == "" ? new[] { "firstname", "lastname", "address1", "city" } : new[] { qt == "address" ? "address1" : qt });
            });
            var sort = r.Q("sortname") switch { "" => "createTime", var s => s };
            var list = (sort.Contains("Time") ? rows.OrderBy(p => ParseDate(S(p, sort))) : rows.OrderBy(p => S(p, sort), StringComparer.OrdinalIgnoreCase)).ToList();
            if (r.Q("sortorder") == "desc") list.Reverse();
            var (page, max) = Page(list, r.Int("page", 1), r.Int("rp", 10));
            return Reply.Json(new JsonObject
            {
                ["items"] = Arr(page.Select(p => (JsonNode)new JsonObject
                {
                    ["uuid"] = S(p, "uuid"),
                    ["date"] = S(p, "status"),
                    ["subtitle"] = $"{S(p, "address1")}, {S(p, "city")}, {S(p, "state")} {S(p, "zip")}",
                    ["subtitle2"] = $"Created {DateOnly(S(p, "createTime"))}" + (S(p, "apptTime") == "" ? "" : $" Appt {DateOnly(S(p, "apptTime"))}"),
                    ["title"] = $"{S(p, "firstname")},{S(p, "lastname")}",
                    ["custom2"] = S(p, "latitude"),
                    ["custom3"] = S(p, "longitude"),
                    ["click"] = "index.jsp?page=modules/crm/lead.jsp%3Fkey=" + S(p, "uuid"),
                    ["state"] = S(p, "state"),
                })),
                ["maxPages"] = max,
                ["totalRows"] = list.Count,
            });
        }

        private static string DateOnly(string s) => ParseDate(s) is var d && d != DateTime.MinValue ? d.ToString("MM-dd-yyyy", Us) : "";

        private static bool DateIn(string value, string start, string end)
        {
            var s = ParseDate(start); var e = ParseDate(end);
            if (s == DateTime.MinValue && e == DateTime.MinValue) return true;
            var d = ParseDate(value);
            return d != DateTime.MinValue && (s == DateTime.MinValue || d >= s.Date) && (e == DateTime.MinValue || d < e.Date.AddDays(1));
        }

        // ---------------- canvass areas ----------------

        private static JsonObject AreaView(Req r, JsonObject a)
        {
            var pins = (a["pins"] as JsonArray)?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();
            var lats = pins.Select(p => D(p, "latitude")).ToList();
            var lngs = pins.Select(p => D(p, "longitude")).ToList();
            var users = (a["assignedUsers"] as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new List<string>();
            return new JsonObject
            {
                ["uuid"] = S(a, "uuid"), ["label"] = S(a, "label"), ["descript"] = S(a, "descript"),
                ["assignedTeams"] = S(a, "assignedTeams"), ["createUserUuid"] = S(a, "createUserUuid"),
                ["assignedUsers"] = string.Join(",", users.Select(u => UserLabel(r, u)).Where(l => l != "")),
                ["color"] = S(a, "color") == "" ? "#2E86DE" : S(a, "color"), ["createTime"] = S(a, "createTime"),
                ["latitude"] = lats.Count > 0 ? lats.Min() : 0, ["latitude2"] = lats.Count > 0 ? lats.Max() : 0,
                ["longitude"] = lngs.Count > 0 ? lngs.Min() : 0, ["longitude2"] = lngs.Count > 0 ? lngs.Max() : 0,
                ["pins"] = Arr(pins.Select((p, i) => (JsonNode)new JsonObject
                {
                    ["uuid"] = S(p, "uuid") == "" ? $"{S(a, "uuid")}-{i}" : S(p, "uuid"), ["parentUuid"] = S(a, "uuid"),
                    ["latitude"] = D(p, "latitude"), ["longitude"] = D(p, "longitude"), ["orderNo"] = i,
                })),
            };
        }

        private static Reply AreasMap(Req r)
        {
            double swLat = r.Dbl("sw_lat"), swLng = r.Dbl("sw_lng"), neLat = r.Dbl("ne_lat"), neLng = r.Dbl("ne_lng");
            var list = r.S.Items("areas").Select(a => AreaView(r, a)).Where(v =>
                double.IsNaN(swLat) || !(D(v, "latitude2") < Math.Min(swLat, neLat) || D(v, "latitude") > Math.Max(swLat, neLat) || D(v, "longitude2") < Math.Min(swLng, neLng) || D(v, "longitude") > Math.Max(swLng, neLng)));
            return Reply.Json(Arr(list));
        }

        private static Reply AreaSave(Req r)
        {
            var uuid = r.Q("area0_uuid");
            var a = r.S.Find("areas", uuid) ?? r.S.Add("areas", new JsonObject { ["uuid"] = uuid == "" ? Store.NewId() : uuid, ["createUserUuid"] = r.UserUuid, ["createTime"] = Now(), ["color"] = "#2E86DE" });
            a["label"] = r.Q("area0_label");
            if (r.Has("area0_color")) a["color"] = r.Q("area0_color");
            a["assignedTeams"] = r.Q("area0_team");
            a["assignedUsers"] = Strings(r.All("area0_user_uuid"));
            var pins = new JsonArray();
            for (int i = 0; r.Has($"area0_pin_lat_{i}"); i++)
                pins.Add(new JsonObject { ["latitude"] = r.Dbl($"area0_pin_lat_{i}", 0), ["longitude"] = r.Dbl($"area0_pin_lng_{i}", 0) });
            if (pins.Count > 0) a["pins"] = pins;
            return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(a, "uuid") });
        }

        private static Reply AreaDescript(Req r)
        {
            var a = r.S.Find("areas", r.Q("key"));
            if (a == null) return Reply.Text("Error: area not found");
            a["descript"] = r.Q("descript");
            return Reply.Ok("Description updated");
        }

        private static Reply AreaDelete(Req r, string uuid) =>
            r.S.Remove("areas", uuid) ? Reply.Ok("Area deleted") : Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Area not found" }, 404);

        private static Reply AreaList(Req r)
        {
            var assigned = r.All("assigned"); var teams = r.All("assigned_team");
            var rows = r.S.Items("areas").Where(a =>
            {
                var users = (a["assignedUsers"] as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new();
                // assigned users and assigned teams widen each other: an area of the user or of the team
                if ((assigned.Count > 0 || teams.Count > 0) && !users.Any(assigned.Contains) && !teams.Contains(S(a, "assignedTeams"))) return false;
                return Matches(a, r.Q("query"), "label", "descript");
            }).Select(a => AreaView(r, a)).ToList();
            rows = (r.Q("sortname") is "label" or "title" ? rows.OrderBy(a => S(a, "label")) : rows.OrderBy(a => ParseDate(S(a, "createTime")))).ToList();
            if (r.Q("sortorder") == "desc") rows.Reverse();
            var (page, max) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
            return Reply.Json(new JsonObject
            {
                ["items"] = Arr(page.Select(a => (JsonNode)new JsonObject
                {
                    ["uuid"] = S(a, "uuid"), ["title"] = S(a, "label"), ["subtitle2"] = S(a, "descript"),
                    ["custom4"] = S(a, "assignedUsers"), ["custom5"] = S(a, "assignedTeams"),
                    ["subtitle"] = string.Format(Us, "{0},{1}", (D(a, "latitude") + D(a, "latitude2")) / 2, (D(a, "longitude") + D(a, "longitude2")) / 2),
                    ["date"] = S(a, "createTime"),
                })),
                ["maxPages"] = max, ["totalRows"] = rows.Count,
            });
        }

        private static Reply GeoLookup(Req r)
        {
            var pins = r.S.Items("pins").Concat(r.S.Items("customers")).Where(p => r.Q("state") == "" || S(p, "state").Equals(r.Q("state"), StringComparison.OrdinalIgnoreCase));
            if (r.Has("county"))
                return Reply.Json(Strings(pins.Where(p => S(p, "county").Equals(r.Q("county"), StringComparison.OrdinalIgnoreCase)).Select(p => S(p, "city")).Where(c => c != "").Distinct().OrderBy(c => c)));
            return Reply.Json(Strings(pins.Select(p => S(p, "county")).Where(c => c != "").Distinct().OrderBy(c => c)));
        }

        // ---------------- customers and jobs ----------------

        /// <summary>The customer record for a customer, pin or job uuid; made from the pin when missing.</summary>
        private static JsonObject EnsureCustomer(Req r, string key)
        {
            var c = r.S.Find("customers", key) ?? r.S.Find("customers", key, "pinUuid");
            if (c != null) return c;
            var j = r.S.Find("jobs", key);
            if (j != null) return r.S.Find("customers", S(j, "customerUuid"));
            var p = r.S.Find("pins", key);
            if (p == null) return null;
            c = r.S.Find("customers", S(p, "cid"));
            if (c != null) return c;
            c = r.S.Add("customers", new JsonObject
            {
                ["uuid"] = Store.NewId(), ["pinUuid"] = S(p, "uuid"), ["firstname"] = S(p, "firstname"), ["lastname"] = S(p, "lastname"),
                ["address"] = S(p, "address1"), ["city"] = S(p, "city"), ["county"] = S(p, "county"), ["state"] = S(p, "state"), ["zip"] = S(p, "zip"),
                ["phone"] = S(p, "phone"), ["email"] = "", ["status"] = "New", ["createTime"] = S(p, "createTime"),
                ["latitude"] = D(p, "latitude", 0), ["longitude"] = D(p, "longitude", 0),
                ["setterUuid"] = S(p, "createUserUuid"), ["salesRepUuid"] = S(p, "assignedUuid"),
            });
            p["cid"] = S(c, "uuid");
            return c;
        }

        private static IEnumerable<JsonObject> Statuses(Req r, string type) =>
            (r.S.Doc("statusLists")?[type == "" ? "LEAD_STATUS" : type] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        private static string CustName(JsonObject c) => $"{S(c, "firstname")} {S(c, "lastname")}".Trim();

        /// <summary>The card of a customer (or of its job) as SysalinCustomer.Parse reads it.</summary>
        private static JsonNode CustomerView(Req r, string key, bool job)
        {
            var c = EnsureCustomer(r, key);
            if (c == null) return new JsonArray();
            var j = r.S.Find("jobs", key) ?? LatestJob(r, c);
            var v = new JsonObject
            {
                ["name"] = CustName(c), ["address"] = S(c, "address"), ["city"] = S(c, "city"), ["state"] = S(c, "state"), ["zip"] = S(c, "zip"),
                ["phone"] = S(c, "phone"), ["email"] = S(c, "email"), ["status"] = S(c, "status"),
                ["show.status"] = true, ["show.task"] = true, ["show.docs"] = true, ["sms.internal"] = false, ["country.code"] = 1,
                ["open_cmd"] = "index.jsp?page=modules/crm/customer.jsp%3Fkey=" + S(c, "uuid"),
                ["customerUuid"] = S(c, "uuid"),
                ["job_uuid"] = S(j, "uuid"), ["job_status"] = S(j, "status"), ["appt_status"] = S(j, "appt_status"),
                ["followup_stage"] = S(c, "status") /* the lead status: update_date's lead_status */, ["appt_followup"] = S(c, "appt_followup"), ["call_followup"] = S(c, "call_followup"),
                ["status_list"] = Arr(Statuses(r, job ? "JOB_STATUS" : "LEAD_STATUS").Select(s => (JsonNode)new JsonObject { ["label"] = S(s, "label"), ["code"] = S(s, "code") })),
                ["phone_list"] = new JsonArray(new JsonObject { ["label"] = "Mobile", ["value"] = S(c, "phone") }),
                ["tabs"] = new JsonArray(new JsonObject
                {
                    ["label"] = "Details",
                    ["tabItems"] = new JsonArray(
                        new JsonObject { ["itemLabel"] = "Lead source", ["itemValue"] = S(c, "source") == "" ? "Door knock" : S(c, "source") },
                        new JsonObject { ["itemLabel"] = "Sales rep", ["itemValue"] = UserLabel(r, S(c, "salesRepUuid")) },
                        new JsonObject { ["itemLabel"] = "Setter", ["itemValue"] = UserLabel(r, S(c, "setterUuid")) }),
                }),
                ["links"] = new JsonArray(new JsonObject { ["itemLabel"] = "Open in CRM", ["itemValue"] = "index.jsp?page=modules/crm/customer.jsp%3Fkey=" + S(c, "uuid") }),
            };
            // the appointment booked on the card is saved with the pin (UpdatePin's apptTime)
            var appt = S(r.S.Find("pins", S(c, "pinUuid")), "apptTime") is var pt && pt != "" ? pt : S(j, "apptTime");
            if (appt != "") v["appt_time"] = appt;
            if (S(j, "sitesurvey_time") != "") v["sitesurvey_time"] = S(j, "sitesurvey_time");
            if (job && j != null) { v["name"] = S(j, "name") == "" ? CustName(c) : S(j, "name"); v["status"] = S(j, "status"); }
            return v;
        }

        private static Reply UpdateDates(Req r)
        {
            var c = EnsureCustomer(r, r.Q("uuid"));
            if (c == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown customer" });
            var j = r.S.Find("jobs", r.Q("uuid")) ?? LatestJob(r, c);
            if (r.Q("lead_status") != "") c["status"] = r.Q("lead_status");
            if (r.Q("appt_status") != "")
            {
                j ??= r.S.Add("jobs", new JsonObject { ["customerUuid"] = S(c, "uuid"), ["type"] = "appt", ["status"] = "New", ["createTime"] = Now(), ["salesRepUuid"] = S(c, "salesRepUuid"), ["setterUuid"] = r.UserUuid });
                j["appt_status"] = r.Q("appt_status");
            }
            string Combine(string d, string t)
            {
                var date = DateTime.TryParseExact(d, new[] { "MM-dd-yyyy", "MM/dd/yyyy", "yyyy-MM-dd" }, Us, DateTimeStyles.None, out var x) ? x : DateTime.MinValue;
                if (date == DateTime.MinValue) return "";
                if (TimeSpan.TryParse(t, CultureInfo.InvariantCulture, out var ts)) date = date.Add(ts);
                return date.ToString(DateTimeFormat, Us);
            }
            if (r.Q("apptFollowupDate") != "") c["appt_followup"] = Combine(r.Q("apptFollowupDate"), r.Q("apptFollowupDateTime"));
            if (r.Q("callFollowupDate") != "") c["call_followup"] = Combine(r.Q("callFollowupDate"), r.Q("callFollowupTime"));
            return Reply.Ok("Changes saved");
        }

        // ---------------- appointments and My Day ----------------

        /// <summary>Jobs and appointments joined with their customers, as the map/list items.</summary>
        private static IEnumerable<(JsonObject job, JsonObject cust)> JobRows(Req r) =>
            r.S.Items("jobs").Select(j => (j, r.S.Find("customers", S(j, "customerUuid")))).Where(x => x.Item2 != null);

        /// <summary>My Day shows the user's own jobs (sales rep or setter); an admin sees everyone's.</summary>
        private static IEnumerable<(JsonObject job, JsonObject cust)> MyJobs(Req r) =>
            JobRows(r).Where(x => S(r.User, "role") == "admin" || S(x.job, "salesRepUuid") == r.UserUuid || S(x.job, "setterUuid") == r.UserUuid);

        private static IEnumerable<JsonObject> MyCustomers(Req r) =>
            r.S.Items("customers").Where(c => S(r.User, "role") == "admin" || S(c, "salesRepUuid") == r.UserUuid || S(c, "setterUuid") == r.UserUuid);

        private static JsonObject ApptItem(Req r, JsonObject j, JsonObject c) => new()
        {
            // an appointment's row is opened as its customer's pin (the list's CRM and edit buttons), a job's as the job
            ["uuid"] = S(j, "type") == "appt" ? S(c, "pinUuid") : S(j, "uuid"), ["title"] = $"{S(c, "lastname")},{S(c, "firstname")}", ["subtitle"] = $"{S(c, "address")}, {S(c, "city")}",
            ["email"] = S(c, "email"), ["click"] = "index.jsp?page=modules/crm/job.jsp%3Fkey=" + S(j, "uuid"), ["status"] = S(j, "status"),
            ["appt_status"] = S(j, "appt_status"), ["phone"] = S(c, "phone"), ["address"] = S(c, "address"), ["state"] = S(c, "state"),
            ["region"] = S(c, "county"), ["zipcode"] = S(c, "zip"), ["service_status"] = S(j, "service_status"),
            ["appt_setter"] = UserLabel(r, S(j, "setterUuid")), ["sales_rep"] = UserLabel(r, S(j, "salesRepUuid")),
            ["myday_status"] = MyDayOf(r, j, c), ["pin_type"] = S(r.S.Find("pins", S(c, "pinUuid")), "status"), ["city"] = S(c, "city"),
            ["type"] = S(j, "type") == "" ? "job" : S(j, "type"), ["create_ts"] = S(j, "createTime"), ["lead_recieved"] = S(c, "createTime"),
            ["appt_time"] = S(j, "apptTime"), ["date"] = S(j, "apptTime"), ["last_contact_date"] = S(j, "lastContact"),
            ["latitude"] = D(c, "latitude", 0), ["longitude"] = D(c, "longitude", 0),
        };

        private static Reply ApptList(Req r)
        {
            var body = r.Body as JsonObject;
            List<string> Arr(string k) => (body?[k] as JsonArray)?.Select(x => x?.ToString() ?? "").Where(x => x != "").ToList() ?? new();
            (DateTime, DateTime) Range(string k) => (ParseDate(S(body?[k], "start")), ParseDate(S(body?[k], "end")));
            bool InRange(string v, (DateTime s, DateTime e) rg) => (rg.s == DateTime.MinValue && rg.e == DateTime.MinValue) || (ParseDate(v) is var d && d != DateTime.MinValue && (rg.s == DateTime.MinValue || d >= rg.s) && (rg.e == DateTime.MinValue || d < rg.e.AddDays(1)));
            var apptStatus = Arr("appt_status"); var jobStatus = Arr("job_status"); var myDay = Arr("my_day"); var setters = Arr("appt_setter"); var reps = Arr("sales_rep"); var pinTypes = Arr("pin_type");
            var pinRange = Range("pin_date"); var apptRange = Range("appt_date");
            var allJobs = (r.S.Doc("filterJobTypes") as JsonObject ?? new JsonObject()).SelectMany(kv => (kv.Value as JsonArray ?? new JsonArray()).Select(x => x?.ToString())).All(jobStatus.Contains);
            double swLat = r.Dbl("sw_lat"), swLng = r.Dbl("sw_lng"), neLat = r.Dbl("ne_lat"), neLng = r.Dbl("ne_lng");
            var rows = JobRows(r).Where(x =>
            {
                var (j, c) = x;
                if (!InBounds(D(c, "latitude", 0), D(c, "longitude", 0), swLat, swLng, neLat, neLng)) return false;
                if (apptStatus.Count > 0 && !apptStatus.Contains(S(j, "appt_status"))) return false;
                // the job filters are service statuses (the app matches jobs on service_status); with no job filter chosen
                // the app asks for every offered status and shows plain appointments too
                if (jobStatus.Count > 0 && !jobStatus.Contains(S(j, "service_status")) && !(S(j, "service_status") == "" && allJobs)) return false;
                // the app's rule: an option, spaces dropped, contains the record's category
                if (myDay.Count > 0 && !(MyDayOf(r, j, c) is var md && md != "" && myDay.Any(o => o.Replace(" ", "").Contains(md.Replace(" ", ""), StringComparison.OrdinalIgnoreCase)))) return false;
                if (setters.Count > 0 && !setters.Contains(S(j, "setterUuid"))) return false;
                if (reps.Count > 0 && !reps.Contains(S(j, "salesRepUuid"))) return false;
                if (pinTypes.Count > 0 && !pinTypes.Contains(S(r.S.Find("pins", S(c, "pinUuid")), "status"))) return false;
                if (!InRange(S(c, "createTime"), pinRange) || !InRange(S(j, "apptTime"), apptRange)) return false;
                if (!InPlace(r, c)) return false;
                var qt = r.Q("qtype");
                return Matches(c, r.Q("query"), qt == "" ? new[] { "firstname", "lastname", "address", "city", "phone", "email" } : new[] { qt == "address1" ? "address" : qt });
            }).Select(x => ApptItem(r, x.job, x.cust)).ToList();
            var sort = r.Q("sortname");
            rows = (sort is "" or "appt_time" or "date" or "create_ts" ? rows.OrderBy(i => ParseDate(S(i, sort is "" or "date" ? "appt_time" : sort))) : rows.OrderBy(i => S(i, sort), StringComparer.OrdinalIgnoreCase)).ToList();
            if (r.Q("sortorder") == "desc") rows.Reverse();
            var (page, max) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
            return Reply.Json(new JsonObject { ["items"] = Util.Arr(page), ["maxPages"] = max, ["totalRows"] = rows.Count });
        }

        /// <summary>Whether a record lies in the state, county and city that the request asks for (any, where one is not given).</summary>
        private static bool InPlace(Req r, JsonObject o) =>
            new[] { "state", "county", "city" }.All(k => r.Q(k) == "" || S(o, k).Equals(r.Q(k), StringComparison.OrdinalIgnoreCase));

        private static DateTime DayOf(Req r) => ParseDate(r.Q("date")) is var d && d != DateTime.MinValue ? d.Date : DateTime.Today;

        /// <summary>A job's My Day category in the app's words, by MyDayCount's rules: "Appointment", "Needs Status", "Follow Up" or "".</summary>
        private static string MyDayOf(Req r, JsonObject j, JsonObject c)
        {
            if (S(r.User, "role") != "admin" && S(j, "salesRepUuid") != r.UserUuid && S(j, "setterUuid") != r.UserUuid) return "";
            var appt = ParseDate(S(j, "apptTime"));
            if (appt.Date == DateTime.Today) return "Appointment";
            if (appt != DateTime.MinValue && appt < DateTime.Now && S(j, "appt_status") is "" or "Scheduled") return "Needs Status";
            return ParseDate(S(c, "appt_followup")).Date == DateTime.Today || ParseDate(S(c, "call_followup")).Date == DateTime.Today ? "Follow Up" : "";
        }

        private static Reply MyDayCount(Req r)
        {
            var today = DateTime.Today;
            var mine = MyJobs(r).ToList();
            return Reply.Json(new JsonObject
            {
                ["appointment"] = mine.Count(x => ParseDate(S(x.job, "apptTime")).Date == today),
                ["needs_status"] = mine.Count(x => ParseDate(S(x.job, "apptTime")) is var d && d != DateTime.MinValue && d < DateTime.Now && S(x.job, "appt_status") is "" or "Scheduled"),
                ["follow_up"] = MyCustomers(r).Count(c => ParseDate(S(c, "appt_followup")).Date == today || ParseDate(S(c, "call_followup")).Date == today),
            });
        }

        private static Reply MyDaySchedule(Req r)
        {
            var day = DayOf(r);
            var items = MyJobs(r).Where(x => ParseDate(S(x.job, "apptTime")).Date == day).OrderBy(x => ParseDate(S(x.job, "apptTime"))).Select(x => (JsonNode)new JsonObject
            {
                ["uuid"] = S(x.job, "uuid"), ["image"] = S(x.job, "type") == "appt" ? "appt" : "job", ["date"] = S(x.job, "apptTime"),
                ["title"] = CustName(x.cust), ["subtitle"] = $"{S(x.cust, "address")}, {S(x.cust, "city")}", ["subtitle2"] = S(x.job, "appt_status"),
                ["status"] = S(x.job, "status"), ["subaction"] = "", ["email"] = S(x.cust, "email"), ["uuid2"] = S(x.cust, "uuid"),
                ["custom1"] = S(x.cust, "phone"), ["custom2"] = S(x.cust, "latitude"), ["custom3"] = S(x.cust, "longitude"), ["custom4"] = "", ["custom5"] = "", ["custom6"] = "",
                ["click"] = "index.jsp?page=modules/crm/job.jsp%3Fkey=" + S(x.job, "uuid"),
            });
            return Reply.Json(new JsonObject { ["items"] = Arr(items) });
        }

        private static Reply MyDayNative(Req r)
        {
            var day = DayOf(r);
            bool desc = r.Q("sortorder") == "desc";
            IEnumerable<T> Order<T>(IEnumerable<T> e, Func<T, DateTime> k) => desc ? e.OrderByDescending(k) : e.OrderBy(k);
            JsonObject Table(string[] cols, IEnumerable<JsonObject> rows) => new() { ["columns"] = Strings(cols), ["data"] = Arr(rows) };
            switch (r.Cmd)
            {
                case "appointments":
                    return Reply.Json(Table(new[] { "Name", "Appt Date", "Appt Time" }, Order(MyJobs(r).Where(x => ParseDate(S(x.job, "apptTime")).Date == day), x => ParseDate(S(x.job, "apptTime"))).Select(x => new JsonObject
                    {
                        ["UUID"] = S(x.cust, "uuid"), ["Name"] = CustName(x.cust),
                        ["Appt Date"] = ParseDate(S(x.job, "apptTime")).ToString("MM/dd/yyyy", Us), ["Appt Time"] = ParseDate(S(x.job, "apptTime")).ToString("hh:mm tt", Us),
                    })));
                case "needs_update":
                    return Reply.Json(Table(new[] { "Name", "Date", "Appt Status" }, Order(MyJobs(r).Where(x => ParseDate(S(x.job, "apptTime")) is var d && d != DateTime.MinValue && d < DateTime.Now && S(x.job, "appt_status") is "" or "Scheduled"), x => ParseDate(S(x.job, "apptTime"))).Select(x => new JsonObject
                    {
                        ["UUID"] = S(x.cust, "uuid"), ["Name"] = CustName(x.cust), ["Date"] = S(x.job, "apptTime"), ["Appt Status"] = S(x.job, "appt_status") == "" ? "Scheduled" : S(x.job, "appt_status"),
                    })));
                case "follow_up":
                    return Reply.Json(Table(new[] { "Name", "Followup Date", "Followup Time" }, Order(MyCustomers(r).Select(c => (c, d: new[] { ParseDate(S(c, "appt_followup")), ParseDate(S(c, "call_followup")) }.Where(d => d.Date == day).DefaultIfEmpty(DateTime.MinValue).Max())).Where(x => x.d != DateTime.MinValue), x => x.d).Select(x => new JsonObject
                    {
                        ["UUID"] = S(x.c, "uuid"), ["Name"] = CustName(x.c), ["Followup Date"] = x.d.ToString("MM/dd/yyyy", Us), ["Followup Time"] = x.d.ToString("hh:mm tt", Us),
                    })));
                case "job_tasks":
                    return Reply.Json(Table(new[] { "Task Name", "Due Date", "Priority" }, Order(r.S.Items("taskItems").Where(t => S(t, "status") != "Done" && ParseDate(S(t, "itemDateDue")).Date <= day), t => ParseDate(S(t, "itemDateDue"))).Select(t =>
                    {
                        var list = r.S.Find("taskLists", S(t, "taskListUuid"));
                        var c = ListCustomer(r, list);
                        return new JsonObject
                        {
                            ["UUID"] = S(t, "taskListUuid"), ["Task Name"] = S(t, "taskName"), ["Customer UUID"] = S(c, "uuid"), ["Priority"] = I(t, "pts", 1),
                            ["click"] = "", ["Phone"] = S(c, "phone"), ["Customer First Name"] = S(c, "firstname"), ["Customer Last Name"] = S(c, "lastname"), ["Due Date"] = S(t, "itemDateDue"),
                        };
                    })));
            }
            return Unknown(r);
        }

        private static Reply GroupCheckinInit(Req r)
        {
            var job = r.S.Find("jobs", r.Q("key"));
            var crew = (job?["crew"] as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new List<string>();
            return Reply.Json(new JsonObject
            {
                ["employees"] = Arr(r.S.Items("users").Select(u =>
                {
                    var e = new JsonObject { ["value"] = S(u, "uuid"), ["label"] = UserLabel(r, S(u, "uuid")), ["team"] = crew.Contains(S(u, "uuid")), ["me"] = S(u, "uuid") == r.UserUuid };
                    // the app counts anyone with a checkin_type key as checked in
                    if (job?["checkins"]?[S(u, "uuid")] is JsonObject ci && Util.B(ci, "in")) e["checkin_type"] = S(ci, "type");
                    return (JsonNode)e;
                })),
                ["types"] = r.S.Doc("checkinTypes")?.DeepClone() ?? new JsonArray(),
                ["modes"] = new JsonArray(new JsonObject { ["value"] = "in", ["label"] = "Check in" }, new JsonObject { ["value"] = "out", ["label"] = "Check out" }),
            });
        }

        private static Reply GroupCheck(Req r)
        {
            var job = r.S.Find("jobs", r.Q("key"));
            if (job == null) return Reply.Json(new JsonObject { ["status"] = false });
            if (job["checkins"] is not JsonObject ch) job["checkins"] = ch = new JsonObject();
            foreach (var u in r.All("user"))
                ch[u] = new JsonObject { ["type"] = r.Q("jobType"), ["in"] = r.Cmd == "group_in", ["time"] = r.Q("time") };
            return Reply.Json(new JsonObject { ["status"] = true });
        }

        private static Reply JobSummary(Req r)
        {
            var job = r.S.Find("jobs", r.Q("key"));
            var types = ((r.S.Doc("checkinTypes") as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>()).ToList();
            var mode = S(job, "checkin_mode");
            var at = types.FindIndex(t => S(t, "value") == mode);   // -1 before the first check-in
            return Reply.Json(new JsonObject
            {
                ["check_in_types"] = Arr(types.Select(t => (JsonNode)new JsonObject
                {
                    ["label"] = S(t, "label"), ["value"] = S(t, "value"), ["start"] = "", ["end"] = "", ["time"] = S(t, "value") == mode ? S(job, "checkin_time") : "",
                    ["status"] = S(t, "value") == mode ? "active" : "", ["color"] = S(t, "color") == "" ? "#4CAF50" : S(t, "color"),
                })),
                // the app finds the status by its value and the next one by its label (the last one stays the next: the app's undo card needs one)
                ["booking"] = new JsonObject { ["status"] = at < 0 ? "" : mode, ["next_status"] = S(types.ElementAtOrDefault(Math.Min(at + 1, types.Count - 1)), "label") },
            });
        }

        // Calendar availability, time slots and site survey booking.
        private static Reply Calendar(Req r)
        {
            switch (r.Cmd)
            {
                case "mobile_get_resource":
                    return Reply.Json(new JsonObject { ["data"] = Arr(r.S.Items("availability").Where(a => S(a, "employee_uuid") == r.Q("employee_uuid")).Select(a => (JsonNode)new JsonObject { ["days"] = S(a, "days"), ["start_hour"] = I(a, "start_hour"), ["end_hour"] = I(a, "end_hour"), ["uuid"] = S(a, "uuid") })) });
                case "mobile_insert":
                case "mobile_update":
                {
                    var a = r.Cmd == "mobile_update" ? r.S.Find("availability", r.Q("uuid")) : null;
                    a ??= r.S.Add("availability", new JsonObject());
                    string[] names = { "Su", "M", "T", "W", "Th", "F", "S" };
                    var days = string.Concat(Enumerable.Range(0, 7).Where(i => Util.B(r.Body, "day" + i)).Select(i => names[i] + ", "));
                    a["employee_uuid"] = S(r.Body, "employee_uuid") == "" ? r.UserUuid : S(r.Body, "employee_uuid");
                    a["days"] = days == "" ? "M, T, W, Th, F," : days.TrimEnd(' ');
                    a["start_hour"] = I(r.Body, "start_hour", 8); a["end_hour"] = I(r.Body, "end_hour", 17);
                    return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(a, "uuid") });
                }
                case "mobile_delete":
                    r.S.Remove("availability", r.Q("uuid"));
                    return Reply.Ok();
                case "slots":
                {
                    var start = ParseDate(r.Q("startTime")) is var d && d != DateTime.MinValue ? d.Date : DateTime.Today;
                    var booked = r.S.Items("jobs").Select(j => ParseDate(S(j, "apptTime"))).Where(t => t != DateTime.MinValue).ToList();
                    var slots = new JsonObject();
                    for (int day = 0; day < 7; day++)
                    {
                        var date = start.AddDays(day);
                        var list = new JsonArray();
                        for (int h = 9; h <= 17; h += 2)
                        {
                            var t = date.AddHours(h);
                            list.Add(new JsonObject { ["hour"] = h, ["minute"] = 0, ["slots"] = Math.Max(0, 2 - booked.Count(b => b == t)), ["date"] = date.ToString("MM/dd/yyyy", Us) }); // the app adds hour and minute to the date
                        }
                        slots[date.ToString("MM/dd/yyyy", Us)] = list;
                    }
                    return Reply.Json(new JsonObject { ["slots"] = slots });
                }
                case "site_survey":
                {
                    var c = EnsureCustomer(r, r.Q("customer_uuid"));
                    var j = r.S.Find("jobs", r.Q("parentUuid")) ?? LatestJob(r, c);
                    if (j == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "No job for the survey" });
                    j["sitesurvey_time"] = ParseDate(r.Q("startTime")).ToString(DateTimeFormat, Us);
                    return Reply.Ok("Site survey updated");
                }
            }
            return Unknown(r);
        }
    }
}
