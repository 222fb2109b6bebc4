/*
 * Builds an attachment record from a SimpleJSON node by copying the node's string values into
 * eight public fields, one per known key.
 */
using SimpleJSON;

public class Attachment
{
    public string title;
    public string bucketName;
    public string key2;
    public string fileName;
    public string click;
    public string key;
    public string type;
    public string thumbnail;

    /// <summary>
    /// A key missing from the node leaves its field null rather than empty; a present key has its
    /// Value copied as text, whatever its JSON type.
    /// </summary>
    public Attachment(JSONNode node) 
    {
		if (node.HasKey("title"))
		{
            title = node["title"].Value;
		}
		if (node.HasKey("bucketName"))
		{
            bucketName = node["bucketName"].Value;

		}
		if (node.HasKey("key2"))
		{
            key2 = node["key2"].Value;

		}
		if (node.HasKey("fileName"))
		{
            fileName = node["fileName"].Value;
		}
		if (node.HasKey("click"))
		{
            click = node["click"].Value;
		}
		if (node.HasKey("key"))
		{
            key = node["key"].Value;
		}
		if (node.HasKey("type"))
		{
            type = node["type"].Value;
		}
		if (node.HasKey("thumbnail"))
		{
            thumbnail = node["thumbnail"].Value;
		}

    }

}
