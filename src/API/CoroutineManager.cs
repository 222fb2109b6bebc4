using System.Collections;
using UnityEngine;

namespace API
{
    /// <summary>
    /// Runs coroutines for static code on one hidden object that survives scene loads, so work
    /// such as logout goes on while the scene that started it is unloaded.
    /// </summary>
    public class CoroutineManager : MonoBehaviour
    {
        private static CoroutineManager s_instance;

        private static CoroutineManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    var runner = new GameObject(nameof(CoroutineManager));
                    DontDestroyOnLoad(runner);
                    s_instance = runner.AddComponent<CoroutineManager>();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Must be called from the main thread, as every Unity object access. The returned
        /// Coroutine can be yielded to wait for the routine's end.
        /// </summary>
        public static Coroutine RunOnMainThread(IEnumerator routine)
        {
            return Instance.StartCoroutine(routine);
        }
    }
}
