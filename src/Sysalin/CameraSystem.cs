using System;
using UnityEngine;

namespace Sysalin
{
    /// <summary>
    /// Takes a photo with the device camera for NativeAccess: the camera's frame as a texture, or a
    /// cancel when the device has no camera. Instance makes its own object when none is in the scene.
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
            var camera = new WebCamTexture();
            camera.Play();
            if (!camera.isPlaying)
            {
                Debug.Log("No camera to take a photo with on this device.");
                onCancel?.Invoke();
                return;
            }
            var photo = new Texture2D(camera.width, camera.height);
            photo.SetPixels32(camera.GetPixels32());
            photo.Apply();
            camera.Stop();
            onCaptured?.Invoke(photo);
        }
    }
}
