/*
 * Turns a UI compass image to follow the device's true heading, smoothed over the last maxItems
 * readings while the image is active; SetAzimuth sets an angle directly, but Update overwrites it
 * on the next frame while the image is active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core {
  public class CompassDirection : MonoBehaviour {
    [SerializeField] private List<Vector3> smoth = new();
    [SerializeField] private int maxItems = 30;
    [SerializeField] private RectTransform image;

    public void ToggleCompass(bool value) {
      if (value != image.gameObject.activeSelf)
        image.gameObject.SetActive(value);
    }

    private void Update() {
      if (!image.gameObject.activeSelf) return;
      Vector3 heading = Quaternion.AngleAxis(Input.compass.trueHeading, Vector3.up) * Vector3.forward;
      smoth.Add(heading.normalized);
      if (smoth.Count > maxItems) smoth.RemoveAt(0);
      Vector3 norm = Vector3.zero;
      // Averaging unit vectors rather than angles avoids the wrap: 350° and 10° average to 0°, not
      // 180°.
      foreach (var vector in smoth) {
        norm += vector;
      }

      norm /= smoth.Count;
      image.localRotation = Quaternion.AngleAxis(Quaternion.LookRotation(-norm, Vector3.up).eulerAngles.y, Vector3.back);
    }

    public void SetAzimuth(float azimuth) {
      image.localRotation = Quaternion.Euler(0, 0, -azimuth);
    }
  }
}
