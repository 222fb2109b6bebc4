/*
 * Shows progress toward a goal as "current/goal" text and as an image fill mapped into the range
 * from startVal to endVal. The goal is stored first and then read by each later update of the
 * current value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class GoalSlider : MonoBehaviour
    {
        [SerializeField] private Image fillImage;
        [SerializeField] private TextMeshProUGUI progress;

        [SerializeField] private TextMeshProUGUI label;

        [SerializeField] private float startVal = .25f;
        [SerializeField] private float endVal = .75f;

        private int _goalAmount;
        private int _currentVal;


        public void SetGoalsData(int currentValue, int goalValue)
        {
            _goalAmount = goalValue;
            _currentVal = currentValue;
            progress.text = $"{_currentVal}/{_goalAmount}";
            if (fillImage)
            {
                // For example, with the defaults 0.25 and 0.75 and a value of 3 of 6, the fill is
                // 0.25 + 0.5 × 0.5 = 0.5. Reaching the goal gives 0.75, and Clamp01 keeps any
                // result within 0 to 1.
                fillImage.fillAmount = Mathf.Clamp01(startVal + (endVal - startVal) * (_currentVal / (float)_goalAmount));
            }
        }
        public void SetGoal(int goalAmount)
        {
            // Only stores the goal; the text and fill change on the next SetCurrentValue or
            // AddOne.
            _goalAmount = goalAmount;
        }

        public void SetCurrentValue(int value)
        {
            Debug.Log("Setting Current Value: "+value);
            _currentVal = value;
            progress.text = $"{value}/{_goalAmount}";
            if (fillImage)
            {
                fillImage.fillAmount = Mathf.Clamp01(startVal + (endVal - startVal) * (value / (float)_goalAmount));
            }
        }


        public void SetLabel(string newLabel)
        {
            label.text = newLabel;
        }

        public void AddOne()
        {
            // Increments and then redraws through SetCurrentValue, which also logs the new value.
            _currentVal++;
            SetCurrentValue(_currentVal);
        }

    }
}
