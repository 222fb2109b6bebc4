using SimpleJSON;
using System;
using UnityEngine;

// Struct to store user authentication response fields from the API
[Serializable]
public struct UserAuthResponse
{
    /// <summary>
    /// Several JSON keys differ from these names (user_uuid, defaultPage), so Parse maps them by
    /// hand.
    /// </summary>
    public bool Status;
    public string StatusText;
    public bool Pretty;
    public string UserUuid;
    public string DefaultPage;
    public string Schema;
    public string Theme;
    public string BaseUrl;
    public string Hash;
    public string AuthToken;

    /// <summary>
    /// Parses the JSON node to populate the struct fields.
    /// </summary>
    public static UserAuthResponse Parse(JSONNode jsonNode)
    {
        UserAuthResponse response = new UserAuthResponse();

        // A missing status reads as false, and a missing schema falls back to "sysalin". Other
        // absent fields stay null.
        response.Status = jsonNode.HasKey("status") ? jsonNode["status"].AsBool : false;
        response.Schema = jsonNode.HasKey("schema") ? jsonNode["schema"].Value : "sysalin";

        if (jsonNode.HasKey("statusText"))
            response.StatusText = jsonNode["statusText"].Value;
        if (jsonNode.HasKey("pretty"))
            response.Pretty = jsonNode["pretty"].AsBool;
        if (jsonNode.HasKey("user_uuid"))
            response.UserUuid = jsonNode["user_uuid"].Value;
        if (jsonNode.HasKey("defaultPage"))
            response.DefaultPage = jsonNode["defaultPage"].Value;
        if (jsonNode.HasKey("theme"))
            response.Theme = jsonNode["theme"].Value;
        if (jsonNode.HasKey("baseUrl"))
            response.BaseUrl = jsonNode["baseUrl"].Value;
        if (jsonNode.HasKey("hash"))
            response.Hash = jsonNode["hash"].Value;
        if (jsonNode.HasKey("authToken"))
            response.AuthToken = jsonNode["authToken"].Value;

        return response;
    }
}

/// <summary>
/// Description of User Data stored at local storage
/// </summary>
public sealed class LoggedUserData
{
    /// <summary>
    /// Value used to determine if login is da proper login or a login with demo screen just for testing
    /// </summary>
    public bool IsQALogin;
    /// <summary>
    /// Last time of app usage to open the app with last session
    /// </summary>
    public string LastUsageTime;
    /// <summary>
    /// Server Link where the account is from, contains base URL to forward all APIs & Images / file
    /// </summary>
    public string ServerLink = "server2.appserver.example";
    /// <summary>
    /// Email login account
    /// </summary>
    public string Email;
    /// <summary>
    /// Password
    /// </summary>
    public string Password;

    /// <summary>
    /// Authentication Parameters
    /// </summary>
    public UserAuthResponse authResponse;

    /// <summary>
    /// InitData that contains job details, user details, etc
    /// </summary>
    public string InitData;

    /// <summary>
    /// Menu Data Needed by App to Decide on what options are available
    /// </summary>
    public string MenuData;

    /// <summary>
    /// User cookies that needs to be injected to APIs
    /// </summary>
    public string Cookies;
   
    /// <summary>
    /// Parse last usage time to has the last login session
    /// </summary>
    public DateTime GetLastUsageTime()
    {
        if(string.IsNullOrEmpty(LastUsageTime))
        {
            // An unparseable value also ends as DateTime.MinValue, because TryParse sets the out
            // value to default on failure.
            return DateTime.MinValue;
        }
        DateTime.TryParse(LastUsageTime, out System.DateTime lastDate);

        return lastDate;
    }

    /// <summary>
    /// Check if account is logged in, or the full details are available to login
    /// </summary>
    public static bool IsDetailsAvailable()
    {
        // Only checks that the key exists; the stored JSON is not validated.
        return PlayerPrefs.HasKey("UserDetails");
    }
    
    public bool IsInitDataAvailable()
    {
        // Whitespace-only data counts as unavailable.
        return !string.IsNullOrWhiteSpace(InitData);
    }
    /// <summary>
    /// Check validation if all sections are available from login
    /// </summary>
    public bool IsMenuDataAvailable()
    {
        return !string.IsNullOrWhiteSpace(MenuData);
    }
    
    /// <summary>
    /// Retrieve details from pref
    /// </summary>
    public static LoggedUserData RetriveFromMemory()
    {
        // Check IsDetailsAvailable first, since without a saved entry there is nothing to
        // deserialise.
        return JsonUtility.FromJson<LoggedUserData>(PlayerPrefs.GetString("UserDetails", ""));
    }
    
    /// <summary>
    /// Save the account details
    /// </summary>
    public void SaveInMemory()
    {
        // Writes every public field into one PlayerPrefs entry, including authResponse, whose
        // struct is Serializable.
        string json = JsonUtility.ToJson(this);
        PlayerPrefs.SetString("UserDetails", json);
    }
}
