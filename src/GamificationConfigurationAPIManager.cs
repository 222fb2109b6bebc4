using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using API;


#region Configuration class
/// <summary>
/// Shapes mirror the server JSON so JsonUtility can fill them; field names must match the JSON keys
/// exactly.
/// </summary>
[Serializable]
public class GamificationConfiguration
{
    public Algorithm algorithm;
    public List<Achievement> achievements;
}
#endregion

#region Algorithm class
[Serializable]
public class Algorithm
{
    public float comp_per_sit;
    public float comp_per_sale;
    public float canvasser_sale_percentage;
    public float closer_sale_percentage;
    /// <summary>
    /// Read by position: the level index chosen from ratios is used directly into this list, and
    /// grading reads entries 0 to 2.
    /// </summary>
    public List<Level> levels;
}
#endregion

#region Levels class
[Serializable]
public class Level
{
    public string level_name;
    public LevelStandardVariables level_standard_variables;
}

[Serializable]
public class LevelStandardVariables
{
    public float base_doors_knocked;
    public float decision_makers_ratio;
    public float appointments_ratio;
    public float sits_ratio;
    public float sales_ratio;
    public float time_in_field_hours;
    public float work_week_hours;
    public float looping_ratio;
}
#endregion

#region Achievement class
[Serializable]
public class Achievement
{
    public string level_name;
    public List<List> list;
}

[Serializable]
public class List
{
    public string name;
    public string description;
    public string badge;
    public string points;
    public string coins;
}
#endregion

#region Gamification config API JSON Wrapper
[Serializable]
public class Root
{
    public GamificationConfiguration gamification_configuration;
}
#endregion



/// <summary>
/// Fetches the gamification setup once at start and exposes it through the static Instance and the
/// apiCallFinished flag.
/// </summary>
public class GamificationConfigurationAPIManager : MonoBehaviour
{
    #region Variables
    //MISC

    private string configurationUrl = "/mobile/modules/goals/goals_cmd.jsp?cmd=game_config";

    public static GamificationConfigurationAPIManager Instance;

    /// <summary>
    /// Replaced wholesale on a successful parse; until then it holds an empty Root whose nested
    /// fields are null.
    /// </summary>
    public Root gamificationConfiguration = new Root();

    //Status flag.
    public bool apiCallFinished = false;
    #endregion
    #region Unity methods
    //Set the singleton
    private void Awake()
    {
        // The last Awake wins if more than one instance exists in the scene.
        Instance = this;
    }

    //Check for SysaLin API initialisation and then call gamification configuration API.
    void Start()
    {
        GetGamificationConfiguration();
    }
    #endregion
    #region Gamification Configuration API request


    /// <summary>
    /// Get the gamification data for the current user
    /// </summary>
    public void GetGamificationConfiguration()
    {
        StartCoroutine(GetGamificationConfigurationAPI(configurationUrl));
    }

    /// <summary>
    /// Coroutine that attempts to request the gamification configuration data from the API system.
    /// If the initial request is unsuccessful, the method will retry a maximum number of times with an increasing delay between each attempt.
    /// Rate-limiting errors (HTTP 429) are logged and retried with a delay proportional to the number of attempts made.
    /// Client-side and server-side errors are logged and retried accordingly using the same increasing delay.
    /// </summary>
    /// <param name="uri">The endpoint to send the API request to.</param>
    /// <param name="maxRetries">The maximum number of retries allowed in case of errors (defaults to 3).</param>
    /// <returns>Yields the WebRequest result using <c>UnityWebRequest</c> and stores the JSON data deserialized in the class <c>Root</c>.</returns>
    IEnumerator GetGamificationConfigurationAPI(string uri, int maxRetries = 3)
    {
        // The base URL is only usable once the API layer reports ready, so the request is held
        // until then.
        yield return new WaitUntil(() => SysalinAPI.IsReady);
        string finalUrl = SysalinAPI.BaseUrl + configurationUrl;
        // Reset so waiters do not proceed on a result from an earlier call while this one is
        // running.
        apiCallFinished = false;
        int retryCount = 0;

        // At most maxRetries requests are sent; with the default of 3 the waits after failures are
        // 2, 4 and 6 seconds, so a call that never succeeds ends after about 12 seconds plus
        // request time.
        while (retryCount < maxRetries)
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(finalUrl))
            {
                webRequest.timeout = 10; // Optional: Set a timeout for the request

                // Send the request and wait for a response
                yield return webRequest.SendWebRequest();

                if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                    webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError($"Network error: {webRequest.error}");
                }
                else
                {
                    // Handle response codes
                    if (webRequest.responseCode == 200)
                    {
                        string response = webRequest.downloadHandler.text;

                        if (!string.IsNullOrEmpty(response))
                        {
                            Debug.Log($"TEST JSON RESPONSE: {response}");

                            try
                            {
                                // JsonUtility leaves fields missing from the JSON at their
                                // defaults, so a reply without gamification_configuration still
                                // counts as success here.
                                gamificationConfiguration = JsonUtility.FromJson<Root>(response); // Ensure the response is converted correctly into Root object

                                Debug.Log("Successfully retrieved gamification configuration.");
                                apiCallFinished = true;
                                // Leaving the coroutine here skips the retry delay and the failure
                                // log below.
                                yield break; // Success, exit the loop
                            }
                            catch (Exception e)
                            {
                                Debug.LogError($"JSON parsing error: {e.Message}");
                                // A parse failure falls through to the retry delay like any other
                                // failed attempt.
                                apiCallFinished = false;
                            }
                        }
                        else
                        {
                            Debug.LogWarning($"Received empty response from the API.");
                        }
                    }
                    else if (webRequest.responseCode == 429) // Rate limit exceeded
                    {
                        Debug.LogWarning($"Rate limit exceeded (429). Retrying after delay...");
                    }
                    else if (webRequest.responseCode >= 500) // Server-side error
                    {
                        Debug.LogWarning($"Server error {webRequest.responseCode}. Retrying...");
                    }
                    else if (webRequest.responseCode >= 300 && webRequest.responseCode < 400) // Redirection
                    {
                        Debug.LogWarning($"Redirection detected: {webRequest.responseCode}.");
                    }
                    else
                    {
                        Debug.LogWarning($"Unexpected response code: {webRequest.responseCode} - {webRequest.downloadHandler.text}");
                    }
                }
            }

            // Wait before retrying, with an increasing delay
            retryCount++;
            // Linear backoff: the wait grows by 2 seconds per attempt, including after the final
            // attempt.
            yield return new WaitForSeconds(2 * retryCount); // Linear backoff
        }

        // If retries are exhausted
        Debug.LogError($"Failed to fetch data from {uri} after {maxRetries} attempts.");
        // Set to true even on failure, so waiters resume and must cope with the default or
        // previous Root.
        apiCallFinished = true;
    }

    #endregion
}
