/*
 * Fetches homeowner filter definitions from the homeowner server and keeps them in a static
 * dictionary keyed by the response's top-level keys and sorted by key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using API;

public static class SysalinHomeOwnerFiltersAPI
{
    /// <summary>
    /// Built once during static initialization, so a later change to HomeownerServerURL is not
    /// picked up here.
    /// </summary>
    private static string homeOwnerFiltersUrl = @$"{SysalinAPI.HomeownerServerURL}/get_filters";

    /// <summary>
    /// Shared across calls and cleared before each successful fetch is loaded.
    /// </summary>
    public static Dictionary<string, SysalinHomeOwnerFilter> homeOwnerFilters = new();
    
    public static IEnumerator GetHomeOwnerFilters()
    {
        var url = $"{homeOwnerFiltersUrl}?permit_filters={SysalinAPI.ShowPermitData}"; 
        
        using (var request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            // Any status other than 200 only logs the error and leaves the existing filters as
            // they were.
            if (request.responseCode != 200)
            {
	            Debug.Log(request.error);
            }
            else if(request.downloadHandler != null)
            {
                var response = SimpleJSON.JSON.Parse(request.downloadHandler.text);
                homeOwnerFilters.Clear();
                foreach (var key in response.Keys)
                {
	                homeOwnerFilters.Add(key, new SysalinHomeOwnerFilter(response[key]));
                }

                // Sorting creates a new dictionary object, so code still holding the old reference
                // sees the same entries in unsorted order. For example, keys b, a become a, b.
                homeOwnerFilters = homeOwnerFilters.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            }
        }
    }
}
