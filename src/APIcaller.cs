using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public static class APIcaller
{
    public const string BASE_URL = "https://api.example/app/";
    public static readonly string COOKIE_KEY = "<SESSION_COOKIE>";

    /// <summary>
    /// An endpoint that isn't a full address is joined with BASE_URL. The body text is returned
    /// whatever the result, so a failed request yields the error body or empty text.
    /// </summary>
    public static async Task<string> GetJsonString(string endpoint)
    {
        UnityWebRequest request = UnityWebRequest.Get(endpoint.Contains("://") ? endpoint : BASE_URL + endpoint);
        request.SetRequestHeader("Cookie", COOKIE_KEY);

        Debug.Log("APIcaller: GET request on --> " + request.uri);
        request.SendWebRequest();

        while (!request.isDone)
        {
            await Task.Yield();
        }

        return request.downloadHandler.text;
    }

    /// <summary>
    /// data is sent as a form-encoded body.
    /// </summary>
    public static async Task<string> PostJsonString(string endpoint, string data = "")
    {
        UnityWebRequest request = UnityWebRequest.PostWwwForm(endpoint.Contains("://") ? endpoint : BASE_URL + endpoint, data);
        request.SetRequestHeader("Cookie", COOKIE_KEY);

        Debug.Log("APIcaller: POST request on --> " + request.uri);
        request.SendWebRequest();

        while (!request.isDone)
        {
            await Task.Yield();
        }

        return request.downloadHandler.text;
    }
}
