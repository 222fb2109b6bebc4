/*
 * A channel record filled by Unity's JsonUtility; Parse turns the SimpleJSON node back into text,
 * so keys matching the public field names are copied and all others are ignored.
 */
using System;
using SimpleJSON;
using UnityEngine;

namespace Chat.Parsers
{
    [Serializable]
    public class ChatChannel
    {
        public string uuid;
        public string name;
        public string createdTs;
        public int messageCount;
        public bool direct;
        public string createdUserUuid;
        
        public static ChatChannel Parse(JSONNode data)
        {
            return JsonUtility.FromJson<ChatChannel>(data.ToString());
        }
    }
}
