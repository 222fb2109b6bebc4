/*
 * Static input helpers that treat the left mouse button and the first touch as one pointer, so
 * callers poll press, hold and release the same way on desktop and mobile, plus back-key,
 * any-input and on-screen keyboard checks.
 */
using AdvancedInputFieldPlugin;
using UnityEngine;

namespace Core {
  public static class Controls {
    public static bool StartTouch() {
      if (Input.GetMouseButtonDown(0)) return true;
      return Input.touchCount > 0 && (Input.GetTouch(0).phase == TouchPhase.Began);
    }

    public static bool IsTouching() {
      if (Input.GetMouseButton(0)) return true;
      // Any phase except Began and Ended counts as touching, Canceled included.
      return Input.touchCount > 0 && 
        Input.GetTouch(0).phase != TouchPhase.Began &&
        Input.GetTouch(0).phase != TouchPhase.Ended;
    }

    public static bool EndTouch() {
      if (Input.GetMouseButtonUp(0)) return true;
      return Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended;
    }

    public static bool BackPressed() {
      return Input.GetKeyDown(KeyCode.Escape);
    }
    public static bool AnyAction() => Input.anyKeyDown || 
      Input.touchCount > 0 || 
      Input.GetMouseButton(0);
    public static bool HasKeyboardUp() => NativeKeyboardManager.LastSelectedInputField != null &&
      NativeKeyboardManager.LastSelectedInputField.Selected;
  }
}
