/*
 * Fetches list data from the CRM server in Unity coroutines and keeps the results in static fields
 * for the rest of the app: paged pins, areas, appointment pins, my-day counts and a GPS trail.
 * Init must run first, because every loader writes into the collections it creates. Each public
 * coroutine builds an address from BaseUrl plus a fixed command path and the caller's filters,
 * then sends a request and parses the SimpleJSON reply. The pin and area loaders retry through one
 * shared attempt counter, which a successful parse raises to the maximum to end the loop.
 * Listeners learn of new pages through onPinListRecieved and read dataList, appts, listMaxPages
 * and totalRows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Core;
using Data;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

namespace API
{
    public static class SysalinListAPI
    {
        /// <summary>
        /// Raised after every pin attempt and every area attempt, failed or not, and after a
        /// non-worldview appointment load, so a handler may run several times for one request.
        /// </summary>
        public static event Action onPinListRecieved;

        /// <summary>
        /// Each command path already carries a query string, so every extra parameter the loaders
        /// append starts with "&amp;".
        /// </summary>
        private static string listPins = "modules/crm/canvaslead_cmd.jsp?cmd=list&mobile=1";
        private static string listAreas = "modules/crm/canvasarea_cmd.jsp?cmd=list&mobile=1";
        private static string listAppts = "modules/crm/canvas_adv_cmd.jsp?cmd=list_customers";
        private static string getMyDayCount = "modules/crm/canvas_adv_cmd.jsp?cmd=myday_count";
        private static string getPath = "modules/crm/canvas_adv_cmd.jsp?cmd=gps_trail";

        /// <summary>
        /// Shared by the pin, area and non-worldview appointment loaders; whichever of them last
        /// parsed a reply sets these two values.
        /// </summary>
        public static int listMaxPages;
        public static int totalRows;

        /// <summary>
        /// Rebuilt from each successful LoadAppt reply and keyed by uuid, while apptsAll only gains
        /// or replaces entries for view pins and is not cleared here.
        /// </summary>
        public static Dictionary<string, SysalinApptPin> appts;
        public static Dictionary<string, SysalinApptPin> apptsAll;

        public static Dictionary<string, SysalinApptPin> myDay;
        /// <summary>
        /// Filled only with the keys "appointment", "needs_status" and "follow_up" that the last
        /// reply actually contained.
        /// </summary>
        public static Dictionary<string, int> myDayCount;

        /// <summary>
        /// Stored as (longitude, latitude), so x is the longitude.
        /// </summary>
        public static List<Vector2> pathPoints;

        /// <summary>
        /// Init creates only the Marker and Area lists; the pin worker refills Marker and the area
        /// worker refills Area.
        /// </summary>
        public static Dictionary<ListMode, List<IScrollData>> dataList;

        /// <summary>
        /// One counter serves both retry loops, so a pin load and an area load running at once
        /// raise and reset the same value.
        /// </summary>
        private static int _numberOfAttempts;
        private static int _maxAttempts = 5;
        
        
        /// <summary>
        /// Assigns fresh collections rather than clearing the old ones, so a second call is
        /// harmless but drops earlier data and any references other code kept to the old
        /// collections.
        /// </summary>
        public static void Init()
        {
            dataList = new Dictionary<ListMode, List<IScrollData>>();
            pathPoints = new List<Vector2>();
            dataList.Add(ListMode.Marker, new List<IScrollData>());
            dataList.Add(ListMode.Area, new List<IScrollData>());
            appts = new Dictionary<string, SysalinApptPin>();
            apptsAll = new Dictionary<string, SysalinApptPin>();
            myDay = new Dictionary<string, SysalinApptPin>();
            myDayCount = new Dictionary<string, int>();
        }

        /// <summary>
        /// Filters go into the query string, while paging, sorting and search travel as a form POST
        /// body; a null pins list throws in the loop below.
        /// </summary>
        public static IEnumerator LoadPins(
            int page, 
            int numberPerPage, 
            bool ascending, 
            string sortname, 
            string query, 
            string qtype, 
            string filter, 
            string start_date, 
            string end_date, 
            List<string> pins, 
            string appt_start_date,
            string appt_end_date,
            string uuid_user,
            string rep,
            string apt_start_date,
            string apt_end_date,
            string state,
            string county,
            string city,
            string multifilter
            )
        {
            // Waits one frame before the address is built and the request is sent.
            yield return null;
            
            string address = SysalinAPI.BaseUrl + "/" + listPins;
            address += string.IsNullOrWhiteSpace(filter) ? "" : "&filter=" + filter;
            address += string.IsNullOrWhiteSpace(start_date) ? "" : "&start_date=" + start_date;
            address += string.IsNullOrWhiteSpace(end_date) ? "" : "&end_date=" + end_date;
            // The first pin is sent as "pins1" and pin i as "pins" + i + "1", so ["a", "", "c"]
            // becomes "&pins1=a&pins21=c" because blank entries are skipped but still use up an
            // index.
            for (int i = 0; i < pins.Count; i++)
            {
                address += string.IsNullOrWhiteSpace(pins[i]) ? "" : string.Format("&pins{0}1={1}" ,(i == 0 ? "" : (object)i), pins[i]);
            }
            address += string.IsNullOrWhiteSpace(appt_start_date) ? "" : "&appt_start_date=" + appt_start_date;
            address += string.IsNullOrWhiteSpace(appt_end_date) ? "" : "&appt_end_date=" + appt_end_date;
            address += string.IsNullOrWhiteSpace(uuid_user) ? "" : "&uuid_user=" + uuid_user;
            address += string.IsNullOrWhiteSpace(rep) ? "" : "&rep=" + rep;
            address += string.IsNullOrWhiteSpace(apt_start_date) ? "" : "&apt_start_date=" + apt_start_date;
            address += string.IsNullOrWhiteSpace(apt_end_date) ? "" : "&apt_end_date=" + apt_end_date;
            address += string.IsNullOrWhiteSpace(state) ? "" : "&state=" + state;
            address += string.IsNullOrWhiteSpace(county) ? "" : "&county=" + county;
            address += string.IsNullOrWhiteSpace(city) ? "" : "&city=" + city;
            address += string.IsNullOrWhiteSpace(multifilter) ? "" : "&multifilter=" + multifilter;
            
            Dictionary<string,string> body = new Dictionary<string, string>();
            body["page"] = page.ToString();
			body["rp"] = numberPerPage.ToString();
			// Maps the sort names "create_ts" and "label" to "createTime" and "lastname" before
			// sending; an empty sort name also falls back to "createTime".
			if (sortname == "create_ts")
            {
                sortname = "createTime";
            }
			if (sortname == "label")
			{
				sortname = "lastname";
			}
			body["sortname"] = string.IsNullOrWhiteSpace(sortname) ? "createTime" : sortname;
			body["sortorder"] = ascending ? "asc" : "desc";
			body["query"] = query;
			// An empty search type defaults to "firstname"; the query itself is sent as given.
			body["qtype"] = string.IsNullOrWhiteSpace(qtype) ? "firstname" : qtype;

            // Runs up to five attempts; TryLoadPins sets the counter to the maximum after a parsed
            // reply, so the loop stops after the first success.
            _numberOfAttempts = 0;
            while (_numberOfAttempts < _maxAttempts)
            {
                _numberOfAttempts++;
                yield return TryLoadPins(address, body);
            }
        }
        
        /// <summary>
        /// Does one POST attempt and fills the Marker list from the reply's "items" array.
        /// </summary>
        private static IEnumerator TryLoadPins(string address, Dictionary<string, string> body)
        {
            using var request = UnityWebRequest.Post(address, body);
            request.timeout = 60;
            yield return request.SendWebRequest();
            
            // Clearing happens before the status check, so a failed attempt leaves listeners with
            // an empty Marker list when the event fires below.
            dataList[ListMode.Marker].Clear();
            
            
            // A non-200 reply shows a try-again error and leaves the counter as it is, so the user
            // can see this error once per attempt, up to five times.
            if (request.responseCode != 200)
            {
                Debug.Log(request.error);
                Notification.Instance.ShowError(ErrorMessages.TryAgain);
            }
            else
            {
                if (request.downloadHandler != null)
                {
                    var data = request.downloadHandler.text;
                    var root = JSON.Parse(data);

                    if (root.HasKey("items"))
                    {
                        foreach (var pin in root["items"].AsArray.Values)
                        {
                            var temp = new SysalinPinList();
                            temp.uuid = pin["uuid"].Value;
                            temp.SetType(pin["date"].Value);
                            temp.SetAddress(pin["subtitle"].Value);
                            temp.SetDates(pin["subtitle2"].Value);
                            temp.SetUsers(pin["title"].Value);
                            // Coordinates come from custom2 and custom3 and are parsed with the US
                            // culture; text that does not parse leaves the value at 0.
                            double.TryParse(pin["custom2"].Value, NumberStyles.Any, Helper.UsCulture, out temp.latitude);
                            double.TryParse(pin["custom3"].Value, NumberStyles.Any, Helper.UsCulture, out temp.longitude);
                            dataList[ListMode.Marker].Add(temp);
                            
                            // These are set after the Add, which still works because the list
                            // holds the same object.
                            temp.click = pin["click"].Value;
                            temp.state = pin["state"].Value;
                        }
                    }
                    listMaxPages = root["maxPages"].AsInt;
                    totalRows = root["totalRows"].AsInt;
                    // Ends the retry loop even when the reply had no "items" key.
                    _numberOfAttempts = _maxAttempts;
                    
                    // Stores local time in a 12-hour US format with AM/PM.
                    SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");

                }
            }
            
            // Invoked on every attempt, including failed ones and 200 replies with no download
            // handler.
            onPinListRecieved?.Invoke();
        }

        /// <summary>
        /// Sends every parameter in the query string of a GET; a null assigned list throws, while a
        /// null teams list is skipped.
        /// </summary>
        public static IEnumerator LoadAreasList(
            string filter, 
            string sortname, 
            bool ascending, 
            List<string> assigned, 
            List<string> teams, 
            int rp,
            int page,
            string query)
        {
            yield return null;
            
            string address = SysalinAPI.BaseUrl + "/" + listAreas;
            address += string.IsNullOrWhiteSpace(filter) ? "" : "&filter=" + filter;
            // Unlike the pin list, an empty sort name here defaults to "create_ts" and is not
            // remapped.
            address += string.IsNullOrWhiteSpace(sortname) ? "&sortname=create_ts" : "&sortname=" + sortname;
            address += "&sortorder=" + (ascending ? "asc" : "desc");
            foreach (var member in assigned)
            {
                // Each member adds its own "assigned" parameter, so the name repeats once for each
                // selected user.
                address += string.IsNullOrWhiteSpace(member) ? "" : "&assigned=" + member;
            }

            if (teams != null)
            {
                foreach (var team in teams)
                {
                    address += string.IsNullOrWhiteSpace(team) ? "" : "&assigned_team=" + team;
                }
            }

            address += string.Format("&rp={0}", rp);
            address += string.Format("&page={0}", page);
            address += string.IsNullOrWhiteSpace(query) ? "" : "&query=" + query;

            
            _numberOfAttempts = 0;
            while (_numberOfAttempts < _maxAttempts)
            {
                _numberOfAttempts++;
                yield return LoadAreasList(address);
            }
        }

        /// <summary>
        /// Does one GET attempt and rebuilds the Area list from the reply.
        /// </summary>
        private static IEnumerator LoadAreasList(string address)
        {
			using var request = UnityWebRequest.Get(address);
			request.timeout = 60;
			yield return request.SendWebRequest();

			// A non-200 reply is only logged, with no notification, and the outer loop tries
			// again.
			if (request.responseCode != 200)
			{
				Debug.Log(request.error);
			}
			else
			{
				if (request.downloadHandler != null)
				{
					var data = request.downloadHandler.text;
					if (!string.IsNullOrWhiteSpace(data))
					{
						var root = JSON.Parse(data);
						// The list is cleared only when the body is not blank, so a blank reply
						// keeps the previous areas but still ends the retries.
						dataList[ListMode.Area].Clear();
						if (root.HasKey("items") && !string.IsNullOrWhiteSpace(root["items"].ToString()))
						{
							foreach (var area in root["items"].AsArray.Values)
							{
								// Skips items that serialize to blank text.
								if (string.IsNullOrWhiteSpace(area.ToString())) continue;
								var temp = new SysalinAreaList();

								temp.uuid = area["uuid"].Value;
								temp.description = area["subtitle2"].Value;
								temp.SetUser(area["custom4"].Value);
								temp.SetTeam(area["custom5"].Value);
								temp.SetTitle(area["title"].Value);
								temp.SetCoodinates(area["subtitle"].Value);
								// A date that does not parse leaves DateTime's default value.
								DateTime.TryParse(area["date"].Value, Helper.UsCulture, DateTimeStyles.None, out temp.date);

								dataList[ListMode.Area].Add(temp);
							}
						}

						listMaxPages = root["maxPages"].AsInt;
						totalRows = root["totalRows"].AsInt;
						SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
					}
					// Set whenever a download handler exists, even if the body was blank, which
					// stops the outer loop.
					_numberOfAttempts = _maxAttempts;
				}
			}

			// Fires after each attempt, including ones that failed.
			onPinListRecieved?.Invoke();
        }
        
        /// <summary>
        /// Makes a single attempt without retrying; the counts are cleared only after a 200 reply,
        /// so a failure keeps the old values.
        /// </summary>
        public static IEnumerator UpateMyDayCounts()
        {
            using var request = UnityWebRequest.Get(SysalinAPI.BaseUrl + "/" + getMyDayCount);
            request.timeout = 60;
            yield return request.SendWebRequest();
            
            if (request.responseCode != 200)
            {
                Debug.Log(request.error);
                Notification.Instance.ShowError(ErrorMessages.TryAgain);
            }
            else
            {
                if (request.downloadHandler != null)
                {
                    myDayCount.Clear();
                    var data = request.downloadHandler.text;
                    var root = JSON.Parse(data);

                    if (root.HasKey("appointment")) myDayCount["appointment"] = root["appointment"].AsInt;
                    if (root.HasKey("needs_status")) myDayCount["needs_status"] = root["needs_status"].AsInt;
                    if (root.HasKey("follow_up")) myDayCount["follow_up"] = root["follow_up"].AsInt;

                }
            }
        }
        /// <summary>
        /// Load Appointments
        /// </summary>
        /// <param param name="page">Page Numbers</param>
        /// <param param name="rp">Numbers per page</param>
        /// <param param name="sort">Sorting criteria</param>
        /// <param param name="ascending">Ascending Order</param>
        /// <param param name="query">Search for string</param>
        /// <param param name="qtype">Search Category</param>
        public static IEnumerator LoadAllAppt(
            List<string> apptStats,
            List<string> jobStats,
            List<string> myDay,
            List<string> setters,
            List<string> sales,
            List<string> pinTypes,
            int page,
            int rp,
            long pin_dateStart, long pin_dateEnd,
            long appt_dateStart, long appt_dateEnd,
            string sort = "create_ts", bool ascending = false, string query = "", string qtype = "",
            string state = "", string county = "", string city = "")
        {
            // Passes a box from (-180, -90) to (180, 90); because sw.x is not greater than -180,
            // LoadAppt treats this as a list load and sends no bounds, so paging values and the
            // event do get updated.
            yield return LoadAppt(new Vector2(-180,-90), new Vector2(180, 90), apptStats, jobStats, myDay, setters, sales, pinTypes, page, rp, pin_dateStart, pin_dateEnd, appt_dateStart, appt_dateEnd, sort, ascending, query, qtype, state, county, city);
        }

        /// <summary>
        /// sw and ne are (longitude, latitude) corners; with no filter the request is a GET,
        /// otherwise it is a POST with a JSON body.
        /// </summary>
        public static IEnumerator LoadAppt(
            Vector2 sw, Vector2 ne, 
            List<string> apptStats,
            List<string> jobStats,
            List<string> myDay,
            List<string> setters,
            List<string> sales,
            List<string> pinTypes,
            int page = 1, int rp = 333, 
            long pin_dateStart = -1, long pin_dateEnd = -1, 
            long appt_dateStart = -1, long appt_dateEnd = -1,
            string sort = "create_ts", bool ascending = false, string query = "", string qtype = "",
            string state = "", string county = "", string city = "")
        {
            yield return null;

            string address = SysalinAPI.BaseUrl + "/" + listAppts;
            address += "&mobile=1";
            address += "&page=" + page;
            address += "&rp=" + rp;
            address += "&quick=1";
            // Dates count as set only when they are greater than 0, so the default -1, or 0, means
            // no date filter.
            bool isFilter = apptStats.Count > 0 
                            || jobStats.Count > 0 
                            || myDay.Count > 0 
                            || setters.Count > 0
                            || sales.Count > 0
                            || pinTypes.Count > 0
                            || pin_dateStart > 0
                            || pin_dateEnd > 0
                            || appt_dateStart > 0
                            || appt_dateEnd > 0;

            // On the default screen with no other filter, job statuses from every filterJobTypes
            // entry are combined into one list, which also turns the request into a filtered POST.
            if (jobStats.Count == 0 && SysalinAPI.DefaultScreen == 0 && !isFilter && SysalinAPI.filterJobTypes != null)
            {
                isFilter = true;
                jobStats = new List<string>();
                foreach (var kvp in SysalinAPI.filterJobTypes.Values)
                {
                    if(kvp != null) jobStats.AddRange(kvp);
                }
            }
            
            // Example: a map view with sw.x = -80 and only appointment statuses chosen is a
            // worldview and sends bounds, but choosing any my-day value makes it a list load
            // without bounds.
            bool isWorldview = sw.x > -180 && (!isFilter || myDay.Count == 0);
            if (isWorldview)
            {
                address += "&sw_lat=" + sw.y.ToString(Helper.UsCulture);
                address += "&sw_lng=" + sw.x.ToString(Helper.UsCulture);
                
                address += "&ne_lat=" + ne.y.ToString(Helper.UsCulture);
                address += "&ne_lng=" + ne.x.ToString(Helper.UsCulture);
            }
            
            address += "&sortname=" + sort;
            address += "&sortorder=" + (ascending ? "asc" : "desc");
            
            if (!string.IsNullOrWhiteSpace(query))
            {
                // Only the query is URL-escaped, and qtype is sent only along with a query.
                address += "&query=" + Uri.EscapeDataString(query);
                address += "&qtype=" + qtype;
            }
            address += string.IsNullOrWhiteSpace(state) ? "" : "&state=" + state;
            address += string.IsNullOrWhiteSpace(county) ? "" : "&county=" + county;
            address += string.IsNullOrWhiteSpace(city) ? "" : "&city=" + city;

            var body = new JSONObject();
            if(isFilter)
            {
                if (apptStats.Count > 0)
                {
                    var temp = new JSONArray();
                    foreach (var s in apptStats)
                    {
                        temp.Add(s);
                    }

                    body["appt_status"] = temp;
                }
                
                if (jobStats.Count > 0)
                {
                    var temp = new JSONArray();
                    foreach (var s in jobStats)
                    {
                        temp.Add(s);
                    }

                    body["job_status"] = temp;
                }
                
                if (myDay.Count > 0)
                {
                    var temp = new JSONArray();
                    foreach (var s in myDay)
                    {
                        temp.Add(s);
                    }

                    body["my_day"] = temp;
                }
                
                if (setters.Count > 0)
                {
                    var temp = new JSONArray();
                    foreach (var s in setters)
                    {
                        temp.Add(s);
                    }

                    body["appt_setter"] = temp;
                }
                if (sales.Count > 0)
                {
                    var temp = new JSONArray();
                    foreach (var s in sales)
                    {
                        temp.Add(s);
                    }

                    body["sales_rep"] = temp;
                }
                
                if (pinTypes.Count > 0)
                {
                    var temp = new JSONArray();
                    foreach (var s in pinTypes)
                    {
                        temp.Add(s);
                    }

                    body["pin_type"] = temp;
                }
                
                if (pin_dateStart > 0)
                {
                    // SimpleJSON creates the nested "pin_date" object on first assignment, so
                    // start and end end up in the same object when both are given.
                    body["pin_date"]["start"] = pin_dateStart;
                }
                
                if (pin_dateEnd > 0)
                {
                    body["pin_date"]["end"] = pin_dateEnd;
                }
                
                if (appt_dateStart > 0)
                {
                    body["appt_date"]["start"] = appt_dateStart;
                }
                
                if (appt_dateEnd > 0)
                {
                    body["appt_date"]["end"] = appt_dateEnd;
                }
                
                
                
            }
            
            
            // The two-argument constructor creates no upload or download handler, which is why
            // both are attached for the POST.
            using var request = isFilter ? new UnityWebRequest(address, "POST") : UnityWebRequest.Get(address);

            if (isFilter)
            {
                byte[] jsonToSend = System.Text.Encoding.UTF8.GetBytes(body.ToString());
                request.uploadHandler = new UploadHandlerRaw(jsonToSend);
                request.uploadHandler.contentType = "application/json";

                // Without this buffer, a filtered request would have no download handler and its
                // reply would never be parsed.
                request.downloadHandler = new DownloadHandlerBuffer();
            }

            request.timeout = 60;
            yield return request.SendWebRequest();
            
            if (request.responseCode != 200)
            {
                Debug.Log(request.error);
            }
            else
            {
                if (request.downloadHandler != null)
                {
                    var data = request.downloadHandler.text;
                    var root = JSON.Parse(data);
                    // Cleared only after a 200 reply with a handler, so a failed load keeps the
                    // previous appointments.
                    appts.Clear();
                    if (root.HasKey("items"))
                    {
                        foreach (var pin in root["items"].AsArray.Values)
                        {
                            // A uuid given as the text "null" is treated as missing, and a
                            // repeated uuid keeps its first entry.
                            var uid = pin["uuid"].Value == "null" ? string.Empty : pin["uuid"].Value;
                            if (!string.IsNullOrWhiteSpace(uid) && !appts.ContainsKey(uid))
                            {
                                var apt = SysalinApptPin.ParsePinData(pin, true);
                                appts.Add(uid, apt);
                                if (apt.IsViewPin)
                                {
                                    // Indexer assignment lets a later load replace the stored view
                                    // pin for the same uuid.
                                    apptsAll[uid] = apt;
                                }
                            }
                        }

                        // Worldview loads update only the appointment dictionaries and do not
                        // touch the paging values or raise the event.
                        if (!isWorldview)
                        {
                            listMaxPages = root["maxPages"].AsInt;
                            totalRows = root["totalRows"].AsInt;
                            onPinListRecieved?.Invoke();
                        }
                    }
                    
                    SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
        
        /// <summary>
        /// Makes a single GET with no timeout set and expects the reply's root to be a JSON array
        /// of points.
        /// </summary>
        public static IEnumerator FetchPath(string user, long date)
        {
            var path = $"{SysalinAPI.BaseUrl}/{getPath}&date={date}&user={user}";
            using var request = UnityWebRequest.Get(path);
            yield return request.SendWebRequest();
            if (request.responseCode != 200)
            {
                Debug.Log(request.error);
            }
            else
            {
                if (request.downloadHandler != null)
                {
                    var data = request.downloadHandler.text;
                    var root = JSON.Parse(data);
                    SysalinListAPI.pathPoints.Clear();
                    foreach (var pin in root.AsArray.Values)
                    {
                        if (pin.HasKey("lat") && pin.HasKey("lng"))
                        {
                            var lat = pin["lat"].AsFloat;
                            var lng = pin["lng"].AsFloat;
                            // float.Epsilon is the smallest positive float, so this skips points
                            // whose latitude or longitude is exactly zero, including real points
                            // on the equator or the prime meridian.
                            if(Mathf.Abs(lat) < float.Epsilon || Mathf.Abs(lng) < float.Epsilon) continue;
                            SysalinListAPI.pathPoints.Add(new Vector2(lng, lat));
                        }
                    }

                    // Updated only after a 200 reply with a handler, like the other loaders.
                    SysalinAPI.LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
    }
}
