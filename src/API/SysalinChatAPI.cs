/*
 * Wraps the chat backend's HTTP commands and keeps their results in public static fields that
 * callers read once a call finishes. Each method builds a URL from SysalinAPI.BaseUrl, a ChatAPIs
 * path and query parameters, sends it, parses the JSON reply with SimpleJSON and stores users,
 * messages, a new channel entry, channel details or member ids. The IEnumerator methods must run
 * as coroutines to completion before their field is read. UpdateUsersInBackend is async void
 * instead, so it reports only through notifications and the log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.Networking;
using Chat;
using Chat.Parsers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using UnityEngine.Events;


namespace API
{
    public static class SysalinChatAPI
    {

        /// <summary>
        /// Every path already carries "?cmd=...", so further parameters start with '&amp;'; the
        /// three paths ending in '=' take their value appended directly.
        /// </summary>
        public static class ChatAPIs
        {
            public const string SEND_MESSAGE = "modules/chat/chat_cmd.jsp?cmd=send_msg&message=";
            public const string GET_MESSAGES = "modules/chat/chat_cmd.jsp?cmd=get_channel_msgs";
            public const string GET_ALL_USERS = "modules/chat/chat_cmd.jsp?cmd=user_list";
            public const string GET_CHAT_STATE = "modules/chat/chat_cmd.jsp?cmd=get_chat_state&query=ALL";

            public const string CREATE_GROUP = "modules/chat/chat_cmd.jsp?cmd=create_channel";
            public const string GET_CHANNEL_INFO = "modules/chat/chat_cmd.jsp?cmd=get_channel_info&channelId=";
            public const string GET_CHANNEL_DETAILS = "modules/chat/chat_cmd.jsp?cmd=get_channel_details&channelUuid=";
            public const string DELETE_USERS_FROM_GROUP = "modules/chat/chat_cmd.jsp?cmd=remove_group_users";
            public const string ADD_USERS_FROM_GROUP = "modules/chat/chat_cmd.jsp?cmd=save_group_users";
        }

        public static List<ChatUserData> UsersList;
        /// <summary>
        /// Filled by GetChatMessages; SendMessageCoroutine adds to it without creating it, so
        /// GetChatMessages must have run first.
        /// </summary>
        public static List<Message> MessagesList;
        /// <summary>
        /// Set by CreateNewChat: null when the reply has no "channel", unchanged when the status is
        /// not 200.
        /// </summary>
        public static ChatUserData UserData;
        /// <summary>
        /// GetMembersInGroup only appends to this list, so the caller must create it and clear it
        /// between channels or ids from several channels pile up.
        /// </summary>
        public static List<string> CurrentMembersList;
        /// <summary>
        /// Created on first use by GetInfoOfGroup and then reused; a field the reply omits keeps
        /// its earlier value.
        /// </summary>
        public static ChannelDetailsData ChannelDetails;


        public static IEnumerator GetChatUsersData()
        {
            Debug.Log("Loading users!!!");
            // Clearing rather than replacing keeps any reference a caller already holds, so that
            // reference sees the refilled users.
            if (UsersList == null)
            {
                UsersList = new List<ChatUserData>();
            }
            else
            UsersList.Clear();

            // With user uuid "u1" this ends in "...get_chat_state&query=ALL&user_id=u1".
            var address = SysalinAPI.BaseUrl + "/" + ChatAPIs.GET_CHAT_STATE + "&user_id=" + SysalinAPI.DefaultUser.uuid;

            using UnityWebRequest www = UnityWebRequest.PostWwwForm(address, string.Empty);
            yield return www.SendWebRequest();
            // The response code is not checked; any body is parsed, and only a "state" key decides
            // whether users are added.
            if (www.downloadHandler != null)
            {
                var data = JSON.Parse(www.downloadHandler.text);
                if (data.HasKey("state"))
                {
                    // Each element of the "state" array becomes one ChatUserData through its
                    // factory method.
                    foreach (var item in data["state"].AsArray.Values)
                    {
                        UsersList.Add(ChatUserData.CreateChatUserData(item));
                    }
                }
                else
                {
                    Debug.Log("No users");
                }
            }
        }

        public static IEnumerator GetChatMessages(string channelUuid)
        {
            if (MessagesList == null)
            {
                MessagesList = new List<Message>();
            }
            MessagesList.Clear();

            var address = SysalinAPI.BaseUrl + "/" + ChatAPIs.GET_MESSAGES + "&chId=" + channelUuid;

            using UnityWebRequest www = UnityWebRequest.PostWwwForm(address, string.Empty);
            yield return www.SendWebRequest();
            if (www.downloadHandler != null)
            {
                JSONNode data = JSON.Parse(www.downloadHandler.text);
                if (data.HasKey("messages"))
                {
                    // The list is replaced here, so a reference taken before this call keeps the
                    // cleared old list, unlike UsersList.
                    MessagesList = new List<Message>();
                    foreach (JSONNode item in data["messages"].AsArray.Values)
                    {
                        MessagesList.Add(Message.Parse(item));
                    }
                }
                else
                {
                    Debug.Log("No Chat Messages");
                }
            }
        }


/// <summary>
/// Reports the result only through textController, SUCCESS or ERROR, and on success appends the
/// server's copy of the message to MessagesList.
/// </summary>
public static IEnumerator SendMessageCoroutine(Message sendChatMessageDetails, SetMessageTextController textController)
{
    var address = SysalinAPI.BaseUrl + "/" + ChatAPIs.SEND_MESSAGE;
    // The whole message travels as JSON in the query string, so escaping keeps its quotes, braces,
    // '&' and '=' from splitting the URL.
    var escapedMessage = Uri.EscapeDataString(sendChatMessageDetails.ToJSON());
    address += escapedMessage;

    using (UnityWebRequest www = UnityWebRequest.PostWwwForm(address, string.Empty))
    {
        // Timeout is in seconds; a timed-out request falls through to the error branch.
        www.timeout = 60;
        yield return www.SendWebRequest();

        // Success needs both status 200 and a "message" key; the yield break skips the error
        // reporting below.
        if (www.responseCode == 200)
        {
            JSONNode responseData = JSON.Parse(www.downloadHandler.text);
            if (responseData.HasKey("message"))
            {
                Message messageItem = Message.Parse(responseData["message"]);
                MessagesList.Add(messageItem);

                textController.ChangeStatus(MessageStatus.SUCCESS);
                yield break;
            }
        }

        // Reached for any non-200 status and for a 200 reply without "message".
        textController.ChangeStatus(MessageStatus.ERROR);
        Notification.Instance.ShowError(ErrorMessages.TryAgain);
        Debug.Log(www.error);
    }
}




        public static IEnumerator CreateNewChat(List<string> selectedUuids, CreateChatPayload newchatPayload)
        {
            // The current user is added to the caller's own list, so the creator becomes a member;
            // reusing the same list adds that uuid again.
            selectedUuids.Add(SysalinAPI.DefaultUser.uuid);
            newchatPayload.AddUsers(selectedUuids);
            // ToQueryString escapes each value, so a name with '&', '=', '+' or '#' reaches the server whole.
            var address = SysalinAPI.BaseUrl + "/" + ChatAPIs.CREATE_GROUP + newchatPayload.ToQueryString();

            using UnityWebRequest www = UnityWebRequest.PostWwwForm(address, string.Empty);
            www.timeout = 60;
            yield return www.SendWebRequest();
            if (www.responseCode == 200)
            {
                JSONNode channelData = JSON.Parse(www.downloadHandler.text);
                if (channelData.HasKey("channel"))
                {
                    var chatChannel = ChatChannel.Parse(channelData["channel"]);
                    // Only the channel's uuid, name and direct flag are kept, giving the caller an
                    // entry it can open as a conversation.
                    UserData = new ChatUserData
                    {
                        channelUuid = chatChannel.uuid,
                        receiverName = chatChannel.name,
                        direct = chatChannel.direct
                    };
                }
                else
                {
                    UserData = null;
                }
            
            }
            else
            {
                Notification.Instance.ShowError(ErrorMessages.TryAgain);
            }
        }



        public static IEnumerator GetInfoOfGroup(string channelId)
        {
            var address = SysalinAPI.BaseUrl + "/" + ChatAPIs.GET_CHANNEL_INFO + channelId;

            // Unlike the other calls this is a GET, with the channel id as the last query value.
            using (UnityWebRequest www = UnityWebRequest.Get(address))
            {

                yield return www.SendWebRequest();
                if (www.responseCode == 200)
                {
                    JSONNode data = JSON.Parse(www.downloadHandler.text);
                    if (data.HasKey("data"))
                    {
                        if (ChannelDetails == null)
                        {
                            ChannelDetails = new ChannelDetailsData();
                        }

                        // Each field is written only when its key is present, so a partial reply
                        // updates only part of ChannelDetails.
                        if (data["data"].HasKey("name"))
                        {
                            ChannelDetails.Name = data["data"]["name"].Value;
                        }
                        if (data["data"].HasKey("createdUserUuid"))
                        {
                            ChannelDetails.CreatedUserUuid = data["data"]["createdUserUuid"].Value;
                        }
                    }
                }
                else
                {
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                }
            }
        }

        public static IEnumerator GetMembersInGroup(string channelId)
        {
            var address = SysalinAPI.BaseUrl + "/" + ChatAPIs.GET_CHANNEL_DETAILS + channelId;

            using (var www = UnityWebRequest.Get(address))
            {
                yield return www.SendWebRequest();
                
                if (www.responseCode == 200)
                {
                    var data = JSON.Parse(www.downloadHandler.text);
                    // A 200 reply is expected to carry a "channel_users" array; only each entry's
                    // "userUuid" is kept.
                    foreach (var user in data["channel_users"].AsArray.Values)
                    {

                        CurrentMembersList.Add(user["userUuid"].Value);
                    }
                }
                else
                {
                    Notification.Instance.ShowError(ErrorMessages.TryAgain);
                }
            }
        }

        public static async void UpdateUsersInBackend(string channelUuid, List<string> addedMembers, List<string> removedMembers)
        {
            // For addedMembers ["a","b"] this gives "&users%5B%5D=a&users%5B%5D=b"; %5B%5D is the
            // encoded "[]", so the server gets repeated users[] parameters.
            string usersString = "&users%5B%5D=" + string.Join("&users%5B%5D=", addedMembers.Select(uuid => uuid));
            string removeUsersString = "&users%5B%5D=" + string.Join("&users%5B%5D=", removedMembers.Select(uuid => uuid));


            
            // Both addresses are built up front, but each is sent only when its list is non-empty.
            var address = SysalinAPI.BaseUrl + "/" + ChatAPIs.ADD_USERS_FROM_GROUP + $"&channelUuid={channelUuid}{usersString}";
            var removeAddress = SysalinAPI.BaseUrl + "/" + ChatAPIs.DELETE_USERS_FROM_GROUP + $"&channelUuid={channelUuid}{removeUsersString}";


            try
            {
                // Adding runs before removing, and each request shows its own notification, so a
                // call with both lists can show two messages.
                if (addedMembers.Count > 0)
                {
                    var response = await APIcaller.PostJsonString(address, string.Empty);

                    var jsonResponse = JSON.Parse(response);

                    // A "users" key in the reply is the only sign of success; any other body shows
                    // the retry error.
                    if (jsonResponse.HasKey("users"))
                    {
                        Notification.Instance.ShowMessage(ConfirmationMessages.UpdatedSuccessfully);
                    }
                    else
                    {
                        Notification.Instance.ShowError(ErrorMessages.TryAgain);
                    }
                }

                if (removedMembers.Count > 0)
                {
                    var response = await APIcaller.PostJsonString(removeAddress, string.Empty);

                    var jsonResponse = JSON.Parse(response);

                    if (jsonResponse.HasKey("users"))
                    {
                        Notification.Instance.ShowMessage(ConfirmationMessages.UpdatedSuccessfully);
                    }
                    else
                    {
                        Notification.Instance.ShowError(ErrorMessages.TryAgain);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from either request are only logged; the user sees no notification,
                // and a failure in the add request means the remove request is never sent.
                Debug.LogError("Exception during web request: " + e.Message);
            }
        }

    }
}
