/*
 * Runs as a coroutine at scene start and decides whether the app can continue with a stored
 * session. It restores saved login details into SysalinAPI and calls SysalinAPI.Init up to three
 * times. It reloads build scene 0 when there are no details, when the stored login is a QA login
 * not entered by hand, when initialization keeps failing, or when the session has expired.
 * Otherwise it waits for the location controller and then hides the loading screen. On exit or
 * pause it saves the map centre and zoom to PlayerPrefs.
 */
using System.Collections;
using API;
using Core;
using UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class ViewLoader : MonoBehaviour, IExitable
{
    [SerializeField] private LocationController location;

    private IEnumerator Start()
    {
        if (!LoggedUserData.IsDetailsAvailable())
        {
            yield return LoadLoginPage();
            yield break;
        }

        // Restored before any Init attempt below.
        API.SysalinAPI.LastLoginDetails = LoggedUserData.RetriveFromMemory();
        API.SysalinAPI.lastLogin = API.SysalinAPI.LastLoginDetails.GetLastUsageTime();
        API.SysalinAPI.HasInit = (API.SysalinAPI.LastLoginDetails.IsInitDataAvailable());

        if (API.SysalinAPI.IsManualLogin == false &&
            API.SysalinAPI.LastLoginDetails.IsQALogin)
        {
            yield return LoadLoginPage();
            yield break;
        }

        // First of up to three attempts, each followed by a 0.1 s pause; later attempts run only
        // while IsInitialized stays false.
        if (!API.SysalinAPI.IsInitialized)
        {
            if (API.SysalinAPI.CanSkipLogin)
            {
                LoadingScreenManager.Instance.SetLoadingText("Restoring session...");
            }
            else
            {
                LoadingScreenManager.Instance.SetLoadingText("Getting data...");
            }

            yield return API.SysalinAPI.Init();
        }

        yield return new WaitForSeconds(0.1f);

        if (!SysalinAPI.IsInitialized)
        {
            yield return SysalinAPI.Init();
        }

        yield return new WaitForSeconds(0.1f);

        if (!SysalinAPI.IsInitialized)
        {
            yield return SysalinAPI.Init();
        }

        yield return new WaitForSeconds(0.1f);

        if (!API.SysalinAPI.IsInitialized)
        {
            // Any native-keyboard input field still selected from before a pause is deselected
            // before the scene reloads.
            LoadingScreenManager.Instance.SetLoadingText("Can't login. Check your connection...");
            if (AdvancedInputFieldPlugin.NativeKeyboardManager.Instance
                && AdvancedInputFieldPlugin.NativeKeyboardManager.ActiveInputFieldBeforePause
                && AdvancedInputFieldPlugin.NativeKeyboardManager.ActiveInputFieldBeforePause.Selected)
            {
                AdvancedInputFieldPlugin.NativeKeyboardManager.ActiveInputFieldBeforePause.ManualDeselect(AdvancedInputFieldPlugin.EndEditReason.PROGRAMMATIC_DESELECT);
            }
            yield return new WaitForSeconds(0.1f);
            SceneManager.LoadScene(0);
            yield break;
        }
        else if (API.SysalinAPI.IsExpired)
        {
            LoadingScreenManager.Instance.SetLoadingText(SysalinAPI.ExpiredText);
            if (AdvancedInputFieldPlugin.NativeKeyboardManager.Instance
                && AdvancedInputFieldPlugin.NativeKeyboardManager.ActiveInputFieldBeforePause
                && AdvancedInputFieldPlugin.NativeKeyboardManager.ActiveInputFieldBeforePause.Selected)
            {
                AdvancedInputFieldPlugin.NativeKeyboardManager.ActiveInputFieldBeforePause.ManualDeselect(AdvancedInputFieldPlugin.EndEditReason.PROGRAMMATIC_DESELECT);
            }
            // Clears the saved "Init" value, and the 5 s wait keeps the expired message on screen
            // before scene 0 loads.
            PlayerPrefs.SetString("Init", string.Empty);
            yield return new WaitForSeconds(5.0f);
            SceneManager.LoadScene(0);
            yield break;
        }

        // Waits with no timeout until the location controller finishes, is forced hidden, or the
        // login can be skipped.
        yield return new WaitUntil(() => location.IsInited || location.IsHideForced || API.SysalinAPI.CanSkipLogin);

        LoadingScreenManager.Instance.HideLoadingScreen();

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Loads build index 0 after a 0.1 s pause with "Loading..." shown.
    /// </summary>
    private IEnumerator LoadLoginPage()
    {
        LoadingScreenManager.Instance.SetLoadingText("Loading...");

        yield return new WaitForSeconds(0.1f);

        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// OnExit and OnPause both save the same data; OnUnPause does nothing.
    /// </summary>
    public void OnExit()
    {
        SaveData();
    }

    /// <summary>
    /// Stores the map centre (position.x is the longitude, y the latitude) and zoom; the saved
    /// "Init" value is cleared when no one is logged in.
    /// </summary>
    private static void SaveData()
    {
        PlayerPrefs.SetFloat("Latitude", OnlineMaps.instance.position.y);
        PlayerPrefs.SetFloat("Longitude", OnlineMaps.instance.position.x);
        PlayerPrefs.SetInt("Zoom", OnlineMaps.instance.zoom);

        if (!SysalinAPI.IsLoggedIn)
        {
            PlayerPrefs.SetString("Init", string.Empty);
        }
    }

    public void OnPause()
    {
        SaveData();
    }

    public void OnUnPause()
    {
    }
}
