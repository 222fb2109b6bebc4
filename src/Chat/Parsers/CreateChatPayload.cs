/*
 * Builds the request body for creating a chat, holding participants and channel data and rendering
 * them either as a JSON object or as URL-encoded query parameters. AddUsers must run, or Users be
 * assigned, before either serializer is called, since both call ConvertAll on Users.
 */
using System;
using System.Collections.Generic;

namespace Chat.Parsers
{
    public class CreateChatPayload
    {
        public List<ChatAPIParticipantData> Users;
        public ChannelData Channel = new ChannelData();

        public string ToJSON()
        {
            string result =
            "{" +
                "\"users\": [" +
                string.Join(",", Users.ConvertAll(p => p.ToJSON())) +
                "]," +
                "\"channel\": " + Channel.ToJSON() +
            "}";
            return result;
        }

        /// <summary>
        /// Appends one participant per uuid, creating the list on first use. A repeated uuid is
        /// added again. Read counters start at zero, and both timestamps are set to the current
        /// time.
        /// </summary>
        public void AddUsers(List<string> uuids)
        {
            if (Users == null)
            {
                Users = new List<ChatAPIParticipantData>();
            }
            foreach (string uuid in uuids)
            {
                ChatAPIParticipantData participant = new ChatAPIParticipantData
                {
                    userUuid = uuid,
                    updateTs = Utils.Utilities.GetCurrentTime(),
                    lastReadTs = Utils.Utilities.GetCurrentTime(),
                    lastReadCount = 0
                };
                Users.Add(participant);
            }
        }

        /// <summary>
        /// The result starts with "&amp;", so it is meant to follow parameters already on the URL.
        /// Each value's JSON is URL-encoded here.
        /// </summary>
        public string ToQueryString()
        {
            string result = string.Empty + "&channel=" + Uri.EscapeDataString(Channel.ToJSON());
            result += "&users=" + Uri.EscapeDataString("[" + string.Join(",", Users.ConvertAll(p => p.ToJSON())) + "]");
            return result;
        }

    }
}
