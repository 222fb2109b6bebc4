/*
 * Fills one progress row with an icon, a title, actual and expected values and a percentage. It
 * also sets an arrow whose colour and direction depend on the trend text.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class ProgressItem : MonoBehaviour
{
    #region Private Fields

    
    [SerializeField] private Image image;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text actual;
    [SerializeField] private TMP_Text expected;
    [SerializeField] private TMP_Text percentage;
    [SerializeField] private Image arrow;
    
    #endregion

    #region Methods

    public void SetData(string _title, Sprite _icon, Color _iconColor, float _acutal, float _expected, float _percentage, string _upArrow)
    {
        image.sprite = _icon;
        image.color = _iconColor;
        title.text = _title;
        // The values use ToString with the current culture, so the decimal separator follows the
        // device.
        actual.text = _acutal.ToString();
        expected.text = _expected.ToString();
        percentage.text = _percentage.ToString() + " %";

        // Only the exact spellings "up", "Up" and "UP" count as upward. Any other value, including
        // null, takes the downward branch.
        if (_upArrow == "up" || _upArrow == "Up" || _upArrow == "UP")
        {
            arrow.color = Color.green;
        }
        else
        {
            // Rotate adds to the current rotation and the upward branch does not reset it, so the
            // arrow direction depends on earlier calls on the same item.
            arrow.transform.Rotate(0, 0, 180);
            arrow.color = Color.red;

        }
    }

    #endregion
}
