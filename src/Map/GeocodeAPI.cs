/*
 * Turns a text query into coordinates, coordinates into an address, and partial text into
 * suggestion strings. When SysalinAPI.UseRadarGeocode is set, Radar is asked first, and Google
 * geocoding or places autocomplete is used when Radar's response is blank or lacks an "addresses"
 * key. Each public method starts an asynchronous request and hands its result to a callback
 * subscribed to OnComplete, so nothing is returned directly. The static _timer is shared with
 * WaitForAddress: reverse-geocode completion handlers set it to 999999 so that coroutine's loop
 * ends at its next check. Because WaitForAddress resets it to 0, only one wait can be tracked at a
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace Map
{
    public static class GeocodeAPI
    {
        /// <summary>
        /// Seconds counted by WaitForAddress. The 999999f that completion handlers write exceeds
        /// any realistic maxSeconds, so it acts as a "finished" signal.
        /// </summary>
        private static float _timer;

        /// <summary>
        /// Reverse-geocodes the marker's own longitude and latitude. The wrapped callback stores
        /// the address on the marker before passing it on.
        /// </summary>
        public static void UpdateAddressForMarker(SysalinMarker marker, Action<GeocodeAddress> callback = null)
        {
            ReverseGeocodeAtCoords(marker.longitude, marker.latitude, InvokeCallback(marker, callback));
        }

        /// <summary>
        /// A non-null address is applied through marker.SetAddress first. A null result from the
        /// Google path's failure branches skips the marker but is still passed to callback, so the
        /// caller can react to the failure.
        /// </summary>
        private static Action<GeocodeAddress> InvokeCallback(SysalinMarker marker, Action<GeocodeAddress> callback)
        {
            return address =>
            {
                if (address != null)
                    marker.SetAddress(address);

                callback?.Invoke(address);
            };
        }

        /// <summary>
        /// The callback receives (longitude, latitude). Both providers report in that order, so
        /// callers don't need to know which one answered.
        /// </summary>
        public static void Geocode(string query, Action<double, double> callback = null)
        {
            if (SysalinAPI.UseRadarGeocode)
            {
                var api = new MapsRadarAPI(query, SysalinAPI.RadarApiKey);

                // The query and callback are captured so the Radar handler can retry the same
                // query with Google.
                api.OnComplete += response => { OnGeocodingCompleteRadar(response, query, callback); };

                api.Send();

                return;
            }

            GeocodeGoogle(query, callback);
        }

        private static void OnGeocodingCompleteRadar(string response, string query, Action<double, double> callback)
        {
            // A blank response (network error or empty body) falls through to Google rather than
            // failing.
            if (string.IsNullOrWhiteSpace(response))
            {
                GeocodeGoogle(query, callback);
                return;
            }

            var root = JSON.Parse(response);

            if (root.HasKey("addresses"))
            {
                // Only the first match is used, even when Radar returns several.
                GeocodeAddress address = GeocodeAddress.ParseRadar(root["addresses"].AsArray[0]);

                callback?.Invoke(address.Longitude, address.Latitude);

                return;
            }

            GeocodeGoogle(query, callback);
        }

        private static void GeocodeGoogle(string query, Action<double, double> callback)
        {
            var query2 = new OnlineMapsGoogleGeocoding(query, OnlineMapsKeyManager.GoogleMaps());

            query2.OnComplete += result => { OnGeocodingComplete(result, callback); };

            query2.Send();
        }

        private static void OnGeocodingComplete(string response, Action<double, double> callback)
        {
            if (string.IsNullOrWhiteSpace(response))
            {
                // Failure on the Google path is reported as the coordinates (0, 0), not as a
                // missing value.
                callback?.Invoke(0, 0);
                return;
            }

            OnlineMapsGoogleGeocodingResult[] results = OnlineMapsGoogleGeocoding.GetResults(response);

            if (results is not { Length: > 0 })
            {
                callback?.Invoke(0, 0);
                return;
            }

            OnlineMapsGoogleGeocodingResult result = results[0];

            // A null first entry ends here without invoking the callback.
            if (result == null) return;

            // The values are passed in the same (longitude, latitude) order as the Radar path.
            callback?.Invoke(
                result.geometry_location.x,
                result.geometry_location.y
            );
        }

        /// <summary>
        /// Longitude and latitude only bias the Radar search through its "near" parameter, and the
        /// Google path ignores them. Count caps the number of suggestions on both paths.
        /// </summary>
        public static void AutoComplete(string query, Action<List<string>> callback, double longitude = 0,
                                        double latitude = 0, int count = 5)
        {
            if (SysalinAPI.UseRadarGeocode)
            {
                var api = new MapsRadarAPI(longitude, latitude, query, count, SysalinAPI.RadarApiKey);

                api.OnComplete += response => { OnAutoCompleteRadar(response, query, count, callback); };

                api.Send();

                return;
            }

            AutocompleteGoogle(query, callback, count);
        }

        private static void OnAutoCompleteRadar(string response, string query, int count, Action<List<string>> callback)
        {
            if (string.IsNullOrWhiteSpace(response))
            {
                AutocompleteGoogle(query, callback, count);
                return;
            }

            var root = JSON.Parse(response);

            if (root.HasKey("addresses"))
            {
                // Radar already limits results through the "limit" parameter built from count, so
                // every returned entry is kept without trimming.
                var addresses = new List<string>();

                var numAddresses = root["addresses"].AsArray;
                foreach (KeyValuePair<string, JSONNode> kvp in numAddresses)
                {
                    GeocodeAddress address = GeocodeAddress.ParseRadar(kvp);
                    addresses.Add(address.FormattedAddress);
                }

                callback?.Invoke(addresses);

                return;
            }

            AutocompleteGoogle(query, callback, count);
        }

        private static void AutocompleteGoogle(string query, Action<List<string>> callback, int count)
        {
            var url = query;
            // The query string is used both as the lookup argument and as the Params input.
            var prms = new OnlineMapsGooglePlacesAutocomplete.Params
            {
                key = OnlineMapsKeyManager.GoogleMaps(), input = query
            };

            OnlineMapsGooglePlacesAutocomplete find = OnlineMapsGooglePlacesAutocomplete.Find(url, prms);

            find.OnComplete += response => { GetAutoCompleteData(response, callback, count); };
        }

        private static void GetAutoCompleteData(string response, Action<List<string>> callback, int count)
        {
            OnlineMapsGooglePlacesAutocompleteResult[] results = OnlineMapsGooglePlacesAutocomplete.GetResults(response);

            // An unparseable response leaves the callback uninvoked.
            if (results == null) return;

            // Trims to the requested count, e.g. 8 results with count 5 yields the first 5
            // descriptions. 3 results with count 5 yields all 3.
            var cnt = Mathf.Min(results.Length, count);

            var addresses = new List<string>();

            for (var i = 0; i < cnt; i++) addresses.Add(results[i].description);

            callback?.Invoke(addresses);
        }

        public static void ReverseGeocodeAtCoords(double longitude, double latitude, Action<GeocodeAddress> callback = null)
        {
            if (SysalinAPI.UseRadarGeocode)
            {
                var api = new MapsRadarAPI(longitude, latitude, SysalinAPI.RadarApiKey);

                // The coordinates are captured so a failed Radar lookup can be retried with Google
                // at the same point.
                api.OnComplete += response => { GotAddressRadar(response, longitude, latitude, callback); };

                api.Send();
                return;
            }

            GoogleGeocode(longitude, latitude, callback);
        }

        private static void GotAddressRadar(string response, double longitude, double latitude,
                                            Action<GeocodeAddress> callback)
        {
            if (string.IsNullOrWhiteSpace(response))
            {
                GoogleGeocode(longitude, latitude, callback);
                return;
            }

            var root = JSON.Parse(response);

            if (root.HasKey("addresses"))
            {
                GeocodeAddress address = GeocodeAddress.ParseRadar(root["addresses"].AsArray[0]);

                callback?.Invoke(address);
                // Signals WaitForAddress that the lookup is done.
                _timer = 999999f;
                return;
            }

            GoogleGeocode(longitude, latitude, callback);
        }

        private static void GoogleGeocode(double longitude, double latitude, Action<GeocodeAddress> callback)
        {
            var query = new OnlineMapsGoogleGeocoding(longitude, latitude);

            query.OnComplete += response => { GotAddressGoogle(response, callback); };

            query.Send();
        }

        /// <summary>
        /// Every branch sets _timer and invokes the callback. Failures pass null, so both the
        /// waiting coroutine and the caller are released.
        /// </summary>
        private static void GotAddressGoogle(string response, Action<GeocodeAddress> callback)
        {
            if (string.IsNullOrWhiteSpace(response))
            {
                _timer = 999999f;
                callback?.Invoke(null);
                return;
            }

            OnlineMapsGoogleGeocodingResult[] results = OnlineMapsGoogleGeocoding.GetResults(response);

            if (results is not { Length: > 0 })
            {
                _timer = 999999f;
                callback?.Invoke(null);
                return;
            }

            // The address is built from the components of the first result only.
            var address = new GeocodeAddress(results[0].address_components);

            callback?.Invoke(address);
            _timer = 999999f;
        }

        /// <summary>
        /// Yields one frame at a time until the marker reports GotAddress or the elapsed time
        /// reaches maxSeconds. For example, maxSeconds 3 at 60 fps waits about 180 frames. A
        /// completion handler setting _timer ends it on the next frame.
        /// </summary>
        public static IEnumerator WaitForAddress(float maxSeconds, SysalinMarker sysalinMarker)
        {
            _timer = 0;

            while (!sysalinMarker.GotAddress && _timer < maxSeconds)
            {
                _timer += Time.deltaTime;

                yield return null;
            }
        }
    }
}
