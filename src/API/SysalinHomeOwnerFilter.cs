/*
 * Builds a filter definition from a SimpleJSON node: its text fields plus a code-to-label map
 * copied from the node's data object. SysalinHomeOwners reads these maps through
 * SysalinHomeOwnerFiltersAPI.homeOwnerFilters to turn ethnic-group and home-value codes into
 * labels.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace API
{
    [System.Serializable]
    public class SysalinHomeOwnerFilter
    { 
        public string desc;
        public string english_name;
        public string format;
        public string type;
        public Dictionary<string, string> data;

        public SysalinHomeOwnerFilter(JSONNode node)
        {
            desc = node["desc"];
            english_name = node["english_name"];
            format = node["format"];
            type = node["type"];
            data = new Dictionary<string, string>();
            foreach (var child in node["data"].Keys)
            {
                data.Add(child, node["data"][child]);
            }
        }
    }
}
