using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains method and variable to store cached API responses for APIs that doesn't have a GET response
/// Done for DELETE / PATCH API calls, to have a cached response aligned with Server Response.
/// </summary>
public static class CachedAPIResponses
{
    /// <summary>
    /// Every save or reset mirrors the whole dictionary to the PlayerPrefs entry
    /// "Cached_API_Responses".
    /// </summary>
    public static Dictionary<string, string> APIResponse = new Dictionary<string, string>();

    public static string GetAPIResponse(string api)
    {
        if(!APIResponse.ContainsKey(api))
        {
            // An unknown api gives an empty string, not null.
            return string.Empty;
        }
        return APIResponse[api];
    }

    public static void SaveAPIResponse(string api, string response)
    {
        if(APIResponse == null)
        {
            APIResponse = new Dictionary<string, string>();
        }
        APIResponse[api] = response;
        // Each write re-serialises every entry, so the cost grows with the cache size.
        SaveInMemory();
    }

    public static void Reset()
    {
        APIResponse.Clear();
        SaveInMemory();
    }

    public static void RetriveFromMemory()
    {
        if(string.IsNullOrEmpty(PlayerPrefs.GetString("Cached_API_Responses", "")))
        {
            APIResponse = new Dictionary<string, string>();
            return;
        }
        JSONNode savedData = JSON.Parse(PlayerPrefs.GetString("Cached_API_Responses", ""));

        // Saved keys merge into the current dictionary; entries not in the saved JSON are kept.
        foreach (string key in savedData.Keys) // Iterate over all saved keys
        {
            APIResponse[key] = savedData[key].Value;
        }
    }

    public static void SaveInMemory()
    {
        JSONObject APIResponses = new JSONObject();
        foreach (var item in APIResponse)
        {
            APIResponses.Add(item.Key, item.Value);
        }
        string json = APIResponses.ToString();
        PlayerPrefs.SetString("Cached_API_Responses", json);
    }
}
