/*
 * Fills one schedule row from a ScheduleAppointmentData: the title, a type label, a time label
 * split over two lines and a cleaned description. The header colors are chosen by comparing the
 * entry's hour with the current hour. The click action passed in runs from the row's button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace My_Day.Widget.Schedule
{
    public class ScheduleItemController : MonoBehaviour
    {
        #region Inspector
        [Header("For Header Label")]
        [SerializeField] private Image timeContainerImage;
        [SerializeField] private Image titleContainerImage;
        [SerializeField] private Color[] arrayOfColors;
        [Space(10)]
        [SerializeField] private TMP_Dropdown statusDropdown;

        [Space(10)]
        [Header("Data Fields")]
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text type;
        [SerializeField] private TMP_Text time;
        [SerializeField] private TMP_Text desc;
        [SerializeField] private Button button;
        #endregion


        
        public void SetData(ScheduleAppointmentData scheduleAppointmentData, Action onClick = null)
        {
            gameObject.name = scheduleAppointmentData.uuid;


            title.text = scheduleAppointmentData.title;
            type.text = scheduleAppointmentData.image;
            // The type label's parent is hidden when the image field contains "holiday" in any
            // letter case.
            type.transform.parent.gameObject.SetActive(!scheduleAppointmentData.image.Contains("holiday", StringComparison.InvariantCultureIgnoreCase));

            if (DateTime.TryParse(scheduleAppointmentData.date, out DateTime result))
            {
                LoadTimeColor(result);
            }
            else
            {
                Debug.Log("Unable to parse the datetime.");
            }

            // Splits at the first space. In "Sep 5, 10:00 AM" that space is at index 3, so the
            // newline goes after "Sep ". With no space, or only a leading one, the text is kept
            // whole.
            int spaceIndex = scheduleAppointmentData.date.IndexOf(" ", StringComparison.Ordinal);
            string timeString = scheduleAppointmentData.date;

            if (spaceIndex > 0)
            {
                timeString = scheduleAppointmentData.date.Insert(spaceIndex + 1, "\n"); // Insert "\n" right after "Sep 5,"
            }

            time.text = timeString;

            // Removes line-break tags and the word null together with a neighbouring space, so
            // "Main St null" becomes "Main St".
            string description = scheduleAppointmentData.subtitle.Replace("<br/>", "");
            description = description.Replace(" null", "");
            description = description.Replace("null ", "");
            desc.text = description;

            button.onClick.AddListener(() =>
            {
                onClick?.Invoke();
            });
        }

        public void LoadTimeColor(DateTime taskTime)
        {
            DateTime currTime = DateTime.Now;

            // Only the hour parts are compared, not the date or the minutes. A task at 14:50 when
            // the time now is 14:05 gets the present color, index 2.
            if (taskTime.TimeOfDay.Hours > currTime.TimeOfDay.Hours) // Future
            {
                // Color is a struct, so the time container keeps alpha 1 while the title gets 0.7;
                // the array element is left at 0.7 afterwards. The array needs at least three
                // colors.
                arrayOfColors[0].a = 1;
                timeContainerImage.color = arrayOfColors[0];
                arrayOfColors[0].a = 0.7f;
                titleContainerImage.color = arrayOfColors[0];
            }
            else if (taskTime.TimeOfDay.Hours < currTime.TimeOfDay.Hours) // Past
            {
                arrayOfColors[1].a = 1;
                timeContainerImage.color = arrayOfColors[1];
                arrayOfColors[1].a = 0.7f;
                titleContainerImage.color = arrayOfColors[1];
            }
            else // Present
            {
                arrayOfColors[2].a = 1;
                timeContainerImage.color = arrayOfColors[2];
                arrayOfColors[2].a = 0.7f;
                titleContainerImage.color = arrayOfColors[2];
            }
        }

        public void OnStatusSelected(int optionIndex)
        {
            var selectedOption = statusDropdown.options[optionIndex].text;
        }
    }
}
