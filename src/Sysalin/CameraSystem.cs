using System;
using UnityEngine;

namespace Sysalin
{
    /// <summary>
    /// Takes a photo with the device camera for NativeAccess. The desktop player has no camera
    /// capture, so a request ends as a cancel and callers fall back to picking a file. Instance
    /// makes its own object when none is in the scene.
    /// </summary>
    public class CameraSystem : MonoBehaviour
    {
        private static CameraSystem s_instance;

        public static CameraSystem Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new GameObject(nameof(CameraSystem)).AddComponent<CameraSystem>();
                }
                return s_instance;
            }
        }

        private void Awake()
        {
            s_instance = this;
        }

        public void OpenCamera(Action<Texture2D> onCaptured, Action onCancel)
        {
            Debug.Log("No camera to take a photo with on this device.");
            onCancel?.Invoke();
        }
    }
}
