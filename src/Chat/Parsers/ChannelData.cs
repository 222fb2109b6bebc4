/*
 * Writes channel fields out as a JSON object by hand, escaping every string through SimpleJSON and
 * writing a null string as "".
 */
using System.Text;
using SimpleJSON;

namespace Chat.Parsers
{
    public class ChannelData
    {
        public int MessageCount;
        public string CreatedUserUuid;
        public string Name;
        public bool Direct;

        public string ToJSON()
        {
            var sb = new StringBuilder();

            sb.Append("{");
            sb.Append($"\"messageCount\": {MessageCount},");
            sb.Append("\"createdUserUuid\": " + Quote(CreatedUserUuid) + ",");
            sb.Append("\"name\": " + Quote(Name) + ",");
            // bool.ToString gives "True" or "False", so it is lowercased to the JSON literals true
            // and false.
            sb.Append("\"direct\": " + Direct.ToString().ToLower());
            sb.Append("}");
            
            return sb.ToString();
        }

        private static string Quote(string value)
        {
            // JSONString's ToString yields the quoted, escaped form; for example, a name ab is
            // written with surrounding quotes as "ab".
            return new JSONString(value ?? string.Empty).ToString();
        }
    }
}
