/*
 * Shows a modal grid of bookable time slots for one week. Show resolves the assigned user's label,
 * resets to today and restarts LoadSlots, which writes the day headers, destroys the old rows,
 * awaits SysalinAPI.GetTimeSlots and builds one SchedulerRow for each hour that has data. Cells
 * are matched to slots by weekday, and only cells with free slots get a click listener. A click
 * marks the cell selected, decrements its count, raises onSlotSelected and closes the modal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using API;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;

namespace Scheduler
{
    public class MainScheduler : MonoBehaviour
    {
        #region Serialized fields

        [SerializeField] private UIModalTweenerController _uiModalTweenerController;
        [SerializeField] private GameObject _loadingObject;
        /// <summary>
        /// Date of the first column; the headers and each row's cells step forward one day per
        /// column from it.
        /// </summary>
        private DateTime _startDate;
        [SerializeField] private TMP_Text[] dates;
        [SerializeField] private TMP_Text assignedLabel;

        [SerializeField] private Transform contentParent;
        [SerializeField] private SchedulerRow rowPrefab;

        #endregion

        #region Private Fields

        /// <summary>
        /// Weeks away from today; NextButton and PrevButton recompute _startDate from DateTime.Now,
        /// not from the previous start.
        /// </summary>
        private int _offset;
        private Day _slot;
        private string _assigned;
        private string _zip;
        private string _additionalQuery;
        /// <summary>
        /// Clickable cells from the current load; DateSelected toggles selection across only these.
        /// </summary>
        private List<SchedulerSelect> _slots = new List<SchedulerSelect>();
        /// <summary>
        /// Kept so RestartLoad can stop a load in flight; otherwise two loads could add rows to the
        /// same parent.
        /// </summary>
        private Coroutine _loadRoutine;

        #endregion

        #region Public Events

        public event Action<Day> onSlotSelected;

        #endregion



        #region Private methods

        private IEnumerator LoadSlots(string assigned, string zip, string additionalQuery)
        {
            _loadingObject.SetActive(true);
            
            PopulateTopDates();
            ClearData();

            // The date goes out as yyyy-MM-dd, and the results are read afterwards from
            // SysalinAPI's static possibleTimeSlots and allSlots.
            yield return SysalinAPI.GetTimeSlots(_startDate.ToString("yyyy-MM-dd"), additionalQuery, assigned, zip);

            LoadTableContent();

            _loadingObject.SetActive(false);
        }

        private void ClearData()
        {
            foreach (Transform child in contentParent)
                Destroy(child.gameObject);
        }

        private void LoadTableContent()
        {
            // Flips once per built row, so the 2nd, 4th and later rows are highlighted; hours
            // skipped for lack of data don't flip it.
            var highLight = false;


            _slots.Clear();

            foreach (Hour hour in SysalinAPI.possibleTimeSlots)
            {
                if (hour == null) continue;


                var daySlots = SysalinAPI.allSlots.Where(s => s.hour.IsEqual(hour)).OrderBy(s => s.date)
                    .ToArray();

                if (daySlots.Length == 0)
                {
                    Debug.Log("no data");
                    continue;
                }

                var row = Instantiate(rowPrefab, contentParent);
                row.time.text = hour.GetParsedTime();

                var dateTime = _startDate;

                for (var c = 0; c < row.slots.Length; c++)
                {
                    row.slots[c].button.onClick.RemoveAllListeners();

                    // Matched by weekday only; because daySlots is ordered by date, the earliest
                    // slot on that weekday wins.
                    var slotDay = daySlots.FirstOrDefault(s => s.date.DayOfWeek == dateTime.DayOfWeek);

                    if (slotDay is null)
                    {
                        // The date still advances so later cells stay lined up with their header
                        // columns.
                        dateTime += TimeSpan.FromDays(1);
                        continue;
                    }

                    // Zero or negative counts show a dash and get no listener.
                    if (slotDay.slots <= 0)
                    {
                        row.slots[c].text.text = "-";
                    }
                    else
                    {
                        row.slots[c].Activate();
                        row.slots[c].day = slotDay;
                        row.slots[c].text.text = $"{slotDay.slots}";
                        // slotDay is a new variable on each pass, so each listener selects the Day
                        // of its own cell.
                        row.slots[c].button.onClick.AddListener(()=> DateSelected(slotDay));
                        _slots.Add(row.slots[c]);
                    }

                    dateTime += TimeSpan.FromDays(1);
                }

                if (highLight)
                {
                    row.Highlight();
                }

                highLight = !highLight;
            }
        }

        #endregion

        #region Public methods
        
        /// <summary>
        /// An assigned id not found in SysalinAPI.users is replaced by an empty string, so the load
        /// runs unfiltered and the label shows "All".
        /// </summary>
        public void Show(string assigned, string zip, string additionalQuery = "")
        {
            _uiModalTweenerController.Open();
            _slot = null;
            _offset = 0;
            _startDate = DateTime.Now;

            if (string.IsNullOrWhiteSpace(assigned))
            {
                assignedLabel.text = "All";
            }
            else
            {
                if (SysalinAPI.users.TryGetValue(assigned, out var user))
                {
                    assignedLabel.text = user.label;
                }
                else
                {
                    assignedLabel.text = "All";
                    assigned = String.Empty;
                }
            }

            _assigned = assigned;
            _zip = zip;
            _additionalQuery = additionalQuery;

            RestartLoad();
        }
        
        private void PopulateTopDates()
        {
            var start = _startDate;

            // Uses en-US month and day abbreviations whatever the device culture; each header is
            // "day month" above the weekday.
            var dateInfo = DateTimeFormatInfo.GetInstance(System.Globalization.CultureInfo.GetCultureInfo("en-US"));

            for (var i = 0; i < dates.Length; i++)
            {
                dates[i].text = $"{start.Day} {dateInfo.GetAbbreviatedMonthName(start.Month)}\n{dateInfo.GetAbbreviatedDayName(start.DayOfWeek)}";
                start += TimeSpan.FromDays(1);
            }
        }
        
        private void DateSelected(Day slot)
        {
            _slot = slot;

            foreach (var s in _slots)
            {
                // Compares Day references, so only the exact object behind the clicked cell is
                // selected.
                if (s.day == slot)
                {
                    s.Select();
                }
                else
                {
                    s.Deselect();
                }
            }

            OkClose();
        }

        private void OkClose()
        {
            if (_slot == null)
                return;

            // Decrements the same Day object held in SysalinAPI.allSlots; the grid shows the old
            // number until the next load.
            _slot.slots--;
            onSlotSelected?.Invoke(_slot);
            Close();
        }

        public void NextButton()
        {
            _offset++;
            // For example, _offset 2 puts the first column 14 days after now.
            _startDate = DateTime.Now + TimeSpan.FromDays(7) * _offset;
            RestartLoad();
        }

        public void PrevButton()
        {
            _offset--;
            _startDate = DateTime.Now + TimeSpan.FromDays(7) * _offset;
            RestartLoad();
        }

        private void RestartLoad()
        {
            if (_loadRoutine != null)
                StopCoroutine(_loadRoutine);
            _loadRoutine = StartCoroutine(LoadSlots(_assigned, _zip, _additionalQuery));
        }

        public void Close()
        {
            _uiModalTweenerController.Close();
            // Only the extra query is reset here; _assigned and _zip are replaced on the next
            // Show.
            _additionalQuery = "";
        }

        #endregion
    }
}
