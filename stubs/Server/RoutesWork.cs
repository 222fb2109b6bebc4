// Stand-in of the company backend: notes, forms, tasks, chat, notifications, attachments and uploads,
// documents, proposals, the menu's module lists, employee and intro cards, receipts, homeowner data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using static Server.Util;

namespace Server
{
    internal static partial class Routes
    {
        private static void RegisterWork(Backend b)
        {
            b.Map("modules/common/notes_cmd.jsp", Notes);
            b.Map("mobile/modules/common/notes_list.jsp", r => Reply.Json(new JsonObject
            {
                ["items"] = Arr(NotesOf(r, r.Q("parentId")).Select(n => (JsonNode)new JsonObject
                {
                    ["parentUuid"] = S(n, "parentUuid"), ["uuid"] = S(n, "uuid"), ["image"] = "", ["date"] = S(n, "date"),
                    ["title"] = UserLabel(r, S(n, "userId")), ["subtitle"] = S(n, "body").Replace("\n", "<br/>"), ["subtitle2"] = S(n, "typeCode"),
                    ["status"] = "", ["subaction"] = "", ["uuid2"] = S(n, "userId"), ["custom1"] = "", ["custom2"] = "", ["custom3"] = "", ["custom4"] = "", ["click"] = "",
                    ["users"] = n["mentions"]?.DeepClone() ?? new JsonArray(),
                })),
            }));
            b.Map("modules/common/simpleforms_cmd.jsp", Forms);
            b.Map("modules/common/formlist_cmd.jsp", FormList);
            b.Map("modules/unityapis/task.jsp", Tasks);
            b.Map("modules/chat/chat_cmd.jsp", Chat);
            b.Map("modules/common/notification_cmd.jsp", Notifications);
            b.Map("modules/common/announcement_cmd.jsp", Announcements);
            b.Map("modules/common/attachment_cmd.jsp", Attachments);
            b.Map("modules/common/attachment_post_file.jsp", AttachmentUpload);
            b.Map("portal/support/post_file_bunny.jsp", r =>
            {
                var f = UploadedFile(r, "file");
                if (f == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "No file" });
                var url = FileUrl(f);
                // The app reads "attachment" as the upload's status ("success").
                return Reply.Json(new JsonObject { ["status"] = true, ["attachment"] = "success", ["uuid"] = f.Uuid, ["url"] = url, ["hsl_url"] = url, ["thumbnail_url"] = url });
            });
            b.Map("mobile/modules/siteapp/siteapp_cmd.jsp", r => Reply.Json(Arr(r.S.Items("attachments")
                .Where(a => S(a, "parentUuid") == r.Q("parentId") && (r.Q("type") == "" || S(a, "filecode") == r.Q("type")))
                .Select(a => (JsonNode)new JsonObject { ["key"] = S(a, "uuid"), ["click"] = S(a, "download") }))));
            b.MapPrefix("files/", ServeFile);
            b.Map("modules/plugins/document/document_cmd.jsp", r =>
            {
                var rows = r.S.Items("documents").Where(d => r.Q("parent_uuid") == "" || S(d, "parentUuid") == r.Q("parent_uuid")).ToList();
                var (page, _) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
                return Reply.Json(new JsonObject { ["totalRows"] = rows.Count, ["items"] = Arr(page) });
            });
            b.Map("modules/plugins/proposal/proposal_cmd.jsp", Proposals);
            b.Map("modules/hr/employee_cmd.jsp", EmployeeCard);
            b.Map("modules/zadmin/biz_cmd.jsp", IntroCard);
            b.Map("portal/bizcard/index.jsp", r => new Reply { ContentType = "text/html; charset=utf-8", Body = System.Text.Encoding.UTF8.GetBytes("<html><body><h1>" + UserLabel(r, r.Q("uuid")) + "</h1></body></html>") });
            b.Map("mobile/modules/invoice/receipt_capture_cmd.jsp", r => Reply.Json(new JsonObject
            {
                ["url"] = "mobile/modules/invoice/receipt_upload.jsp",
                ["book_list"] = r.S.Doc("receiptBooks")?.DeepClone() ?? new JsonArray(),
                ["category_list"] = r.S.Doc("receiptCategories")?.DeepClone() ?? new JsonArray(),
            }));
            b.Map("mobile/modules/invoice/receipt_upload.jsp", r =>
            {
                var f = UploadedFile(r, "ffile");
                var rec = new JsonObject { ["fileUuid"] = f?.Uuid ?? "", ["download"] = f == null ? "" : FileUrl(f), ["createUserUuid"] = r.UserUuid };
                foreach (var k in new[] { "parentUuid", "category", "name", "itemDate", "credit", "debit", "notes" }) rec[k] = r.Q(k);
                r.S.Add("receipts", rec);
                return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(rec, "uuid") });
            });
            b.Map("homeowners/get_homeowners", r => Reply.Json(Arr(r.S.Items("homeowners").Where(h =>
                (r.Q("state") == "" || S(h, "STATE") == r.Q("state")) && InBounds(D(h, "LATITUDE"), D(h, "LONGITUDE"), r.Dbl("min_lat"), r.Dbl("min_lon"), r.Dbl("max_lat"), r.Dbl("max_lon"))))));
            b.Map("homeowners/get_filters", r => Reply.Json(r.S.Doc("homeownerFilters")?.DeepClone() ?? new JsonObject()));
            b.Map("FileUploader/satelliteImageFromBacking.php", r => Reply.Bytes(Png.Solid(r.Q("resize") == "" ? 256 : 500, r.Q("resize") == "" ? 256 : 500, (90, 110, 80)), "image/png"));
        }

        // ---------------- uploads ----------------

        /// <summary>The uploaded file of a multipart field (or the first file), or a raw body.</summary>
        private static StoredFile UploadedFile(Req r, string field)
        {
            var file = r.Form?.Files.GetFile(field) ?? r.Form?.Files.FirstOrDefault();
            if (file != null)
            {
                using var ms = new MemoryStream();
                file.CopyTo(ms);
                return r.S.AddFile(file.FileName, file.ContentType, ms.ToArray());
            }
            if (r.RawBody.Length > 0 && r.Body == null)
                return r.S.AddFile(r.Q("name") == "" ? "upload.bin" : r.Q("name"), r.Http.Request.ContentType, r.RawBody);
            return null;
        }

        private static string FileUrl(StoredFile f) => "https://server2.appserver.example/sysalin/" + f.Url;

        private static Reply ServeFile(Req r)
        {
            var parts = r.Path.Split('/');
            if (parts.Length >= 2 && r.S.Files.TryGetValue(parts[1], out var f))
                return Reply.Bytes(f.Bytes, f.ContentType);
            if (IsImage(r.Path)) return Reply.Bytes(Png.Solid(64, 64, Png.ColorFor(r.Path)), "image/png");
            return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "No such file" }, 404);
        }

        private static bool IsImage(string p) => Path.GetExtension(p).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg";

        // ---------------- notes ----------------

        private static IEnumerable<JsonObject> NotesOf(Req r, string parent) =>
            r.S.Items("notes").Where(n => S(n, "parentUuid") == parent).OrderByDescending(n => ParseDate(S(n, "date")));

        private static JsonObject AddNote(Req r, string parent, string body, string type, IEnumerable<string> mentions = null)
        {
            var n = r.S.Add("notes", new JsonObject
            {
                ["parentUuid"] = parent, ["userId"] = r.UserUuid, ["body"] = body, ["date"] = Now(), ["typeCode"] = type,
                ["mentions"] = Strings(mentions ?? Enumerable.Empty<string>()),
            });
            foreach (var m in mentions ?? Enumerable.Empty<string>())
                Notify(r, m, $"{UserLabel(r, r.UserUuid)} mentioned you in a note", "NOTE", parent);
            return n;
        }

        private static List<string> Mentions(Req r) => r.Q("mentions").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).Where(m => m.Trim() != "").ToList();

        private static Reply Notes(Req r)
        {
            switch (r.Cmd)
            {
                case "list":
                {
                    var rows = NotesOf(r, r.Q("parent_uuid")).ToList();
                    var (page, _) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
                    return Reply.Json(new JsonObject
                    {
                        ["totalRows"] = rows.Count,
                        ["list"] = Arr(page.Select(n => (JsonNode)new JsonObject { ["uuid"] = S(n, "uuid"), ["userId"] = S(n, "userId"), ["body"] = S(n, "body").Replace("\n", "<br/>"), ["date"] = S(n, "date") })),
                    });
                }
                case "insert":
                {
                    var body = r.Q("body").Replace("\n\r", "\n").Replace("\r", "");
                    var n = AddNote(r, r.Q("parentUuid"), body, r.Q("typeCode") == "" ? "C" : r.Q("typeCode"), Mentions(r));
                    return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(n, "uuid") });
                }
                case "update":
                {
                    var n = r.S.Find("notes", r.Q("uuid"));
                    if (n == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Note not found" });
                    n["body"] = r.Q("comment_details").Replace("\n\r", "\n").Replace("\r", "");
                    if (r.Q("typeCode") != "") n["typeCode"] = r.Q("typeCode");
                    if (r.Has("mentions")) n["mentions"] = Strings(Mentions(r));
                    return Reply.Ok();
                }
                case "delete":
                    return Reply.Json(new JsonObject { ["status"] = r.S.Remove("notes", r.Q("key")) });
            }
            return Unknown(r);
        }

        // ---------------- forms ----------------

        private static Reply Forms(Req r)
        {
            switch (r.Cmd)
            {
                case "fetch_json":
                {
                    var form = r.S.Find("forms", r.Q("key"));
                    var template = r.S.Find("formTemplates", S(form, "formUuid")) ?? r.S.Find("formTemplates", r.Q("key"));
                    if (template == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown form" }, 404);
                    var pages = template["pages"] as JsonArray ?? new JsonArray();
                    var data = form?["data"] as JsonObject ?? new JsonObject();
                    var parent = r.Q("parentId") == "" ? S(form, "parentUuid") : r.Q("parentId");
                    var files = r.S.Items("attachments").Where(a => S(a, "parentUuid") == parent && pages.SelectMany(p => (p["order"] as JsonArray ?? new JsonArray()).Select(x => x?.ToString())).Contains(S(a, "filecode")));
                    return Reply.Json(new JsonObject
                    {
                        ["form"] = new JsonObject
                        {
                            ["pages"] = pages.DeepClone(),
                            // The legacy screen (SysalinForms) reads every field in one list.
                            ["sortedFields"] = Arr(pages.SelectMany(p => (p["order"] as JsonArray ?? new JsonArray()).Select(id => p["elements"]?[id?.ToString() ?? ""]).Where(e => e != null)).Select(e =>
                            {
                                var o = (JsonObject)e.DeepClone();
                                o["placehoder"] = S(o, "placeholder");
                                if (data.ContainsKey(S(o, "id"))) o["value"] = S(data, S(o, "id"));
                                return (JsonNode)o;
                            })),
                        },
                        ["data"] = data.DeepClone(),
                        ["files"] = Arr(files.Select(a => (JsonNode)AttachmentView(a))),
                    });
                }
                case "fetch_preview":
                    return Reply.Json(new JsonObject { ["files"] = Arr(r.S.Items("attachments").Where(a => S(a, "parentUuid") == r.Q("parentUuid") && (r.Q("fileCode") == "" || S(a, "filecode") == r.Q("fileCode"))).Select(a => (JsonNode)new JsonObject { ["filecode"] = S(a, "filecode"), ["download"] = S(a, "download") })) });
                case "save_json":
                {
                    var key = r.Q("key");
                    var form = r.S.Find("forms", key);
                    if (form == null)
                        form = r.S.Add("forms", new JsonObject { ["uuid"] = key == "" ? Store.NewId() : key, ["parentUuid"] = r.Q("parentUuid"), ["formUuid"] = key, ["title"] = S(r.S.Find("formTemplates", key), "name"), ["createTime"] = Now() });
                    if (form["data"] is not JsonObject data) form["data"] = data = new JsonObject();
                    foreach (var (k, v) in r.Params())
                        if (k is not ("cmd" or "parentUuid" or "key" or "format")) data[k] = v;
                    form["updateTime"] = Now();
                    return Reply.Json(new JsonObject { ["status"] = "True", ["uuid"] = S(form, "uuid") });
                }
                case "insert":
                {
                    var uuid = r.Q("uuid") == "" ? Store.NewId() : r.Q("uuid");
                    if (r.S.Find("forms", uuid) == null)
                        r.S.Add("forms", new JsonObject { ["uuid"] = uuid, ["parentUuid"] = r.Q("parentUuid"), ["formUuid"] = r.Q("formUuid"), ["title"] = r.Q("formName"), ["formType"] = r.Q("formType"), ["createTime"] = Now(), ["data"] = new JsonObject() });
                    return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = uuid });
                }
            }
            return Unknown(r);
        }

        private static Reply FormList(Req r)
        {
            if (r.Cmd == "listFormTypes")
                return Reply.Json(Arr(r.S.Items("formTemplates").Select(t => (JsonNode)new JsonObject { ["name"] = S(t, "name"), ["uuid"] = S(t, "uuid"), ["formUuid"] = S(t, "uuid"), ["link"] = "", ["type"] = "SimpleForm" })));
            if (r.Cmd == "list")
                return Reply.Json(new JsonObject
                {
                    ["items"] = Arr(r.S.Items("forms").Where(f => S(f, "parentUuid") == r.Q("parentId")).Select(f => (JsonNode)new JsonObject
                    {
                        ["uuid"] = S(f, "uuid"), ["title"] = S(f, "title") == "" ? S(r.S.Find("formTemplates", S(f, "formUuid")), "name") : S(f, "title"),
                        ["subtitle"] = S(f, "updateTime") == "" ? S(f, "createTime") : S(f, "updateTime"),
                    })),
                });
            return Unknown(r);
        }

        // ---------------- tasks ----------------

        /// <summary>The customer of a task list: its parent, or its parent job's customer.</summary>
        private static JsonObject ListCustomer(Req r, JsonObject list) =>
            r.S.Find("customers", S(list, "parentUuid")) ?? r.S.Find("customers", S(r.S.Find("jobs", S(list, "parentUuid")), "customerUuid"));

        private static JsonObject TaskItemView(Req r, JsonObject t)
        {
            var v = Clone(t);
            v["itemUuid"] = S(t, "uuid");
            v["assignedUserName"] = UserLabel(r, S(t, "assignedUserUuid"));
            var list = r.S.Find("taskLists", S(t, "taskListUuid"));
            v["listCustomerUuid"] = S(ListCustomer(r, list), "uuid") is var cu && cu != "" ? cu : S(list, "parentUuid");
            v["listCompleteFlag"] = Util.B(list, "isCompleted");
            v["listCompleteDate"] = S(list, "compDate");
            foreach (var k in new[] { "pts", "sla", "slaAging" }) v[k] = I(t, k);
            v["isStarted"] = Util.B(t, "isStarted");
            if (v["itemCompDate"] == null) v["itemCompDate"] = "";
            return v;
        }

        private static Reply Tasks(Req r)
        {
            switch (r.Cmd)
            {
                case "statusList":
                    return Reply.Json(new JsonObject { ["data"] = r.S.Doc("taskStatuses")?.DeepClone() ?? Strings(new[] { "Open", "In Progress", "Done" }) });
                case "taskListNames":
                    return Reply.Json(new JsonObject { ["data"] = Arr(r.S.Items("taskTemplates")) });
                case "addTaskList":
                {
                    var tpl = r.S.Find("taskTemplates", r.Q("todo_uuid"));
                    var list = r.S.Add("taskLists", new JsonObject { ["parentUuid"] = r.Q("parentUuid"), ["parentType"] = r.Q("parentType"), ["taskName"] = S(tpl, "name") == "" ? "Task list" : S(tpl, "name"), ["date"] = DateTime.Today.ToString("MM/dd/yyyy", Us), ["isCompleted"] = false });
                    foreach (var name in (tpl?["tasks"] as JsonArray)?.Select(x => x?.ToString()) ?? Enumerable.Empty<string>())
                        r.S.Add("taskItems", new JsonObject { ["taskListUuid"] = S(list, "uuid"), ["taskName"] = name, ["status"] = "Open", ["itemDateDue"] = DateTime.Today.AddDays(3).ToString("MM/dd/yyyy", Us), ["assignedUserUuid"] = r.UserUuid, ["isStarted"] = false, ["pts"] = 1 });
                    return Reply.Json(new JsonObject { ["data"] = new JsonObject { ["taskListUuid"] = S(list, "uuid") } });
                }
                case "get_task_list":
                    return Reply.Json(new JsonObject
                    {
                        ["data"] = Arr(r.S.Items("taskLists").Where(l => S(l, "parentUuid") == r.Q("parent_uuid")).Select(l =>
                        {
                            var items = r.S.Items("taskItems").Where(t => S(t, "taskListUuid") == S(l, "uuid")).ToList();
                            return (JsonNode)new JsonObject
                            {
                                ["taskListUuid"] = S(l, "uuid"), ["taskName"] = S(l, "taskName"), ["Date"] = S(l, "date"), ["totalTask"] = items.Count,
                                ["completedTask"] = items.Count(t => S(t, "itemCompDate") != ""),
                                ["needAttention"] = items.Any(t => S(t, "itemCompDate") == "" && ParseDate(S(t, "itemDateDue")) is var d && d != DateTime.MinValue && d.Date < DateTime.Today),
                            };
                        })),
                    });
                case "updateTaskList":
                {
                    var l = r.S.Find("taskLists", r.Q("taskListUuid"));
                    if (l == null) return Reply.Json(new JsonObject { ["status"] = false });
                    l["isCompleted"] = r.Q("isCompleted").ToLowerInvariant() is "true" or "1";
                    l["compDate"] = r.Q("compDate"); l["dueDate"] = r.Q("dueDate");
                    return Reply.Ok();
                }
                case "assign_single_task":
                {
                    // A single task for a record (not a list) gets a list of its own under that record.
                    var listUuid = r.S.Find("taskLists", r.Q("parent_uuid")) != null ? r.Q("parent_uuid") : S(r.S.Add("taskLists", new JsonObject
                    {
                        ["parentUuid"] = r.Q("parent_uuid"), ["parentType"] = "customer", ["taskName"] = r.Q("title"), ["date"] = DateTime.Today.ToString("MM/dd/yyyy", Us), ["isCompleted"] = false,
                    }), "uuid");
                    var t = r.S.Add("taskItems", new JsonObject
                    {
                        ["taskListUuid"] = listUuid, ["taskName"] = r.Q("title"), ["assignedUserUuid"] = r.Q("assigned_user"),
                        ["itemDateDue"] = r.Q("due_by"), ["itemCompDate"] = r.Q("cmp_dt"), ["status"] = "Open", ["isStarted"] = false, ["pts"] = 1,
                    });
                    return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(t, "uuid") });
                }
                case "updateTaskItem":
                    foreach (var d in (r.Body?["data"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    {
                        var t = r.S.Find("taskItems", S(d, "itemUuid"));
                        if (t == null) continue;
                        if (d["dueDate"] != null) t["itemDateDue"] = S(d, "dueDate");
                        if (d["compDate"] != null) t["itemCompDate"] = S(d, "compDate");
                        if (d["assignedUserUuid"] != null) t["assignedUserUuid"] = S(d, "assignedUserUuid");
                        if (d["status"] != null) t["status"] = S(d, "status");
                        if (d["isStarted"] != null) t["isStarted"] = Util.B(d, "isStarted");
                        if (d["response"] != null) t["response"] = S(d, "response");
                        if (S(t, "itemCompDate") != "") t["completedBy"] = UserLabel(r, r.UserUuid);
                    }
                    return Reply.Ok();
                case "get_task_items":
                    return Reply.Json(new JsonObject { ["data"] = Arr(r.S.Items("taskItems").Where(t => S(t, "taskListUuid") == r.Q("taskListUuid")).Select(t => (JsonNode)TaskItemView(r, t))) });
                case "deleteTask":
                    return Reply.Json(new JsonObject { ["status"] = r.S.Remove("taskItems", r.Q("itemUuid")) });
            }
            return Unknown(r);
        }

        // ---------------- chat ----------------

        private static List<string> Members(JsonObject ch) => (ch?["users"] as JsonArray)?.Select(x => x?.ToString()).ToList() ?? new List<string>();

        private static JsonObject MessageView(JsonObject m) => new()
        {
            ["uuid"] = S(m, "uuid"), ["message"] = S(m, "message"), ["sender"] = S(m, "sender"), ["senderName"] = S(m, "senderName"),
            ["senderAvatar"] = S(m, "senderAvatar"), ["receiver"] = S(m, "receiver"), ["createdTs"] = S(m, "createdTs"),
            ["channelUuid"] = S(m, "channelUuid"), ["channelType"] = S(m, "channelType"),
        };

        private static JsonObject ChannelView(JsonObject ch) => new()
        {
            ["uuid"] = S(ch, "uuid"), ["name"] = S(ch, "name"), ["createdTs"] = S(ch, "createdTs"), ["createdUserUuid"] = S(ch, "createdUserUuid"),
            ["direct"] = Util.B(ch, "direct"), ["messageCount"] = I(ch, "messageCount"),
        };

        private static Reply Chat(Req r)
        {
            var me = r.UserUuid;
            switch (r.Cmd)
            {
                case "get_chat_state":
                {
                    var user = r.Q("user_id") == "" ? me : r.Q("user_id");
                    return Reply.Json(new JsonObject
                    {
                        ["state"] = Arr(r.S.Items("channels").Where(ch => Members(ch).Contains(user)).Select(ch =>
                        {
                            var direct = Util.B(ch, "direct");
                            var other = Members(ch).FirstOrDefault(u => u != user) ?? user;
                            var count = r.S.Items("messages").Count(m => S(m, "channelUuid") == S(ch, "uuid"));
                            var read = I(ch["read"], user);
                            return (JsonNode)new JsonObject
                            {
                                // The app reads a direct channel's name as "uuid::uuid" and a group by the receiver "ALL".
                                ["uuid"] = S(ch, "uuid"), ["userUuid"] = user, ["receiverUuid"] = direct ? other : "ALL",
                                ["receiverName"] = direct ? (S(ch, "name").Contains("::") ? S(ch, "name") : user + "::" + other) : S(ch, "name"),
                                ["receiverAvatar"] = "https://server2.appserver.example/sysalin/img/user-" + (direct ? other : S(ch, "uuid")) + ".png",
                                ["channelUuid"] = S(ch, "uuid"), ["notificationCount"] = Math.Max(0, count - read), ["direct"] = direct,
                            };
                        })),
                    });
                }
                case "get_channel_msgs":
                {
                    var ch = r.S.Find("channels", r.Q("chId"));
                    var msgs = r.S.Items("messages").Where(m => S(m, "channelUuid") == r.Q("chId")).ToList();
                    if (ch != null)
                    {
                        if (ch["read"] is not JsonObject read) ch["read"] = read = new JsonObject();
                        read[me] = msgs.Count;
                    }
                    return Reply.Json(new JsonObject { ["messages"] = Arr(msgs.Select(m => (JsonNode)MessageView(m))) });
                }
                case "send_msg":
                {
                    JsonObject sent;
                    try { sent = JsonNode.Parse(r.Q("message")) as JsonObject; } catch (System.Text.Json.JsonException) { sent = null; }
                    var ch = r.S.Find("channels", S(sent, "channelUuid"));
                    if (sent == null || ch == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown channel" }, 400);
                    var m = r.S.Add("messages", new JsonObject
                    {
                        ["uuid"] = S(sent, "uuid") == "" ? Store.NewId() : S(sent, "uuid"), ["message"] = S(sent, "message"), ["sender"] = me,
                        ["senderName"] = UserLabel(r, me), ["senderAvatar"] = S(sent, "senderAvatar"), ["receiver"] = S(sent, "receiver"),
                        ["createdTs"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), ["channelUuid"] = S(ch, "uuid"),
                        ["channelType"] = Util.B(ch, "direct") ? "direct" : "group",
                    });
                    ch["messageCount"] = I(ch, "messageCount") + 1;
                    var ev = MessageView(m);
                    ev["sse_event"] = "chat";
                    r.S.Publish(ev.ToJsonString(), Members(ch).Where(u => u != me));
                    return Reply.Json(new JsonObject { ["message"] = MessageView(m) });
                }
                case "create_channel":
                {
                    JsonObject channel = null; JsonArray users = null;
                    try { channel = JsonNode.Parse(r.Q("channel")) as JsonObject; users = JsonNode.Parse(r.Q("users")) as JsonArray; } catch (System.Text.Json.JsonException) { }
                    var ids = users?.Select(u => S(u, "userUuid")).Where(u => u != "").Append(me).Distinct().ToList() ?? new List<string> { me };
                    var direct = Util.B(channel, "direct");
                    var existing = direct ? r.S.Items("channels").FirstOrDefault(c => Util.B(c, "direct") && Members(c).Count == ids.Count && ids.All(Members(c).Contains)) : null;
                    var ch = existing ?? r.S.Add("channels", new JsonObject
                    {
                        ["name"] = S(channel, "name"), ["direct"] = direct, ["createdUserUuid"] = me, ["createdTs"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                        ["messageCount"] = 0, ["users"] = Strings(ids),
                    });
                    return Reply.Json(new JsonObject { ["channel"] = ChannelView(ch) });
                }
                case "get_channel_info":
                {
                    var ch = r.S.Find("channels", r.Q("channelId"));
                    return Reply.Json(new JsonObject { ["data"] = new JsonObject { ["name"] = S(ch, "name"), ["createdUserUuid"] = S(ch, "createdUserUuid") } });
                }
                case "get_channel_details":
                    return Reply.Json(new JsonObject { ["channel_users"] = Arr(Members(r.S.Find("channels", r.Q("channelUuid"))).Select(u => (JsonNode)new JsonObject { ["userUuid"] = u })) });
                case "save_group_users":
                case "remove_group_users":
                {
                    var ch = r.S.Find("channels", r.Q("channelUuid"));
                    if (ch == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Unknown channel" });
                    var list = Members(ch);
                    var given = r.All("users[]");
                    list = r.Cmd == "save_group_users" ? list.Concat(given).Distinct().ToList() : list.Where(u => !given.Contains(u)).ToList();
                    ch["users"] = Strings(list);
                    return Reply.Json(new JsonObject { ["status"] = true, ["users"] = Strings(list) });
                }
            }
            return Unknown(r);
        }

        // ---------------- notifications ----------------

        private static void Notify(Req r, string toUser, string text, string type, string reference)
        {
            r.S.Add("notifications", new JsonObject
            {
                ["assignedUuid"] = toUser, ["assigned"] = UserLabel(r, toUser), ["hidden"] = false, ["readFlag"] = false, ["link"] = "",
                ["typeCode"] = type, ["description"] = text, ["referenceUuid"] = reference, ["fromUserUuid"] = r.UserUuid, ["createTime"] = Now(),
            });
        }

        private static Reply Notifications(Req r)
        {
            var mine = r.S.Items("notifications").Where(n => S(n, "assignedUuid") == r.UserUuid && !Util.B(n, "hidden")).OrderByDescending(n => ParseDate(S(n, "createTime"))).ToList();
            switch (r.Cmd)
            {
                case "notify_count":
                    return Reply.Json(new JsonObject { ["count"] = mine.Count(n => !Util.B(n, "readFlag")) });
                case "list":
                {
                    var (page, _) = Page(mine, r.Int("page", 1), r.Int("rp", 10));
                    return Reply.Json(new JsonObject
                    {
                        ["rows"] = Arr(page.Select(n => { var v = Clone(n); v["hidden"] = Util.B(n, "hidden"); v["readFlag"] = Util.B(n, "readFlag"); return (JsonNode)v; })),
                        ["total"] = mine.Count,
                    });
                }
                case "read":
                {
                    var n = r.S.Find("notifications", r.Q("uuid"));
                    if (n != null) n["readFlag"] = true;
                    return Reply.Json(new JsonObject { ["status"] = n != null });
                }
                case "delete":
                    return Reply.Json(new JsonObject { ["status"] = r.S.Remove("notifications", r.Q("uuid")) });
                case "clearAll":
                    foreach (var n in mine) n["hidden"] = true;
                    return Reply.Ok();
                case "insert":
                    Notify(r, r.Q("toUser"), r.Q("desc"), "MSG", "");
                    return Reply.Ok();
            }
            return Unknown(r);
        }

        // ---------------- announcements ----------------

        private static Reply Announcements(Req r)
        {
            var user = r.Q("userId") == "" ? r.UserUuid : r.Q("userId");
            if (r.Cmd == "acknowledge")
            {
                var a = r.S.Find("announcements", r.Q("key"));
                if (a == null) return Reply.Json(new JsonObject { ["status"] = false });
                a["acknowledgedBy"] = Strings(StrList(a["acknowledgedBy"]).Append(user).Distinct());
                return Reply.Json(new JsonObject { ["status"] = true });
            }
            if (r.Cmd != "list") return Unknown(r);
            var now = DateTime.Now;
            var list = r.S.Items("announcements").Where(a =>
                Util.B(a, "is_active") && (StrList(a["users"]).Count == 0 || StrList(a["users"]).Contains(user)) &&
                (S(a, "expiration_at") == "" || ParseDate(S(a, "expiration_at")) > now));
            return Reply.Json(new JsonObject
            {
                ["announcements"] = Arr(list.Select(a =>
                {
                    var v = Clone(a);
                    v.Remove("users"); v.Remove("acknowledgedBy");
                    v["is_acknowledged"] = StrList(a["acknowledgedBy"]).Contains(user);
                    v["attachments"] ??= new JsonArray();
                    v["selected_users_data"] = Arr(StrList(a["users"]).Select(u => (JsonNode)new JsonObject { ["type"] = "user", ["name"] = UserLabel(r, u) }));
                    return (JsonNode)v;
                })),
            });
        }

        // ---------------- attachments ----------------

        private static JsonObject AttachmentView(JsonObject a)
        {
            var v = Clone(a);
            v.Remove("fileUuid");
            if (S(v, "filecode") == "") v["filecode"] = "other";
            return v;
        }

        private static Reply Attachments(Req r)
        {
            switch (r.Cmd)
            {
                case "types":
                    return Reply.Json(new JsonObject
                    {
                        ["types"] = r.S.Doc("attachmentTypes")?.DeepClone() ?? new JsonArray(), ["maxSelection"] = 5, ["width"] = 1024, ["height"] = 1024,
                        ["ratio"] = 1.0, ["cmd"] = "modules/common/attachment_post_file.jsp", ["callback"] = "",
                    });
                case "listdata":
                {
                    var parent = r.Q("parent_uuid") != "" ? r.Q("parent_uuid") : r.Q("parentUuid");
                    var rows = r.S.Items("attachments").Where(a =>
                        (parent == "" || S(a, "parentUuid") == parent) &&
                        (r.Q("_attach_file_code") == "" || S(a, "filecode") == r.Q("_attach_file_code")) &&
                        (r.Q("qtype") == "fileType" ? S(a, "extension").Contains(r.Q("query"), StringComparison.OrdinalIgnoreCase) // ".pdf"
                            : Matches(a, r.Q("query"), r.Q("qtype") == "" ? new[] { "name", "label" } : new[] { r.Q("qtype") }))).ToList();
                    var (page, _) = Page(rows, r.Int("page", 1), r.Int("rp", 10));
                    return Reply.Json(new JsonObject { ["totalRows"] = rows.Count, ["items"] = Arr(page.Select(a => (JsonNode)AttachmentView(a))) });
                }
                case "delete":
                {
                    var a = r.S.Find("attachments", r.Q("key"));
                    if (a != null) { r.S.Remove("attachments", r.Q("key")); r.S.Files.TryRemove(S(a, "fileUuid"), out _); }
                    return Reply.Json(new JsonObject { ["status"] = a != null });
                }
            }
            return Unknown(r);
        }

        private static Reply AttachmentUpload(Req r)
        {
            var f = UploadedFile(r, r.Form?.Files.GetFile("ffile") != null ? "ffile" : "file");
            var a = r.Q("cmd") == "update" ? r.S.Find("attachments", r.Q("uuid")) : null;
            if (a == null)
            {
                var uuid = r.Q("uuid") == "" || r.S.Find("attachments", r.Q("uuid")) != null ? Store.NewId() : r.Q("uuid");
                a = r.S.Add("attachments", new JsonObject { ["uuid"] = uuid, ["parentUuid"] = r.Q("parentUuid") != "" ? r.Q("parentUuid") : r.Q("parentUuid2"), ["creator"] = UserLabel(r, r.UserUuid), ["create_date"] = Now() });
            }
            if (r.Q("label") != "" || a["label"] == null) a["label"] = r.Q("label");
            if (r.Q("file_code") != "") a["filecode"] = r.Q("file_code");
            if (f != null)
            {
                a["fileUuid"] = f.Uuid;
                a["name"] = Path.GetFileNameWithoutExtension(f.Name);
                a["extension"] = Path.GetExtension(f.Name);
                a["size"] = $"{f.Bytes.Length / 1024}"; // whole kilobytes: the app shows it as "<size>kb"
                a["download"] = f.Url; a["thumbnail"] = f.Url; a["preview"] = f.Url;
            }
            return Reply.Json(new JsonObject { ["success"] = true, ["status"] = true, ["uuid"] = S(a, "uuid"), ["url"] = S(a, "download") });
        }

        // ---------------- proposals ----------------

        private static Reply Proposals(Req r)
        {
            switch (r.Cmd)
            {
                case "types":
                    return Reply.Json(new JsonObject { ["proposalType"] = r.S.Doc("proposalTypes")?.DeepClone() ?? new JsonObject() });
                case "list":
                    return Reply.Json(new JsonObject { ["items"] = Arr(r.S.Items("proposals").Where(p => S(p, "parentUuid") == r.Q("parent_uuid"))) });
                case "insert":
                {
                    var type = r.Q("type");
                    var p = r.S.Add("proposals", new JsonObject
                    {
                        ["parentUuid"] = r.Q("uuid"), ["title"] = S(r.S.Doc("proposalTypes"), type) is var l && l != "" ? l : "Proposal", ["subtitle"] = "Created by " + UserLabel(r, r.UserUuid),
                        ["subtitle2"] = type, ["status"] = "Draft", ["date"] = Now(), ["type"] = type, ["roofType"] = r.Int("roofType"),
                        ["lat"] = r.Dbl("lat", 0), ["lng"] = r.Dbl("lng", 0), ["image"] = "", ["click"] = "",
                    });
                    return Reply.Json(new JsonObject { ["status"] = true, ["uuid"] = S(p, "uuid") });
                }
                case "delete":
                    return Reply.Json(new JsonObject { ["status"] = r.S.Remove("proposals", r.Q("key")) });
            }
            return Unknown(r);
        }

        // ---------------- employee and intro cards ----------------

        private static Reply EmployeeCard(Req r)
        {
            if (r.Cmd != "fetch") return ModuleCmd(r, "employees");
            var u = r.S.Find("users", r.Q("key"));
            if (u == null) return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Employee not found" });
            return Reply.Json(new JsonObject
            {
                ["bannerImageURL"] = "https://server2.appserver.example/sysalin/img/banner-" + S(u, "uuid") + ".png",
                ["profileImageURL"] = "https://server2.appserver.example/sysalin/img/user-" + S(u, "uuid") + ".png",
                ["qrURL"] = "https://server2.appserver.example/sysalin/portal/bizcard/index.jsp?schema=sysalin&uuid=" + S(u, "uuid"),
                ["first"] = S(u, "firstname"), ["last"] = S(u, "lastname"), ["position"] = S(u, "title"), ["aboutMe"] = S(u, "about"),
                ["email"] = S(u, "email"), ["phone"] = S(u, "phone"), ["city"] = S(u, "city"), ["state"] = S(u, "state"),
                ["team"] = S(r.S.Find("teams", S(u, "team")), "label"), ["manager"] = UserLabel(r, S(u, "manager")),
            });
        }

        private static Reply IntroCard(Req r)
        {
            var cards = r.S.Data["introCards"] as JsonObject ?? (JsonObject)(r.S.Data["introCards"] = new JsonObject());
            switch (r.Cmd)
            {
                case "load_profile":
                {
                    if (cards[r.UserUuid] is JsonObject saved) return Reply.Json(saved.DeepClone());
                    var u = r.User;
                    return Reply.Json(new JsonObject
                    {
                        ["userUuid"] = r.UserUuid, ["firstName"] = S(u, "firstname"), ["lastName"] = S(u, "lastname"), ["title"] = S(u, "title"), ["subtitle"] = "",
                        ["email"] = S(u, "email"), ["phone"] = S(u, "phone"), ["licenseDate"] = "", ["licenseNo"] = "", ["aboutTitle"] = "About me", ["aboutText"] = S(u, "about"),
                        ["bookMode"] = false, ["darkMode"] = false, ["profileImageURL"] = S(u, "profileUrl"), ["banner"] = "", ["qrBanner"] = "",
                        ["facebook"] = "", ["linkedin"] = "", ["instagram"] = "", ["twitter"] = "", ["tiktok"] = "", ["website"] = "", ["skype"] = "",
                        ["dynamicSection"] = new JsonArray(new JsonObject { ["type"] = "bio", ["title"] = "Bio", ["text"] = S(u, "about") }),
                    });
                }
                case "save_profile":
                {
                    var card = r.Body as JsonObject ?? new JsonObject();
                    card = (JsonObject)card.DeepClone();
                    card["userUuid"] = r.UserUuid;
                    cards[r.UserUuid] = card;
                    return Reply.Json(new JsonObject { ["status"] = true, ["message"] = "Profile saved" });
                }
                case "fetch_profile_url":
                {
                    var u = r.S.Find("users", r.Q("useruuid"));
                    return Reply.Json(new JsonObject { ["profile_url"] = S(u, "profileUrl") == "" ? "https://server2.appserver.example/sysalin/img/user-" + r.Q("useruuid") + ".png" : S(u, "profileUrl") });
                }
                case "save_profile_url":
                {
                    var u = r.S.Find("users", r.Q("useruuid"));
                    if (u != null) u["profileUrl"] = r.Q("profile_url");
                    return Reply.Json(new JsonObject { ["status"] = u != null });
                }
            }
            return Unknown(r);
        }

        // ---------------- menu module lists ----------------

        private static readonly (string path, string kind)[] ModuleNames =
        {
            ("modules/crm/customer_cmd.jsp", "customers"), ("modules/crm/allcustomers_cmd.jsp", "customers"), ("modules/crm/lead_cmd.jsp", "customers"),
            ("modules/crm/job_cmd.jsp", "jobs"), ("modules/crm/appointment_cmd.jsp", "appointments"),
            ("modules/unityapis/tasklist_cmd.jsp", "tasks"),
        };

        private static JsonObject ModuleItem(Req r, string kind, JsonObject o)
        {
            switch (kind)
            {
                case "jobs":
                case "appointments":
                {
                    var c = r.S.Find("customers", S(o, "customerUuid"));
                    return new JsonObject
                    {
                        ["uuid"] = S(o, "uuid"), ["uuid2"] = S(c, "uuid"), ["image"] = "", ["date"] = S(o, "apptTime"), ["title"] = S(o, "name") == "" ? CustName(c) : S(o, "name"),
                        ["subtitle"] = $"{S(c, "address")}, {S(c, "city")}", ["subtitle2"] = S(o, "appt_status"), ["status"] = S(o, "status"), ["subaction"] = "",
                        ["address"] = S(c, "address"), ["phone"] = S(c, "phone"), ["email"] = S(c, "email"), ["custom1"] = UserLabel(r, S(o, "salesRepUuid")),
                        ["custom2"] = UserLabel(r, S(o, "setterUuid")), ["custom3"] = "", ["custom4"] = "", ["custom5"] = "", ["custom6"] = "",
                        ["click"] = "index.jsp?page=modules/crm/job.jsp%3Fkey=" + S(o, "uuid"),
                    };
                }
                case "tasks":
                {
                    var c = r.S.Find("customers", S(o, "parentUuid"));
                    var items = r.S.Items("taskItems").Where(t => S(t, "taskListUuid") == S(o, "uuid")).ToList();
                    return new JsonObject
                    {
                        ["uuid"] = S(c, "uuid") == "" ? S(o, "uuid") : S(c, "uuid"), ["uuid2"] = S(o, "uuid"), ["image"] = "", ["date"] = S(o, "date"), ["title"] = S(o, "taskName"),
                        ["subtitle"] = CustName(c), ["subtitle2"] = $"{items.Count(t => S(t, "itemCompDate") != "")}/{items.Count} done", ["status"] = Util.B(o, "isCompleted") ? "Completed" : "Open",
                        ["subaction"] = "", ["address"] = S(c, "address"), ["phone"] = S(c, "phone"), ["email"] = S(c, "email"),
                        ["custom1"] = "", ["custom2"] = "", ["custom3"] = "", ["custom4"] = "", ["custom5"] = "", ["custom6"] = S(o, "uuid"), ["click"] = "",
                    };
                }
                case "employees":
                    return new JsonObject
                    {
                        ["uuid"] = S(o, "uuid"), ["uuid2"] = "", ["image"] = "img/user-" + S(o, "uuid") + ".png", ["date"] = "", ["title"] = UserLabel(r, S(o, "uuid")),
                        ["subtitle"] = S(o, "title"), ["subtitle2"] = S(r.S.Find("teams", S(o, "team")), "label"), ["status"] = S(o, "role"), ["subaction"] = "",
                        ["address"] = S(o, "city"), ["phone"] = S(o, "phone"), ["email"] = S(o, "email"),
                        ["custom1"] = "", ["custom2"] = "", ["custom3"] = "", ["custom4"] = "", ["custom5"] = "", ["custom6"] = "", ["click"] = "",
                    };
                default:
                    return new JsonObject
                    {
                        ["uuid"] = S(o, "uuid"), ["uuid2"] = S(o, "pinUuid"), ["image"] = "", ["date"] = S(o, "createTime"), ["title"] = CustName(o),
                        ["subtitle"] = $"{S(o, "address")}, {S(o, "city")}, {S(o, "state")} {S(o, "zip")}", ["subtitle2"] = S(o, "source"), ["status"] = S(o, "status"),
                        ["subaction"] = "", ["address"] = S(o, "address"), ["phone"] = S(o, "phone"), ["email"] = S(o, "email"), ["creator"] = UserLabel(r, S(o, "setterUuid")),
                        ["custom1"] = UserLabel(r, S(o, "salesRepUuid")), ["custom2"] = S(o, "latitude"), ["custom3"] = S(o, "longitude"), ["custom4"] = "", ["custom5"] = "", ["custom6"] = "",
                        ["click"] = "index.jsp?page=modules/crm/customer.jsp%3Fkey=" + S(o, "uuid"),
                    };
            }
        }

        private static IEnumerable<JsonObject> ModuleSource(Req r, string kind) => kind switch
        {
            "jobs" => r.S.Items("jobs").Where(j => S(j, "type") != "appt"),
            "appointments" => r.S.Items("jobs").Where(j => S(j, "apptTime") != ""),
            "tasks" => r.S.Items("taskLists"),
            "employees" => r.S.Items("users"),
            _ => r.S.Items("customers"),
        };

        private static Reply ModuleCmd(Req r, string kind)
        {
            var cmd = r.Cmd;
            var path = r.Path;
            if (cmd == "mobile_model")
            {
                var model = (r.S.Doc("models")?[kind] as JsonObject)?.DeepClone() as JsonObject ?? new JsonObject { ["title"] = kind };
                model["delete"] ??= path;
                return Reply.Json(model);
            }
            if (cmd == "delete")
            {
                var coll = kind switch { "jobs" or "appointments" => "jobs", "tasks" => "taskLists", "employees" => "users", _ => "customers" };
                if (kind == "employees") return Reply.Json(new JsonObject { ["status"] = false, ["message"] = "Employees can't be deleted here" });
                return Reply.Json(new JsonObject { ["status"] = r.S.Remove(coll, r.Q("key")) });
            }
            if (cmd != "list") return Unknown(r);
            var filter = r.Q("filter");
            var rows = ModuleSource(r, kind).Select(o => (o, item: ModuleItem(r, kind, o))).Where(x =>
            {
                if (filter == "mine" && !new[] { "salesRepUuid", "setterUuid", "assignedUserUuid", "uuid" }.Any(k => S(x.o, k) == r.UserUuid)) return false;
                if (filter != "" && filter != "all" && filter != "mine" && !S(x.o, "status").Equals(filter, StringComparison.OrdinalIgnoreCase)) return false;
                foreach (var (k, v) in r.Params())
                    if (k is not ("cmd" or "mobile" or "quick" or "page" or "rp" or "qtype" or "query" or "sortname" or "sortorder" or "filter" or "embed" or "format" or "extended" or "multifilter")
                        && x.o.ContainsKey(k) && v != "" && !S(x.o, k).Equals(v, StringComparison.OrdinalIgnoreCase)) return false;
                var qt = r.Q("qtype");
                return qt != "" && x.o.ContainsKey(qt) ? Matches(x.o, r.Q("query"), qt) : Matches(x.item, r.Q("query"), "title", "subtitle", "phone", "email", "address");
            }).Select(x => x.item).ToList();
            var sort = r.Q("sortname");
            if (sort != "") rows = (sort.Contains("ime") || sort == "date" ? rows.OrderBy(i => ParseDate(S(i, "date"))) : rows.OrderBy(i => S(i, i.ContainsKey(sort) ? sort : "title"), StringComparer.OrdinalIgnoreCase)).ToList();
            if (r.Q("sortorder") == "desc") rows.Reverse();
            int rp = r.Int("rp", 20), pageNo = Math.Max(1, r.Int("page", 1));
            var (page, max) = Page(rows, pageNo, rp);
            return Reply.Json(new JsonObject
            {
                ["items"] = Arr(page), ["page"] = pageNo, ["maxPages"] = max, ["totalRows"] = rows.Count, ["recordsPerPage"] = rp, ["startPos"] = (pageNo - 1) * rp,
            });
        }
    }
}
