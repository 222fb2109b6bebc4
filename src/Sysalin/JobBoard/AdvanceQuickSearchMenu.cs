/*
 * Turns a JSON description of advanced search fields into value structs. AdvSearchItem.Parse
 * copies a field's label, name and type. It then walks the node's "lookup" array and hands each
 * element to LookupItemData.Parse, collecting the results in a fresh list. Every call builds new
 * values, so parsed items share nothing.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace Sysalin.JobBoard
{
    public struct AdvSearchItem
    {
        public string Label;
        public string Name;
        public string Type;
        public List<LookupItemData> LookupItems;

        public static AdvSearchItem Parse(JSONNode node)
        {
            var item = new AdvSearchItem();
            item.Label = node["label"].Value;
            item.Name = node["name"].Value;
            item.Type = node["type"].Value;
            item.LookupItems = new List<LookupItemData>();
            // Options are appended in array order, so the list keeps the order the JSON gives.
            var lookupItems = node["lookup"].AsArray;
            foreach (var lookupItem in lookupItems.Values)
            {
                item.LookupItems.Add(LookupItemData.Parse(lookupItem));
            }

            return item;
        }
    }

    public struct LookupItemData
    {
        public string Label;
        public string Category;
        public string Code;


        public static LookupItemData Parse(JSONNode node)
        {
            var loopItem = new LookupItemData();
            loopItem.Label = node["label"].Value;
            loopItem.Category = node["category"].Value;
            loopItem.Code = node["code"].Value;
            return loopItem;
        }
    }
}
