/*
 * Fills a daily summary card. A coroutine refreshes steps, distance, calories and door counts
 * every updateRate seconds and cycles the rotating stat panels, while Update redraws the time
 * views every frame. Door stats also refresh whenever StatManager reports new stats. The overtime
 * buttons act as toggles backed by TimeController, and the custom option goes through the shared
 * DateTimePicker in 24-hour mode.
 */
using System;
using System.Collections;
using Core;
using DG.Tweening;
using TMPro;
using UI.Effects;
using UnityEngine;
using Utils;
using Widgets;

namespace UI
{
    public class TodayCardController : MonoBehaviour
    {
        [SerializeField] private LocationController _locationController;
		[SerializeField] private float updateRate = 1f;
		[SerializeField] private TextMeshProUGUI stepsCounter;
		[SerializeField] private TextMeshProUGUI caloriesCounter;
		[SerializeField] private TextMeshProUGUI distanceCounter;
		[SerializeField] private TextMeshProUGUI doorsPerHour;
		[SerializeField] private TextMeshProUGUI doorsTotal;
		[SerializeField] private RectTransform doorsArrow;
		[SerializeField] private int animationTime = 5;
		[SerializeField] private UiShowUpEffectBase[] statScroller;
		[SerializeField] private UiShowUpEffectBase[] statDoorsScroller;
		[SerializeField] private GameObject[] toEnable;
		[SerializeField] private GameObject[] toEnable2;
		[SerializeField] private int angleMax = 120;
		
		[SerializeField] private TimeView timeInField;
		[SerializeField] private TimeView timeLeft;
		[SerializeField] private TimeView overtime;
		[SerializeField] private TimeView appt;
		
		private int _counter = 0;
		private int _counterAnim = -1;
		private int _counterDoorsAnim = -1;
		
		private void Start()
		{
			// Stats may already be loaded before this card starts, so they are drawn once instead
			// of waiting for the next update event.
			if (StatManager.IsInitialized)
			{
				UpdateDoorsStats();
			}
			StatManager.OnStatsUpdated += UpdateDoorsStats;
		}

		private void OnDestroy()
		{
			// Unsubscribing keeps the static event from calling into a destroyed card.
			StatManager.OnStatsUpdated -= UpdateDoorsStats;
		}
		
		private void OnEnable()
		{
			// Unity stops an object's coroutines when it is disabled, so the loop restarts on each
			// enable with its counter reset.
			StartCoroutine(UpdateData());
		}

		private IEnumerator UpdateData()
		{
			var updateTimeWait = new WaitForSeconds(updateRate);
			_counter = 0;
			while (true)
			{
				stepsCounter.text = _locationController.CurrentSteps.ToString();
				distanceCounter.text = _locationController.TotalDistanceInMiles.ToString("0.#");
				caloriesCounter.text = _locationController.Calories.ToString();

				UpdateDoorsStats();
				
				_counter++;
				// Every animationTime ticks both panel cycles advance; with updateRate 1 and
				// animationTime 5, that is every five seconds.
				if (_counter > 0 && _counter % animationTime == 0)
				{
					ResetCounter();
					ResetDoorsCounter();
				}
				
				yield return updateTimeWait;
			}
		}

		private void UpdateDoorsStats()
		{
			doorsPerHour.text = StatManager.Instance.GetStatPerHour("DoorsKnocked");
			doorsTotal.text = StatManager.Instance.GetStat("DoorsKnocked");
		}

		/// <summary>
		/// _counterAnim starts at -1, so the first call shows panel 0, and after the last panel it
		/// wraps back to 0.
		/// </summary>
		public void ResetCounter()
		{
			_counter = 0;
			_counterAnim++;
			
			if (_counterAnim >= statScroller.Length)
			{
				_counterAnim = 0;
			}
						
			for (int i = 0; i < statScroller.Length; ++i)
			{
				if (i == _counterAnim)
				{
					statScroller[i].gameObject.SetActive(true);
				}
				else
				{
					statScroller[i].gameObject.SetActive(false);
				} 
			}
		}
		
		public void ResetDoorsCounter()
		{
			_counter = 0;
			_counterDoorsAnim++;
			
			if (_counterDoorsAnim >= statDoorsScroller.Length)
			{
				_counterDoorsAnim = 0;
			}
						
			for (int i = 0; i < statDoorsScroller.Length; ++i)
			{
				if (i == _counterDoorsAnim)
				{
					statDoorsScroller[i].gameObject.SetActive(true);
					
					// Panel 0 compares doors per hour with the goal per shift hour; the other
					// panels compare totals.
					var statGoal = i == 0 ? StatManager.Instance.GetStatValPerShiftHour("DoorsKnockedGoal") : StatManager.Instance.GetStatVal("DoorsKnockedGoal");
					var statValue = i == 0 ? StatManager.Instance.GetStatValPerHour("DoorsKnocked") : StatManager.Instance.GetStatVal("DoorsKnocked");

					// Maps progress onto the arrow, from +angleMax at zero to -angleMax at or
					// above the goal; with angleMax 120, 30 of 60 gives 120 - 240 * 0.5 = 0, and a
					// zero goal gives -angleMax.
					var angle = statGoal == 0 ? -angleMax : (angleMax - (angleMax * 2) * (Mathf.Clamp(statValue, 0, statGoal) / (float)statGoal));
					doorsArrow.transform.DOLocalRotate(new Vector3(0, 0, angle), 0.3f);
				}
				else
				{
					statDoorsScroller[i].gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Works as a toggle: if the 30-minute option is already marked, overtime is cleared and
		/// all marks are removed. Otherwise overtime becomes 30 minutes and only this option is
		/// marked in toEnable and in toEnable2, which are indexed in parallel.
		/// </summary>
		public void AddTime30()
		{
			if (toEnable[0].activeSelf)
			{
				TimeController.Instance.ResetOvertime();
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(false);
					toEnable2[i].SetActive(false);
				}
			}
			else
			{
				TimeController.Instance.SetOvertimeMinutes(30);
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(i == 0);
					toEnable2[i].SetActive(i == 0);
				}
			}
		}
		
		/// <summary>
		/// The same toggle for the 60-minute option at index 1.
		/// </summary>
		public void AddTime60()
		{
			if (toEnable[1].activeSelf)
			{
				TimeController.Instance.ResetOvertime();
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(false);
					toEnable2[i].SetActive(false);
				}
			}
			else
			{
				TimeController.Instance.SetOvertimeMinutes(60);
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(i == 1);
					toEnable2[i].SetActive(i == 1);
				}
			}
		}
		
		/// <summary>
		/// The same toggle for the 90-minute option at index 2.
		/// </summary>
		public void AddTime90()
		{
			if (toEnable[2].activeSelf)
			{
				TimeController.Instance.ResetOvertime();
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(false);
					toEnable2[i].SetActive(false);
				}
			}
			else
			{
				TimeController.Instance.SetOvertimeMinutes(90);
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(i == 2);
					toEnable2[i].SetActive(i == 2);
				}
			}
		}
		
		/// <summary>
		/// Index 3 is the custom option; when it is not active, the picker opens in 24-hour mode
		/// preset to the current overtime, and the mark is set once a time is applied.
		/// </summary>
		public void AddCustom()
		{
			if (toEnable[3].activeSelf)
			{
				TimeController.Instance.ResetOvertime();
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(false);
					toEnable2[i].SetActive(false);
				}
			}
			else
			{
				DateTimePicker.Instance.SelectTime(true, TimeController.Instance.OverTimeHours.Hours, 
					TimeController.Instance.OverTimeHours.Minutes, OnEndTimePicked, OnTimePickCancel);
			}
		}
		
		private void OnEndTimePicked(int hourOfDay, int minute)
		{
			// A picked 0:00 clears overtime; any other time becomes a count of minutes, e.g. 1:45
			// gives 105.
			if (hourOfDay == 0 && minute == 0)
			{
				TimeController.Instance.ResetOvertime();
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(false);
					toEnable2[i].SetActive(false);
				}
			}
			else
			{
				for (int i = 0; i < toEnable.Length; ++i)
				{
					toEnable[i].SetActive(i == 3);
					toEnable2[i].SetActive(i == 3);
				}
				TimeController.Instance.SetOvertimeMinutes(hourOfDay * 60 + minute);
			}
		}
		
		private void OnEndTimePicked(DateTime time)
		{
			OnEndTimePicked(time.Hour, time.Minute);
		}
		
		/// <summary>
		/// Cancelling leaves the overtime and the marks as they were.
		/// </summary>
		private void OnTimePickCancel()
		{
			
		}

		private void Update()
		{
			timeInField.SetTime(TimeController.Instance.TimeInField);
			timeLeft.SetTime(TimeController.Instance.TimeLeft);
			overtime.SetTime(TimeController.Instance.OverTimeHours);

			// With more than one appointment the view shows the average field time per
			// appointment, e.g. 3 hours over 4 gives 45 minutes; otherwise it shows the total
			// field time.
			var apptVisits = StatManager.Instance.GetStatVal("Appointments");
			appt.SetTime(apptVisits > 1 ? TimeSpan.FromSeconds(TimeController.Instance.TimeInField.TotalSeconds / apptVisits) : TimeController.Instance.TimeInField);
		}
    }
}
