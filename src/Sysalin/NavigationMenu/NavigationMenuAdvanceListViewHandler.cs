/*
 * Turns SimpleJSON nodes into plain data for list views. This covers a paged item list and a list
 * model that describes actions, tabs, search fields, advanced filters, sort options, quick filters
 * and add, edit and delete targets. Constructors read only the keys that are present, so a missing
 * key leaves the field null, zero, false or as an empty list. ListViewModelData is what the
 * advanced filter popup builds its controls from, and LabelledLookup keeps the dropdown options
 * and the lookup indices aligned.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using UnityEngine;

namespace Sysalin.NavigationMenu
{
    /// <summary>
    /// One page of list results. AppendItems grows the same item list when more rows arrive.
    /// </summary>
    public sealed class ListViewCmdData
    {
        public int page;
        public int maxPages;
        public int totalRows;
        public int recordsPerPage;
        public int startPos;
        public List<Item> items = new List<Item>();

        /// <summary>
        /// Items are read before the paging fields. Each paging field is set only when its key
        /// exists and otherwise stays 0.
        /// </summary>
        public ListViewCmdData(SimpleJSON.JSONNode node)
        {
            SimpleJSON.JSONArray itemsNode = node["items"].AsArray;

            foreach (var itemPair in itemsNode)
            {
                SimpleJSON.JSONNode itemNode = itemPair.Value;
                items.Add(new Item(itemNode));
            }

            if (node.HasKey("page")) { page = node["page"]; }
            if (node.HasKey("maxPages")) { maxPages = node["maxPages"]; }
            if (node.HasKey("totalRows")) { totalRows = node["totalRows"]; }
            if (node.HasKey("recordsPerPage")) { recordsPerPage = node["recordsPerPage"]; }
            if (node.HasKey("startPos")) { startPos = node["startPos"]; }
        }

        /// <summary>
        /// Only adds items. The page, maxPages, totalRows, recordsPerPage and startPos values stay
        /// as the constructor set them.
        /// </summary>
        public void AppendItems(SimpleJSON.JSONNode node)
        {
            SimpleJSON.JSONArray itemsNode = node["items"].AsArray;

            foreach (var itemPair in itemsNode)
            {
                SimpleJSON.JSONNode itemNode = itemPair.Value;
                items.Add(new Item(itemNode));
            }
        }
        
        public sealed class Item
        {
            public readonly string uuid;
            public readonly string image;
            public readonly string date;
            public readonly string title;
            public readonly string subtitle;
            public readonly string subtitle2;
            public readonly string status;
            public readonly string subaction;
            public readonly string address;
            public readonly string phone;
            public readonly string email;
            public readonly string uuid2;
            public readonly string custom1;
            public readonly string custom2;
            public readonly string custom3;
            public readonly string custom4;
            public readonly string custom5;
            public readonly string custom6;
            public readonly string click;
            
            public Item(SimpleJSON.JSONNode node)
            {
                if (node.HasKey("uuid")) { uuid = node["uuid"]; }
                if (node.HasKey("uuid2")) { uuid2 = node["uuid2"]; }
                if (node.HasKey("image")) { image = node["image"]; }
                if (node.HasKey("date")) { date = node["date"]; }
                if (node.HasKey("title")) { title = node["title"]; }
                if (node.HasKey("subtitle")) { subtitle = node["subtitle"]; }
                if (node.HasKey("subtitle2")) { subtitle2 = node["subtitle2"]; }
                if (node.HasKey("status")) { status = node["status"]; }
                if (node.HasKey("subaction")) { subaction = node["subaction"]; }
                if (node.HasKey("address")) { address = node["address"]; }
                if (node.HasKey("phone")) { phone = node["phone"]; }
                if (node.HasKey("email")) { email = node["email"]; }
                if (node.HasKey("custom1")) { custom1 = node["custom1"]; }
                if (node.HasKey("custom2")) { custom2 = node["custom2"]; }
                if (node.HasKey("custom3")) { custom3 = node["custom3"]; }
                if (node.HasKey("custom4")) { custom4 = node["custom4"]; }
                if (node.HasKey("custom5")) { custom5 = node["custom5"]; }
                if (node.HasKey("custom6")) { custom6 = node["custom6"]; }
                if (node.HasKey("click")) { click = node["click"]; }
            }
            
            /// <summary>
            /// With custom4 blank, the text is address, phone and email, each present one followed
            /// by "&lt;br&gt;" except email. For example, phone and email only give phone +
            /// "&lt;br&gt;" + email, and an address alone keeps a trailing "&lt;br&gt;". Otherwise
            /// custom4 is used, with its line-breaking markup turned into "&lt;br&gt;".
            /// </summary>
            public string GetDescription()
            {
                string body = "";

                if(string.IsNullOrWhiteSpace(custom4))
                {
                    if (!string.IsNullOrWhiteSpace(address))
                    {
                        body += address + "<br>";
                    }
                    if (!string.IsNullOrWhiteSpace(phone))
                    {
                        body += phone + "<br>";
                    }
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        body += email;
                    }

                    return body;
                }
                else
                {
                    body = custom4;
                    body = body.Replace("</div>", "<br>");
                    // Only this exact opening tag, with this spacing and quoting, is replaced.
                    // Other div tags stay as they are.
                    body = body.Replace("<div style='font-weight:600; padding-left:30px; padding-right:30px'>", "<br>");
                    body = body.Replace("<br/>", "<br>");

                    return body;
                }
            }
        }
    }

    /// <summary>
    /// Only the name of each action is kept. IsActionAvailable compares it without regard to case.
    /// </summary>
    public sealed class ActionData
    {
        public readonly string Name;

        public ActionData(string name)
        {
            Name = name;
        }
    }
    
    /// <summary>
    /// Built from each entry's "name" and "display" keys.
    /// </summary>
    public sealed class SearchItemData
    {
        public readonly string Name;
        public readonly string Display;

        public SearchItemData(string name, string display)
        {
            Name = name;
            Display = display;
        }
    }
    
    public sealed class TabsData
    {
        public readonly string cmd;
        public readonly string type;
        public readonly string label;

        public TabsData(SimpleJSON.JSONNode node)
        {
            if (node.HasKey("cmd")) { cmd = node["cmd"]; }
            if (node.HasKey("type")) { type = node["type"]; }
            if (node.HasKey("label")) { label = node["label"]; }
        }
    }
    
    /// <summary>
    /// Type chooses the control, Name becomes the query key in the filter popup, and lookup holds
    /// the dropdown choices in source order.
    /// </summary>
    public sealed class AdvancedSearchItemData
    {
        public readonly string Label;
        public readonly string Name;
        public readonly string Type;
        public readonly string Ans;

        public readonly List<LookupItemData> lookup = new List<LookupItemData>();
        
        public AdvancedSearchItemData(SimpleJSON.JSONNode node)
        {
            if (node.HasKey("label")) { Label = node["label"]; }
            if (node.HasKey("name")) { Name = node["name"]; }
            if (node.HasKey("type")) { Type = node["type"]; }
            if (node.HasKey("ans")) { Ans = node["ans"]; }

            if (node.HasKey("lookup"))
            {
                SimpleJSON.JSONArray lookupsNode = node["lookup"].AsArray;

                foreach (var lookup in lookupsNode)
                {
                    this.lookup.Add(new LookupItemData(lookup.Value));
                }
            }
        }

        public bool IsDropdownType()
        {
            // Any type other than "date", compared without case, is a dropdown. For example,
            // "DATE" gives a date input and "select" gives a dropdown.
            return Type.ToLower() != "date";
        }

        /// <summary>
        /// The lookup entries that have a label: the dropdown offers these, in order, after "None".
        /// </summary>
        public List<LookupItemData> LabelledLookup()
        {
            // FindAll returns a new list on every call, in lookup order, so indices agree between
            // building the options and reading them back.
            return lookup.FindAll(l => !string.IsNullOrWhiteSpace(l.Label));
        }
            
        /// <summary>
        /// Label is what the dropdown shows, and Code is what the filter popup escapes and stores
        /// as the filter value.
        /// </summary>
        public class LookupItemData
        {
            public readonly string Label;
            public readonly string Category;
            public readonly string Code;
            
            public LookupItemData(SimpleJSON.JSONNode node)
            {
                if (node.HasKey("label")) { Label = node["label"]; }
                if (node.HasKey("category")) { Category = node["category"]; }
                if (node.HasKey("code")) { Code = node["code"]; }
            }
        }
    }

    /// <summary>
    /// Name is the value sent as sortname, and Title is the shown text.
    /// </summary>
    public sealed class OrderByItemData
    {
        public string Name;
        public string Title;
        public OrderByItemData(SimpleJSON.JSONNode node)
        {
            if (node.HasKey("name")) { Name = node["name"]; }
            if (node.HasKey("title")) { Title = node["title"]; }
            // When both keys are present, "label" overwrites "title" because it is read second.
            if (node.HasKey("label")) { Title = node["label"]; }
        }
    }
    
    /// <summary>
    /// Name is the value the filter popup stores under "filter", and Label is the shown option;
    /// entries with a blank Label get no option.
    /// </summary>
    public sealed class QuickFilterItemData
    {
        public readonly bool Default;
        public readonly string Name;
        public readonly string Label;
       
        public QuickFilterItemData(SimpleJSON.JSONNode node)
        {
            if (node.HasKey("default")) { Default = node["default"].AsBool; }
            if (node.HasKey("name")) { Name = node["name"]; }
            if (node.HasKey("label")) { Label = node["label"]; }
        }
    }

    public sealed class AddItemData
    {
        public readonly string Url;
        public readonly string Model;
        public readonly string List;

        /// <summary>
        /// A node with no "url" key is taken as a plain string value, which leaves Model and List
        /// null. Otherwise all three keys are read.
        /// </summary>
        public AddItemData(SimpleJSON.JSONNode node)
        {
            if (!node.HasKey("url"))
            {
                Url = node.Value;
            }
            else
            {
                if (node.HasKey("url")) { Url = node["url"]; } 
                if (node.HasKey("model")) { Model = node["model"]; } 
                if (node.HasKey("list")) { List = node["list"]; } 
            }
        }
    }
    
    public sealed class ListViewModelData
    {
        public List<ActionData> actions = new List<ActionData>();
        public List<TabsData> tabs = new List<TabsData>();
        public List<SearchItemData> searchitems = new List<SearchItemData>();
        public List<AdvancedSearchItemData> advsearchitems = new List<AdvancedSearchItemData>();
        public List<OrderByItemData> orderby = new List<OrderByItemData>();
        public List<QuickFilterItemData> quickfilter = new List<QuickFilterItemData>();

        /// <summary>
        /// Initial sort field name. The filter popup selects the orderby entry whose Name matches
        /// it.
        /// </summary>
        public string sortname;
        public string sortorder;
        public AddItemData add;
        public string edit;
        public string delete;
        /// <summary>
        /// The filter popup compares this title to decide whether to rebuild its controls or reuse
        /// them.
        /// </summary>
        public string title;

        /// <summary>
        /// Each list keeps its source order. For actions only the "name" of each entry is kept, and
        /// for search items only "name" and "display".
        /// </summary>
        public ListViewModelData(SimpleJSON.JSONNode node)
        {
            if (node.HasKey("actions"))
            {
                SimpleJSON.JSONArray actionsNode = node["actions"].AsArray;
                foreach (var actionPair in actionsNode)
                {
                    string actionName = actionPair.Value["name"];
                    actions.Add(new ActionData(actionName));
                }
            }
            
            if (node.HasKey("tabs"))
            {
                SimpleJSON.JSONArray tabsNode = node["tabs"].AsArray;
                foreach (var _tab in tabsNode)
                {
                    tabs.Add(new TabsData(_tab.Value));
                }
            }
            
            if (node.HasKey("searchitems"))
            {
                SimpleJSON.JSONArray searchItemsNode = node["searchitems"].AsArray;
                foreach (var item in searchItemsNode)
                {
                    searchitems.Add( new SearchItemData(item.Value["name"], item.Value["display"]));
                }
            }

            if (node.HasKey("advsearchitems"))
            {
                SimpleJSON.JSONArray advSearchItemsNode = node["advsearchitems"].AsArray;
                foreach (var item in advSearchItemsNode)
                {
                    advsearchitems.Add( new AdvancedSearchItemData(item.Value));
                }
            }

            if (node.HasKey("orderby"))
            {
                SimpleJSON.JSONArray orderByNode = node["orderby"].AsArray;
                foreach (var item in orderByNode)
                {
                    orderby.Add(new OrderByItemData(item.Value));
                }
            }
            
            if (node.HasKey("quickfilter"))
            {
                SimpleJSON.JSONArray quickFilterNode = node["quickfilter"].AsArray;
                foreach (var item in quickFilterNode)
                {
                    quickfilter.Add(new QuickFilterItemData(item.Value));
                }
            }

            if (node.HasKey("sortname")) { sortname = node["sortname"]; }
            if (node.HasKey("sortorder")) { sortorder = node["sortorder"]; }

            if (node.HasKey("add"))
            {
                add =new AddItemData(node["add"]);
            }
            if (node.HasKey("edit")) { edit = node["edit"]; }
            if (node.HasKey("delete")) { delete = node["delete"]; }
            if (node.HasKey("title")) { title = node["title"]; }
        }

        /// <summary>
        /// Lower-cases both sides, so "Edit" matches an action named "edit". An empty action list
        /// gives false.
        /// </summary>
        public bool IsActionAvailable(string actionName)
        {
            actionName = actionName.ToLower();
            
         foreach (var action in actions)
           {
               if (action.Name.ToLower() == actionName)
               {
                   return true;
               }
           }

           return false;
        }
        
        /// <summary>
        /// Exact, case-sensitive match on Name that returns the first hit, or null when none
        /// matches. The filter popup uses it to map a stored field name back to its lookups.
        /// </summary>
        public AdvancedSearchItemData GetAdvanceSearchItem(string name)
        {
            foreach (var item in advsearchitems)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }

            return null;
        }
        
    }
}
