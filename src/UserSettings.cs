/*
 * Stores the remember-login choice in PlayerPrefs as 1 or 0.
 */
using UnityEngine;

public static class UserSettings
{
    public static bool RememberLoginDetails
    {
        // This defaults to 1, so the setting reads true until it is first saved.
        get => PlayerPrefs.GetInt("Setting_RememberMe", 1) == 1 ? true : false;
        set => PlayerPrefs.SetInt("Setting_RememberMe", value == true ? 1 : 0);
    }
}
