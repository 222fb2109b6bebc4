/*
 * Loads the user's profile once the API reports ready, falling back to a copy cached in
 * PlayerPrefs. It applies the profile to the experience and speed toggles, both financial goal
 * widgets and the weekly work schedule held by TimeController, then caches the profile again and
 * initialises the schedule widget. Saving asks for confirmation first; a coroutine then builds a
 * JSON object from the widgets and TimeController and sends it through SysalinAPI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using API;
using Core;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Widgets;

namespace UI.Profile
{
    public class ProfileManager : MonoBehaviour
    {
        [SerializeField] private List<Toggle> expSelection, speedSelection;
        [SerializeField] private FinancialGoals financialGoals;
        [SerializeField] private FinancialGoals financialGoalsGameplan;
        [SerializeField] private KnockingSchedule knockingSchedule;

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            yield return SysalinAPI.GetProfile();
            yield return new WaitForSeconds(1);
            // A missing or JSON-null profile is treated as no connection, and the string cached at
            // the end of an earlier run is parsed in its place.
            bool isNull = SysalinAPI.profile == null || SysalinAPI.profile.IsNull;
            if (isNull) //if no connection, get profile data from playerprefs
            {
                SysalinAPI.profile = JSON.Parse(PlayerPrefs.GetString("profile"));
            }

            // Defaults and the setup prompt apply only to a fetched profile that is empty. A
            // fallback profile always takes the else branch, where each missing key falls back to
            // the first toggle or a zero goal.
            if (!isNull && SysalinAPI.profile.Count == 0)
            {
                yield return new WaitForSeconds(1);
                Notification.Instance.ShowMessage("Please, set up your goals and knocking schedule on Profile page");
                expSelection[0].isOn = true;
                speedSelection[0].isOn = true;
                financialGoals.SetGoal01(0f);
                financialGoalsGameplan.SetGoal01(0f);
            }
            else
            {
                if (SysalinAPI.profile.HasKey("financialGoals"))
                {
                    financialGoals.SetGoal(SysalinAPI.profile["financialGoals"].AsInt);
                    financialGoalsGameplan.SetGoal(SysalinAPI.profile["financialGoals"].AsInt);
                }
                else
                {
                    financialGoals.SetGoal01(0f);
                    financialGoalsGameplan.SetGoal01(0f);
                }

                if (SysalinAPI.profile.HasKey("experience"))
                {
                    // Stored experience is 1-based: 3 selects index 2. A 0 or non-numeric value
                    // gives -1 and is clamped to the first toggle, and values past the end pick
                    // the last toggle.
                    var exp = Mathf.Clamp(SysalinAPI.profile["experience"].AsInt - 1, 0, expSelection.Count - 1);
                    expSelection[exp].isOn = true;
                }
                else
                {
                    expSelection[0].isOn = true;
                }

                if (SysalinAPI.profile.HasKey("speed"))
                {
                    var speed = Mathf.Clamp(SysalinAPI.profile["speed"].AsInt - 1, 0, speedSelection.Count - 1);
                    speedSelection[speed].isOn = true;
                }
                else
                {
                    speedSelection[0].isOn = true;
                }


                if (SysalinAPI.profile.HasKey("knockingSchedule"))
                {
                    // Each abbreviated name from Helper.UsCulture builds one WorkDay. GetDayIndex
                    // maps the name through the invariant culture's list, so a name missing there
                    // yields -1.
                    string[] abbreviatedDayNames = Helper.UsCulture.DateTimeFormat.AbbreviatedDayNames;
                    List<WorkDay> workDaysTemp = new List<WorkDay>();
                    DateTime todayMidle = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    foreach (var dayName in abbreviatedDayNames)
                    {
                        WorkDay day = new WorkDay();
                        day.day = (DayOfWeek)GetDayIndex(dayName);
                        day.workingShifts = new List<WorkShift>();
                        // Day keys are the lowercased abbreviations, and each child of a day holds
                        // startTime and endTime strings.
                        if (SysalinAPI.profile["knockingSchedule"].HasKey(dayName.ToLower()))
                        {
                            foreach (var shift in SysalinAPI.profile["knockingSchedule"][dayName.ToLower()])
                            {
                                WorkShift workShift = new WorkShift();

                                TimeSpan startTimeSpan;
                                // A time that fails to parse becomes TimeSpan.Zero, which is
                                // midnight; "09:30" adds 9 h 30 min to today's midnight.
                                TimeSpan.TryParse((string)shift.Value["startTime"], out startTimeSpan);
                                TimeSpan endTimeSpan;
                                TimeSpan.TryParse((string)shift.Value["endTime"], out endTimeSpan);

                                workShift.startTime = todayMidle + startTimeSpan;
                                workShift.endTime = todayMidle + endTimeSpan;
                                day.workingShifts.Add(workShift);
                            }
                        }


                        workDaysTemp.Add(day);
                        // A day without shifts gets one zero-length midnight shift. Adding it
                        // after the day is listed still shows up in the list, because both hold
                        // the same shift list.
                        if (day.workingShifts.Count == 0)
                        {
                            var shift1 = new WorkShift();
                            shift1.startTime = todayMidle;
                            shift1.endTime = todayMidle;
                            day.workingShifts.Add(shift1);
                        }
                    }

                    // When the names start on Sunday, the list is rotated so Monday comes first
                    // and Sunday last; this indexing needs exactly seven days.
                    if (workDaysTemp[0].day == DayOfWeek.Sunday)
                    {
                        List<WorkDay> workDaysTemp2 = new List<WorkDay>
                    {
                        workDaysTemp[1],
                        workDaysTemp[2],
                        workDaysTemp[3],
                        workDaysTemp[4],
                        workDaysTemp[5],
                        workDaysTemp[6],
                        workDaysTemp[0]
                    };
                        workDaysTemp = workDaysTemp2;
                    }

                    TimeController.Instance.SetWorkDays(workDaysTemp);
                }
            }

            // Runs for fetched and fallback profiles alike, refreshing the cache that the next
            // offline start reads.
            PlayerPrefs.SetString("profile", SysalinAPI.profile.ToString());
            // Initialised after the schedule, if the profile had one, has been passed to
            // TimeController.
            knockingSchedule.Init();
        }

        private static int GetDayIndex(string dayNameAbbreviation)
        {
            return Array.IndexOf(CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames, dayNameAbbreviation);
        }

        public void SaveProfile()
        {
            Confirmation.Instance.CanConfirm("Save profile data?", SaveProfileInternal, null);
        }

        public void SaveProfileGameplan()
        {
            Confirmation.Instance.CanConfirm("Save financial data?",  SaveProfileInternalGameplan, null);
        }
        void SaveProfileInternal()
        {
            StartCoroutine(SaveProfileData());
        }

        void SaveProfileInternalGameplan()
        {
            StartCoroutine(SaveProfileDataGameplan());
        }

        IEnumerator SaveProfileData()
        {
            {
                // The edited schedule is pushed to TimeController first, because the JSON below is
                // built from TimeController.workDays.
                TimeController.Instance.SetWorkDays(knockingSchedule.GetSchedule());
            }
            JSONObject data = new JSONObject();
            // Toggle positions are saved 1-based to match the minus one applied on load. First
            // needs at least one toggle to be on and throws InvalidOperationException otherwise.
            data.Add("experience", expSelection.IndexOf(expSelection.First(e => e.isOn)) + 1);
            data.Add("financialGoals", (int)financialGoals.GetCurrentGoal());
            data.Add("speed", speedSelection.IndexOf(speedSelection.First(e => e.isOn)) + 1);

            foreach (var workDayKeyValuePair in TimeController.Instance.workDays)
            {
                // Each day key is the lowercase abbreviation at the DayOfWeek index: Monday is 1,
                // so it takes the name at index 1.
                string dayName = Helper.UsCulture.DateTimeFormat.AbbreviatedDayNames[(int)workDayKeyValuePair.day]
                    .ToLower();
                int shiftIndex = 0;
                foreach (var shift in workDayKeyValuePair.workingShifts)
                {
                    // SimpleJSON creates missing nodes once a value is added, giving schedule,
                    // then day, then shift index "0", "1" and so on, each with 24-hour HH:mm start
                    // and end times.
                    data["schedule"][dayName][shiftIndex.ToString()].Add("startTime",
                        shift.startTime.ToString("HH:mm"));
                    data["schedule"][dayName][shiftIndex.ToString()].Add("endTime", shift.endTime.ToString("HH:mm"));
                    shiftIndex++;
                }
            }

            yield return null;
            yield return SysalinAPI.SaveProfile(data);
        }

        
        IEnumerator SaveProfileDataGameplan()
        {

            GameplanDataManager.Instance.gameplanPanel.Hide();
            GameplanDataManager.Instance.loader.Open();
            {
                TimeController.Instance.SetWorkDays(knockingSchedule.GetSchedule());
            }
            JSONObject data = new JSONObject();
            // Only the gameplan widget's financial goal is sent, although the schedule is also
            // pushed to TimeController above.
            data.Add("financialGoals", (int)financialGoalsGameplan.GetCurrentGoal());

            yield return null;
            yield return SysalinAPI.SaveProfile(data);

            
            // After the save, waits for the gamification and statistics managers to report ready
            // before refreshing the gameplan data.
            yield return new WaitUntil(() => GamificationAlgorithmManager.Instance.gamificationInitialized);
            yield return new WaitUntil(() => CanvasStatisticsManager.Instance.canvasStatisticsUpdated);
            
            GameplanDataManager.Instance.RefreshGameplanData();
        }
    }
}
