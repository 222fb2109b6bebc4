/*
 * Shows a pin type on a map marker by copying its color to the image and its label to the text.
 */
using API;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core {
  public class CustomMarker : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private Image img;

    public void SetType(SysalinPinType pinType) {
      img.color = pinType.color;
      label.text = pinType.label;
    }
  }
}
