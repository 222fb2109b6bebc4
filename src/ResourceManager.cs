/*
 * Keeps one manager alive across scene loads. On UnloadLMS it shows a loading screen, switches to
 * MapScene, waits for the API to report ready, and then frees unreferenced assets.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ResourceManager : MonoBehaviour
{
    public static ResourceManager Instance;

    private void Awake()
    {
        // The newest instance wins: an existing one has its GameObject destroyed before this one
        // takes its place.
        if (Instance != null) Destroy(Instance.gameObject);
        Instance = this;

        DontDestroyOnLoad(this);
    }

    public void UnloadLMS()
    {
        Instance.StartCoroutine(Unload());
    }

    private IEnumerator Unload()
    {
        LoadingScreenManager.ShowBasicLoading(true);
        var sceneLoad = SceneManager.LoadSceneAsync("MapScene");
        while (!sceneLoad.isDone)
        {
            yield return new WaitForSeconds(0.05f);
        }

        yield return new WaitUntil(() => SysalinAPI.IsReady);

        yield return new WaitForSeconds(1);

        LoadingScreenManager.ShowBasicLoading(false);
        Resources.UnloadUnusedAssets();
    }
}
