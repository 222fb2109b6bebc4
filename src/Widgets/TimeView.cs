using System;
using TMPro;
using UnityEngine;


namespace Widgets
{
	public class TimeView : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI timeText;

		public void SetTime(DateTime time)
		{
			timeText.text = time.ToString("HH:mm:ss");
		}

		public void SetTime(TimeSpan time)
		{
			// Negative parts are clamped to zero, so a negative span reads 00:00:00; whole days
			// count in the hours.
			timeText.text = string.Format("{0:00}:{1:00}:{2:00}", Mathf.Max((int)time.TotalHours, 0), Mathf.Max(time.Minutes, 0), Mathf.Max(time.Seconds, 0));
		}
	}
}
