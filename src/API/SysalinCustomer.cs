/*
 * Builds a customer record from a SimpleJSON node fetched for a given uuid. The record holds
 * contact details, display flags, appointment and site-survey times, and label/value lists for
 * statuses, phones, tabs and links. Parse is the only builder here. It returns null for an empty
 * or missing customer. Otherwise it fills the scalar fields, turning the text "null" into an empty
 * string, then parses the two times and each optional list. SysalinStatus serves as the label/code
 * pair for every list, and SysalinTab groups a labelled set of them.
 */
using System;
using SimpleJSON;
using Utils;
namespace API
{
    public class SysalinCustomer
    {
        public string uuid;
        public string name;
        public string address;
        public string city;
        public string state;
        public string zip;
        public string phone;
        public string email;
        public bool show_status;
        public bool show_task;
        public bool show_docs;
        public bool sms_internal;
        public int country_code;
        /// <summary>
        /// Stays at the default DateTime when Parse finds no appt_time, and becomes
        /// DateTime.MinValue when appt_time fails to parse. Both read as no appointment to the two
        /// formatted properties below.
        /// </summary>
        public DateTime AppointmentDateTime { get; set; }
        /// <summary>
        /// Empty unless the year is after 1980, so an unset or unparsed value (year 1) and the year
        /// 1980 itself are hidden. Otherwise the date is written month-day-year with dashes in the
        /// US culture.
        /// </summary>
        public string AppointmentDate => AppointmentDateTime.Year > 1980 ? AppointmentDateTime.ToString("MM-dd-yyyy", Helper.UsCulture) : string.Empty;
        /// <summary>
        /// Empty when the seconds are exactly 1, or when the year is 1980 or 1 and the time is
        /// midnight, which covers unset and unparsed values. Otherwise it gives 24-hour time: an
        /// appt_time ending "02:30 PM" shows as "14:30". Parse never produces seconds, so the
        /// seconds test only matters for values set through the setter.
        /// </summary>
        public string AppointmentTime => (AppointmentDateTime.Second == 1 || ((AppointmentDateTime.Year == 1980 || AppointmentDateTime.Year == 1) && AppointmentDateTime.Hour == 0 && AppointmentDateTime.Minute == 0)) ? string.Empty : AppointmentDateTime.ToString("HH:mm", Helper.UsCulture);
        public SysalinStatus[] status_list;
        public SysalinStatus[] phone_list;
        public string status;
        public string open_cmd;
        public SysalinTab[] tabs;
        public SysalinStatus[] links;
        public string customerUuid;
        public string job_uuid;
        public string job_status;
        /// <summary>
        /// DateTime.MinValue means no site survey; Parse replaces it only when sitesurvey_time
        /// parses.
        /// </summary>
        public DateTime SiteSurveyDateTime { get; set; } = DateTime.MinValue;
        public string appt_status;
        public string followup_stage;
        public string apptFollowUp;
        public string callFollowUp;

        /// <summary>
        /// Parses customer panel info from json, returns null if the customer does not exist
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static SysalinCustomer Parse(string uuid , JSONNode data)
        {
            // Three shapes mean no customer: blank serialized text, a node whose value is the
            // string "customerdoesnotexist", or an empty JSON array.
            if (string.IsNullOrWhiteSpace(data.ToString()) || data.Value == "customerdoesnotexist" || data.ToString() == "[]" )
            {
                return null;
            }

            // Each string field maps the text "null" to an empty string. The show.* and
            // sms.internal keys are read as booleans. A country.code of 0, which is also what a
            // missing or non-numeric value reads as, defaults to 1. customerUuid alone is copied
            // as-is when present and left empty when the key is absent.
            SysalinCustomer customer = new SysalinCustomer() 
            {
                uuid = uuid,
                name = data["name"].Value == "null" ? string.Empty : data["name"].Value,
                city = data["city"].Value == "null" ? string.Empty : data["city"].Value,
                state = data["state"].Value == "null" ? string.Empty : data["state"].Value,
                zip = data["zip"].Value == "null" ? string.Empty : data["zip"].Value,
                address = data["address"].Value == "null" ? string.Empty : data["address"].Value,
                phone = data["phone"].Value == "null" ? string.Empty : data["phone"].Value,
                email = data["email"].Value == "null" ? string.Empty : data["email"].Value,
                show_status = data["show.status"].AsBool,
                show_task = data["show.task"].AsBool,
                show_docs = data["show.docs"].AsBool,
                sms_internal = data["sms.internal"].AsBool,
                country_code = data["country.code"].AsInt == 0 ? 1 : data["country.code"].AsInt,
                status = data["status"].Value == "null" ? string.Empty : data["status"].Value,
                open_cmd = data["open_cmd"].Value == "null" ? string.Empty : data["open_cmd"].Value,
                customerUuid = data.HasKey("customerUuid") ? data["customerUuid"].Value : string.Empty,
                job_uuid = data["job_uuid"].Value == "null" ? string.Empty : data["job_uuid"].Value ,
                job_status = data["job_status"].Value == "null" ? string.Empty : data["job_status"].Value,
                appt_status = data["appt_status"].Value == "null" ? string.Empty : data["appt_status"].Value,
                followup_stage = data["followup_stage"].Value == "null" ? string.Empty : data["followup_stage"].Value,
                apptFollowUp = data["appt_followup"].Value == "null" ? string.Empty : data["appt_followup"].Value,
                callFollowUp = data["call_followup"].Value == "null" ? string.Empty : data["call_followup"].Value,
            };

            if (data.HasKey("appt_time"))
            {
                // The result is assigned even when parsing fails, in which case TryParseExact
                // leaves DateTime.MinValue. The format expects a 12-hour clock with an AM/PM
                // marker.
                DateTime.TryParseExact(data["appt_time"].Value, "MM/dd/yyyy hh:mm tt" ,Helper.UsCulture, System.Globalization.DateTimeStyles.None, out DateTime result);
                customer.AppointmentDateTime = result;
            }

            if (data.HasKey("sitesurvey_time"))
            {
                if(DateTime.TryParseExact(data["sitesurvey_time"].Value, "MM/dd/yyyy hh:mm tt", Helper.UsCulture, System.Globalization.DateTimeStyles.None, out DateTime resultSurvey ))
                {
                    customer.SiteSurveyDateTime= resultSurvey;
                }
                
            }

            if (data.HasKey("status_list"))
            {
                var list = new System.Collections.Generic.List<SysalinStatus>();
                foreach (var item in data["status_list"].AsArray.Values)
                {
                    // The label key's name varies between payloads, so the first key containing
                    // "label" in any letter case is used, for example "statusLabel" or "Label". If
                    // no key matches, "label" itself is read. The code comes from the "code" key.
                    string key = "label";
                    foreach (var nodeKey in item.Keys)
                    {
                        if (nodeKey.Contains(key, StringComparison.OrdinalIgnoreCase))
                        {
                            key = nodeKey;
                            break;
                        }
                    }

                    list.Add(new SysalinStatus { label = item[key].Value == "null" ?  string.Empty : item[key].Value, code = item["code"].Value == "null" ? string.Empty : item["code"].Value });
                }
                customer.status_list = list.ToArray();
            }
            if (data.HasKey("phone_list"))
            {
                var list = new System.Collections.Generic.List<SysalinStatus>();
                foreach (var item in data["phone_list"].AsArray.Values)
                {
                    // Uses the same label-key search as status_list, but the phone entry's "value"
                    // key is stored in code.
                    string key = "label";
                    foreach (var nodeKey in item.Keys)
                    {
                        if (nodeKey.Contains(key, StringComparison.OrdinalIgnoreCase))
                        {
                            key = nodeKey;
                            break;
                        }
                    }

                    list.Add(new SysalinStatus { label = item[key].Value == "null" ? string.Empty : item[key].Value, code = item["value"].Value == "null" ? string.Empty : item["value"].Value });
                }
                customer.phone_list = list.ToArray();
            }
            if(data.HasKey("tabs"))
            {
                var list = new System.Collections.Generic.List<SysalinTab>();
                foreach (var item in data["tabs"].AsArray.Values)
                {
                    string key = "label";
                    foreach (var nodeKey in item.Keys)
                    {
                        if (nodeKey.Contains(key, StringComparison.OrdinalIgnoreCase))
                        {
                            key = nodeKey;
                            break;
                        }
                    }

                    // Tab headings use the same "label" key search. tab.tabItems stays null when
                    // the tab has no tabItems key.
                    var tab = new SysalinTab { label = item[key].Value == "null" ? string.Empty : item[key].Value };
                    if (item.HasKey("tabItems"))
                    {
                        var tabItemList = new System.Collections.Generic.List<SysalinStatus>();
                        foreach (var tabItem in item["tabItems"].AsArray.Values)
                        {
                            // Each tab item uses the first key containing "itemLabel" for its
                            // label and takes "itemValue" as its code.
                            string tabItemKey = "itemLabel";
                            foreach (var nodeKey in tabItem.Keys)
                            {
                                if (nodeKey.Contains(tabItemKey, StringComparison.OrdinalIgnoreCase))
                                {
                                    tabItemKey = nodeKey;
                                    break;
                                }
                            }

                            tabItemList.Add(new SysalinStatus { label = tabItem[tabItemKey].Value == "null" ? string.Empty : tabItem[tabItemKey].Value, code = tabItem["itemValue"].Value == "null" ? string.Empty : tabItem["itemValue"].Value });

                        }
                        tab.tabItems = tabItemList.ToArray();
                    }

                    list.Add(tab);
                }
                customer.tabs = list.ToArray();
            }
            if(data.HasKey("links"))
            {
                var list = new System.Collections.Generic.List<SysalinStatus>();
                foreach (var item in data["links"].AsArray.Values)
                {
                    // Links use the same itemLabel/itemValue pairing as tab items, with the value
                    // held in code.
                    var linkKey = "itemLabel";
                    foreach (var nodeKey in item.Keys)
                    {
                        if (nodeKey.Contains(linkKey, StringComparison.OrdinalIgnoreCase))
                        {
                            linkKey = nodeKey;
                            break;
                        }
                    }

                    list.Add(new SysalinStatus { label = item[linkKey].Value == "null" ? string.Empty : item[linkKey].Value, code = item["itemValue"].Value == "null" ? string.Empty : item["itemValue"].Value });
                }
                customer.links = list.ToArray();
            }
            return customer;
        }
    }

    /// <summary>
    /// A labelled group of label/code pairs; tabItems is null when the source tab had no tabItems
    /// key.
    /// </summary>
    public class SysalinTab
    {
        public string label;
        public SysalinStatus[] tabItems;
    }

    /// <summary>
    /// Label/value pair used for statuses (from code), phones (from value), and tab items and links
    /// (from itemValue).
    /// </summary>
    public class SysalinStatus
    {
        public string label;
        public string code;
    }
}
