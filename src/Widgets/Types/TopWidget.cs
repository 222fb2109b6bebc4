/*
 * Shows the doors-knocked and appointments stats, refreshed on StatManager's update event and on
 * enable once StatManager is initialized, and rewrites two TimeController timers every frame.
 */
using TMPro;
using UnityEngine;

namespace Widgets.Types
{
	public class TopWidget : MonoBehaviour
	{
		[SerializeField] private TMP_Text doors;
		[SerializeField] private TMP_Text appt;
		[SerializeField] private TMP_Text timeText;
		[SerializeField] private TMP_Text _timeSinceLastDropText;
		
		private void Start()
		{
			Core.StatManager.OnStatsUpdated += UpdateData;
		}

		private void OnDestroy()
		{
			Core.StatManager.OnStatsUpdated -= UpdateData;
		}

		private void OnEnable()
		{
			if(Core.StatManager.IsInitialized)
				UpdateData();
		}

		private void UpdateData()
		{
			// Stat values are rounded to the nearest whole number.
			doors.text = Mathf.RoundToInt(Core.StatManager.Instance.GetStatVal("DoorsKnocked")).ToString();
			appt.text = Mathf.RoundToInt(Core.StatManager.Instance.GetStatVal("Appointments")).ToString();
		}
		
		private void Update()
		{
			// A span of 1 day, 2 hours, 5 minutes and 9 seconds shows as 26:05:09.
			var val = Core.TimeController.Instance.TimeSinceLastInput;
			// Each part is clamped at zero, so a negative span shows 00; hours count whole days too.
			_timeSinceLastDropText.text =
				$"Last Drop: {Mathf.Max((int)val.TotalHours,0):00}:{Mathf.Max(val.Minutes,0):00}:{Mathf.Max(val.Seconds,0):00}";
			
			val = Core.TimeController.Instance.TimeInField;
			timeText.text = $"{Mathf.Max((int)val.TotalHours,0):00}:{Mathf.Max(val.Minutes,0):00}:{Mathf.Max(val.Seconds,0):00}";
		}
	}
}
