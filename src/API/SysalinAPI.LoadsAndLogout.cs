/*
 * Network coroutines for the static SysalinAPI class that talk to the map server over HTTP:
 * logout, choosing a server host, moving a pin, loading and deleting areas, fetching county and
 * city lists, chart data and pin icons. Most build a GET URL from base_Url, a path field and query
 * parameters, then yield on SendWebRequest. On any status other than 200 they log and stop.
 * Otherwise they parse the body with SimpleJSON and either write shared static state
 * (currentAreas, chartData, url, baseUrl) or raise the onCountyRecieved and onCityRecieved
 * callbacks. Most successful calls also stamp LastLoginDetails.LastUsageTime. Numbers are written
 * and read with Helper.UsCulture, so decimals always use "." whatever the device locale is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Offline;
using UnityEngine;
using UnityEngine.Device;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;
using Input = UnityEngine.Input;
using System.Text;
using UI;
using Random = UnityEngine.Random;
using SimpleJSON;
using Sysalin;

namespace API
{
    public static partial class SysalinAPI
    {
        #region Check Login State


        /// <summary>
        /// Returns the Coroutine started through CoroutineManager.RunOnMainThread, so callers can
        /// yield on it until the logout finishes. Stored login data is cleared before the request.
        /// The flags are reset after it whatever the server answers, so a failed or timed-out
        /// logout still leaves the client logged out.
        /// </summary>
        public static Coroutine Logout()
        {
            return CoroutineManager.RunOnMainThread(DoLogout());
            IEnumerator DoLogout()
            {

                // Clearing the persisted value before the network call means it is gone even if
                // the request below fails or times out.
                PlayerPrefs.SetString("Init", string.Empty);

                LastLoginDetails.InitData = "";
                LastLoginDetails.SaveInMemory();
                using var request = UnityWebRequest.Get($"{base_Url}/login_cmd.jsp?cmd=logout&format=json");
                // After 3 seconds the request gives up; its response code is then not 200, so it
                // is only logged and the reset below still runs.
                request.timeout = 3;
                yield return request.SendWebRequest();

                if (request.responseCode != 200)
                {
                    Debug.Log(request.error);
                }
                _logginAttempt = 0;
                _isOfflineNotified = false;
                IsLoggedIn = false;
                IsInitialized = false;

                // Runs last, so the next login request starts without the cookies of the ended
                // session.
                UnityWebRequest.ClearCookieCache();
            }
        }
        #endregion

        #region Load Balance
        /// <summary>
        /// Asks the load-balance service which host serves this user, with the name URL-escaped,
        /// and keeps the answer in the "sysalinUrl" PlayerPrefs key as a fallback. If the request
        /// fails and nothing is cached, url and baseUrl keep their old values. If it succeeds with
        /// no "url" key and nothing cached, baseUrl is rebuilt from the unchanged url.
        /// </summary>
        public static IEnumerator GetLoadBalanceUrl(string username)
        {
            var reqText = "https://server2.maps-service.example/maps/loadbalance.jsp?username=" + UnityWebRequest.EscapeURL(username) + "&format=json";

            using var request = UnityWebRequest.Get(reqText);

            // The cookie is emptied before the request, and UpdateCookies runs only on the success
            // path, so a failed lookup leaves _cookie empty.
            _cookie = string.Empty;

            yield return request.SendWebRequest();

            if (request.responseCode != 200)
            {
                Debug.LogError(request.error);
                if (PlayerPrefs.HasKey("sysalinUrl"))
                {
                    url = PlayerPrefs.GetString("sysalinUrl");
                    baseUrl = "https://" + url;
                }
            }
            else if (request.downloadHandler != null)
            {
                var node = JSON.Parse(request.downloadHandler.text);
                if (node.HasKey("url"))
                {
                    url = node["url"].Value;
                    PlayerPrefs.SetString("sysalinUrl", url);
                }
                else if (PlayerPrefs.HasKey("sysalinUrl"))
                {
                    url = PlayerPrefs.GetString("sysalinUrl");
                }
                baseUrl = "https://" + url;
                UpdateCookies(request.GetResponseHeader("Set-Cookie"));
            }
        }
        #endregion

        #region Move Pin
        /// <summary>
        /// Sends a marker's new position, keyed by its uuid. The parameters begin with "&amp;", so
        /// they are appended to whatever query the movePin path already carries. A failure shows
        /// the TryAgain notification; on success the body is only logged.
        /// </summary>
        public static IEnumerator MovePin(SysalinMarker markerData)
        {
            // UsCulture keeps the decimal point fixed, e.g. 12.5 becomes "12.5" and never "12,5".
            var postParams = $"&key={markerData.uuid}&lat={markerData.latitude.ToString(Helper.UsCulture)}&lng={markerData.longitude.ToString(Helper.UsCulture)}";

            using var request = UnityWebRequest.Get($"{base_Url}/{movePin}{postParams}");
            {
                yield return request.SendWebRequest();

                if (request.responseCode != 200)
                {
                    Debug.Log(request.error);
                    Notification.Instance.ShowError(global::Data.ErrorMessages.TryAgain);
                    yield break;
                }

                if (request.downloadHandler != null)
                {
                    Debug.Log(request.downloadHandler.text);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
        #endregion

        #region Load All Areas
        /// <summary>
        /// Loads the areas inside the box from sw to ne, with x as longitude and y as latitude, and
        /// merges them into currentAreas by uuid. An area already present is replaced by the new
        /// copy.
        /// </summary>
        public static IEnumerator LoadAreas(Vector2 sw,Vector2 ne)
        {
            // Size cap: once more than 500 areas are cached, the whole cache is dropped before
            // loading, so only areas from this call and later calls remain.
            if (currentAreas.Count > 500)
            {
                currentAreas.Clear();
            }

            string reqText = $"{base_Url}/{loadArea}&sw_lat={sw.y.ToString(Helper.UsCulture)}&sw_lng={sw.x.ToString(Helper.UsCulture)}&ne_lat={ne.y.ToString(Helper.UsCulture)}&ne_lng={ne.x.ToString(Helper.UsCulture)}";

            using var request = UnityWebRequest.Get(reqText);

            yield return request.SendWebRequest();

            if (request.responseCode != 200)
            {
                Debug.Log(request.error);
                yield break;
            }

            if (request.downloadHandler != null)
            {
                if (string.IsNullOrWhiteSpace(request.downloadHandler.text))
                {
                    yield break;
                }
                var coords = JSON.Parse(request.downloadHandler.text);

                // Waits one frame after parsing, so the parse and the build loop below do not run
                // in the same frame.
                yield return null;

                if (string.IsNullOrWhiteSpace(coords.ToString()))
                {
                    yield break;
                }

                // An empty or non-array result ends the load and leaves currentAreas untouched
                // apart from the 500 clear above.
                if (coords.AsArray == null || coords.AsArray.Count == 0)
                {
                    yield break;
                }

                if (!coords.IsArray)
                {
                    yield break;
                }
                int amt = 0;
                int batchSize = 50;
                foreach (JSONNode coord in coords.AsArray.Values)
                {
                    if (string.IsNullOrWhiteSpace(coord.ToString()))
                        continue;

                    // The uuid is the dictionary key, so entries with a missing or blank uuid are
                    // skipped.
                    if (!coord.HasKey("uuid"))
                        continue;

                    var uuid = coord["uuid"].Value;

                    if (string.IsNullOrWhiteSpace(uuid))
                        continue;

                    var area = new SysalinArea();
                    area.uuid = uuid;
                    area.label = coord["label"].Value;
                    area.descript = coord["descript"].Value;
                    area.teamUuid = coord["assignedTeams"].Value;
                    area.createUserUuid = coord["createUserUuid"].Value;

                    string myUserIUUid;
                    // assignedUsers is read as comma-separated names, and each is turned into a
                    // uuid by TryGetUserByName. Names that do not resolve are dropped, so "x,y"
                    // with only x known adds one user.
                    if (coord.HasKey("assignedUsers") && !string.IsNullOrWhiteSpace(coord["assignedUsers"].ToString()))
                    {
                        foreach (var user in coord["assignedUsers"].Value.Split(',').ToList())
                        {
                            if (TryGetUserByName(user, out myUserIUUid))
                                area.TryAddUser(myUserIUUid);
                        }
                    }

                    ColorUtility.TryParseHtmlString(coord["color"].Value, out area.color);
                    // TryParse failures do not skip the area. A bad createTime leaves
                    // DateTime.MinValue, and the double parses below leave 0.
                    DateTime.TryParse(coord["createTime"].Value, Helper.UsCulture, DateTimeStyles.AssumeLocal, out area.createTime);

                    double.TryParse(coord["latitude"].Value, NumberStyles.Float, Helper.UsCulture, out area.latitude);
                    double.TryParse(coord["latitude2"].Value, NumberStyles.Float, Helper.UsCulture, out area.latitude2);
                    double.TryParse(coord["longitude"].Value, NumberStyles.Float, Helper.UsCulture, out area.longitude);
                    double.TryParse(coord["longitude2"].Value, NumberStyles.Float, Helper.UsCulture, out area.longitude2);

                    if (coord.HasKey("pins") && !string.IsNullOrWhiteSpace(coord["pins"].ToString()))
                    {
                        // Pins keep the server's order. orderNo is parsed with NumberStyles.Float
                        // into an int, so "3" and "3.0" give 3, while "3.5" fails and gives 0.
                        var pins = new List<SysalinAreaPin>(coord["pins"].AsArray.Count);
                        for (int m = 0; m < coord["pins"].AsArray.Count; m++)
                        {
                            var pinNode = coord["pins"].AsArray[m];
                            var pin = new SysalinAreaPin();
                            pin.uuid = pinNode["uuid"].Value;
                            pin.parentUuid = pinNode["parentUuid"].Value;
                            double.TryParse(pinNode["latitude"].Value, NumberStyles.Float, Helper.UsCulture, out pin.latitude);
                            double.TryParse(pinNode["longitude"].Value, NumberStyles.Float, Helper.UsCulture, out pin.longitude);
                            int.TryParse(pinNode["orderNo"].Value, NumberStyles.Float, Helper.UsCulture, out pin.orderNo);
                            pins.Add(pin);
                        }

                        area.pins = pins;
                    }

                    // Yields a frame after every 50th area, e.g. after the 50th and 100th of 120,
                    // to spread the work. The area that triggers the yield is stored once the
                    // coroutine resumes.
                    if (++amt % batchSize == 0)
                    {
                        yield return null;
                    }

                    currentAreas[area.uuid] = area;
                }
                // Local time in 12-hour month/day/year form, e.g. "03/07/2024 02:05 PM".
                LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
            }
        }
        #endregion

        #region Delete Area
        /// <summary>
        /// Sends the selected map uuid and the area uuid as form fields. Only on a 200 response
        /// with a body is the area removed from the local database and from currentAreas. On
        /// failure the notification text comes from the response code, and the local copies stay.
        /// </summary>
        public static IEnumerator DeleteArea(SysalinArea area)
        {
            area.rowID = area.uuid;

            var url = $"{base_Url}/deleteArea";
            var postParams = new List<(string, string)>
            {
                ("mapuuid", SysalinData.SelectedMap),
                ("uuid", area.uuid)
            };

            using var request = Utils.WebRequests.Helper.Get("", url, authorized: false, contentType: "application/x-www-form-urlencoded", postParams);
            {
                yield return request.SendWebRequest();

                if (request.responseCode != 200)
                {
                    Debug.Log(request.error);
                    Notification.Instance.ShowError(request.responseCode.ToMessage());
                }
                else if (request.downloadHandler != null)
                {
                    Debug.Log(request.downloadHandler.text);
                    DbAreaSaver.RemoveArea(area.uuid);
                    currentAreas.Remove(area.uuid);
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
        #endregion

        #region Get Cities
        /// <summary>
        /// Calls the same getCounty path as LoadCounties; the extra county parameter is what asks
        /// for cities. The matching strings are handed to onCityRecieved.
        /// </summary>
        public static IEnumerator LoadCities(string state, string county)
        {

            var url = $"{base_Url}/{getCounty}&state={state}&county={county}";
            using var request = UnityWebRequest.Get(url);
            {
                yield return request.SendWebRequest();

                if (request.responseCode != 200)
                {
                    Debug.Log(request.error);
                    Notification.Instance.ShowError(global::Data.ErrorMessages.TryAgain);
                    yield break;
                }

                if (request.downloadHandler != null)
                {

                    var text = JSON.Parse(request.downloadHandler.text);

                    // The body is checked for "error" in any letter case before being used as a
                    // list. The text is shown with its "Error:" prefix removed.
                    if (request.downloadHandler.text.ToLower().Contains("error"))
                    {
                        Notification.Instance.ShowError(request.downloadHandler.text.Replace("Error:", "").Trim());
                    }
                    else
                    {
                        List<string> cities = new List<string>();

                        // An empty list ends here, before the callback and the usage-time stamp,
                        // so listeners are never called with an empty list.
                        if (text.AsArray == null || text.AsArray.Count == 0)
                        {
                            yield break;
                        }

                        foreach (var city in text.AsArray.Values)
                        {
                            cities.Add(city.Value);
                        }
                        onCityRecieved?.Invoke(cities);
                    }
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
        #endregion

        #region Get Counties
        /// <summary>
        /// Fetches the counties of a state from the getCounty path and hands the names to
        /// onCountyRecieved. Error text and empty results are handled the same way as in
        /// LoadCities.
        /// </summary>
        public static IEnumerator LoadCounties(string state)
        {

            var url = $"{base_Url}/{getCounty}&state={state}";
            using var request = UnityWebRequest.Get(url);
            {
                yield return request.SendWebRequest();

                if (request.responseCode != 200)
                {
                    Debug.Log(request.error);
                    Notification.Instance.ShowError(global::Data.ErrorMessages.TryAgain);
                    yield break;
                }

                if (request.downloadHandler != null)
                {
                    var text = JSON.Parse(request.downloadHandler.text);

                    if (request.downloadHandler.text.ToLower().Contains("error"))
                    {
                        Notification.Instance.ShowError(request.downloadHandler.text.Replace("Error:", "").Trim());
                    }
                    else
                    {
                        List<string> counties = new List<string>();


                        // As with cities, an empty result skips both the callback and the
                        // usage-time stamp.
                        if (text.AsArray == null || text.AsArray.Count == 0)
                        {
                            yield break;
                        }

                        foreach (var county in text.AsArray.Values)
                        {
                            counties.Add(county.Value);
                        }
                        onCountyRecieved?.Invoke(counties);
                    }
                    LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
                }
            }
        }
        #endregion

        #region Get AllPins
        /// <summary>
        /// Builds the chart query: tframe first, then start and end only when startDate is not
        /// blank, then one user parameter per id. For "week", no start date and ids a and b, the
        /// query is "&amp;tframe=week&amp;user=a&amp;user=b". The parsed result goes to chartData;
        /// a failed request leaves the previous chartData in place.
        /// </summary>
        public static IEnumerator LoadChart(string timeFrame, string startDate, string endDate, List<string> list)
        {
            var url = $"&tframe={timeFrame}";

            if (!string.IsNullOrWhiteSpace(startDate))
            {
                url += $"&start={startDate}&end={endDate}";
            }

            var reqUrl = $"{base_Url}/{chart}{url}";

            foreach (var id in list)
            {
                reqUrl += $"&user={id}";
            }
            using var request = UnityWebRequest.Get(reqUrl);

            yield return request.SendWebRequest();

            if (request.responseCode != 200)
            {
                Debug.Log(request.error);
                yield break;
            }

            if (request.downloadHandler != null)
            {
                chartData = JSON.Parse(request.downloadHandler.text);
                LastLoginDetails.LastUsageTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
            }
        }
        #endregion

        #region Async Version of Getting Image
        /// <summary>
        /// Loads icons depth-first: each child pin type, recursively, before this pin's own image.
        /// The image cache is tried first, then blank and .svg links are skipped, and only then is
        /// the image downloaded.
        /// </summary>
        public static IEnumerator LoadImage(SysalinPinType pin)
        {
            if (pin.pins != null && pin.pins.Count > 0)
            {
                foreach (var p in pin.pins)
                {
                    yield return LoadImage(p);
                }
            }
            // A cache hit avoids the network; the lookup happens even before the link is checked
            // for being blank.
            if (DbImageSaver.TryGetSprite(pin.imgLink, out var img))
            {
                pin.SetImage(img.texture);
                yield break;
            }

            if (string.IsNullOrWhiteSpace(pin.imgLink))
            {
                yield break;
            }

            // The check is case-sensitive, so a link ending in ".SVG" is still requested.
            if (pin.imgLink.EndsWith(".svg"))
            {
                Debug.Log("Svg not supported. " + pin.imgLink);
                yield break;
            }

            using (var request = UnityWebRequestTexture.GetTexture(pin.imgLink))
            {
                yield return request.SendWebRequest();

                if (request.responseCode != 200)
                {
                    Debug.Log(pin.imgLink);
                    Debug.Log(request.error);
                }
                else if (request.downloadHandler != null)
                {
                    var texture = ((DownloadHandlerTexture)request.downloadHandler).texture;

                    // When either side is larger than maxIconSize, the same maxIconSize is passed
                    // as both target width and target height.
                    if (texture && (texture.width > maxIconSize || texture.height > maxIconSize))
                    {
                        texture = NativeAccess.RescaleTexture(texture, maxIconSize, maxIconSize);
                    }
                    // Only a non-empty texture is cached under its link and applied; otherwise the
                    // pin keeps whatever image it had.
                    if (texture && texture.width > 0)
                    {
                        DbImageSaver.AddImage(pin.imgLink, texture);
                        pin.SetImage(texture);
                    }
                }
            }
        }
        #endregion
    }
}
