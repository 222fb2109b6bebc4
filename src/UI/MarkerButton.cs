/*
 * Shows one pin type as a button. SetType stores the type and copies its color, hover highlight
 * and label into the image, the hover effect and the text.
 */
using UI.Effects;
using API;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Markers;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using SimpleJSON;

namespace UI
{
    public class MarkerButton : MonoBehaviour
    {
        [SerializeField] private Image pinImage;
        [SerializeField] private UIHover hover;
        [SerializeField] private TextMeshProUGUI label;
        private SysalinPinType _pinType;

        public void SetType(SysalinPinType pinType)
        {
            _pinType = pinType;
            pinImage.color = _pinType.color;
            hover.hoverColor = _pinType.highlight;
            label.text = _pinType.label;
        }

        public void Spawn()
        {

        }
    }
}
