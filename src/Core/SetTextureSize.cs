/*
 * Keeps a render texture at half the screen size, rebuilding it and re-pointing the camera and
 * RawImage whenever the orientation changes.
 */
using UnityEngine;
using Orientation;
using UnityEngine.UI;

namespace Core
{
    public class SetTextureSize : MonoBehaviour
    {
        [SerializeField] private RawImage image;
        [SerializeField] private Camera cam;
        [SerializeField] private RenderTexture _texture;
        
        private void Start()
        {
            OrientationManager.OnOrientationChange += UpdateTexture;
            // The orientation argument is not read, so any value works for the first sizing.
            UpdateTexture(default(OrientationType));
        }

        private void OnDestroy()
        {
            OrientationManager.OnOrientationChange -= UpdateTexture;
        }
        
        private void UpdateTexture(OrientationType obj)
        {
            // The camera is switched off while the texture is released and re-created, and back on
            // only if it was on; a 1080×1920 screen gives 540×960.
            var isActive = cam.gameObject.activeSelf;
            
            if (isActive)
            {
                cam.gameObject.SetActive(false);
            }

            _texture.Release();

            _texture.width = Screen.width / 2;
            _texture.height = Screen.height / 2;
            _texture.Create();
            
            cam.targetTexture = _texture;

            if (isActive)
            {
                cam.gameObject.SetActive(true);
            }
            
            image.texture = _texture;
        }
    }
}
