/*
 * Shows one goal gauge: the title, an actual/expected score, two legend texts, and a chart image
 * whose fill is the actual-to-expected ratio in the given colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class SpeedometerItem : MonoBehaviour
{
    #region Private Fields

    [SerializeField] private Image legend1;
    [SerializeField] private TMP_Text legend1Text;
    [SerializeField] private Image legend2;
    [SerializeField] private TMP_Text legend2Text;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text score;
    [SerializeField] private Image chart;

    #endregion

    #region Methods

    public void SetData(string _title, float _actual, float _expected, Color color)
    {
        title.text = _title;
        score.text = _actual + "/" + _expected;
        legend1Text.text = _expected + " Goal";
        legend2Text.text = _actual + " Current";
        chart.color = color;
        legend2.color = color;

        // Both zero gives an empty chart. Expected zero with actual nonzero gives a full one. This
        // avoids dividing by zero.
        if (_expected == 0f && _actual == 0f)
        {
            chart.fillAmount = 0f;
            return;
        }
        
        if (_expected == 0f)
        {
            chart.fillAmount = 1f;
            return;
        }

        // For example, 30 of 40 gives 0.75; Image.fillAmount clamps values above 1, such as 50 of
        // 40, to a full chart.
        chart.fillAmount = _actual / _expected;
    }

    #endregion
}
