/*
 * A cluster marker view: a Marker3dBase with a tinted background image, a label showing either a
 * count or text supplied by the caller, and a button whose listener ClusterSystem assigns.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Markers
{
    public class Cluster3d : Marker3dBase
    {
        [SerializeField] private Image  bgImage;
        [SerializeField] private TMP_Text label;
        public Button button;

        public void SetColor(Color newColor)
        {
            bgImage.color = newColor;
        }

        public void SetCount(int elemCount)
        {
            label.text = elemCount.ToString();
        }

        public void SetCount(string elemCount)
        {
            label.text = elemCount;
        }
    }
}
