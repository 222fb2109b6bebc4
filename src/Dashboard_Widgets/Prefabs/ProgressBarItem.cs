/*
 * Displays one labelled progress row: SetData writes the label and scales the achieved and target
 * images' fill by a shared maximum value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dashboard_Widgets.Prefabs {
    public class ProgressBarItem : MonoBehaviour {
        //serializable
        [SerializeField] private Image target;
        [SerializeField] private Image achieved;
        [SerializeField] private TMP_Text label;

        //public methods
        public void SetData(string _label, float _actual, float _expected, float _maxValue) {
            label.text = _label;

            // With a zero maximum both bars show empty instead of dividing by zero.
            if (_maxValue == 0) {
                achieved.fillAmount = 0;
                target.fillAmount   = 0;
            }
            else {
                achieved.fillAmount = _actual / _maxValue;
                target.fillAmount   = _expected / _maxValue;
            }
        }
    }
}
