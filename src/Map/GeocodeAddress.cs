/*
 * Holds one postal address with coordinates and builds it from either of two geocoder outputs: a
 * Google-style array of address components passed to a constructor, or a Radar JSON node passed to
 * ParseRadar. Both paths copy only values they find, so parts a source lacks stay null and
 * latitude and longitude stay 0. FormattedAddress returns a stored string when one was set,
 * otherwise the string joined from the separate parts by ToString. Building from Google components
 * also passes the state code to Owners.GridHomeOwnerLoader.
 */
using System.Linq;
using UnityEngine;

namespace Map
{
    public class GeocodeAddress
    {
        /// <summary>
        /// Filled only through the FormattedAddress setter, for example by ParseRadar from the
        /// Radar formattedAddress key.
        /// </summary>
        private string _formattedAddress;
        
        public string Country { get; set; }
        public string State { get; set; }
        public string StateFull { get; set; }
        public string County { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        public string Zip { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public string FormattedAddress
        {
            get
            {
                // A blank or whitespace-only stored value counts as unset, so setting an empty
                // string falls back to the composed form.
                if (!string.IsNullOrWhiteSpace(_formattedAddress)) return _formattedAddress;
                return ToString();
            }
            set
            {
                _formattedAddress = value;
            }
        }


        public GeocodeAddress()
        {
            
        }

        public override string ToString()
        {
            // Joins the parts in a fixed order with fixed separators, and null parts become empty
            // text, so an address with only City "Austin" and State "TX" yields ", Austin, , TX ,
            // ".
            return Address + ", " + City + ", " + County + ", " + State + " " + Zip + ", " + Country;
        }

        public GeocodeAddress(OnlineMapsGoogleGeocodingResult.AddressComponent[] addressComponents)
        {
            // Each part takes the first component whose types list contains the matching Google
            // tag, and later matches are ignored.
            var countryComponent = addressComponents.FirstOrDefault(a => a.types.Contains("country"));
            if (countryComponent != null && !string.IsNullOrWhiteSpace(countryComponent.long_name))
            {
                Country = countryComponent.long_name;
            }

            var stateComponent = addressComponents.FirstOrDefault(a => a.types.Contains("administrative_area_level_1"));
            // The state is taken only when its short name is non-blank; the long name then goes to
            // StateFull unchecked and the short code to State.
            if (stateComponent != null && !string.IsNullOrWhiteSpace(stateComponent.short_name))
            {
                StateFull = stateComponent.long_name;
                State = stateComponent.short_name;
                if (!string.IsNullOrWhiteSpace(stateComponent.short_name))
                {
                    // Each address built from Google components reports its state code to the
                    // homeowner loader.
                    Owners.GridHomeOwnerLoader.UpdateState(stateComponent.short_name);
                }
            }

            var countyComponent = addressComponents.FirstOrDefault(a => a.types.Contains("administrative_area_level_2"));
            if (countyComponent != null && !string.IsNullOrWhiteSpace(countyComponent.long_name))
            {
                County = countyComponent.long_name;
            }

            var cityComponent = addressComponents.FirstOrDefault(a => a.types.Contains("locality"));
            // Unlike the other parts, City is copied without a blank check, so an empty locality
            // name is stored as is.
            if (cityComponent != null)
            {
                City = cityComponent.long_name;
            }

            var streetNumber = addressComponents.FirstOrDefault(a => a.types.Contains("street_number"));
            var route = addressComponents.FirstOrDefault(a => a.types.Contains("route"));
            // Street number and route are joined with a space, so "1600" and "Amphitheatre
            // Parkway" give "1600 Amphitheatre Parkway"; either one alone is used by itself.
            if (streetNumber != null && route != null)
            {
                Address = streetNumber.long_name + " " + route.long_name;
            }
            else if (streetNumber != null)
            {
                Address = streetNumber.long_name;
            }
            else if (route != null)
            {
                Address = route.long_name;
            }

            var zipCode = addressComponents.FirstOrDefault(a => a.types.Contains("postal_code"));
            if (zipCode != null && !string.IsNullOrWhiteSpace(zipCode.long_name))
            {
                Zip = zipCode.long_name;
            }
        }

        /// <summary>
        /// Builds an address from a Radar-style JSON node, using a key only when it is present and
        /// its value is non-blank.
        /// </summary>
        public static GeocodeAddress ParseRadar(SimpleJSON.JSONNode radarJson)
        {
            GeocodeAddress geocodeAddress = new GeocodeAddress();

            if (radarJson.HasKey("country") && !string.IsNullOrWhiteSpace(radarJson["country"].Value))
                geocodeAddress.Country = radarJson["country"].Value;

            if (radarJson.HasKey("stateCode") && !string.IsNullOrWhiteSpace(radarJson["stateCode"].Value))
                geocodeAddress.State = radarJson["stateCode"].Value;

            if (radarJson.HasKey("state") && !string.IsNullOrWhiteSpace(radarJson["state"].Value))
                geocodeAddress.StateFull = radarJson["state"].Value;

            if (radarJson.HasKey("county") && !string.IsNullOrWhiteSpace(radarJson["county"].Value))
                geocodeAddress.County = radarJson["county"].Value;

            if (radarJson.HasKey("city") && !string.IsNullOrWhiteSpace(radarJson["city"].Value))
                geocodeAddress.City = radarJson["city"].Value;

            // A ready addressLabel wins, and only without it is Address put together from number,
            // street and borough.
            if (radarJson.HasKey("addressLabel") && !string.IsNullOrWhiteSpace(radarJson["addressLabel"].Value))
            {
                geocodeAddress.Address = radarJson["addressLabel"].Value;
            }
            else
            {
                if (radarJson.HasKey("number") && !string.IsNullOrWhiteSpace(radarJson["number"].Value))
                    geocodeAddress.Address = radarJson["number"].Value;

                if (radarJson.HasKey("street") && !string.IsNullOrWhiteSpace(radarJson["street"].Value))
                    geocodeAddress.Address += " " + radarJson["street"].Value;
                
                if (radarJson.HasKey("borough") && !string.IsNullOrWhiteSpace(radarJson["borough"].Value))
                    geocodeAddress.Address += ", " + radarJson["borough"].Value;
            }

            if (radarJson.HasKey("postalCode") && !string.IsNullOrWhiteSpace(radarJson["postalCode"].Value))
                geocodeAddress.Zip = radarJson["postalCode"].Value;

            // Coordinates are read with AsDouble, and without these keys they stay 0.
            if (radarJson.HasKey("latitude") && !string.IsNullOrWhiteSpace(radarJson["latitude"].Value))
                geocodeAddress.Latitude = radarJson["latitude"].AsDouble;

            if (radarJson.HasKey("longitude") && !string.IsNullOrWhiteSpace(radarJson["longitude"].Value))
                geocodeAddress.Longitude = radarJson["longitude"].AsDouble;
            
            // Stored through the setter, so FormattedAddress returns this text instead of the
            // ToString form.
            if (radarJson.HasKey("formattedAddress") && !string.IsNullOrWhiteSpace(radarJson["formattedAddress"].Value))
                geocodeAddress.FormattedAddress = radarJson["formattedAddress"].Value;

            return geocodeAddress;
        }
    }
}
