/*
 * Shows playback progress as a slider plus current and total time labels, formatted as mm : ss
 * from whole seconds.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Sysalin.SimpleVideoManager
{
    public class VideobarTimer : MonoBehaviour
    {
        public Slider CurrentTimeSlider { get => _currentTimeSlider; }

        [SerializeField]
        private Slider _currentTimeSlider = default;

        [Space(10)]
        [SerializeField]
        private TMP_Text _currentTime = default;
        [SerializeField]
        private TMP_Text _totalTime = default;

        public void ResetSlider()
        {
            _currentTimeSlider.value = 0;
            // The reset text has no spaces around the colon, unlike the setters' output.
            _currentTime.text = "00:00";
            _totalTime.text = "00:00";
        }

        public void SetCurrentTimeUI(int videoTimeInSec)
        {
            int totalSeconds = videoTimeInSec;
            // Integer division already floors here, e.g. 125 s gives "02" minutes and 125 % 60 = 5
            // → "05", shown as "02 : 05". Hours aren't split out, so 3600 s shows "60 : 00".
            string minutes = "" + Mathf.Floor(totalSeconds / 60).ToString("00");
            string seconds = "" + (totalSeconds % 60).ToString("00");

            _currentTime.text = minutes + " : " + seconds;
        }

        public void SetTotalTimeUI(int totalVideoTimeInSec)
        {
            int totalSeconds = totalVideoTimeInSec;
            string minutes = "" + Mathf.Floor(totalSeconds / 60).ToString("00");
            string seconds = "" + (totalSeconds % 60).ToString("00");

            _totalTime.text = minutes + " : " + seconds;
        }
    }
}
