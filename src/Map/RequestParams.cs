/*
 * Parameter objects for the Radar endpoints. Each appends its path and query string to a builder
 * that already holds the base URL from MapsRadarAPI.Send. Free text is URL-escaped, and
 * coordinates use the invariant culture so the decimal separator is always '.' whatever the device
 * locale.
 */
using System.Globalization;
using System.Text;
using UnityEngine.Networking;

namespace Map
{
    public abstract class RequestParams
    {
        /// <summary>
        /// The base class appends nothing, so a subclass that doesn't override leaves only the base
        /// URL.
        /// </summary>
        internal virtual void GenerateURL(StringBuilder url)
        {
        }
    }

    public class GeocodingParams : RequestParams
    {
        private readonly string query;

        public GeocodingParams(string query)
        {
            this.query = query;
        }

        internal override void GenerateURL(StringBuilder url)
        {
            url.Append("geocode/forward?query=");
            // Escaping keeps spaces, '&' and '=' in the user's text from breaking the query
            // string.
            url.Append(UnityWebRequest.EscapeURL(query));
        }
    }

    public class ReverseGeocodingParams : RequestParams
    {
        private readonly double longitude, latitude;

        public ReverseGeocodingParams(double longitude, double latitude)
        {
            this.longitude = longitude;
            this.latitude = latitude;
        }

        internal override void GenerateURL(StringBuilder url)
        {
            // Radar takes the point as "latitude,longitude".
            url.Append("geocode/reverse?coordinates=");
            // For example, latitude 40.7 and longitude -74.0 give "coordinates=40.7,-74".
            url.Append(latitude.ToString(CultureInfo.InvariantCulture)).Append(',').Append(longitude.ToString(CultureInfo.InvariantCulture));
        }
    }

    public class AutoCompleteParams : RequestParams
    {
        private readonly double longitude;
        private readonly double latitude;
        private readonly string query;
        private readonly int count;

        /// <summary>
        /// Restricts autocomplete results to these place types.
        /// </summary>
        private const string layers = "&layers=address,postalCode,locality,county,state,country";

        public AutoCompleteParams(double longitude, double latitude ,string query, int count)
        {
            this.longitude = longitude;
            this.latitude = latitude;
            this.query = query;
            this.count = count;
        }

        internal override void GenerateURL(StringBuilder url)
        {
            url.Append("search/autocomplete?query=").Append(UnityWebRequest.EscapeURL(query));
            url.Append("&near=").Append(latitude.ToString(CultureInfo.InvariantCulture)).Append(',').Append(longitude.ToString(CultureInfo.InvariantCulture));
            // A full example is
            // "search/autocomplete?query=main&near=40.7,-74&limit=5&layers=address,...".
            url.Append("&limit=").Append(count).Append(layers);
        }
    }
}
