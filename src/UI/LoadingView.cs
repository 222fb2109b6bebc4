using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Singleton that can be loaded on demand from the Resources asset named LoadingCanvas.
    /// </summary>
    public class LoadingView : MonoBehaviour
    {
        private static LoadingView _instance;

        public static LoadingView Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Resources.Load returns the asset itself, not a scene instance.
                    _instance = Resources.Load<LoadingView>("LoadingCanvas");
                    DontDestroyOnLoad(_instance);
                }

                return _instance;
            }
        }
        /// <summary>
        /// Any instance that is not already the stored one destroys itself; a copy placed in a
        /// scene before the getter runs is not kept.
        /// </summary>
        void Awake()
        {
            if (_instance != this)
                Destroy(gameObject);
            else
            {
                _instance = this;
                DontDestroyOnLoad(_instance);
            }
        }

        public void SetActive(bool activeStatus)
        {
            _instance.gameObject.SetActive(activeStatus);
        }
    }
}
