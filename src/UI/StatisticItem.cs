/*
 * Displays a number with a chosen count of decimals and an optional percent sign, and can count it
 * up from zero over a short time. SetValue builds the format string that the animation reuses, so
 * SetValue should run before Animate.
 */
using System.Collections;
using TMPro;

using UnityEngine;

namespace UI
{
    public class StatisticItem : MonoBehaviour
    {
        [SerializeField] private bool isPercent;
        
        [SerializeField] private TextMeshProUGUI number;
        
        [SerializeField] private TextMeshProUGUI label;

        [SerializeField] private float currentValue = 99;
        
        [SerializeField] private float animationDuration = 0.3f;
        
        private string _displayFormat;
        
        public void SetValue(float val,  int decimalNumbers = 0)
        {
            // "#0" always shows at least one integer digit; each decimal adds a "0" after the
            // point, e.g. 2 decimals gives "#0.00", so 3.14159 shows as 3.14.
            _displayFormat = "#0";

            if (decimalNumbers > 0)
            {
                _displayFormat += ".";
            }
            for (int i = 0; i < decimalNumbers; i++)
            {
                _displayFormat += "0";
            }
            currentValue = val;
            number.text = val.ToString(_displayFormat) + (isPercent ? "%" : string.Empty);
        }

        public void SetLabel(string newLabel)
        {
            label.text = newLabel;
        }

        public void Animate()
        {
            // Stopping first prevents two counts from writing the same text.
            StopAllCoroutines();
            StartCoroutine(AnimateNumber());
        }
        
        private IEnumerator AnimateNumber()
        {
            float current = 0;
            // Progress grows by frame time over the duration, and the loop stops once it passes
            // 0.99, so the exact final value is written after it.
            while(current < 0.99f)
            {
                current += Time.deltaTime / animationDuration;
                number.text = Mathf.Lerp(0, currentValue, current).ToString(_displayFormat) + (isPercent ? "%" : string.Empty);
                yield return null;
            }

            number.text = currentValue.ToString(_displayFormat) + (isPercent ? "%" : string.Empty);
        }
    }
}
