/*
 * A web request to Radar's REST API built on OnlineMapsTextWebService. Each constructor fills
 * exactly one parameter object (forward geocode, reverse geocode or autocomplete). Send builds the
 * URL from whichever is set, adds the key as the Authorization header and starts the request.
 * Completion runs through the inherited OnRequestComplete to the OnComplete handlers that
 * GeocodeAPI subscribes before calling Send.
 */
using System.Text;
using UnityEngine.Networking;

namespace Map
{
    public class MapsRadarAPI : OnlineMapsTextWebService
    {
        private readonly double _long, _lat;

        private readonly GeocodingParams geocodingParams;
        private readonly ReverseGeocodingParams reverseGeocodingParams;
        private readonly AutoCompleteParams autoCompleteParamsParams;
        private readonly string key;

        /// <summary>
        /// Builds an autocomplete request biased toward the given point and limited to count
        /// results.
        /// </summary>
        public MapsRadarAPI(double longitude, double latitude, string query, int count, string key)
        {
            this.key = key;

            autoCompleteParamsParams = new AutoCompleteParams(longitude, latitude, query, count);
        }

        public MapsRadarAPI(double longitude, double latitude, string key)
        {
            this.key = key;

            reverseGeocodingParams = new ReverseGeocodingParams(longitude, latitude);
        }

        public MapsRadarAPI(string query, string key)
        {
            this.key = key;

            geocodingParams = new GeocodingParams(query);
        }

        public void Send()
        {
            // Proceeds only while the status is wait and switches it to download immediately, so a
            // second Send on the same object does nothing.
            if (_status != OnlineMapsQueryStatus.wait)
                return;

            _status = OnlineMapsQueryStatus.download;

            var url = new StringBuilder("https://api.radar.io/v1/");

            // Checked in this order. Since each constructor sets just one parameter object,
            // exactly one branch applies.
            if (geocodingParams != null)
                geocodingParams.GenerateURL(url);
            else if (reverseGeocodingParams != null)
                reverseGeocodingParams.GenerateURL(url);
            else if (autoCompleteParamsParams != null) autoCompleteParamsParams.GenerateURL(url);

            UnityWebRequest r = UnityWebRequest.Get(url.ToString());

            // With a null key, the request is sent without an Authorization header.
            if (key != null) r.SetRequestHeader("Authorization", key);

            www = new OnlineMapsWWW(r);
            www.OnComplete += OnRequestComplete;
            r.SendWebRequest();
        }
    }
}
