/*
 * One conversation entry in the chat list, filled by JsonUtility from the node's JSON text by
 * matching keys to field names. ChatChannelWindow reads a receiverUuid of "ALL" as a group and
 * splits receiverName on "::" for direct chats.
 */
using System;
using SimpleJSON;
using UnityEngine;

namespace Chat.Parsers
{
    [Serializable]
    public class ChatUserData
    {
        public string uuid;
        public string userUuid;
        public string receiverUuid;
        public string receiverName;
        public string receiverAvatar;
        public string channelUuid;
        public int notificationCount;
        public bool direct;

        public Transform selfReference;

        public static ChatUserData CreateChatUserData(JSONNode item)
        {
            return JsonUtility.FromJson<ChatUserData>(item.ToString());
        }
    }
}
