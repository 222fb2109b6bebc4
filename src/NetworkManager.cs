/*
 * Lazily created singleton MonoBehaviour that runs GET requests as coroutines and polls network
 * reachability. GetRequest starts a coroutine on Instance that parses a successful body as JSON
 * for the success callback, or logs, shows an error notice and calls the failure callback. Update
 * checks reachability every few seconds and raises OnInternetStateChange only when the state
 * flips, with IsInternetAvailable holding the shared last value.
 */
using System;
using System.Collections;
using API;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkManager : MonoBehaviour
{
    private const int k_TimeoutInSec = 60;
    private const int k_InternetCheckDelay = 3;
    private static NetworkManager s_instance;

    public static bool IsInternetAvailable = true;
    public static Action<bool> OnInternetStateChange;

    private bool _currentState;
    private float _currentRemainingTime;
    
    /// <summary>
    /// On first access this creates a new GameObject holding the component; s_instance is assigned
    /// only here.
    /// </summary>
    public static NetworkManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                var gameObjectForNetwork = new GameObject();
                s_instance = gameObjectForNetwork.AddComponent<NetworkManager>();
            }

            return s_instance;
        }
    }

    public static void GetRequest(string url, Action<JSONNode> OnComplete, Action OnFailed = null)
    {
        Instance.StartCoroutine(GetRequestCoroutine(url, OnComplete, OnFailed));
    }

    private static IEnumerator GetRequestCoroutine(string url, Action<JSONNode> OnSuccessCallback, Action OnErrorCallback = null)
    {
        UnityWebRequest webRequest = UnityWebRequest.Get(url);

        // UnityWebRequest timeout is in seconds, so a request aborts after 60 seconds without
        // finishing.
        webRequest.timeout = k_TimeoutInSec;
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error: " + webRequest.error);
            Notification.Instance.ShowError("Network error. Please try again.");
            OnErrorCallback?.Invoke();
        }
        else
        {
            OnSuccessCallback?.Invoke(JSON.Parse(webRequest.downloadHandler.text));
            // Stamped only on success, in local time on a 12-hour clock with an AM/PM marker.
            SysalinAPI.LastLoginDetails.LastUsageTime = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
        }
    }

    void Start()
    {
        _currentState = CheckNetworkAvailablity();
        IsInternetAvailable = _currentState;
        _currentRemainingTime = k_InternetCheckDelay;
    }

    void Update()
    {
        // The countdown resets to the full delay rather than carrying over any overshoot, so
        // checks land at slightly over three-second intervals.
        _currentRemainingTime -= Time.deltaTime;
        
        if(_currentRemainingTime > 0)
            return;
        
        _currentRemainingTime = k_InternetCheckDelay;
        _currentState = CheckNetworkAvailablity();
        

        if (_currentState == IsInternetAvailable)
            return;

        IsInternetAvailable = _currentState;
        OnInternetStateChange?.Invoke(_currentState);
    }

    public static bool CheckNetworkAvailablity()
    {
        // NotReachable maps to false and any other reachability to true; it reflects only whether
        // a network route exists, not whether a server answers.
        return Application.internetReachability == NetworkReachability.NotReachable ? false : true; 
    }
}
