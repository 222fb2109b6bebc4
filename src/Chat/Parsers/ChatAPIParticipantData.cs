/*
 * Writes a participant's read state as a JSON object by hand: the three string fields are quoted
 * and escaped through SimpleJSON, with null written as "", and lastReadCount goes out as a bare
 * number.
 */
using System.Text;
using SimpleJSON;

namespace Chat.Parsers
{
    public class ChatAPIParticipantData
    {
        public string userUuid;
        public string updateTs;
        public string lastReadTs;
        public int lastReadCount;

        public string ToJSON()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("{");
            sb.Append("\"userUuid\": " + Quote(userUuid) + ",");
            sb.Append("\"updateTs\": " + Quote(updateTs) + ",");
            sb.Append("\"lastReadTs\": " + Quote(lastReadTs) + ",");
            // No trailing comma here, since this is the last key.
            sb.Append($"\"lastReadCount\": {lastReadCount}");
            sb.Append("}");

            return sb.ToString();
        }

        private static string Quote(string value)
        {
            return new JSONString(value ?? string.Empty).ToString();
        }
    }
}
