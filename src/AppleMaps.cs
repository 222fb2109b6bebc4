/*
 * Parses a JSON token response into an access key, its expiry, and the path and first domain of
 * the third tile source, and turns them into a tile URL template. Parse must run first, because
 * GetUrl reads only the path and domain stored on the object.
 */
using System;
using UnityEngine;
using SimpleJSON;

[System.Serializable]
public class AppleMaps
{
    public string accessKey;
    public float expiresInSeconds;
    public string domain;
    public string satellitePath;

    public static AppleMaps Parse(string data)
    {
        var json = JSON.Parse(data);

        AppleMaps obj = new AppleMaps
        {
            accessKey = json["accessKey"].Value,
            expiresInSeconds = json["expiresInSeconds"].AsFloat,
            satellitePath = json["tileSources"][2]["path"].Value,
            domain = json["tileSources"][2]["domains"][0].Value,
        };

        return obj;
    }

    public string GetUrl()
    {
        // Fixes tile size and resolution at 1, and rewrites the double-brace z, x and y markers as
        // single-brace {zoom}, {x} and {y} placeholders.
        string path = satellitePath
            .Replace("{{tileSizeIndex}}", "1")
            .Replace("{{resolution}}", "1")
            .Replace("{{z}}", "{zoom}")
            .Replace("{{x}}", "{x}")
            .Replace("{{y}}", "{y}");

        return $"https://{domain}{path}";
    }
}
