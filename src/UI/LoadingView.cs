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
                    // Resources.Load returns the asset itself, so a scene instance is made from it.
                    _instance = Instantiate(Resources.Load<LoadingView>("LoadingCanvas"));
                    DontDestroyOnLoad(_instance);
                }

                return _instance;
            }
        }
        /// <summary>
        /// The first instance is kept; any later one destroys itself.
        /// </summary>
        void Awake()
        {
            if (_instance != null && _instance != this)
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
