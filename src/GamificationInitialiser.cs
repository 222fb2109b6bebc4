/*
 * Once the API reports ready, asks the algorithm manager to parse its configuration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using API;

public class GamificationInitialiser : MonoBehaviour
{
    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so this wait never blocks the frame.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitUntil(() => SysalinAPI.IsReady);
        //Parse algorithm configuration
        GamificationAlgorithmManager.Instance.ParseConfigurationData();

    }
}
