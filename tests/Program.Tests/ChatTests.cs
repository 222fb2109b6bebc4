/*
 * Exercises the chat screens against the in-process backend: the conversation list, a channel's
 * history and sending, and creating direct and group channels. It also covers editing a group's
 * members and messages that arrive from other users. Tests act through Player.Commands and button
 * handlers, then read the screen through Row, Bubbles and Title and the server through the backend
 * store. Field and Toast come from TaskTests through the static import. Messages from another user
 * are posted over HTTP with that user's session by SendAs, so they reach the app only through its
 * stream.
 */
using System;
using System.Linq;
using System.Net.Http;
using API;
using Chat;
using UI;
using UnityEngine;
using Xunit;
using static Program.Tests.TaskTests;

namespace Program.Tests
{
    public class ChatTests
    {
        /// <summary>
        /// Channel rows are named after their channel uuid. Only active rows count, and null means
        /// the row is not shown yet.
        /// </summary>
        static ChatUserListItemController Row(string channel) =>
            Engine.FindObjectsOfType<ChatUserListItemController>(false).FirstOrDefault(r => r.name == channel);
        /// <summary>
        /// Returns the text of every active message bubble in the order Unity gives them, so
        /// callers check counts and membership, not order.
        /// </summary>
        static string[] Bubbles() =>
            Engine.FindObjectsOfType<SetMessageTextController>(false).Select(b => Field<TMPro.TMP_Text>(b, "_message").text).ToArray();
        static string Title => Field<TMPro.TMP_Text>(App.Get<ChatChannelWindow>(), "titleText").text;

        /// <summary>Signs in as the demo user and opens the conversation list (seed: ch-1 direct with Morgan Hale, ch-2 "North Team").</summary>
        static void OpenChats()
        {
            App.SignInToMap();
            Player.Commands.Call("NavigationMenu.OpenPage 5"); // Chat (its page loads the conversations)
            // The seed has three messages: two in ch-1 and one in ch-2.
            Assert.True(App.Run(() => Row("ch-1") != null && Row("ch-2") != null, 10));
        }

        /// <summary>What another signed-in user's app sends: a message on a channel, through the server.</summary>
        static void SendAs(App app, string user, string channel, string text)
        {
            // Opens a separate server session for the given user, so the request below is sent as
            // that user.
            var session = app.Backend.Sessions.Open(user);
            // The text goes into the JSON unescaped, so it must hold no quotes or backslashes. The
            // empty uuid leaves the id to the server.
            var message = "{\"uuid\":\"\",\"message\":\"" + text + "\",\"channelUuid\":\"" + channel + "\"}";
            using var http = new HttpClient();
            // The whole JSON travels URI-escaped in the message query parameter.
            var request = new HttpRequestMessage(HttpMethod.Post, app.Backend.BaseAddress + "/sysalin/modules/chat/chat_cmd.jsp?cmd=send_msg&message=" + Uri.EscapeDataString(message));
            request.Headers.Add("Cookie", "JSESSIONID=" + session.Id);
            Assert.True(http.Send(request).IsSuccessStatusCode);
        }

        [Fact]
        public void AConversationOpensWithItsHistoryAndASentMessageIsStored()
        {
            using var app = new App();
            OpenChats();
            Assert.Equal("North Team", Field<TMPro.TMP_Text>(Row("ch-2"), "username").text);
            // ch-1 starts with an unread message, so its indicator is on before the channel is
            // opened.
            Assert.True(Field<GameObject>(Row("ch-1"), "newMessageIndicator").activeSelf);

            Row("ch-1").GetButton().onClick.Invoke();
            Assert.True(App.Run(() => Bubbles().Length == 2, 10));
            Assert.Equal("Morgan Hale", Title);
            Assert.Contains("Great job on the Chen appointment!", Bubbles());
            // Opening the channel clears the unread indicator.
            Assert.False(Field<GameObject>(Row("ch-1"), "newMessageIndicator").activeSelf);

            // An ampersand and a hash would break a query string if sent unescaped, so they check
            // that the message survives the trip.
            Player.Commands.Set("ChatChannelWindow.messageInputArea See you at 8 & bring #2?");
            Player.Commands.Call("ChatChannelWindow.SendMessage");
            // The bubble is added at once, before the server answers.
            Assert.Contains("See you at 8 & bring #2?", Bubbles());
            var sent = Engine.FindObjectsOfType<SetMessageTextController>(false).Single(b => Field<TMPro.TMP_Text>(b, "_message").text == "See you at 8 & bring #2?");
            // Four is the three seeded messages plus this one. The bubble's error mark must stay
            // off while the store catches up, and its success mark follows.
            Assert.True(App.Run(() => app.Backend.Store.Items("messages").Count() == 4 && !Field<UnityEngine.UI.Image>(sent, "Error").gameObject.activeSelf, 10));
            Assert.True(App.Run(() => Field<UnityEngine.UI.Image>(sent, "Success").gameObject.activeSelf, 10));
            var stored = app.Backend.Store.Items("messages").Single(m => (string)m["message"] == "See you at 8 & bring #2?");
            Assert.Equal("ch-1", (string)stored["channelUuid"]);
            // u-demo is the signed-in demo user.
            Assert.Equal("u-demo", (string)stored["sender"]);
            // The first send cleared the input, so this second send has no text: it shows the
            // toast and adds no bubble.
            Player.Commands.Call("ChatChannelWindow.SendMessage");
            Assert.Equal("Empty Text", Toast);
            Assert.Equal(3, Bubbles().Length);
        }

        [Fact]
        public void AnEmptyMessageIsNotSent()
        {
            using var app = new App();
            OpenChats();
            Row("ch-2").GetButton().onClick.Invoke();
            Assert.True(App.Run(() => Bubbles().Length == 1, 10));
            Player.Commands.Call("ChatChannelWindow.SendMessage");
            Assert.Equal("Empty Text", Toast);
            Assert.Single(Bubbles());
            // The store count is unchanged from the seed.
            Assert.Equal(3, app.Backend.Store.Items("messages").Count());
        }

        [Fact]
        public void ANewChatWithOneUserIsADirectChannelThatOpens()
        {
            using var app = new App();
            OpenChats();
            var create = App.Get<CreateChat>();
            // The create window is switched on directly and given a fixed time to open.
            create.gameObject.SetActive(true);
            App.Run(() => false, 0.5f); // the window opens
            Player.Commands.Call("CreateChat.OpenUserSelection");
            var picker = Field<UserMultiPicker>(create, "userPicker");
            // Only toggles under this picker count, since other user lists may also be active.
            Engine.FindObjectsOfType<UserSelectToggle>(false).Single(t => t.transform.IsChildOf(picker.transform) && t.Item?.uuid == "u-sam").Toggle();
            picker.Close();
            // With a single user the group name field stays hidden, and the new channel is direct.
            Assert.False(Field<GameObject>(create, "groupName").activeSelf);
            Player.Commands.Call("CreateChat.Create");

            Assert.True(App.Run(() => App.Get<ChatChannelWindow>().gameObject.activeSelf && Title == SysalinAPI.users["u-sam"].label, 10));
            // A direct channel is named by the two user uuids joined with ::, with the creator
            // first.
            var channel = app.Backend.Store.Items("channels").Single(c => (string)c["name"] == "u-demo::u-sam");
            Assert.True((bool)channel["direct"]);
            // Members are compared sorted, since their stored order is not checked here.
            Assert.Equal(new[] { "u-demo", "u-sam" }, channel["users"].AsArray().Select(u => (string)u).OrderBy(u => u));
            Assert.True(App.Run(() => Row((string)channel["uuid"]) != null, 10));
        }

        /// <summary>
        /// An empty name is refused with a toast, while names with &amp;, #, = and + must reach the
        /// server intact.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("Install crew", true)]
        [InlineData("Sales & install #2 = A+", true)]
        public void AChatWithTwoUsersIsAGroupThatNeedsAName(string name, bool created)
        {
            using var app = new App();
            OpenChats();
            var create = App.Get<CreateChat>();
            create.gameObject.SetActive(true);
            App.Run(() => false, 0.5f); // the window opens
            Player.Commands.Call("CreateChat.OpenUserSelection");
            var picker = Field<UserMultiPicker>(create, "userPicker");
            foreach (var t in Engine.FindObjectsOfType<UserSelectToggle>(false).Where(t => t.transform.IsChildOf(picker.transform) && (t.Item?.uuid == "u-sam" || t.Item?.uuid == "u-mgr"))) t.Toggle();
            picker.Close();
            // Two picked users make a group, which shows the name field.
            Assert.True(Field<GameObject>(create, "groupName").activeSelf);
            Player.Commands.Set("CreateChat.groupNameTextField " + name);
            Player.Commands.Call("CreateChat.Create");
            // A fixed wait, since the refused case gives nothing to wait for.
            App.Run(() => false, 2);

            // The three members are the two picked users and the creator.
            Assert.Equal(created, app.Backend.Store.Items("channels").Any(c => (string)c["name"] == name && !(bool)c["direct"] && c["users"].AsArray().Count == 3));
            if (created) Assert.Equal(name, Title);
            else Assert.Equal(Data.ErrorMessages.EnterValidGroupName, Toast);
        }

        [Fact]
        public void GroupInfoShowsTheNameCreatorAndMembers()
        {
            using var app = new App();
            OpenChats();
            Row("ch-2").GetButton().onClick.Invoke();
            Assert.True(App.Run(() => Bubbles().Length == 1, 10));
            var info = App.Get<ChannelInfo>();
            Field<UnityEngine.UI.Button>(App.Get<ChatChannelWindow>(), "channelInfoButton").onClick.Invoke();
            // ch-2 has three members, each shown as one row.
            Assert.True(App.Run(() => Engine.FindObjectsOfType<UserSelectToggleModified>(false).Length == 3, 10));
            Assert.Equal("North Team", Field<AdvancedInputFieldPlugin.AdvancedInputField>(info, "channelNameText").Text);
            Assert.Equal(SysalinAPI.users["u-mgr"].label, Field<AdvancedInputFieldPlugin.AdvancedInputField>(info, "createdByTextField").Text);
            Assert.Equal(new[] { "u-demo", "u-mgr", "u-sam" }, Engine.FindObjectsOfType<UserSelectToggleModified>(false).Select(u => u.User.uuid).OrderBy(u => u));

            // Taking Sam out of the group.
            Player.Commands.Call("ChannelInfo.ModifyUserList");
            var picker = Field<UserMultiPicker>(info, "multiPicker");
            Engine.FindObjectsOfType<UserSelectToggle>(false).Single(t => t.transform.IsChildOf(picker.transform) && t.Item?.uuid == "u-sam").Toggle();
            picker.Close();
            // The removed user keeps a row, marked with the REMOVE status until the change is
            // saved.
            Assert.True(App.Run(() => Engine.FindObjectsOfType<UserSelectToggleModified>(false).Length == 3, 1));
            Assert.Equal(UserSelectStatus.REMOVE, Field<UserSelectStatus>(Engine.FindObjectsOfType<UserSelectToggleModified>(false).Single(u => u.User.uuid == "u-sam"), "_status"));
            Engine.Post(() => Player.Commands.Call("ChannelInfo.UpdateUsers")); // a button press, inside the frame loop
            Assert.True(App.Run(() => Toast == Data.ConfirmationMessages.UpdatedSuccessfully, 10));
            // After the update, the stored member list holds exactly u-mgr then u-demo, in that
            // order.
            Assert.Equal(new[] { "u-mgr", "u-demo" }, app.Backend.Store.Find("channels", "ch-2")["users"].AsArray().Select(u => (string)u));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnotherUsersMessageArrivesThroughTheStream(bool channelOpen)
        {
            using var app = new App();
            OpenChats();
            var banner = App.Get<ChatInAppNotifier>();
            // The app must hold an open subscription on the server before the message is sent, or
            // it would miss it.
            Assert.True(App.Run(() => app.Backend.Store.SubscriberCount > 0, 10));
            if (channelOpen)
            {
                Row("ch-1").GetButton().onClick.Invoke();
                Assert.True(App.Run(() => Bubbles().Length == 2, 10));
            }
            // The indicator is turned off by hand, so seeing it on again proves that the new
            // message set it.
            Field<GameObject>(Row("ch-1"), "newMessageIndicator").SetActive(false);

            // The paragraph tags are stripped before display, so the bubbles and the banner show
            // the bare text.
            SendAs(app, "u-mgr", "ch-1", "<p>Call me back</p>");
            if (channelOpen)
            {
                // With the channel open, the message goes to the window and the banner is not
                // used.
                Assert.True(App.Run(() => Bubbles().Contains("Call me back"), 10));
                Assert.NotEqual("Call me back", Field<TMPro.TMP_Text>(banner, "subtitle").text);
                return;
            }
            Assert.True(App.Run(() => Field<TMPro.TMP_Text>(banner, "subtitle").text == "Call me back", 10));
            Assert.Equal("Morgan Hale", Field<TMPro.TMP_Text>(banner, "username").text);
            // With the channel closed, the banner shows the text and the sender, and the row is
            // marked unread.
            Assert.True(Field<GameObject>(Row("ch-1"), "newMessageIndicator").activeSelf);

            // The banner's button opens the sender's channel with its history and the new message.
            Field<UnityEngine.UI.Button>(banner, "button").onClick.Invoke();
            Assert.True(App.Run(() => Title == "Morgan Hale" && Bubbles().Contains("Call me back"), 10));
        }
    }
}
