/*
 * Lets the user pick an income goal in fixed steps on a whole-number slider. The slider holds a
 * step count from 0 to ceil((max - min) / increment), and the goal is min plus steps times
 * increment, shown as US-formatted dollars. Init runs from Start or from the first SetGoal or
 * SetGoal01 call made before Start. SetGoal maps an amount to a fraction of the range and
 * SetGoal01 maps that fraction to the nearest step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class FinancialGoals : MonoBehaviour
    {
        [SerializeField] private Slider slider;
        
        [SerializeField] private float minAmount = 50000f;
        [SerializeField] private float incrementAmount = 5000f;
        [SerializeField] private float maxAmount = 500000f;

        [SerializeField] private TextMeshProUGUI minSlider;
        [SerializeField] private TextMeshProUGUI maxSlider;
        [SerializeField] private TextMeshProUGUI currentSlider;
        [SerializeField] private TextMeshProUGUI result;

        private bool _isInited;

        private void Start()
        {
            Init();
        }

        private void Init()
        {
            _isInited = true;
            slider.onValueChanged.AddListener(UpdateCurrent);
            
            SetMin(minAmount);
            SetMax(maxAmount);
            
            SetIncrement(incrementAmount);
            
            UpdateCurrent(0);
        }

        private void SetIncrement(float increment)
        {
            slider.wholeNumbers = true;
            
            slider.minValue = 0;
            // With the defaults, (500000 - 50000) / 5000 gives 90 steps.
            slider.maxValue = Mathf.CeilToInt((maxAmount - minAmount)/increment);
        }

        private void UpdateCurrent(float arg0)
        {
            currentSlider.text = GetUSD(GetCurrentGoal());
            result.text = GetUSD(GetCurrentGoal()) + " Expected income";
        }

        public float GetCurrentGoal()
        {
            // Step 12 gives 12 * 5000 + 50000 = 110000.
            return Mathf.RoundToInt(slider.value * incrementAmount) + minAmount;
        }

        private void SetMin(float newAmount)
        {
            minAmount = newAmount;
            minSlider.text = GetUSD(minAmount);
        }

        private void SetMax(float newAmount)
        {
            maxAmount = newAmount;
            maxSlider.text = GetUSD(maxAmount);
        }

        private string GetUSD(float amount)
        {
            // 110000 is shown as "$ 110,000".
            return "$ " + Mathf.RoundToInt(amount).ToString("##,0", Utils.Helper.UsCulture);
        }

        public void SetGoal01(float val01)
        {
            if (!_isInited)
            {
                Init();
            }

            // The fraction is rounded to the nearest step: 0.5 of 90 steps gives 45. UpdateCurrent
            // ignores its argument and reads the slider.
            var rounded = Mathf.RoundToInt((slider.maxValue - slider.minValue) * val01);
            
            slider.SetValueWithoutNotify(rounded);
            UpdateCurrent(val01);
        }

        public void SetGoal(float newVal)
        {
            if (!_isInited)
            {
                Init();
            }
            
            // The amount is clamped first, then converted to a fraction: 120000 gives 70000 /
            // 450000 ≈ 0.156, which is 14 steps, back to 120000.
            var val01 = (Mathf.Clamp(newVal, minAmount, maxAmount) - minAmount) / (maxAmount - minAmount);
            SetGoal01(val01);
        }
    }
}
