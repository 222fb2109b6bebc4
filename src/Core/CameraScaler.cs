/*
 * Sizes every camera in cameras so the tile set's scene width, taken as the screen diagonal, fits
 * on screen. Start sizes them once and LateUpdate repeats it only when Screen.height changes.
 */
using UnityEngine;

namespace Core {
  public class CameraScaler : MonoBehaviour {
    [SerializeField] private Camera camera;
    [SerializeField] private Camera[] cameras;
    [SerializeField] private OnlineMapsTileSetControl tileSet;
    [SerializeField] private float maxSize = 330;
    private int currentHeight = 0;

    private void Start() {
      GetSizeBasedOnDiagonal(tileSet.sizeInScene.x);
    }

    private void LateUpdate() {
      if (currentHeight == Screen.height) return;
      GetSizeBasedOnDiagonal(tileSet.sizeInScene.x);
    }

    private void GetSizeBasedOnDiagonal(float diagonal) {
      currentHeight = Screen.height;
      float aspect = camera.aspect;
      // Height from the diagonal: d=500 with aspect 0.75 gives 500/1.25=400, so the size is
      // 400/2-1=199, under maxSize.
      float x = Mathf.Sqrt(diagonal * diagonal / (1.0f + aspect * aspect));
      //* the -1 is for calibrate the check mark info
      float cameraSize = Mathf.Min(maxSize, x / 2.0f - 1);
      foreach (var item in cameras) {
        item.orthographicSize = cameraSize;
      }
    }
  }
}
