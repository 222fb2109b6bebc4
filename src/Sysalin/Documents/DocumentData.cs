/*
 * Holds one document entry read from a SimpleJSON node. Each of the eight string fields is copied
 * from the lowercase key of the same name when that key is present. A missing key leaves its field
 * null, so readers such as the list row treat null and whitespace alike.
 */
using SimpleJSON;

namespace Sysalin.Documents
{
    public class DocumentData
    {
        public readonly string Uuid;
        public readonly string Image;
        public readonly string Title;
        public readonly string Subtitle;
        public readonly string Subtitle2;
        public readonly string Date;
        public readonly string Status;
        /// <summary>
        /// Relative path used when the row is tapped; DocumentsListView.OpenDocument prefixes it
        /// with SysalinAPI.BaseUrl and a slash.
        /// </summary>
        public readonly string Click;

        public DocumentData(JSONNode node)
        {
            if (node.HasKey("uuid"))
            {
                Uuid = node["uuid"].Value;
            }

            if (node.HasKey("image"))
            {
                Image = node["image"].Value;
            }

            if (node.HasKey("title"))
            {
                Title = node["title"].Value;
            }

            if (node.HasKey("subtitle"))
            {
                Subtitle = node["subtitle"].Value;
            }

            if (node.HasKey("subtitle2"))
            {
                Subtitle2 = node["subtitle2"].Value;
            }

            if (node.HasKey("date"))
            {
                Date = node["date"].Value;
            }

            if (node.HasKey("status"))
            {
                Status = node["status"].Value;
            }

            if (node.HasKey("click"))
            {
                Click = node["click"].Value;
            }
        }
    }
}
