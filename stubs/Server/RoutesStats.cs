// Stand-in of the company backend: statistics and dashboard widgets (computed from the stored activity
// and pins), profile and goals, gamification, competitions, leaderboard, sales metrics, job boards,
// LMS, punch clock, solar design requests, calendar sync, weather, version check.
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
        private static void RegisterStats(Backend b)
        {
            const string W = "mobile/modules/plugins/dashboard/widget/";
            b.Map(W + "canvas_statistics.jsp", CanvasStatistics);
            b.Map(W + "canvas_summary.jsp", CanvasSummary);
            b.Map(W + "progress.jsp", Progress);
            b.Map(W + "chart.jsp", Chart);
            b.Map(W + "commission.jsp", Commission);
            b.Map(W + "funnel.jsp", Funnel);
            b.MapPrefix(W + "superlative", r => Reply.Json(new JsonObject { ["status"] = true, ["superlatives"] = new JsonArray() }));
            b.Map("modules/plugins/dashboard/stats/canvas-stat.jsp", CanvasStat);
            b.Map("modules/unityapis/stats.jsp", r =>
            {
                var s = r.Body as JsonObject ?? new JsonObject();
                var day = long.TryParse(S(s, "date"), out var sec) ? DateTimeOffset.FromUnixTimeSeconds(sec).LocalDateTime : DateTime.Now;
                r.S.Add("activity", new JsonObject
                {
                    ["userUuid"] = r.Q("uuid") == "" ? r.UserUuid : r.Q("uuid"), ["date"] = day.ToString("MM/dd/yyyy", Us),
                    ["minutes"] = (int)(D(s, "timeInField", 0) / 60), ["appointments"] = I(s, "appointments"), ["sales"] = I(s, "sales"),
                    ["sits"] = I(s, "sites"), ["steps"] = I(s, "steps"), ["calories"] = D(s, "calories", 0), ["source"] = "app",
                });
                return Reply.Ok("Saved");
            });
            b.Map("mobile/modules/goals/profile_cmd.jsp", Profile);
            b.Map("mobile/modules/goals/goals_cmd.jsp", r => r.Cmd == "game_config"
                ? Reply.Json(r.S.Doc("gameConfig")?.DeepClone() ?? new JsonObject())
                : Goals(r));
            b.Map("modules/unityapis/competitionApi.jsp", Competitions);
            b.Map("mobile/modules/plugins/leader_board_api.jsp", Leaderboard);
            b.Map("modules/plugins/metrics/metrics_group_cmd.jsp", r => Reply.Json(new JsonObject
            {
                ["categories"] = new JsonArray(
                    new JsonObject { ["label"] = "Reps", ["cmd"] = "modules/plugins/metrics/metrics_cmd.jsp?cmd=reps" },
                    new JsonObject { ["label"] = "Teams", ["cmd"] = "modules/plugins/metrics/metrics_cmd.jsp?cmd=teams" }),
            }));
            b.Map("modules/plugins/metrics/metrics_cmd.jsp", SalesMetrics);
            foreach (var p in new[] { "modules/crm/salesboard_cmd.jsp", "modules/dispatch/board_cmd.jsp" }) b.Map(p, Board);
            b.Map("modules/plugins/learn/course_cmd.jsp", Courses);
            b.Map("modules/plugins/learn/lesson_cmd.jsp", Lessons);
            b.Map("modules/plugins/learn/reviews_cmd.jsp", r =>
            {
                var rows = r.S.Items("reviews").Where(x => S(x, "courseUuid") == r.Q("parentId")).OrderByDescending(x => ParseDate(S(x, "createTime"))).ToList();
                var (page, _) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
                return Reply.Json(new JsonObject { ["count"] = rows.Count, ["data"] = Arr(page.Select(x => (JsonNode)new JsonObject { ["employee"] = S(x, "employee"), ["comments"] = S(x, "comments"), ["createTime"] = S(x, "createTime"), ["rating"] = I(x, "rating") + "/5" })) });
            });
            b.Map("modules/plugins/learn/students_cmd.jsp", r =>
            {
                if (r.Cmd == "mark_complete")
                {
                    var e = Enrollment(r, r.Q("course_uuid"), true);
                    var done = (e["completed"] as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new List<string>();
                    if (!done.Contains(r.Q("seq"))) done.Add(r.Q("seq"));
                    e["completed"] = Strings(done);
                    return Reply.Ok();
                }
                var rows = r.S.Items("enrollments").Where(x => S(x, "courseUuid") == r.Q("parentId")).ToList();
                var (page, _) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
                return Reply.Json(new JsonObject { ["count"] = rows.Count, ["data"] = Arr(page.Select(x => (JsonNode)new JsonObject { ["employee"] = UserLabel(r, S(x, "userUuid")), ["start_time"] = S(x, "start_time"), ["complete_time"] = S(x, "complete_time") })) });
            });
            b.Map("modules/plugins/timemanagement/punchclock_cmd.jsp", PunchClock);
            b.Map("mobile/mobile_dashboard_cmd.jsp", r =>
            {
                var open = r.S.Items("punches").LastOrDefault(p => S(p, "userUuid") == r.UserUuid && S(p, "out") == "");
                var o = new JsonObject { ["status"] = true };
                if (open != null) o["clockin"] = S(open, "in");
                return Reply.Json(o);
            });
            b.Map("modules/plugins/proposal/request_cmd.jsp", DesignRequests);
            b.Map("addons/gcal/gcal_cmd.jsp", CalendarSync);
            b.Map("modules/plugins/integrations/hailtrace/hailtrace_cmd.jsp", Weather);
            b.Map("portal/api/versions.jsp", r => Reply.Json(r.S.Doc("versions")?.DeepClone() ?? new JsonArray()));
        }

        // ---------------- activity totals ----------------

        private static (DateTime from, DateTime to) Frame(string tf, string start, string end)
        {
            var t = DateTime.Today;
            var week = t.AddDays(-(int)t.DayOfWeek);
            var month = new DateTime(t.Year, t.Month, 1);
            return (tf ?? "").ToLowerInvariant() switch
            {
                "yesterday" => (t.AddDays(-1), t),
                "week" => (week, week.AddDays(7)),
                "lweek" => (week.AddDays(-7), week),
                "month" => (month, month.AddMonths(1)),
                "lmonth" => (month.AddMonths(-1), month),
                "year" or "1y" => (new DateTime(t.Year, 1, 1), new DateTime(t.Year + 1, 1, 1)),
                "custom" => (ParseDate(start) is var s && s != DateTime.MinValue ? s.Date : t, ParseDate(end) is var e && e != DateTime.MinValue ? e.Date.AddDays(1) : t.AddDays(1)),
                "all" => (DateTime.MinValue, DateTime.MaxValue),
                _ => (t, t.AddDays(1)),
            };
        }

        private static readonly string[] MetricKeys = { "knocked", "decision", "appointments", "sits", "sales", "assistedSales", "cancels", "minutes", "looping", "dq", "compensation", "kwh", "leads" };

        /// <summary>Sums the stored activity of the users in [from, to); every pin a user dropped counts as a door knocked.</summary>
        private static Dictionary<string, double> Totals(Req r, ICollection<string> users, DateTime from, DateTime to, Func<DateTime, bool> extra = null)
        {
            var t = MetricKeys.ToDictionary(k => k, _ => 0.0);
            bool In(string d) { var x = ParseDate(d); return x != DateTime.MinValue && x >= from && x < to && (extra == null || extra(x)); }
            foreach (var a in r.S.Items("activity").Where(a => (users == null || users.Contains(S(a, "userUuid"))) && In(S(a, "date"))))
                foreach (var k in MetricKeys) t[k] += D(a, k, 0);
            foreach (var p in r.S.Items("pins").Where(p => (users == null || users.Contains(S(p, "createUserUuid"))) && In(S(p, "createTime"))))
            {
                t["knocked"] += 1;
                t["leads"] += 1;
            }
            return t;
        }

        private static string Hm(double minutes) => $"{(int)minutes / 60}:{(int)minutes % 60:00}";

        private static JsonObject MetricsObject(Dictionary<string, double> t) => new()
        {
            ["timeInField"] = Hm(t["minutes"]), ["doorsKnocked"] = (int)t["knocked"], ["decisionMakers"] = (int)t["decision"], ["appointments"] = (int)t["appointments"],
            ["sits"] = (int)t["sits"], ["sales"] = (int)t["sales"], ["compensation"] = (int)t["compensation"], ["looping"] = (int)t["looping"], ["dq"] = (int)t["dq"],
        };

        private static List<string> UsersOf(Req r, string userId) =>
            userId == "" ? new List<string> { r.UserUuid } : userId.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();

        private static Reply CanvasStatistics(Req r)
        {
            var (from, to) = Frame(r.Q("tframe"), r.Q("start"), r.Q("end"));
            var users = UsersOf(r, r.Q("userId"));
            var list = new JsonArray();
            if (r.Cmd == "per_hour")
            {
                for (int h = 9; h <= 17; h++)
                {
                    int hour = h;
                    var t = Totals(r, users, from, to, d => d.Hour == hour || (hour == 12 && d.TimeOfDay == TimeSpan.Zero));
                    list.Add(new JsonObject { ["hour"] = h, ["metrics"] = MetricsObject(t) });
                }
            }
            else
            {
                var end = to > DateTime.Today.AddDays(1) ? DateTime.Today.AddDays(1) : to;
                for (var d = from < end.AddDays(-366) ? end.AddDays(-366) : from; d < end; d = d.AddDays(1))
                    list.Add(new JsonObject { ["date"] = d.ToString("yyyy-MM-dd", Us), ["metrics"] = MetricsObject(Totals(r, users, d, d.AddDays(1))) });
            }
            return Reply.Json(new JsonObject { ["statistics"] = list });
        }

        private static Reply CanvasStat(Req r)
        {
            var (from, to) = Frame(r.Q("tframe"), r.Q("start"), r.Q("end"));
            var t = Totals(r, UsersOf(r, r.Q("userId")), from, to);
            JsonArray Summary(params (string label, double count)[] items) => Arr(items.Select(i => (JsonNode)new JsonObject { ["label"] = i.label, ["count"] = (int)i.count }));
            var notHome = Math.Max(0, t["knocked"] - t["decision"]);
            return Reply.Json(new JsonObject
            {
                ["uuid"] = UsersOf(r, r.Q("userId"))[0], ["v"] = "2", ["feature"] = "canvas", ["time"] = Hm(t["minutes"]),
                ["appointments"] = ((int)t["appointments"]).ToString(), ["sales"] = ((int)t["sales"]).ToString(), ["sits"] = ((int)t["sits"]).ToString(),
                ["assistedSales"] = ((int)t["assistedSales"]).ToString(), ["totalSales"] = (int)(t["sales"] + t["assistedSales"]), ["assistedSits"] = 0,
                ["totalSits"] = (int)t["sits"], ["cancels"] = (int)t["cancels"], ["assistedCancels"] = 0, ["totalCancels"] = (int)t["cancels"],
                ["pull thru"] = t["sits"] > 0 ? $"{(int)(100 * t["sales"] / t["sits"])}%" : "0%",
                ["looping"] = (int)t["looping"], ["dq"] = (int)t["dq"], ["knocked"] = (int)t["knocked"], ["decision"] = (int)t["decision"], ["total"] = (int)t["knocked"],
                ["canvasSummary"] = Summary(("Not home", notHome), ("Decision maker", t["decision"]), ("Appointment", t["appointments"])),
                ["decisionSummary"] = Summary(("Appointment", t["appointments"]), ("Not interested", Math.Max(0, t["decision"] - t["appointments"])), ("DQ", t["dq"])),
                ["loopingSummary"] = Summary(("Looped", t["looping"]), ("Not looped", Math.Max(0, t["knocked"] - t["looping"]))),
            });
        }

        private static Reply CanvasSummary(Req r)
        {
            var (from, to) = Frame(r.Q("tframe"), r.Q("start"), r.Q("end"));
            string[] cols = { "Doors", "Decision makers", "Appointments", "Sits", "Sales", "Time" };
            JsonArray Values(Dictionary<string, double> t) => new(
                new JsonObject { ["label"] = cols[0], ["value"] = ((int)t["knocked"]).ToString() }, new JsonObject { ["label"] = cols[1], ["value"] = ((int)t["decision"]).ToString() },
                new JsonObject { ["label"] = cols[2], ["value"] = ((int)t["appointments"]).ToString() }, new JsonObject { ["label"] = cols[3], ["value"] = ((int)t["sits"]).ToString() },
                new JsonObject { ["label"] = cols[4], ["value"] = ((int)t["sales"]).ToString() },
                new JsonObject { ["label"] = cols[5], ["value"] = TimeSpan.FromMinutes(t["minutes"]).ToString(@"hh\:mm\:ss") });
            var data = new JsonArray();
            foreach (var team in r.S.Items("teams"))
            {
                var members = r.S.Items("users").Where(u => S(u, "team") == S(team, "uuid")).Select(u => S(u, "uuid")).ToList();
                data.Add(new JsonObject { ["PARAM_Name"] = S(team, "label"), ["PARAM_parent"] = "", ["PARAM_teamCode"] = S(team, "uuid"), ["PARAM_type"] = 1, ["PARAM_self"] = members.Contains(r.UserUuid) ? 1 : 0, ["values"] = Values(Totals(r, members, from, to)) });
                foreach (var m in members)
                    data.Add(new JsonObject { ["PARAM_Name"] = UserLabel(r, m), ["PARAM_parent"] = S(team, "uuid"), ["PARAM_teamCode"] = S(team, "uuid"), ["PARAM_type"] = 2, ["PARAM_self"] = m == r.UserUuid ? 1 : 0, ["values"] = Values(Totals(r, new[] { m }, from, to)) });
            }
            return Reply.Json(new JsonObject
            {
                ["columns"] = Strings(cols), ["data"] = data, ["v"] = "1",
                ["tooltips"] = new JsonArray(new JsonObject { ["status"] = "Doors", ["value"] = "Doors knocked and pins dropped" }),
            });
        }

        private static Dictionary<string, double> Expected(Req r, DateTime from, DateTime to)
        {
            var days = Math.Max(1, (Math.Min(to.Ticks, DateTime.Today.AddDays(1).Ticks) - from.Ticks) / TimeSpan.TicksPerDay);
            var g = r.S.Doc("dailyGoals") as JsonObject;
            return new[] { "knocked", "decision", "appointments", "sits", "sales" }.ToDictionary(k => k, k => D(g, k, 0) * days);
        }

        private static readonly (string title, string key)[] ProgressTitles = { ("doors_knocked", "knocked"), ("decision_makers", "decision"), ("appointments", "appointments"), ("sits", "sits"), ("sales", "sales") };

        private static Reply Progress(Req r)
        {
            var (from, to) = Frame(r.Q("tframe"), r.Q("start"), r.Q("end"));
            var users = UsersOf(r, r.Q("userId"));
            if (r.Q("per_day") != "")
            {
                var weeks = new JsonObject();
                for (var d = from; d < to && d <= DateTime.Today; d = d.AddDays(1))
                {
                    var key = "Week " + (CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday));
                    if (weeks[key] is not JsonArray list) weeks[key] = list = new JsonArray();
                    var t = Totals(r, users, d, d.AddDays(1)); var e = Expected(r, d, d.AddDays(1));
                    foreach (var (title, k) in ProgressTitles) list.Add(new JsonObject { ["title"] = title, ["actual"] = t[k], ["expected"] = e[k], ["date"] = d.ToString("MM/dd/yyyy", Us) });
                }
                return Reply.Json(new JsonObject { ["data"] = weeks });
            }
            var tot = Totals(r, users, from, to); var exp = Expected(r, from, to);
            return Reply.Json(new JsonObject
            {
                ["columns"] = Strings(ProgressTitles.Select(p => p.title)),
                ["data"] = Arr(ProgressTitles.Select(p => (JsonNode)new JsonObject
                {
                    ["title"] = p.title, ["actual"] = tot[p.key], ["expected"] = exp[p.key], ["perc"] = exp[p.key] > 0 ? Math.Round(100 * tot[p.key] / exp[p.key], 1) : 0,
                    ["completion"] = exp[p.key] > 0 ? Math.Round(tot[p.key] / exp[p.key], 3) : 0, ["direction"] = tot[p.key] >= exp[p.key] ? "up" : "down",
                })),
            });
        }

        private static Reply Chart(Req r)
        {
            var (from, to) = Frame(r.Q("tframe"), r.Q("start"), r.Q("end"));
            string[] cols = { "Doors", "Appointments", "Sits", "Sales" };
            string[] keys = { "knocked", "appointments", "sits", "sales" };
            var counts = new JsonObject();
            foreach (var u in r.All("user").DefaultIfEmpty(r.UserUuid))
            {
                var t = Totals(r, new[] { u }, from, to);
                var o = new JsonObject();
                for (int i = 0; i < cols.Length; i++) o[cols[i]] = (int)t[keys[i]];
                counts[u] = o;
            }
            return Reply.Json(new JsonObject { ["columns"] = Strings(cols), ["userCounts"] = counts });
        }

        private static Reply Commission(Req r)
        {
            var (from, to) = Frame(r.Q("period"), r.Q("start"), r.Q("end"));
            var users = UsersOf(r, r.Q("userId"));
            var rows = r.S.Items("activity").Where(a => users.Contains(S(a, "userUuid")) && ParseDate(S(a, "date")) is var d && d != DateTime.MinValue && d >= from && d < to).ToList();
            // each record's compensation is paid, approved or (until then) pending
            double Part(string status) => rows.Where(a => (S(a, "commissionStatus") is var st && st != "" ? st : "pending") == status).Sum(a => D(a, "compensation", 0));
            string Money(double v) => v.ToString("0.00", CultureInfo.InvariantCulture);
            return Reply.Json(new JsonObject
            {
                ["data"] = new JsonArray(
                    new JsonObject { ["type"] = "total", ["value"] = Money(rows.Sum(a => D(a, "compensation", 0))), ["text"] = "Total" },
                    new JsonObject { ["type"] = "paid", ["value"] = Money(Part("paid")), ["text"] = "Paid" },
                    new JsonObject { ["type"] = "approved", ["value"] = Money(Part("approved")), ["text"] = "Approved" },
                    new JsonObject { ["type"] = "pending", ["value"] = Money(Part("pending")), ["text"] = "Pending" }),
            });
        }

        private static Reply Funnel(Req r)
        {
            var (from, to) = Frame(r.Q("period"), r.Q("start"), r.Q("end"));
            var team = r.Q("team");
            // The app sends "PARAM_self", "PARAM_total" or a team's label.
            var teamUuid = S(r.S.Items("teams").FirstOrDefault(t => S(t, "label") == team), "uuid") is var id && id != "" ? id : team;
            var users = team == "PARAM_self" ? new List<string> { r.UserUuid } : team == "" || team == "all" || team == "PARAM_total" ? null
                : r.S.Items("users").Where(u => S(u, "team") == teamUuid).Select(u => S(u, "uuid")).ToList();
            var t = Totals(r, users, from, to);
            var o = new JsonArray();
            foreach (var (type, v) in new[] { ("leads", t["leads"]), ("appointments", t["appointments"]), ("sits", t["sits"]), ("sales", t["sales"]), ("kwh", t["kwh"]), ("cancels", t["cancels"]), ("lost", Math.Max(0, t["sits"] - t["sales"])), ("assisted_sales", t["assistedSales"]), ("retention_ratio", t["sales"] > 0 ? Math.Round(100 * (t["sales"] - t["cancels"]) / t["sales"]) : 0) })
                o.Add(new JsonObject { ["type"] = type, ["value"] = v });
            return Reply.Json(new JsonObject { ["data"] = o });
        }

        // ---------------- profile, goals ----------------

        private static Reply Profile(Req r)
        {
            var uuid = r.Q("uuid") == "" ? r.UserUuid : r.Q("uuid");
            var p = r.S.Find("profiles", uuid);
            if (r.Cmd == "post")
            {
                p ??= r.S.Add("profiles", new JsonObject { ["uuid"] = uuid });
                if (r.Body is JsonObject body)
                    foreach (var kv in body)
                        p[kv.Key == "schedule" ? "knockingSchedule" : kv.Key] = kv.Value?.DeepClone();
                return Reply.Ok("Profile saved");
            }
            var v = p == null ? new JsonObject { ["uuid"] = uuid } : Clone(p);
            v["parentUuid"] ??= S(r.S.Find("users", uuid), "manager");
            v["financialGoals"] ??= 50000; v["experience"] ??= 1; v["speed"] ??= 1;
            v["knockingSchedule"] ??= new JsonObject();
            return Reply.Json(v);
        }

        private static Reply Goals(Req r)
        {
            var uuid = r.Q("uuid") == "" ? r.UserUuid : r.Q("uuid");
            var (from, to) = Frame("today", "", "");
            var t = Totals(r, new[] { uuid }, from, to); var e = Expected(r, from, to);
            return Reply.Json(new JsonObject
            {
                ["doors_knocked"] = t["knocked"], ["appts"] = t["appointments"],
                ["metric"] = Arr(ProgressTitles.Select(p => (JsonNode)new JsonObject { ["title"] = p.title, ["goal"] = e[p.key], ["current"] = t[p.key] })),
            });
        }

        // ---------------- competitions ----------------

        private static List<string> StrList(JsonNode n) => (n as JsonArray)?.Select(x => x?.ToString()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>();

        private static string StatKey(string p) => p switch { "appt" => "appointments", "assisted_sales" => "assistedSales", "doors" => "knocked", "sits" => "sits", "sales" => "sales", _ => "points" };

        private static double Points(Dictionary<string, double> t) => t["knocked"] + 5 * t["appointments"] + 10 * t["sits"] + 25 * t["sales"] + 15 * t["assistedSales"];

        private static Dictionary<string, double> CompetitionTotals(Req r, JsonObject c, string user)
        {
            var t = Totals(r, new[] { user }, ParseDate(S(c, "start_time")), ParseDate(S(c, "end_time")).AddMinutes(1));
            t["points"] = Points(t);
            return t;
        }

        private static List<(string user, int rank, Dictionary<string, double> t)> Ranking(Req r, JsonObject c)
        {
            var key = StatKey(S(c, "stats_parameter"));
            var rows = StrList(c["participants"]).Select(u => (u, t: CompetitionTotals(r, c, u))).OrderByDescending(x => x.t[key]).ToList();
            return rows.Select((x, i) => (x.u, i + 1, x.t)).ToList();
        }

        private static JsonObject CompetitionView(Req r, JsonObject c)
        {
            var v = Clone(c);
            var parts = StrList(c["participants"]);
            v.Remove("participants"); v.Remove("invites");
            v["created_by"] = UserLabel(r, S(c, "created_by_uuid"));
            v["has_user_joined"] = parts.Contains(r.UserUuid) ? 1 : 0;
            v["count"] = parts.Count; v["curr_users"] = parts.Count;
            foreach (var k in new[] { "winner_reward", "second_reward", "third_reward", "participation_reward", "max_users" }) v[k] = I(c, k);
            var rank = Ranking(r, c).FirstOrDefault(x => x.user == r.UserUuid);
            v["rank"] = rank.user == null ? -1 : rank.rank;
            return v;
        }

        private static Reply CompetitionList(Req r, string key, Func<JsonObject, bool> pick)
        {
            var rows = r.S.Items("competitions").Where(pick).OrderByDescending(c => ParseDate(S(c, "start_time"))).ToList();
            var count = r.Int("count", 10);
            var (page, _) = Page(rows, r.Int("page", 1), count <= 0 ? 10 : count);
            return Reply.Json(new JsonObject { ["count"] = rows.Count, [key] = Arr(page.Select(c => (JsonNode)CompetitionView(r, c))) });
        }

        private static JsonObject CompetitionFromBody(Req r, JsonObject c)
        {
            var body = r.Body as JsonObject ?? new JsonObject();
            foreach (var k in new[] { "name", "scope", "stats_parameter", "competition_type" }) if (body[k] != null) c[k] = S(body, k);
            foreach (var k in new[] { "winner_reward", "second_reward", "third_reward", "participation_reward", "max_users" }) if (body[k] != null) c[k] = I(body, k);
            foreach (var k in new[] { "start_time", "end_time" })
                if (ParseDate(S(body, k)) is var d && d != DateTime.MinValue) c[k] = d.ToString(DateTimeFormat, Us);
            var invites = StrList(body["invites"]);
            var parts = StrList(c["participants"]);
            if (!parts.Contains(r.UserUuid) && S(c, "created_by_uuid") == r.UserUuid) parts.Add(r.UserUuid);
            var pending = StrList(c["invites"]).Concat(invites.Where(u => !parts.Contains(u))).Distinct().ToList();
            c["participants"] = Strings(parts); c["invites"] = Strings(pending);
            return c;
        }

        private static Reply Competitions(Req r)
        {
            var now = DateTime.Now; var me = r.UserUuid;
            JsonObject Get(string key) => r.S.Find("competitions", r.Q(key));
            bool Visible(JsonObject c) => S(c, "scope") == "public" || StrList(c["participants"]).Contains(me) || S(c, "created_by_uuid") == me;
            switch (r.Cmd)
            {
                case "competition_dashboard":
                    return Reply.Json(new JsonObject
                    {
                        ["active"] = r.S.Items("competitions").Count(c => Visible(c) && ParseDate(S(c, "start_time")) <= now && ParseDate(S(c, "end_time")) > now),
                        ["invites"] = r.S.Items("competitions").Count(c => StrList(c["invites"]).Contains(me)),
                    });
                case "list_active": return CompetitionList(r, "active", c => Visible(c) && ParseDate(S(c, "start_time")) <= now && ParseDate(S(c, "end_time")) > now);
                case "list_history": return CompetitionList(r, "history", c => Visible(c) && ParseDate(S(c, "end_time")) <= now);
                case "list_upcoming": return CompetitionList(r, "upcoming", c => Visible(c) && ParseDate(S(c, "start_time")) > now);
                case "list_invites": return CompetitionList(r, "invites", c => StrList(c["invites"]).Contains(me) && ParseDate(S(c, "end_time")) > now);
                case "get":
                {
                    var c = Get("uuid");
                    return Reply.Json(c == null ? new JsonObject() : CompetitionView(r, c));
                }
                case "scoreboard":
                {
                    var c = Get("competition_id");
                    if (c == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown competition" });
                    var counts = new JsonObject(); var ranks = new JsonObject();
                    foreach (var (u, rank, t) in Ranking(r, c))
                    {
                        counts[u] = new JsonObject
                        {
                            ["name"] = UserLabel(r, u), ["Appts"] = (int)t["appointments"], ["Sits"] = (int)t["sits"], ["Sales"] = (int)t["sales"],
                            ["Assisted Sales"] = (int)t["assistedSales"], ["Doors Knocked"] = (int)t["knocked"], ["Points"] = (int)t["points"],
                        };
                        ranks[u] = rank;
                    }
                    var details = CompetitionView(r, c);
                    return Reply.Json(new JsonObject { ["tournament_details"] = details, ["curr_users"] = StrList(c["participants"]).Count, ["userCounts"] = counts, ["ranks"] = ranks });
                }
                case "list_users":
                {
                    var c = Get("comp_uuid");
                    var rows = StrList(c?["participants"]).Select(u => (u, st: 1)).Concat(StrList(c?["invites"]).Select(u => (u, st: 0))).Concat(StrList(c?["declined"]).Select(u => (u, st: 2))).ToList();
                    var (page, _) = Page(rows, r.Int("page", 1), Math.Max(1, r.Int("count", 50)));
                    return Reply.Json(new JsonObject { ["total"] = rows.Count, ["list"] = Arr(page.Select(x => (JsonNode)new JsonObject { ["userUuid"] = x.u, ["name"] = UserLabel(r, x.u), ["userStatus"] = x.st })) });
                }
                case "send_invite":
                {
                    var c = Get("comp_uuid");
                    if (c == null) return Reply.Json(new JsonObject { ["status"] = false });
                    var inv = StrList(c["invites"]);
                    var u = r.Q("user_uuid");
                    if (!inv.Contains(u) && !StrList(c["participants"]).Contains(u)) { inv.Add(u); Notify(r, u, $"{UserLabel(r, me)} invited you to {S(c, "name")}", "COMPETITION", S(c, "uuid")); }
                    c["invites"] = Strings(inv);
                    return Reply.Ok("Invite sent");
                }
                case "accept_invite":
                case "join":
                case "force_accept":
                case "cancel_invite":
                {
                    var c = r.Cmd == "force_accept" ? Get("uuid") : Get("competition_id");
                    if (c == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown competition" });
                    var inv = StrList(c["invites"]); var parts = StrList(c["participants"]);
                    var who = r.Cmd == "force_accept" ? inv : new List<string> { me };
                    if (r.Cmd == "cancel_invite")
                    {
                        c["declined"] = Strings(StrList(c["declined"]).Append(me).Distinct());
                        c["invites"] = Strings(inv.Where(u => u != me));
                        return Reply.Ok("Invite declined");
                    }
                    if (I(c, "max_users") > 0 && parts.Count + who.Count(u => !parts.Contains(u)) > I(c, "max_users"))
                        return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "The competition is full" });
                    c["participants"] = Strings(parts.Concat(who).Distinct());
                    c["invites"] = Strings(inv.Where(u => !who.Contains(u)));
                    return Reply.Ok("Joined");
                }
                case "insert":
                {
                    var c = CompetitionFromBody(r, new JsonObject { ["uuid"] = Store.NewId(), ["created_by_uuid"] = me, ["created_ts"] = Now(), ["participants"] = new JsonArray(), ["invites"] = new JsonArray() });
                    r.S.Add("competitions", c);
                    foreach (var u in StrList(c["invites"])) Notify(r, u, $"{UserLabel(r, me)} invited you to {S(c, "name")}", "COMPETITION", S(c, "uuid"));
                    return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(c, "uuid") });
                }
                case "update":
                {
                    var c = Get("uuid");
                    if (c == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown competition" });
                    CompetitionFromBody(r, c);
                    return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(c, "uuid") });
                }
                case "delete":
                    return Reply.Json(new JsonObject { ["status"] = r.S.Remove("competitions", r.Q("competition_id")) });
            }
            return Unknown(r);
        }

        // ---------------- leaderboard, sales metrics ----------------

        private static Reply Leaderboard(Req r)
        {
            var metrics = r.S.Doc("leaderboardMetrics") as JsonArray ?? new JsonArray();
            if (r.Q("name") == "")
                return Reply.Json(new JsonObject { ["metrics"] = metrics.DeepClone() });
            var name = r.Q("name");
            var m = metrics.OfType<JsonObject>().FirstOrDefault(x => S(x, "name") == name);
            var key = S(m, "key") == "" ? "knocked" : S(m, "key");
            var (from, to) = Frame(r.Q("tframe") == "" ? "year" : r.Q("tframe"), r.Q("start"), r.Q("end"));
            var byTeam = r.Q("filter") == "team";
            var groups = byTeam
                ? r.S.Items("teams").Select(t => (uuid: S(t, "uuid"), label: S(t, "label"), dept: S(t, "label"), users: r.S.Items("users").Where(u => S(u, "team") == S(t, "uuid")).Select(u => S(u, "uuid")).ToList()))
                : r.S.Items("users").Select(u => (uuid: S(u, "uuid"), label: UserLabel(r, S(u, "uuid")), dept: S(r.S.Find("teams", S(u, "team")), "label"), users: new List<string> { S(u, "uuid") }));
            var rows = groups.Select(g => (g, v: key == "points" ? Points(Totals(r, g.users, from, to)) : Totals(r, g.users, from, to)[key])).OrderByDescending(x => x.v).ToList();
            return Reply.Json(new JsonObject
            {
                ["name"] = S(m, "label") == "" ? name : S(m, "label"),
                ["list"] = Arr(rows.Select((x, i) => (JsonNode)new JsonObject
                {
                    ["uuid"] = x.g.uuid, ["rank"] = i + 1, ["user_img"] = "img/user-" + x.g.uuid + ".png", ["award_img"] = i < 3 ? $"img/award-{i + 1}.png" : "",
                    ["username"] = x.g.label, ["value"] = ((int)x.v).ToString(), ["department"] = x.g.dept,
                })),
            });
        }

        private static Reply SalesMetrics(Req r)
        {
            var (from, to) = Frame(r.Q("tframe"), r.Q("start"), r.Q("end"));
            var teams = r.Cmd == "teams";
            var rows = (teams
                ? r.S.Items("teams").Select(t => (name: S(t, "label"), users: r.S.Items("users").Where(u => S(u, "team") == S(t, "uuid")).Select(u => S(u, "uuid")).ToList(), uuid: S(t, "uuid")))
                : r.S.Items("users").Select(u => (name: UserLabel(r, S(u, "uuid")), users: new List<string> { S(u, "uuid") }, uuid: S(u, "uuid"))))
                .Select(x => (x, t: Totals(r, x.users, from, to))).ToList();
            var sortBy = r.Q("sort_by");
            var key = sortBy switch { "Appointments" => "appointments", "Sits" => "sits", "Sales" => "sales", "Doors" => "knocked", _ => "" };
            if (key != "") rows = rows.OrderBy(x => x.t[key]).ToList();
            if (r.Q("sort_order") == "desc") rows.Reverse();
            int ps = Math.Max(1, r.Int("pageSize", 10));
            var (page, max) = Page(rows, r.Int("page", 1), ps);
            return Reply.Json(new JsonObject
            {
                ["totalRecords"] = rows.Count, ["totalPageNo"] = max, ["pageSize"] = ps,
                ["data"] = Arr(page.Select(x => (JsonNode)new JsonObject
                {
                    ["Uuid"] = x.x.uuid, ["Name"] = x.x.name, ["Doors"] = (int)x.t["knocked"], ["Appointments"] = (int)x.t["appointments"], ["Sits"] = (int)x.t["sits"], ["Sales"] = (int)x.t["sales"],
                })),
            });
        }

        // ---------------- job boards ----------------

        private static Reply Board(Req r)
        {
            var path = r.Path;
            var service = r.Q("boardType") == "service";
            var sales = !path.Contains("dispatch");
            // the sales board moves leads through the lead statuses, the job board jobs through the job statuses,
            // the service board serviced jobs through the service statuses
            var statuses = sales ? Statuses(r, "LEAD_STATUS").ToList() : !service ? Statuses(r, "JOB_STATUS").ToList()
                : StrList(r.S.Doc("filterJobTypes")?["Service status"]).Select(x => new JsonObject { ["label"] = x, ["code"] = x }).ToList();
            var key = service ? "service_status" : "status";
            switch (r.Cmd)
            {
                case "route":
                    return Reply.Json(new JsonObject
                    {
                        ["label"] = path.Contains("dispatch") ? (service ? "Service board" : "Dispatch board") : "Sales board", ["type"] = "board",
                        ["list"] = "", ["calendar"] = "", ["search"] = "", ["default_view"] = "board",
                        ["board"] = new JsonObject { ["model"] = path, ["cmd"] = path, ["swap"] = path + "?cmd=swap" + (service ? "&boardType=service" : "") },
                        ["subboard"] = new JsonArray(new JsonObject { ["name"] = "All jobs", ["code"] = "all" }, new JsonObject { ["name"] = "My jobs", ["code"] = "mine" }),
                    });
                case "mobile_model":
                    return Reply.Json(new JsonObject
                    {
                        ["advsearchitems"] = new JsonArray(new JsonObject
                        {
                            ["name"] = "uuid_user", ["label"] = "Sales rep", ["type"] = "user",
                            ["lookup"] = Arr(r.S.Items("users").Select(u => (JsonNode)new JsonObject { ["label"] = UserLabel(r, S(u, "uuid")), ["code"] = S(u, "uuid") })),
                        }),
                    });
                case "swap":
                {
                    var j = r.S.Find(sales ? "customers" : "jobs", r.Q("key"));
                    if (j == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown job" });
                    j[key] = r.Q("status");
                    j["statusTime"] = Now();
                    return Reply.Ok("Moved");
                }
            }
            var jobs = r.S.Items(sales ? "customers" : "jobs").Where(j => (!service || S(j, key) != "") &&
                (r.Q("boardName") != "mine" || S(j, "salesRepUuid") == r.UserUuid) &&
                (r.Q("uuid_user") == "" || S(j, "salesRepUuid") == r.Q("uuid_user"))).ToList();
            JsonObject Card(JsonObject j)
            {
                var c = sales ? j : r.S.Find("customers", S(j, "customerUuid"));
                var days = ParseDate(S(j, "createTime")) is var ct && ct != DateTime.MinValue ? (int)(DateTime.Now - ct).TotalDays : 0;
                return new JsonObject
                {
                    ["uuid"] = S(j, "uuid"), ["title"] = CustName(c), ["descript"] = S(j, "name"), ["ticketNumber"] = S(j, "ticketNumber"), ["jobName"] = S(j, "name"),
                    ["firstName"] = S(c, "firstname"), ["lastName"] = S(c, "lastname"), ["zip"] = S(c, "zip"), ["state"] = S(c, "state"), ["territory"] = S(c, "county"),
                    ["city"] = S(c, "city"), ["phone"] = S(c, "phone"), ["address1"] = S(c, "address"), ["phone1"] = S(c, "phone"), ["email"] = S(c, "email"),
                    ["create_time"] = S(j, "createTime"), ["date"] = S(j, "createTime"), ["apptDate"] = S(j, "apptTime"), ["apptStatus"] = S(j, "appt_status"),
                    ["lastContact"] = S(j, "lastContact"), ["status"] = S(j, key), ["cardStatus"] = S(j, key), ["color"] = "#FFFFFF", ["bgColor"] = "#2E86DE",
                    ["systemType"] = S(j, "systemType"), ["salesRepUserId"] = UserLabel(r, S(j, "salesRepUuid")), ["installerName"] = S(j, "installer"), ["pm"] = S(j, "pm"),
                    ["quote"] = D(j, "quote", 0), ["days"] = days, ["days_since_last_update"] = days, ["days_in_status"] = days, ["days_in_column"] = days, ["days_since_sold"] = days,
                };
            }
            var columns = statuses.Select(s =>
            {
                var inCol = jobs.Where(j => S(j, key) == S(s, "code")).ToList();
                var col = new JsonObject
                {
                    ["uuid"] = S(s, "code"), ["label"] = S(s, "label"), ["subtitle"] = $"{inCol.Count} jobs", ["status"] = S(s, "code"), ["code"] = S(s, "code"),
                    ["total"] = inCol.Count, ["totalGross"] = inCol.Sum(j => D(j, "quote", 0)), ["totalKwh"] = inCol.Sum(j => D(j, "kwh", 0)), ["show_details"] = true,
                };
                if (r.Q("column") == S(s, "code"))
                {
                    var (page, _) = Page(inCol, r.Int("pageNumber", 1), r.Int("recordsPerPage", 10));
                    col["data"] = Arr(page.Select(j => (JsonNode)Card(j)));
                }
                return (JsonNode)col;
            });
            return Reply.Json(new JsonObject { ["columns"] = Arr(columns) });
        }

        // ---------------- LMS ----------------

        private static JsonObject Enrollment(Req r, string course, bool create)
        {
            var e = r.S.Items("enrollments").FirstOrDefault(x => S(x, "courseUuid") == course && S(x, "userUuid") == r.UserUuid);
            if (e == null && create)
                e = r.S.Add("enrollments", new JsonObject { ["courseUuid"] = course, ["userUuid"] = r.UserUuid, ["start_time"] = Now(), ["complete_time"] = "", ["completed"] = new JsonArray() });
            return e;
        }

        private static JsonObject CourseView(Req r, JsonObject c)
        {
            var v = Clone(c);
            var lessons = r.S.Items("lessons").Where(l => S(l, "course") == S(c, "uuid")).ToList();
            var e = Enrollment(r, S(c, "uuid"), false);
            var done = StrList(e?["completed"]).Count;
            v["isEnrolled"] = e != null;
            v["isCompleted"] = e != null && S(e, "complete_time") != "";
            v["isLocked"] = Util.B(c, "isLocked");
            v["lessonCount"] = lessons.Count;
            v["sequence"] = Math.Min(done, lessons.Count); // the lesson position the user has reached
            v["courseProgess"] = lessons.Count == 0 ? "0%" : $"{100 * Math.Min(done, lessons.Count) / lessons.Count}%";
            v["rating"] = r.S.Items("reviews").Where(x => S(x, "courseUuid") == S(c, "uuid")).Select(x => D(x, "rating", 0)).DefaultIfEmpty(0).Average();
            foreach (var k in new[] { "isMaster", "isEditable", "testTaken" }) v[k] = Util.B(c, k);
            return v;
        }

        private static Reply Courses(Req r)
        {
            var key = r.Q("key") != "" ? r.Q("key") : r.Q("uuid");
            var c = r.S.Find("courses", key);
            switch (r.Cmd)
            {
                case "list":
                {
                    var rows = r.S.Items("courses").OrderBy(x => I(x, "sequence")).ToList();
                    var (page, max) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
                    return Reply.Json(new JsonObject { ["maxPages"] = max, ["list"] = Arr(page.Select(x => (JsonNode)CourseView(r, x))) });
                }
                case "get":
                    return Reply.Json(c == null ? new JsonObject() : CourseView(r, c));
                case "enroll_course":
                    if (c == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown course" }, 404);
                    Enrollment(r, key, true);
                    return Reply.Ok("Enrolled");
                case "update_course":
                {
                    var e = Enrollment(r, key, true);
                    e["complete_time"] = Now();
                    return Reply.Ok("Completed");
                }
                case "rate_course":
                    r.S.Add("reviews", new JsonObject { ["courseUuid"] = key, ["employee"] = UserLabel(r, r.UserUuid), ["comments"] = r.Q("note"), ["createTime"] = Now(), ["rating"] = Math.Clamp(r.Int("stars", 5), 1, 5) });
                    return Reply.Ok("Review published");
            }
            return Unknown(r);
        }

        private static Reply Lessons(Req r)
        {
            var course = r.Q("parentUuid");
            var e = Enrollment(r, course, false);
            var done = StrList(e?["completed"]);
            var rows = r.S.Items("lessons").Where(l => S(l, "course") == course).OrderBy(l => I(l, "orderNo")).ToList();
            var (page, _) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
            var total = rows.Sum(l => I(l, "duration"));
            var spent = rows.Where(l => done.Contains(S(l, "orderNo"))).Sum(l => I(l, "duration"));
            return Reply.Json(new JsonObject
            {
                ["list"] = Arr(page.Select(l => { var v = Clone(l); v["isCompleted"] = done.Contains(S(l, "orderNo")); v["duration"] = I(l, "duration"); return (JsonNode)v; })),
                ["timespent"] = $"{spent} mins", ["courseDuration"] = $"{total} mins", ["classTaken"] = done.Count,
            });
        }

        // ---------------- punch clock ----------------

        private static Reply PunchClock(Req r)
        {
            var open = r.S.Items("punches").LastOrDefault(p => S(p, "userUuid") == r.UserUuid && S(p, "out") == "");
            var lat = r.Q("lat"); var lon = r.Q("lon");
            if (r.Cmd == "checkin")
            {
                if (open == null) r.S.Add("punches", new JsonObject { ["userUuid"] = r.UserUuid, ["in"] = Now(), ["out"] = "", ["lat"] = lat, ["lon"] = lon });
                return Reply.Json(new JsonObject { ["status"] = "'Success'" });
            }
            if (r.Cmd == "checkout")
            {
                if (open == null) return Reply.Json(new JsonObject { ["status"] = "'Not checked in'" });
                open["out"] = Now(); open["outLat"] = lat; open["outLon"] = lon;
                var minutes = (DateTime.Now - ParseDate(S(open, "in"))).TotalMinutes;
                r.S.Add("activity", new JsonObject { ["userUuid"] = r.UserUuid, ["date"] = DateTime.Today.ToString("MM/dd/yyyy", Us), ["minutes"] = Math.Max(0, (int)minutes), ["source"] = "punch" });
                return Reply.Json(new JsonObject { ["status"] = "'Success'" });
            }
            return Unknown(r);
        }

        // ---------------- solar design requests ----------------

        private static readonly string[] DesignKeys = { "designCompany", "notes", "revisionNotes", "panel", "inverter", "ahj", "parentUuid", "expedidatedLevel", "mounting", "#trench", "#utilC", "#usage", "#ppw", "status", "offsetAmt", "#bill", "#deal", "projectName", "designerName", "designStatus" };

        private static JsonObject DesignView(JsonObject d)
        {
            var v = new JsonObject();
            foreach (var (k, val) in d)
            {
                if (k.StartsWith("bulk_u") || k == "designCompany") continue;
                if (k is "createTime" or "updateTime" or "dueTime" or "dateCompleted" && ParseDate(S(d, k)) == DateTime.MinValue) continue;
                v[k] = val?.DeepClone();
            }
            v["company"] = S(d, "designCompany");
            v["usage"] = string.Join(",", Enumerable.Range(1, 12).Select(i => D(d, "bulk_u" + i, 0).ToString(CultureInfo.InvariantCulture)));
            v["expedidatedLevel"] = I(d, "expedidatedLevel"); v["mounting"] = I(d, "mounting"); v["jobNumber"] = I(d, "jobNumber");
            v["#ppw"] = D(d, "#ppw", 0); v["offsetAmt"] = D(d, "offsetAmt", 0);
            return v;
        }

        private static Reply DesignRequests(Req r)
        {
            switch (r.Cmd)
            {
                case "design_request_dropdowns":
                    return Reply.Json(r.S.Doc("designDropdowns")?.DeepClone() ?? new JsonObject());
                case "insert":
                case "update":
                {
                    var d = r.Cmd == "update" ? r.S.Find("designRequests", r.Q("uuid")) : null;
                    if (r.Cmd == "update" && d == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown request" });
                    d ??= r.S.Add("designRequests", new JsonObject
                    {
                        ["createUserId"] = UserLabel(r, r.UserUuid), ["createTime"] = Now(), ["dueTime"] = DateTime.Now.AddDays(3).ToString(DateTimeFormat, Us),
                        ["jobNumber"] = 1000 + r.S.List("designRequests").Count, ["status"] = "Requested", ["designStatus"] = "New",
                    });
                    foreach (var k in DesignKeys.Concat(Enumerable.Range(1, 12).Select(i => "bulk_u" + i)))
                        if (r.Has(k)) d[k] = r.Q(k);
                    if (r.Has("#sppw")) d["#ppw"] = r.Q("#sppw");
                    d["updateTime"] = Now();
                    return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(d, "uuid") });
                }
                case "delete":
                    return Reply.Json(new JsonObject { ["status"] = r.S.Remove("designRequests", r.Q("key")) });
                case "list":
                {
                    var rows = r.S.Items("designRequests").Where(d => r.Q("query") == "" || S(d, "parentUuid") == r.Q("query")).OrderBy(d => ParseDate(S(d, "createTime")));
                    return Reply.Json(new JsonObject { ["list"] = Arr(rows.Select(d => (JsonNode)DesignView(d))) });
                }
                case "get":
                {
                    var d = r.S.Find("designRequests", r.Q("uuid"));
                    return Reply.Json(d == null ? new JsonObject() : DesignView(d));
                }
            }
            return Unknown(r);
        }

        // ---------------- calendar sync, weather ----------------

        private static Reply CalendarSync(Req r)
        {
            var s = r.S.Data["calendarSync"] as JsonObject ?? (JsonObject)(r.S.Data["calendarSync"] = new JsonObject());
            var mine = s[r.UserUuid] as JsonObject ?? (JsonObject)(s[r.UserUuid] = new JsonObject());
            switch (r.Cmd)
            {
                case "isGoogleConnect": return Reply.Text(Util.B(mine, "google") ? "true" : "false");
                case "isOfficeConnect": return Reply.Text(Util.B(mine, "office") ? "true" : "false");
                case "is_sync_two_way": return Reply.Text(Util.B(mine, "googleSync") ? "Connected" : "Not synced");
                case "is_office365_sync_two_way": return Reply.Text(Util.B(mine, "officeSync") ? "Connected" : "Not synced");
                case "watch": mine["google"] = true; mine["googleSync"] = true; return Reply.Text("true");
                case "watch_office365": mine["office"] = true; mine["officeSync"] = true; return Reply.Text("true");
                case "remove_sync_two_way": mine["googleSync"] = false; return Reply.Text("true");
                case "remove_sync_two_way_office365": mine["officeSync"] = false; return Reply.Text("true");
                case "clear": mine["google"] = false; mine["googleSync"] = false; return Reply.Text("true");
                case "clear_office": mine["office"] = false; mine["officeSync"] = false; return Reply.Text("true");
            }
            return Unknown(r);
        }

        /// <summary>A weather event with its day as HailTrace writes it (yyyy-MM-dd).</summary>
        private static JsonObject Day(JsonObject x)
        {
            var v = Clone(x);
            v["date"] = ParseDate(S(x, "date")).ToString("yyyy-MM-dd", Us);
            return v;
        }

        private static Reply Weather(Req r)
        {
            var events = r.S.Items("weatherEvents").ToList();
            if (r.Cmd == "searchWeatherEventByDate")
            {
                var e = events.FirstOrDefault(x => ParseDate(S(x, "date")).Date == ParseDate(r.Q("date")).Date);
                return Reply.Json(e == null ? new JsonObject { ["date"] = r.Q("date"), ["shapes"] = new JsonArray() } : Day(e));
            }
            var body = r.Body as JsonObject;
            var from = ParseDate(S(body, "start_date")); var to = ParseDate(S(body, "end_date"));
            double lat = D(body, "latitude", 0), lng = D(body, "longitude", 0), radius = D(body, "search_radius_mi", 0), minHail = D(body, "min_hail_size", 0);
            // the shapes' corners as (lat, lng): GeoJSON writes [lng, lat]
            IEnumerable<(double lat, double lng)> Corners(JsonNode n) => n is not JsonArray a ? Enumerable.Empty<(double, double)>()
                : a.Count >= 2 && a[0] is JsonValue ? new[] { ((double)a[1], (double)a[0]) } : a.SelectMany(Corners);
            double Miles(double la, double lo) => 3958.8 * 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin((la - lat) * Math.PI / 360), 2)
                + Math.Cos(lat * Math.PI / 180) * Math.Cos(la * Math.PI / 180) * Math.Pow(Math.Sin((lo - lng) * Math.PI / 360), 2)));
            // an event is near when the place lies within a shape's bounds or one of its corners lies within the radius
            bool Near(JsonObject x) => (x["shapes"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(sh => Corners(sh["geometry"]?["coordinates"]).ToList()).Any(c => c.Count > 0 &&
                ((lat >= c.Min(p => p.lat) && lat <= c.Max(p => p.lat) && lng >= c.Min(p => p.lng) && lng <= c.Max(p => p.lng)) || c.Any(p => Miles(p.lat, p.lng) <= radius)));
            var rows = events.Where(x => ParseDate(S(x, "date")) is var d && (from == DateTime.MinValue || d >= from) && (to == DateTime.MinValue || d <= to)
                && Math.Max(D(x, "max_algorithm_hail_size", 0), D(x, "max_meteorologist_hail_size", 0)) >= minHail && Near(x)).ToList();
            int size = Math.Max(1, I(body, "page_size", 20)), page = Math.Max(1, I(body, "page", 1));
            return Reply.Json(new JsonObject
            {
                ["page"] = page, ["page_size"] = size,
                ["results"] = Arr(Page(rows, page, size).rows.Select(x => { var v = Day(x); v.Remove("shapes"); return (JsonNode)v; })),
            });
        }
    }
}
