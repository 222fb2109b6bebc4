// Stand-in of Online Maps v3 (Infinity Code): web requests (OnlineMapsWWW), the text web-service base, the Google
// geocoding / places-autocomplete / directions queries and the location service. Requests go out through
// UnityWebRequest (Google and IP-location hosts fail as offline, so the app's fallbacks run); responses in
// Google's JSON format are parsed for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public enum OnlineMapsQueryStatus { wait, download, success, error, disposed, idle }

/// <summary>A web request watched each frame; OnComplete fires once it is done (with or without error).</summary>
public class OnlineMapsWWW : CustomYieldInstruction
{
    public Action<OnlineMapsWWW> OnComplete;
    private readonly UnityWebRequest request;
    private bool _isDone;

    public OnlineMapsWWW(string url) : this(UnityWebRequest.Get(url)) { request.SendWebRequest(); }
    public OnlineMapsWWW(UnityWebRequest request)
    {
        this.request = request;
        OnlineMapsWWWRunner.Watch(this);
    }

    public string url => request?.url;
    public bool isDone => _isDone;
    public string error => request?.error;
    public bool hasError => !string.IsNullOrEmpty(error);
    public string text => request?.downloadHandler?.text ?? "";
    public byte[] bytes => request?.downloadHandler?.data ?? Array.Empty<byte>();
    public override bool keepWaiting => !_isDone;

    internal bool Poll()
    {
        if (_isDone) return true;
        if (request == null || !request.isDone) return false;
        _isDone = true;
        OnComplete?.Invoke(this);
        return true;
    }
}

/// <summary>Hidden object that checks running OnlineMapsWWW requests every frame.</summary>
public class OnlineMapsWWWRunner : MonoBehaviour
{
    private static readonly List<OnlineMapsWWW> running = new List<OnlineMapsWWW>();
    private static OnlineMapsWWWRunner runner;

    internal static void Watch(OnlineMapsWWW www)
    {
        running.Add(www);
        if (runner != null) return;
        var go = new GameObject("[OnlineMapsWWW]");
        runner = go.AddComponent<OnlineMapsWWWRunner>();
        DontDestroyOnLoad(go);
    }

    private void Update()
    {
        foreach (var www in running.ToArray())
            if (www.Poll()) running.Remove(www);
    }
}

public abstract class OnlineMapsWebServiceAPI
{
    protected OnlineMapsQueryStatus _status = OnlineMapsQueryStatus.wait;
    protected OnlineMapsWWW www;
    public OnlineMapsQueryStatus status => _status;
    public OnlineMapsWWW GetWWW() => www;
}

/// <summary>A web service answering text: OnComplete gets the response, or an empty string when the request failed.</summary>
public abstract class OnlineMapsTextWebService : OnlineMapsWebServiceAPI
{
    public Action<string> OnComplete;
    protected string _response;

    protected void OnRequestComplete(OnlineMapsWWW www)
    {
        if (_status == OnlineMapsQueryStatus.disposed) return;
        bool ok = www != null && !www.hasError;
        _status = ok ? OnlineMapsQueryStatus.success : OnlineMapsQueryStatus.error;
        _response = ok ? www.text : string.Empty;
        OnComplete?.Invoke(_response);
    }

    protected void Request(string url)
    {
        _status = OnlineMapsQueryStatus.download;
        www = new OnlineMapsWWW(url);
        www.OnComplete += OnRequestComplete;
    }

    internal static JObject ParseObject(string response)
    {
        if (string.IsNullOrWhiteSpace(response)) return null;
        try { return JObject.Parse(response); } catch { return null; }
    }

    internal static string Esc(string s) => Uri.EscapeDataString(s ?? "");
    internal static string Num(double d) => d.ToString(CultureInfo.InvariantCulture);
}

public class OnlineMapsGoogleGeocodingResult
{
    public class AddressComponent
    {
        public string long_name, short_name;
        public string[] types = Array.Empty<string>();
    }

    public string formatted_address, place_id;
    public string[] types = Array.Empty<string>();
    public AddressComponent[] address_components = Array.Empty<AddressComponent>();
    /// <summary>x = longitude, y = latitude.</summary>
    public OnlineMapsVector2d geometry_location;
}

/// <summary>Google geocoding by address, or reverse geocoding by coordinates.</summary>
public class OnlineMapsGoogleGeocoding : OnlineMapsTextWebService
{
    private readonly string url;

    public OnlineMapsGoogleGeocoding(string address, string key = null)
    {
        url = "https://maps.googleapis.com/maps/api/geocode/json?address=" + Esc(address) + KeyArg(key);
    }

    public OnlineMapsGoogleGeocoding(double longitude, double latitude, string key = null)
    {
        url = "https://maps.googleapis.com/maps/api/geocode/json?latlng=" + Num(latitude) + "," + Num(longitude) + KeyArg(key ?? OnlineMapsKeyManager.GoogleMaps());
    }

    static string KeyArg(string key) => string.IsNullOrEmpty(key) ? "" : "&key=" + Esc(key);

    public void Send()
    {
        if (_status != OnlineMapsQueryStatus.wait) return;
        Request(url);
    }

    public static OnlineMapsGoogleGeocodingResult[] GetResults(string response)
    {
        var root = ParseObject(response);
        if (root == null || (string)root["status"] != "OK" || !(root["results"] is JArray results)) return null;
        return results.OfType<JObject>().Select(r => new OnlineMapsGoogleGeocodingResult
        {
            formatted_address = (string)r["formatted_address"],
            place_id = (string)r["place_id"],
            types = r["types"]?.Select(t => (string)t).ToArray() ?? Array.Empty<string>(),
            address_components = (r["address_components"] as JArray)?.OfType<JObject>().Select(c => new OnlineMapsGoogleGeocodingResult.AddressComponent
            {
                long_name = (string)c["long_name"],
                short_name = (string)c["short_name"],
                types = c["types"]?.Select(t => (string)t).ToArray() ?? Array.Empty<string>()
            }).ToArray() ?? Array.Empty<OnlineMapsGoogleGeocodingResult.AddressComponent>(),
            geometry_location = new OnlineMapsVector2d((double?)r["geometry"]?["location"]?["lng"] ?? 0, (double?)r["geometry"]?["location"]?["lat"] ?? 0)
        }).ToArray();
    }
}

public class OnlineMapsGooglePlacesAutocompleteResult
{
    public string description, place_id, reference;
    public string[] types = Array.Empty<string>();
}

/// <summary>Google places autocomplete; Find sends at once.</summary>
public class OnlineMapsGooglePlacesAutocomplete : OnlineMapsTextWebService
{
    public class Params
    {
        public string key, input, language, types, components;
        public int? offset, radius;
        public Vector2? location;
    }

    public static OnlineMapsGooglePlacesAutocomplete Find(string input, Params p)
    {
        var q = new OnlineMapsGooglePlacesAutocomplete();
        var url = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input=" + Esc(p?.input ?? input);
        if (!string.IsNullOrEmpty(p?.key)) url += "&key=" + Esc(p.key);
        if (!string.IsNullOrEmpty(p?.language)) url += "&language=" + Esc(p.language);
        if (p?.location != null) url += "&location=" + Num(p.location.Value.y) + "," + Num(p.location.Value.x);
        if (p?.radius != null) url += "&radius=" + p.radius.Value;
        // Only input, key, language, location and radius reach the URL here. The offset, types and
        // components fields of Params are ignored, unlike Online Maps, which sends them with the
        // autocomplete request too.
        q.Request(url);
        return q;
    }

    public static OnlineMapsGooglePlacesAutocompleteResult[] GetResults(string response)
    {
        var root = ParseObject(response);
        if (root == null || !(root["predictions"] is JArray list)) return null;
        return list.OfType<JObject>().Select(r => new OnlineMapsGooglePlacesAutocompleteResult
        {
            description = (string)r["description"],
            place_id = (string)r["place_id"],
            reference = (string)r["reference"],
            types = r["types"]?.Select(t => (string)t).ToArray() ?? Array.Empty<string>()
        }).ToArray();
    }
}

public class OnlineMapsGoogleDirectionsResult
{
    public class Route
    {
        public string summary;
        public string overview_polyline;
        public OnlineMapsVector2d[] overview_polylineD = Array.Empty<OnlineMapsVector2d>();
    }

    public string status;
    public Route[] routes = Array.Empty<Route>();
}

/// <summary>Google directions between two points (x = longitude, y = latitude).</summary>
public class OnlineMapsGoogleDirections : OnlineMapsTextWebService
{
    private readonly string url;

    public OnlineMapsGoogleDirections(string key, Vector2 origin, Vector2 destination)
    {
        url = "https://maps.googleapis.com/maps/api/directions/json?origin=" + Num(origin.y) + "," + Num(origin.x)
            + "&destination=" + Num(destination.y) + "," + Num(destination.x) + (string.IsNullOrEmpty(key) ? "" : "&key=" + Esc(key));
    }

    public void Send()
    {
        if (_status != OnlineMapsQueryStatus.wait) return;
        Request(url);
    }

    public static OnlineMapsGoogleDirectionsResult GetResult(string response)
    {
        var root = ParseObject(response);
        if (root == null) return null;
        return new OnlineMapsGoogleDirectionsResult
        {
            status = (string)root["status"],
            routes = (root["routes"] as JArray)?.OfType<JObject>().Select(r =>
            {
                var poly = (string)r["overview_polyline"]?["points"] ?? "";
                return new OnlineMapsGoogleDirectionsResult.Route { summary = (string)r["summary"], overview_polyline = poly, overview_polylineD = DecodePolyline(poly) };
            }).ToArray() ?? Array.Empty<OnlineMapsGoogleDirectionsResult.Route>()
        };
    }

    /// <summary>Decodes Google's encoded polyline format into points (x = longitude, y = latitude).</summary>
    public static OnlineMapsVector2d[] DecodePolyline(string encoded)
    {
        var points = new List<OnlineMapsVector2d>();
        int index = 0, lat = 0, lng = 0;
        while (index < encoded.Length)
        {
            for (int k = 0; k < 2; k++)
            {
                int result = 0, shift = 0, b;
                do
                {
                    if (index >= encoded.Length) return points.ToArray();
                    b = encoded[index++] - 63;
                    result |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20);
                int delta = (result & 1) != 0 ? ~(result >> 1) : result >> 1;
                if (k == 0) lat += delta; else lng += delta;
            }
            points.Add(new OnlineMapsVector2d(lng / 1e5, lat / 1e5));
        }
        return points.ToArray();
    }
}

/// <summary>Device location: position follows Input.location while it runs (OnLocationInited at its first fix). Without a
/// fix TryStartLocationService fails and, with findLocationByIP, asks an IP-location service (offline here, so nothing is found).</summary>
public class OnlineMapsLocationService : MonoBehaviour
{
    public bool requestPermissionRuntime = true;
    public float desiredAccuracy = 10;
    public float updateDistance = 10;
    public bool findLocationByIP = true;
    /// <summary>x = longitude, y = latitude.</summary>
    public Vector2 position;

    public Action OnFindLocationByIPComplete, OnLocationInited;
    public Action<float> OnCompassChanged;

    private bool _inited;

    /// <summary>
    /// Only position and OnLocationInited follow the device here. OnCompassChanged is never raised,
    /// unlike Online Maps, which raises it as the compass heading changes.
    /// </summary>
    private void Update()
    {
        if (Input.location.status != LocationServiceStatus.Running) return;
        position = new Vector2(Input.location.lastData.longitude, Input.location.lastData.latitude);
        if (!_inited) { _inited = true; OnLocationInited?.Invoke(); }
    }

    /// <summary>
    /// Always returns false and never calls Input.location.Start, unlike Online Maps, which starts
    /// Unity's location service here. In this stub desiredAccuracy, updateDistance and
    /// requestPermissionRuntime are not read, so Update only sees a fix if other code has started
    /// the service.
    /// </summary>
    public bool TryStartLocationService()
    {
        if (findLocationByIP) FindLocationByIP();
        return false;
    }

    private void FindLocationByIP()
    {
        var www = new OnlineMapsWWW("https://ipinfo.io/json");
        www.OnComplete += w =>
        {
            if (w.hasError) return;
            var root = OnlineMapsTextWebService.ParseObject(w.text);
            var loc = ((string)root?["loc"])?.Split(',');
            if (loc == null || loc.Length != 2) return;
            if (!float.TryParse(loc[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) ||
                !float.TryParse(loc[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng)) return;
            position = new Vector2(lng, lat);
            OnFindLocationByIPComplete?.Invoke();
        };
    }
}
