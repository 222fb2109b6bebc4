/*
 * Switches the app into and out of the LMS scene. Open hides a configured set of objects and loads
 * the scene; Close unloads it and shows the objects again. Both coroutines keep the global loading
 * view up while they poll the async operation every 0.05 seconds, then free unused assets and hide
 * the view.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sysalin.LMS
{
    public class LMSLauncher : MonoBehaviour
    {
        public static LMSLauncher Instance;

        /// <summary>
        /// Objects hidden while the LMS scene is open; Close reactivates this same list right after
        /// it starts the unload.
        /// </summary>
        [SerializeField]
        private GameObject[] _arrayOfObjectsToDisable;

        private void Awake()
        {
            Instance = this;
        }

        public void Open()
        {
            foreach (var o in _arrayOfObjectsToDisable)
            {
                o.SetActive(false);
            }
            
            // The load replaces this scene, so the coroutine runs on the persistent resource
            // manager to hide the loading view once the LMS is up.
            ResourceManager.Instance.StartCoroutine(Load());
        }

        public void Close()
        {
            StartCoroutine(Unload());

            foreach (var o in _arrayOfObjectsToDisable)
            {
                o.SetActive(true);
            }
        }

        private IEnumerator Load()
        {
            global::UI.LoadingView.Instance.SetActive(true);
            var temp = SceneManager.LoadSceneAsync("LMS", LoadSceneMode.Single);
            while (!temp.isDone)
            {
                yield return new WaitForSeconds(0.05f);
            }
            
            // Assets are freed only after the scene switch completes, so the objects of the
            // replaced scene no longer hold them.
            Resources.UnloadUnusedAssets();
            global::UI.LoadingView.Instance.SetActive(false);
        }

        private IEnumerator Unload()
        {
            global::UI.LoadingView.Instance.SetActive(true);
            var temp = SceneManager.UnloadSceneAsync("LMS", UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
            while (!temp.isDone)
            {
                yield return new WaitForSeconds(0.05f);
            }
            
            Resources.UnloadUnusedAssets();
            global::UI.LoadingView.Instance.SetActive(false);
        }
    }
}
