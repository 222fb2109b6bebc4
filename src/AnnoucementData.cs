using SimpleJSON;
using System;
using System.Collections.Generic;

// Class to store selected user details
public class SelectedUserData
{
    public string type;  // The type of selected user
    public string name;  // The name of the selected user

    // Creates an instance from JSON
    public SelectedUserData(JSONNode node)
    {
        // A missing key leaves type or name null, so callers must handle null.
        if (node.HasKey("type")) type = node["type"].Value;
        if (node.HasKey("name")) name = node["name"].Value;
    }
}

// Class to store data from each announcement in the JSON
public class AnnoucementData
{
    public DateTime created_time;         // Created Time
    public DateTime updated_time;         // Updated Time
    public bool is_master;                // Is it Master
    public bool is_active;                // Is it Active
    public List<SelectedUserData> selected_users_data; // List of selected user details
    public string title;                  // Title of the announcement
    public string uuid;                   // Unique identifier
    public string content;                // Content of the announcement
    public string update_user_uuid;       // UUID of the user who updated
    public bool is_kb;                    // Is this a Knowledge Base article
    public bool is_acknowledged;          // Acknowledgment status
    public bool is_major;                 // Indicates if the announcement is major
    public string create_user_uuid;       // UUID of the user who created the announcement
    public string expiration_at;          // Expiry date of the announcement
    public List<Attachment> attachments;  // List of attachments

    // Parses the data from JSON
    public AnnoucementData(JSONNode node)
    {
        // Parse DateTime values safely using DateTime.TryParse
        if (node.HasKey("created_time") && DateTime.TryParse(node["created_time"].Value, out DateTime createdTime))
            created_time = createdTime;

        // A missing or unparseable timestamp leaves DateTime.MinValue here, as for created_time.
        // TryParse uses the device's current culture.
        if (node.HasKey("updated_time") && DateTime.TryParse(node["updated_time"].Value, out DateTime updatedTime))
            updated_time = updatedTime;

        // Absent flags stay false, so false can't be told apart from missing.
        if (node.HasKey("is_master")) is_master = node["is_master"].AsBool;
        if (node.HasKey("is_active")) is_active = node["is_active"].AsBool;
        // Handle selected_users_data array
        if (node.HasKey("selected_users_data"))
        {
            // The list exists only when the key does. A missing key leaves null, while an empty
            // array gives an empty list.
            selected_users_data = new List<SelectedUserData>();
            foreach (JSONNode userNode in node["selected_users_data"].AsArray)
            {
                selected_users_data.Add(new SelectedUserData(userNode));
            }
        }

        if (node.HasKey("title")) title = node["title"].Value;
        if (node.HasKey("uuid")) uuid = node["uuid"].Value;
        if (node.HasKey("content")) content = node["content"].Value;
        if (node.HasKey("update_user_uuid")) update_user_uuid = node["update_user_uuid"].Value;
        if (node.HasKey("is_kb")) is_kb = node["is_kb"].AsBool;
        if (node.HasKey("is_acknowledged")) is_acknowledged = node["is_acknowledged"].AsBool;
        if (node.HasKey("is_major")) is_major = node["is_major"].AsBool;
        if (node.HasKey("create_user_uuid")) create_user_uuid = node["create_user_uuid"].Value;
        // Kept as the raw string, unlike the parsed timestamps above.
        if (node.HasKey("expiration_at")) expiration_at = node["expiration_at"].Value;
        // Handle attachments array
        if (node.HasKey("attachments"))
        {
            // As with selected_users_data, this is null when the key is missing.
            attachments = new List<Attachment>();
            foreach (JSONNode attachmentNode in node["attachments"].AsArray)
            {
                attachments.Add(new Attachment(attachmentNode));
            }
        }
    }
}
