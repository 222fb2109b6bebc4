/*
 * Tracks the logged-in user's time in the field and keeps it in PlayerPrefs between runs, with one
 * live instance. Start builds default shifts, waits for the API, makes the save keys per user and
 * then restores state in InitTime. A new day or missing data starts stopped from the server total;
 * otherwise saved counters return, plus the closed-app gap if still running. While running, Update
 * counts time since the last input and toggles playback when it passes dormantSeconds. Each stats
 * update adds the time since the last pin drop, and pausing, exiting or destroying saves state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Widgets;
using UnityEngine;
using UnityEngine.Events;

namespace Core
{
	public class TimeController : MonoBehaviour, IExitable
	{
		public static TimeController Instance { get; private set; }

		/// <summary>
		/// Idle limit in seconds; zero or less turns off every idle check. Start replaces it from
		/// AppConfig and InitTime may load it from PlayerPrefs.
		/// </summary>
		[SerializeField]
		public int dormantSeconds = 1800; // in seconds

		[SerializeField]
		private ShiftControls shiftControls;
		[SerializeField]
		public WorkDay[] workDays;

		[SerializeField]
		public int defaultStartHour = 9;
		[SerializeField]
		public int defaultShiftHours = 9;


		/// <summary>
		/// Base PlayerPrefs keys; UpdateLocalSave appends the user uuid so each user's saved time
		/// is kept apart.
		/// </summary>
		private static string s_WorkDateString = "workDate";
		private static string s_TimeInFieldString = "TimeInField";
		private static string s_TimeSinceLastInputString = "TimeSinceLastInput";
		private static string s_WorkedTodayString = "WorkedToday";
		private static string s_IsStoppedString = "isStopped";


		#region DELEGATE
		public TimeSpan WorkingHours { get; private set; }
		public TimeSpan WorkingWeekHours { get; private set; }
		public TimeSpan OverTimeHours { get; private set; }
		public TimeSpan TimeSinceLastInput { get; private set; }
		public TimeSpan TimeInField { get; private set; }
		/// <summary>
		/// Example: 9h working hours, 2h in the field and 1h worked today leave 6h; TimeLeft adds
		/// overtime, so 30 minutes of overtime gives 6h30.
		/// </summary>
		public TimeSpan TimeNoOverTime => WorkingHours - TimeInField - _workedToday;
		public TimeSpan TimeLeft => TimeNoOverTime + OverTimeHours;
		public event Action onShiftUpdated;

		/// <summary>
		/// Compares the calendar dates of the stored work day and today.
		/// </summary>
		public bool IsNotSameDay => _workDate.Date != DateTime.Now.Date;
		#endregion

		private float _startTime;
		private bool _isStopped;

		private WorkDay _currentDay;
		private DateTime _workDate;
		public TimeSpan _workedToday;
		/// <summary>
		/// Time of day of the last counted stats update; Zero means there is none, which makes
		/// Continue and DoDeltaCalculation fetch the server total first.
		/// </summary>
		private TimeSpan _lastPinDropTime;
		public bool workingHoursCalculated = false;
		private Coroutine _statisticsCall;

		private void Awake()
		{
			if (!Instance)
			{
				Instance = this;
			}
			else
			{
				Destroy(gameObject);
			}
		}

		private IEnumerator Start()
		{
			// Indexes 5 and 6 get zero-length shifts at midnight; the rest run from
			// defaultStartHour for defaultShiftHours, e.g. 9:00 to 18:00. workDays needs at least
			// seven entries.
			for (int i = 0; i < 7; i++)
			{
            	workDays[i].workingShifts = new List<WorkShift>();
            	workDays[i].workingShifts.Add(new WorkShift
            	{
            		startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, (i >= 5) ? 0 : defaultStartHour, 0, 0),
            		endTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, (i >= 5) ? 0 : defaultShiftHours + defaultStartHour, 0, 0),
            	});
			}

			// Kept stopped so Update counts nothing until InitTime has decided the state.
			_isStopped = true;

			dormantSeconds = AppConfig.TimeExclusionInSecond;

			// UpdateLocalSave reads the login's user uuid, so it must wait until the API is ready.
			yield return new WaitUntil(() => API.SysalinAPI.IsReady);

			UpdateLocalSave();

			InitTime();
			// SetTimeInField only raises the value, so the server total replaces restored time
			// only when it is larger.
			SetTimeInField(SysalinStatisticsAPI.StatisticsData.IsNull() ? TimeSpan.Zero : SysalinStatisticsAPI.StatisticsData.Time);

			// InitTime may have loaded an older value from PlayerPrefs, so the config value is
			// applied again and stored for later runs.
			dormantSeconds = AppConfig.TimeExclusionInSecond;

			StatManager.OnStatsUpdated += ResetDormant;

			PlayerPrefs.SetInt("DormantSeconds", dormantSeconds);
		}
		private void OnDestroy()
		{
			// Instances destroyed in Awake as duplicates skip unsubscribing and saving.
			if (Instance != this)
				return;

			StatManager.OnStatsUpdated -= ResetDormant;
			ShiftControls.onPause.RemoveListener(SwitchPlayback);

			SaveData();
		}

		private void UpdateLocalSave()
		{
			var userId = API.SysalinAPI.LastLoginDetails.authResponse.UserUuid;
			s_WorkDateString = "workDate_" + userId;
			s_TimeInFieldString = "TimeInField_" + userId;
			s_TimeSinceLastInputString = "TimeSinceLastInput_" + userId;
			s_WorkedTodayString = "WorkedToday_" + userId;
			s_IsStoppedString = "isStopped_" + userId;
		}

		private void InitTime()
		{
			// First throws if no work day matches today's DayOfWeek.
			_currentDay = workDays.First((d) => d.day == DateTime.Now.DayOfWeek);
			WorkingHours = _currentDay.GetWorkingHours();

			WorkingWeekHours = TimeSpan.Zero;
			foreach (var wd in workDays)
			{
				WorkingWeekHours += wd.GetWorkingHours();
			}

			OverTimeHours = TimeSpan.FromHours(0);

			onShiftUpdated?.Invoke();

			TimeSpan timeOnTheServer = SysalinStatisticsAPI.StatisticsData.IsNull() ? TimeSpan.Zero : SysalinStatisticsAPI.StatisticsData.Time;

			TimeSinceLastInput = TimeSpan.Zero;

			if (PlayerPrefs.HasKey("DormantSeconds")) dormantSeconds = PlayerPrefs.GetInt("DormantSeconds", dormantSeconds);

			if (PlayerPrefs.HasKey(s_WorkDateString) && DateTime.TryParse(PlayerPrefs.GetString(s_WorkDateString), out _workDate))
			{
				// A new calendar day drops every saved counter and starts stopped from the server
				// total.
				if (IsNotSameDay)
				{
					TimeInField = timeOnTheServer;
					_lastPinDropTime = TimeSpan.Zero;
					TimeSinceLastInput = TimeSpan.Zero;
					_workedToday = TimeSpan.Zero;
					_isStopped = true;

				}
				else
				{
					if (PlayerPrefs.HasKey(s_TimeInFieldString) && TimeSpan.TryParse(PlayerPrefs.GetString(s_TimeInFieldString), out TimeSpan timeInField))
					{
						if (PlayerPrefs.HasKey(s_TimeSinceLastInputString) && TimeSpan.TryParse(PlayerPrefs.GetString(s_TimeSinceLastInputString), out TimeSpan timeSinceLastInput))
						{
							_lastPinDropTime = timeSinceLastInput;
							// The saved value is the time of day of the last input; saved 10:00
							// and now 10:20 gives 20 minutes.
							TimeSinceLastInput = DateTime.Now.TimeOfDay.Subtract(timeSinceLastInput);
						}

						if (PlayerPrefs.HasKey(s_IsStoppedString))
						{
							_isStopped = PlayerPrefs.GetInt(s_IsStoppedString) == 1;
							if (dormantSeconds > 0)
							{
								// Idle past the limit at load means the timer restarts stopped
								// with no pin drop reference.
								if (TimeSinceLastInput.TotalSeconds > dormantSeconds)
								{
									_isStopped = true;
									TimeSinceLastInput = TimeSpan.Zero;
									_lastPinDropTime = TimeSpan.Zero;
								}
							}

							if (!_isStopped)
							{
								// Also stops if the app was closed too long; saved 10:00, limit
								// 1800, now 10:40 gives 2400 s, so stopped.
								_isStopped = (DateTime.Now - _workDate).TotalSeconds > dormantSeconds;
							}
						}
						else
						{
							_isStopped = true;
						}

						TimeInField = timeInField;
						if (!_isStopped)
						{
							// Still running means the closed-app gap counts as field time; saved
							// 10:00 and now 10:10 adds 10 minutes.
							TimeInField += DateTime.Now - _workDate;
						}

						if (PlayerPrefs.HasKey(s_WorkedTodayString) && TimeSpan.TryParse(PlayerPrefs.GetString(s_WorkedTodayString), out TimeSpan workedToday))
						{
							_workedToday = workedToday;
							if (!_isStopped)
							{
								_workedToday += DateTime.Now - _workDate;
								// The timer resumes here only when a worked-today value was saved.
								Continue();
							}
						}
					}
					else
					{
						TimeInField = timeOnTheServer;
						TimeSinceLastInput = TimeSpan.Zero;
						_lastPinDropTime = TimeSpan.Zero;
						_workedToday = TimeSpan.Zero;
						_isStopped = true;
					}
				}
			}
			else
			{
				TimeInField = timeOnTheServer;
				TimeSinceLastInput = TimeSpan.Zero;
				_lastPinDropTime = TimeSpan.Zero;
				_workedToday = TimeSpan.Zero;
				_isStopped = true;
			}

			// The state is pushed to ShiftControls before subscribing, then a running timer asks
			// shiftControls to unpause.
			ShiftControls.IsPaused = _isStopped;

			ShiftControls.onPause.AddListener(SwitchPlayback);

			if (!_isStopped)
				shiftControls.TryUnPause();
			else TimeSinceLastInput = TimeSpan.Zero;
		}

		private void ResetDormant()
		{
			// Deltas are counted only while running and once StatManager is ready.
			if (_isStopped || !StatManager.IsInitialized)
				return;

			StartCoroutine(DoDeltaCalculation());
		}

		public void SetWorkDays(List<WorkDay> workDays)
		{
			// The flag stays false while the totals are being rebuilt; First throws if no day
			// matches today.
			workingHoursCalculated = false;
			this.workDays = workDays.ToArray();
			_currentDay = workDays.First((d) => d.day == DateTime.Now.DayOfWeek);
			WorkingHours = _currentDay.GetWorkingHours();

			WorkingWeekHours = TimeSpan.Zero;
			foreach (var wd in workDays)
			{
				WorkingWeekHours += wd.GetWorkingHours();
			}
			workingHoursCalculated = true;
			onShiftUpdated?.Invoke();
		}

		public void SwitchPlayback(bool isPaused)
		{
			if (isPaused)
			{
				PauseTime();
				return;
            }

			Continue();
		}

		private void Continue()
		{
			// With no reference, the server total is fetched first and _isStopped stays as it was
			// until DoStatisticsCall sets it false.
			if (_lastPinDropTime == TimeSpan.Zero)
			{
				_startTime = Time.unscaledTime;
				_statisticsCall = StartCoroutine(DoStatisticsCall());
				return;
			}

			_isStopped = false;
			_startTime = Time.unscaledTime;
		}
		private void PauseTime()
		{
			// Stops a pending fetch so it cannot mark the timer running after the pause.
			if (_statisticsCall != null)
			{
				StopCoroutine(_statisticsCall);
				_statisticsCall = null;
			}
			_isStopped = true;
			TimeSinceLastInput = TimeSpan.Zero;

			SaveData();
		}
		private IEnumerator DoStatisticsCall()
		{
			TimeSpan currentTime = DateTime.Now.TimeOfDay;

			yield return new WaitForSeconds(3);

			yield return SysalinStatisticsAPI.GetStatistics("today", "", "");

			TimeInField = SysalinStatisticsAPI.StatisticsData.IsNull() ? TimeSpan.Zero : SysalinStatisticsAPI.StatisticsData.Time;
			TimeSinceLastInput = TimeSpan.Zero;
			_lastPinDropTime = currentTime;
			_isStopped = false;

			// Saved at once so a restart can work out the time since this input.
			PlayerPrefs.SetString(s_TimeSinceLastInputString, currentTime.ToString());
		}

		private void Update()
		{
			if (_isStopped)
				return;

			// Unscaled time keeps Time.timeScale from changing the count; each frame adds the time
			// since the previous frame.
			TimeSinceLastInput += TimeSpan.FromSeconds(Time.unscaledTime - _startTime);
			_startTime = Time.unscaledTime;
			
			if (!shiftControls)
				return;

			if (dormantSeconds > 0)
			{
				if (TimeSinceLastInput.TotalSeconds > dormantSeconds)
				{
					// Clearing the reference makes the next Continue fetch the server total again.
					_lastPinDropTime = TimeSpan.Zero;
					shiftControls.SwitchPlayback();
				}
			}
		}

		private IEnumerator DoDeltaCalculation()
		{
			TimeSpan currentTime = DateTime.Now.TimeOfDay;

			// With no reference, the server total is fetched and now becomes the reference, so
			// this run adds a zero delta.
			if (_lastPinDropTime == TimeSpan.Zero || TimeSinceLastInput == TimeSpan.Zero)
			{
				yield return new WaitForSeconds(3);

				yield return SysalinStatisticsAPI.GetStatistics("today", "", "");

				TimeInField = SysalinStatisticsAPI.StatisticsData.IsNull() ? TimeSpan.Zero : SysalinStatisticsAPI.StatisticsData.Time;
				TimeSinceLastInput = TimeSpan.Zero;
				_lastPinDropTime = currentTime;
			}

			// Times of day, so an update across midnight wraps around to the next day.
			TimeSpan delta = currentTime - _lastPinDropTime;
			// Example: last drop 23:50 and now 00:10 gives -23:40, plus one day is 20 minutes.
			if (delta < TimeSpan.Zero)
				delta += TimeSpan.FromDays(1);

			// Fallback for when delta is problematic
			if (dormantSeconds > 0 && delta.TotalSeconds > dormantSeconds)
			{
				delta = TimeSpan.Zero;
			}

			TimeInField += delta;
			TimeSinceLastInput = TimeSpan.Zero;
			_lastPinDropTime = currentTime;

			PlayerPrefs.SetString(s_TimeSinceLastInputString, currentTime.ToString());
		}

		private void SaveData()
		{
			// Also moves _workDate to now; the last input is stored as a time of day, e.g. 14:00
			// with 15 idle minutes stores 13:45.
			_workDate = DateTime.Now;
			PlayerPrefs.SetString(s_WorkDateString, _workDate.ToString());
			PlayerPrefs.SetString(s_TimeInFieldString, TimeInField.ToString());
			PlayerPrefs.SetString(s_TimeSinceLastInputString, (_workDate.TimeOfDay.Subtract(TimeSinceLastInput)).ToString());
			PlayerPrefs.SetString(s_WorkedTodayString, _workedToday.ToString());
			PlayerPrefs.SetInt(s_IsStoppedString, _isStopped ? 1 : 0);
		}

		public void ResetOvertime()
		{
			OverTimeHours = TimeSpan.FromHours(0);
		}
		
		public void SetOvertimeMinutes(int minutes)
		{
			OverTimeHours = TimeSpan.FromMinutes(minutes);
		}

		public void OnExit()
		{
			// A stopped timer was already saved by PauseTime.
			if (_isStopped)
				return;

			SaveData();
		}

		public void OnPause()
		{
			SaveData();
		}

		public void OnUnPause()
		{ }

		public void ResetTimer()
		{
			_workedToday = TimeSpan.Zero;
			TimeInField = TimeSpan.Zero;
			SaveData();
		}

		public void SetTimeInField(TimeSpan timeInField) {

			// Only raises the value: 2h now and 1h30 given keeps 2h.
			if (TimeInField < timeInField)
				TimeInField = timeInField;
		}
		
	}
}
