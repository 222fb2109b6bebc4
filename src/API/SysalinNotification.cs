/*
 * Parses one notification record from JSON into a list item, mapping the text "null" to empty
 * strings, tidying the description and resolving the sender against SysalinAPI.users.
 */
using System;
using SimpleJSON;

namespace API
{
    public class SysalinNotification : IScrollBase
    {
        public string Uuid { get; private set; }

        public string assigned;

        public string assignedUuid;

        public SysalinUser fromUser;

        public bool hidden;

        public string link;

        public bool readFlag;

        public string typeCode;

        public DateTime createTime;

        public string description;

        public string referenceUuid;

        public static SysalinNotification Parse(JSONNode data)
        {
            var notification = new SysalinNotification
            {
                Uuid = data["uuid"].Value == "null" ? string.Empty : data["uuid"].Value,
                assigned = data["assigned"].Value == "null" ? string.Empty : data["assigned"].Value,
                assignedUuid = data["assignedUuid"].Value == "null" ? string.Empty : data["assignedUuid"].Value,
                hidden = data["hidden"].AsBool,
                readFlag = data["readFlag"].AsBool,
                link = data["link"].Value == "null" ? string.Empty : data["link"].Value,
                typeCode = data["typeCode"].Value == "null" ? string.Empty : data["typeCode"].Value,
                description = data["description"].Value == "null" ? string.Empty : data["description"].Value,
                referenceUuid = data["referenceUuid"].Value == "null" ? string.Empty : data["referenceUuid"].Value
            };
            // Line breaks can arrive as <br/> tags or as the escaped two-character sequences
            // backslash-r and backslash-n: tags and backslash-n become real newlines, backslash-r
            // is dropped, and the "ExactMessage: " text is removed wherever it appears.
            notification.description = notification.description.Replace("<br/>", "\n");
            notification.description = notification.description.Replace("\\r", "");
            notification.description = notification.description.Replace("\\n", "\n");
            notification.description = notification.description.Replace("ExactMessage: ", "");
            var fromUserUuid = data["fromUserUuid"].Value == "null" ? string.Empty : data["fromUserUuid"].Value;
            if (!string.IsNullOrWhiteSpace(fromUserUuid))
            {
                // An unknown sender leaves fromUser null, since TryGetValue writes the default on
                // a miss; a blank sender skips the lookup.
                SysalinAPI.users.TryGetValue(fromUserUuid, out notification.fromUser);
            }

            if (data.HasKey("createTime"))
            {
                // AssumeLocal treats a time without a zone as local; a missing key or failed parse
                // leaves DateTime.MinValue.
                DateTime.TryParse(data["createTime"].Value, Utils.Helper.UsCulture, System.Globalization.DateTimeStyles.AssumeLocal, out notification.createTime);
            }

            return notification;
        }
    }
}
