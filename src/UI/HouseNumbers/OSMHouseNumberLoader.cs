/*
 * Asks the public Overpass API for every OpenStreetMap node and way tagged with a house number
 * inside the current screen bounds. It logs the JSON reply or the request error.
 */
using System.Collections;
using System.Collections.Generic;
using Map;
using Core;
using UnityEngine;
using UnityEngine.Networking;

namespace UI.HouseNumbers
{
    public class OSMHouseNumberLoader : MonoBehaviour
    {
        private IEnumerator GetHouseNumbersFromOSM()
        {
            var bbox = SettingsController.Instance.ScreenBounds();
            // Overpass bounding boxes are ordered south, west, north, east; the numbers use the US
            // culture so decimals are written with a point.
            var query = $@"
[out:json];
(
  node[""addr:housenumber""]({bbox.bottom.ToString(Utils.Helper.UsCulture)},{bbox.left.ToString(Utils.Helper.UsCulture)},{bbox.top.ToString(Utils.Helper.UsCulture)},{bbox.right.ToString(Utils.Helper.UsCulture)});
  way[""addr:housenumber""]({bbox.bottom.ToString(Utils.Helper.UsCulture)},{bbox.left.ToString(Utils.Helper.UsCulture)},{bbox.top.ToString(Utils.Helper.UsCulture)},{bbox.right.ToString(Utils.Helper.UsCulture)});
);
out body;
>;
out skel qt;";

            // The query is URL-escaped so it can travel as the data parameter of a GET request.
            string encodedQuery = UnityWebRequest.EscapeURL(query);
            string url = $"https://overpass-api.de/api/interpreter?data={encodedQuery}";
            Debug.Log(url);
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Request failed: " + request.error);
            }
            else
            {
                Debug.Log(request.downloadHandler.text);
            }
        }
    }
}
