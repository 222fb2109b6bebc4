/*
 * Renders one dashboard row for an appointment, needs-update, follow-up or task item. Each Set
 * method fills the type, time and description labels, then calls FinishSetup. FinishSetup sets the
 * title, tints the header for items with a real date, hides the description box when it is blank,
 * and attaches the click action. Needs-update rows also subscribe to the static status event and
 * relabel themselves when their uuid is reported.
 */
using System;
using API;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace My_Day.Widget.Dashboard
{
    public class DashboardAppointmentsController : MonoBehaviour
    {
        [Header("For Header Label")]
        [SerializeField] private Image timeContainerImage;
        [SerializeField] private Image titleContainerImage;
        /// <summary>
        /// Needs at least three entries. Index 0 is used when the item's hour is later than now, 1
        /// when it is earlier, and 2 when it is the same hour.
        /// </summary>
        [SerializeField] private Color[] arrayOfColors;
        
        [Space(10)] [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text type;
        [SerializeField] private TMP_Text time;
        [SerializeField] private TMP_Text desc;
        [SerializeField] private Button button;

        private ItemDataBase _element;
        private string _uuid;

        private void FinishSetup(ItemDataBase appointmentItem, Action onClick)
        {
            _element = appointmentItem;
            title.text = _element.Name;
            // Dates before 2000 come from a failed parse, since TryParse leaves DateTime.MinValue
            // (year 1); only rows with a real date get LoadTimeColor.
            if (_element.Date.Year >= 2000)
                LoadTimeColor(_element.Date);
            // Reads desc.text, so every Set method assigns the description before calling
            // FinishSetup. Blank text, including a null task description, hides the description's
            // parent object.
            desc.transform.parent.gameObject.SetActive(!string.IsNullOrWhiteSpace(desc.text));
            button.onClick.AddListener(() =>
            {
                // A null onClick makes the button do nothing.
                onClick?.Invoke();
            });
        }
        public void SetAppointments(AppointmentItemData appointmentItem, Action onClick = null)
        {
            // A year below 2000 means the date failed to parse, so placeholder dashes are shown.
            // Otherwise two lines are shown: a short date (flag false) and the time.
            time.text = appointmentItem.Date.Year < 2000 ? " --:-- \n --/--/----" : $"{Utils.Helper.FormatDateShort(appointmentItem.Date, false)}\n{Utils.Helper.FomatedTime(appointmentItem.Date)}";
            type.text = "Appt";
            desc.text = string.Empty;
            FinishSetup(appointmentItem, onClick);
        }
        public void SetNeedsUpdate(NeedsUpdateItemData needsUpdateItem, Action onClick = null)
        {
            // The event is static, so this row stays referenced by it until OnDestroy removes the
            // handler.
            SysalinMyDayAPI.onStatusUpdated += UpdateNeedStatus;
            _uuid = needsUpdateItem.Uuid;
            type.text = needsUpdateItem.apptStatus;
            desc.text = string.Empty;
            time.text = 
                needsUpdateItem.Date.Year < 2000 ? "--- -- \n----"
                : $"{Utils.Helper.FormatDateShort(needsUpdateItem.Date, true)}";
            FinishSetup(needsUpdateItem, onClick);
        }

        private void UpdateNeedStatus(string uuid, string status)
        {
            // Reports for other items are ignored. Only the type label changes; the date and title
            // keep their values.
            if (string.IsNullOrWhiteSpace(uuid) || _uuid != uuid)
                return;
            type.text = status;
        }

        private void OnDestroy()
        {
            // Only SetNeedsUpdate assigns _uuid, so only rows that subscribed go on to
            // unsubscribe.
            if (string.IsNullOrWhiteSpace(_uuid))
                return;
            SysalinMyDayAPI.onStatusUpdated -= UpdateNeedStatus;
        }
        
        public void SetFollowUp(FollowUpItemData followUpItem, Action onClick = null)
        {
            type.text = "Follow Up";
            time.text = followUpItem.Date.Year < 2000 ? " --:-- \n --/--/----" : $"{Utils.Helper.FormatDateShort(followUpItem.Date, false)}\n{Utils.Helper.FomatedTime(followUpItem.Date)}";
            desc.text = string.Empty;
            FinishSetup(followUpItem, onClick);
        }

        public void SetTasks(TasksItemData tasksItem, Action onClick = null)
        {
            desc.text = tasksItem.Descr;
            type.text = "Task";
            time.text = 
                tasksItem.Date.Year < 2000 ? "--- -- \n----"
                    : $"{Utils.Helper.FormatDateShort(tasksItem.Date, true)}";
            FinishSetup(tasksItem, onClick);
        }

        /// <summary>
        /// Compares only the hour components and ignores the day. For example, an item at 09:45
        /// with the clock at 14:10 gives 9 &lt; 14, so entry 1 is used. An item at 14:05 with the
        /// clock at 14:50 is in the same hour, so entry 2 is used. The title takes the same color
        /// with its alpha multiplied by 0.7, so alpha 1 becomes 0.7.
        /// </summary>
        private void LoadTimeColor(DateTime taskTime)
        {
            var _currTime = DateTime.Now;
            
            if ((taskTime.TimeOfDay.Hours) > _currTime.TimeOfDay.Hours)
            {
                timeContainerImage.color = arrayOfColors[0];
                titleContainerImage.color = arrayOfColors[0] * new Color(1, 1, 1, 0.7f);
            }
            else if ((taskTime.TimeOfDay.Hours) < _currTime.TimeOfDay.Hours)
            {
                timeContainerImage.color = arrayOfColors[1];
                titleContainerImage.color = arrayOfColors[1] * new Color(1, 1, 1, 0.7f);
            }
            else
            {
                timeContainerImage.color = arrayOfColors[2];
                titleContainerImage.color = arrayOfColors[2] * new Color(1, 1, 1, 0.7f);
            }
        }
    }
}
