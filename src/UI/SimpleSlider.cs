/*
 * Shows a 0–1 value as an image fill amount plus a rounded percentage text, and can set a separate
 * caption; the inspector value is applied on Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SimpleSlider : MonoBehaviour
    {
        [SerializeField, Range(0, 1)]
        private float fill;

        [SerializeField] 
        private Image fillImage;

        [SerializeField] 
        private TextMeshProUGUI percent;

        [SerializeField]
        private TextMeshProUGUI label;
        
        private void Start()
        {
            SetValue(fill);
        }

        public void SetValue(float value)
        {
            // Without a fill image nothing is stored or shown, so the fill field keeps its earlier
            // value.
            if (!fillImage)
            {
                return;
            }
            
            fill = value;

            fillImage.fillAmount = fill;
            // Rounds to a whole percent, e.g. 0.456 gives 46%.
            percent.text = Mathf.RoundToInt(value * 100).ToString() + "%";
        }

        public void SetLabel(string newLabel)
        {
            label.text = newLabel;
        }

        public Image GetFillImage()
        {
            return fillImage;
        }
    }
}
