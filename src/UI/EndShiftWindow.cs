/*
 * Fills the end-of-shift summary each time the window is enabled and plays its open animation.
 * Steps and calories come from the location controller, time in field from TimeController, and the
 * other counts from StatManager. Each value gets its own coroutine, and they all count up from
 * zero over animationDuration in parallel. Opening and closing go to an EndShiftWindowAnimation on
 * the same object, which receives the stat blocks in Awake.
 */
using System;
using System.Collections;
using System.Linq;
using Core;
using Map;
using TMPro;
using UnityEngine;

namespace UI
{
    public class EndShiftWindow : MonoBehaviour
    {
        [SerializeField] LocationController _locationController;
        [SerializeField] TodayCardController _todayController;
        [SerializeField] TMP_Text stepsText;
        [SerializeField] TMP_Text timeInFieldText;
        [SerializeField] TMP_Text doorsKnockedText;
        [SerializeField] TMP_Text salesText;
        [SerializeField] TMP_Text caloriesText;
        [SerializeField] TMP_Text DoorsPerHourText;
        [SerializeField] TMP_Text Sites;
        [SerializeField] TMP_Text AppointmentText;
        [SerializeField] float animationDuration;
        [SerializeField] EndShiftStatBlock[] arrayOfStatContainers = new EndShiftStatBlock[0];

        EndShiftWindowAnimation endShiftWindowAnimation;

        private void Awake()
        {
            // This requires an EndShiftWindowAnimation on this GameObject. Awake runs before the
            // first OnEnable, so it is set up before Open is called.
            endShiftWindowAnimation = GetComponent<EndShiftWindowAnimation>();
            endShiftWindowAnimation.Setup(arrayOfStatContainers);
        }

        private void OnEnable()
        {
            FillData();
            endShiftWindowAnimation.Open();
        }

        private void FillData()
        {
            StartCoroutine(AnimateNumber(stepsText, _locationController.CurrentSteps, "0", ""));
            StartCoroutine(AnimateNumber(caloriesText, _locationController.Calories, "0", " kcal"));
            StartCoroutine(AnimateTime(timeInFieldText, (float)TimeController.Instance.TimeInField.TotalSeconds));
            StartCoroutine(AnimateNumber(doorsKnockedText, StatManager.Instance.GetStatVal("DoorsKnocked"), "0", ""));
            StartCoroutine(AnimateNumber(salesText, StatManager.Instance.GetStatVal("Sales"), "0", ""));
            StartCoroutine(AnimateNumber(AppointmentText, StatManager.Instance.GetStatVal("Appointments"), "0", ""));
            StartCoroutine(AnimateNumber(Sites, StatManager.Instance.GetStatVal("Sits"), "0", ""));
            StartCoroutine(AnimateNumber(DoorsPerHourText, StatManager.Instance.GetStatValPerHour("DoorsKnocked"), "0", ""));
        }

        private IEnumerator AnimateNumber(TMP_Text text, float targetNumb, string displayFormat, string addInTheEnd)
        {
            float current = 0;

            while (current < .99f)
            {
                // Progress grows by deltaTime over animationDuration: with 2 s and a target of
                // 500, the text reads about 250 after 1 s. The "0" format rounds to a whole
                // number.
                current += Time.deltaTime / animationDuration;
                text.text = Mathf.Lerp(0, targetNumb, current).ToString(displayFormat) + addInTheEnd;
                yield return null;
            }

            // The loop stops at 0.99 progress, so this final write shows the exact target.
            text.text = targetNumb.ToString(displayFormat) + addInTheEnd;
        }

        private IEnumerator AnimateTime(TMP_Text text, float seconds)
        {
            float current = 0;
            TimeSpan animTime = TimeSpan.Zero;

            while (current < .99f)
            {
                current += Time.deltaTime / animationDuration;
                // Mathf.Max keeps each part from going negative, so a negative duration shows as
                // zeros.
                animTime = TimeSpan.FromSeconds(Mathf.Lerp(0, seconds, current));
                
                // Hours count whole days too: 90000 seconds displays as 25:00:00.
                text.text =
                    $"{Mathf.Max((int)animTime.TotalHours,0):00}:{Mathf.Max(animTime.Minutes,0):00}:{Mathf.Max(animTime.Seconds,0):00}";
                yield return null;
            }

            animTime = TimeSpan.FromSeconds(seconds);
            text.text =
                $"{Mathf.Max((int)animTime.TotalHours, 0):00}:{Mathf.Max(animTime.Minutes, 0):00}:{Mathf.Max(animTime.Seconds, 0):00}";
        }

        public void Close()
        {
            endShiftWindowAnimation.Close();
        }
    }
}
