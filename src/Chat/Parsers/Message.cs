/*
 * A chat message record used for both received and sent messages. Parse fills it from a SimpleJSON
 * node with JsonUtility and strips paragraph tags from the text. ToJSON writes it out as a JSON
 * object, and ToString as URL-encoded "&key=value" pairs.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;

namespace Chat.Parsers
{
    [Serializable]
    public class Message
    {
        public string uuid;
        public string message;
        public string sender;
        public string senderName;
        public string senderAvatar;
        public string receiver;
        public string createdTs;
        public string channelUuid;
        public string channelType;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each present field is appended with a leading "&", so a non-empty result begins with
            // "&", and null fields are left out. Example: uuid u1 and message "a b" give
            // "&uuid=u1&message=a%20b".
            if (uuid != null) sb.Append("&uuid=" + Uri.EscapeDataString(uuid));
            if (message != null) sb.Append("&message=" + Uri.EscapeDataString(message));
            if (sender != null) sb.Append("&sender=" + Uri.EscapeDataString(sender));
            if (senderName != null) sb.Append("&senderName=" + Uri.EscapeDataString(senderName));
            if (senderAvatar != null) sb.Append("&senderAvatar=" + Uri.EscapeDataString(senderAvatar));
            if (receiver != null) sb.Append("&receiver=" + Uri.EscapeDataString(receiver));
            if (channelUuid != null) sb.Append("&channelUuid=" + Uri.EscapeDataString(channelUuid));
            if (channelType != null) sb.Append("&channelType=" + Uri.EscapeDataString(channelType));
            return sb.ToString(); 
        }
        
        public static Message Parse(JSONNode data)
        {
            Message newParsedMessage = JsonUtility.FromJson<Message>(data.ToString());
            newParsedMessage.message = RemoveParagraphTags(newParsedMessage.message);
            return newParsedMessage;
        }

        private static string RemoveParagraphTags(string input) //Removing unwanted tags
        {
            // Keeps only the inner text of each p element, so "<p>hi</p><p>there</p>" becomes
            // "hithere". The dot does not match line breaks, so a paragraph spanning lines keeps
            // its tags.
            return Regex.Replace(input, @"<p\b[^>]*>(.*?)</p>", "$1");
        }
        
        public string ToJSON()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            AppendField(sb, "uuid", uuid);
            AppendField(sb, "message", message);
            AppendField(sb, "sender", sender);
            AppendField(sb, "senderName", senderName);
            AppendField(sb, "senderAvatar", senderAvatar);
            AppendField(sb, "receiver", receiver);
            AppendField(sb, "channelUuid", channelUuid);
            AppendField(sb, "channelType", channelType);
            sb.Append("}");      
            return sb.ToString();
        }

        private void AppendField(StringBuilder sb, string key, string value)
        {
            // A length above 1 means a field already follows the opening brace, so a comma goes
            // first; every field is written, with null written as "".
            if (sb.Length > 1) sb.Append(",");
            sb.Append("\"").Append(key).Append("\":").Append(new JSONString(value ?? string.Empty).ToString());
        }
    }
}
