/*
 * Shows a name label and a remote picture on a map pin, using a default image when no URL is
 * given.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Markers
{
    public class UserPin : MonoBehaviour
    {
        [SerializeField] private Leaderboard.ImageLoader img;
        [SerializeField] private TMPro.TMP_Text label;

        public void SetData(string label, string imgUrl)
        {
            if (string.IsNullOrEmpty(imgUrl))
            {
                // SetImageURL below is still called with the empty value.
                img.SetDefaultImage();
            }

            this.label.text = label;
            img.SetImageURL(imgUrl);
        }
    }
}
