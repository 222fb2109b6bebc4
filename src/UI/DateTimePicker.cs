/*
 * Drives a modal picker of scrolling wheels for either a time of day or a calendar date, and
 * returns the choice through a callback. SelectTime or SelectDate stores the callbacks and turns
 * on the matching input panel. It then seeds the shared year, month, day, hour, minute and AM-PM
 * fields from a starting DateTime, scrolls each wheel to it and shows the window. Each wheel
 * builds its items on demand from an index callback, and each snap callback writes the chosen
 * value back into those fields and recolors the shown items; the date wheels also recalculate the
 * valid day range and the date text. Apply turns the fields into a DateTime for the callback, and
 * both Apply and Cancel hide the window and drop the callbacks.
 */
using System;
using Core;
using DG.Tweening;
using SuperScrollView;
using TMPro;
using UI.Effects;
using UnityEngine;
using UnityEngine.Serialization;
using Helper = Utils.Helper;

namespace UI
{
    public class DateTimePicker : MonoBehaviour
    {
        /// <summary>
        /// Number of entries on the year wheel; with yearsOffset it fixes the range, e.g. 10 and 1
        /// in 2025 give 2024 through 2033.
        /// </summary>
        [SerializeField]
        private int yearsCount = 10;
        /// <summary>
        /// How many years before the current one the year wheel starts.
        /// </summary>
        [SerializeField]
        private int yearsOffset = 1;
        
        /// <summary>
        /// Set by the first picker to wake; later instances leave it pointing at that first one.
        /// </summary>
        public static DateTimePicker Instance;
        
        [SerializeField] private UiShowUpEffectBase mainWindow;
        [SerializeField] private Color baseColor;
        [SerializeField] private Color selectColor;
        [SerializeField] private ItemId labelPrefab;

        [Header("TimePicker")] 
        [SerializeField] private GameObject timeInput;
        [SerializeField] private LoopListView2 hoursScroll;
        [SerializeField] private HourMode hourMode;
        [SerializeField] private LoopListView2 minuteScroll;
        [SerializeField] private MinuteMode minuteMode;
        [SerializeField] private GameObject[] amPmObj;
        [SerializeField] private LoopListView2 amPmScroll;
        
        [Header("DatePicker")] 
        [SerializeField] private TMP_Text dateText;
        [SerializeField] private GameObject dateInput;
        [SerializeField] private LoopListView2 monthScroll;
        [SerializeField] private LoopListView2 daysScroll;
        [SerializeField] private LoopListView2 yearScroll;

        /// <summary>
        /// Added to each wheel's wrapped position, so month and day values start at 1 while hour
        /// and minute values start at 0.
        /// </summary>
        private int mFirstHour;
        private int mFirstMinute;
        private int mFirstMonth = 1;
        private int mFirstDay = 1;
        
        /// <summary>
        /// AM-PM item values are indexes into this array, so 0 means AM and 1 means PM throughout.
        /// </summary>
        private static string[] _amPmNames = {"AM", "PM"};
        private static string[] _monthNames = {"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};

        private Action<DateTime> _dateSelected;
        private Action _cancel;

        /// <summary>
        /// Seeds the wheels in SetInitDate and is rebuilt from the fields on every text update and
        /// on Apply.
        /// </summary>
        private DateTime _initDate;
        /// <summary>
        /// The hour is held in 24-hour form even in 12-hour mode, and _amPm says whether it is 12
        /// or later.
        /// </summary>
        private int _hour = 0, _amPm = 0;
        private int _minute = 0;
        private int _year;
        private int _month;
        private int _day;
        private int _daysInMonth;
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            
            // These defaults give the day callback a non-zero wrap length, and give DaysInMonth a
            // valid year and month before any date is seeded.
            _daysInMonth = 31;
            _year = 1970;
            _month = 1;
            
            hoursScroll.mOnSnapNearestChanged = OnHourSnapTargetChanged;
            // The hour, minute, month and day wheels pass -1 as the count, and their index
            // callbacks wrap negative and large indexes so these wheels scroll without end.
            hoursScroll.InitListView(-1, OnGetHoursByIndex);
            
            minuteScroll.mOnSnapNearestChanged = OnMinuteSnapTargetChanged;
            minuteScroll.InitListView(-1, OnGetMinutesByIndex);
            
            amPmScroll.mOnSnapNearestChanged = OnAmPmSnapTargetChanged;
            amPmScroll.InitListView(_amPmNames.Length, OnGetAmPmByIndex);
            
            yearScroll.mOnSnapNearestChanged = OnYearSnapTargetChanged;
            yearScroll.InitListView(yearsCount, OnGetYearIndex);
            
            monthScroll.mOnSnapNearestChanged = OnMonthsSnapTargetChanged;
            monthScroll.InitListView(-1, OnGetMonthsByIndex);
            
            daysScroll.mOnSnapNearestChanged = OnDaysSnapTargetChanged;
            daysScroll.InitListView(-1, OnGetDaysByIndex);
        }
        
        /// <summary>
        /// Maps index 0 to the current year minus yearsOffset and counts up one year per index; an
        /// index outside the range gives null, so no item is built.
        /// </summary>
        private LoopListViewItem2 OnGetYearIndex(LoopListView2 arg1, int index)
        {
            if (index < 0 || index > yearsCount)
            {
                return null;
            }
            
            LoopListViewItem2 item = yearScroll.NewListViewItem(yearScroll.ItemPrefabDataList[0].mItemPrefab.name);
            ItemId itemId = item.GetComponent<ItemId>();

            var yearVal = DateTime.Now.Year + index - yearsOffset;
            itemId.SetIdAndLabel(yearVal, yearVal.ToString());
            return item;
        }

        /// <summary>
        /// Builds one of the two AM-PM items, whose value is its index.
        /// </summary>
        private LoopListViewItem2 OnGetAmPmByIndex(LoopListView2 arg1, int index)
        {
            if (index < 0 || index > _amPmNames.Length - 1)
            {
                return null;
            }
            
            LoopListViewItem2 item = amPmScroll.NewListViewItem(amPmScroll.ItemPrefabDataList[0].mItemPrefab.name);
            ItemId itemId = item.GetComponent<ItemId>();
            itemId.SetIdAndLabel(index, _amPmNames[index]);
            return item;
        }
        /// <summary>
        /// Wraps the index into (int)minuteMode slots and scales by 60 divided by that count; if
        /// the mode's value were 4, indexes 0 to 3 would give 0, 15, 30 and 45, and index 4 would
        /// wrap to 0.
        /// </summary>
        private LoopListViewItem2 OnGetMinutesByIndex(LoopListView2 arg1, int index)
        {
            LoopListViewItem2 item = minuteScroll.NewListViewItem(minuteScroll.ItemPrefabDataList[0].mItemPrefab.name);
            ItemId itemId = item.GetComponent<ItemId>();
            
            int val;
            if (index >= 0)
            {
                val = index % (int)minuteMode;
            }
            else
            {
                // The C# remainder keeps the sign, so -1 maps to the last slot, -2 to the one
                // before it, and so on; e.g. with 4 slots, -1 gives 4 + 0 - 1 = 3.
                val = (int)minuteMode + (index + 1) % (int)minuteMode - 1;
            }
                
            val += mFirstMinute;
                
            val = val * (60 / (int)minuteMode);

            itemId.Value = val;
            itemId.SetIdAndLabel(val, $"{val:D2}");
            return item;
        }

        /// <summary>
        /// Wraps over _daysInMonth and adds mFirstDay; with 31 days, index 0 shows 01, index 30
        /// shows 31 and index -1 also shows 31.
        /// </summary>
        private LoopListViewItem2 OnGetDaysByIndex(LoopListView2 arg1, int index)
        {            
            LoopListViewItem2 item = daysScroll.NewListViewItem(daysScroll.ItemPrefabDataList[0].mItemPrefab.name);
            ItemId itemId = item.GetComponent<ItemId>();
            
            int val;
            if (index >= 0)
            {
                val = index % _daysInMonth;
            }
            else
            {
                val = _daysInMonth + (index + 1) % _daysInMonth - 1;
            }
            
            val += mFirstDay;

            itemId.Value = val;
            itemId.SetIdAndLabel(val, $"{val:D2}");
            return item;
        }

        /// <summary>
        /// Wraps over twelve months and adds mFirstMonth to give a 1-based month number, which is
        /// also the item value; index -1 gives 11 + 1 = 12, labelled from the last name.
        /// </summary>
        private LoopListViewItem2 OnGetMonthsByIndex(LoopListView2 arg1, int index)
        {
              
            LoopListViewItem2 item = monthScroll.NewListViewItem(monthScroll.ItemPrefabDataList[0].mItemPrefab.name);
            ItemId itemId = item.GetComponent<ItemId>();

            var monthNum = 0;
            if (index >= 0)
            {
                monthNum = index % _monthNames.Length;
            }
            else
            {
                monthNum = _monthNames.Length + (index + 1) % _monthNames.Length - 1;
            }
            
            monthNum += mFirstMonth;

            itemId.SetIdAndLabel(monthNum, _monthNames[monthNum - 1]);
            return item;
        }

        /// <summary>
        /// Stores the snapped year and then rechecks the day, since the year can change February's
        /// length from 29 to 28.
        /// </summary>
        private void OnYearSnapTargetChanged(LoopListView2 listView, LoopListViewItem2 item)
        {
            int currSnappedIndex = listView.GetIndexInShownItemList(item);
            // A negative result is taken as the item not being among the shown ones, so nothing
            // changes.
            if (currSnappedIndex < 0)
            {
                return;
            }

            ItemId chooseItem = item.GetComponent<ItemId>();
            _year = chooseItem.Value;
            
            UpdateDays();
            OnListViewSnapTargetChanged(listView, currSnappedIndex);
        }
        
        /// <summary>
        /// Recomputes the month length and clamps _day into it, so 31 in a 28-day month becomes 28.
        /// It then redraws the day items with the new wrap length, scrolls using the same _day - 2
        /// offset as SetInitDate and reads the day back from the snapped item.
        /// </summary>
        private void UpdateDays()
        {
            _daysInMonth = DateTime.DaysInMonth(_year, _month);
            _day = Mathf.Min(_day, _daysInMonth);
            
            // Must follow the _daysInMonth update, because OnGetDaysByIndex wraps by it.
            daysScroll.RefreshAllShownItem();
            daysScroll.MovePanelToItemIndex(_day - 2, 0);
            daysScroll.FinishSnapImmediately();
                    
            var currItem = daysScroll.GetShownItemNearestItemIndex(daysScroll.CurSnapNearestItemIndex);
            // With no day item near the snap point, the clamped _day is kept and only the text is
            // refreshed.
            if (currItem == null)
            {
                UpdateText();
                return;
            }
            
            ItemId chooseItem = currItem.GetComponent<ItemId>();
            _day = chooseItem.Value;
            UpdateText();
        }
        
        /// <summary>
        /// Like the year handler, rechecks the day against the new month length.
        /// </summary>
        private void OnMonthsSnapTargetChanged(LoopListView2 listView, LoopListViewItem2 item)
        {
            int currSnappedIndex = listView.GetIndexInShownItemList(item);
            if (currSnappedIndex < 0)
            {
                return;
            }

            ItemId chooseItem = item.GetComponent<ItemId>();
            _month = chooseItem.Value;
            UpdateDays();
            OnListViewSnapTargetChanged(listView, currSnappedIndex);
        }

        /// <summary>
        /// The DateTime constructor throws when the day is past the month's end, which is why
        /// UpdateDays clamps before calling this; the text shows weekday, full month, day and
        /// four-digit year in Helper.UsCulture.
        /// </summary>
        private void UpdateText()
        {
            _initDate = new DateTime(_year, _month, _day, _hour, _minute, 0);
            dateText.text = _initDate.ToString("dddd, MMMM d, yyyy", Helper.UsCulture);
        }

        private void OnDaysSnapTargetChanged(LoopListView2 listView, LoopListViewItem2 item)
        {
            int currSnappedIndex = listView.GetIndexInShownItemList(item);
            if (currSnappedIndex < 0)
            {
                return;
            }

            ItemId chooseItem = item.GetComponent<ItemId>();
            // Day item values already lie within the month, so no clamp is needed here.
            _day = chooseItem.Value;
            
            UpdateText();
            
            OnListViewSnapTargetChanged(listView, currSnappedIndex);
        }

        /// <summary>
        /// Switching AM/PM moves the 24-hour value by 12 only when it sits in the other half of the
        /// day: 9 becomes 21 on PM, 15 becomes 3 on AM, and a value already on the chosen side
        /// stays.
        /// </summary>
        private void OnAmPmSnapTargetChanged(LoopListView2 listView, LoopListViewItem2 item)
        {
            int currSnappedIndex = listView.GetIndexInShownItemList(item);
            if (currSnappedIndex < 0)
            {
                return;
            }

            ItemId chooseItem = item.GetComponent<ItemId>();
            _amPm = chooseItem.Value;
            
            if (_amPm == 0)
            {
                if (_hour >= 12)
                {
                    _hour -= 12;
                }
            }
            else
            {
                if (_hour < 12)
                {
                    _hour += 12;
                }
            }

            // Wraps a value of 24 back to midnight.
            if (_hour == 24)
            {
                _hour = 0;
            }
            
            OnListViewSnapTargetChanged(listView, currSnappedIndex);
        }
        
        private void OnMinuteSnapTargetChanged(LoopListView2 listView, LoopListViewItem2 item)
        {
            int currSnappedIndex = listView.GetIndexInShownItemList(item);
            if (currSnappedIndex < 0)
            {
                return;
            }

            ItemId chooseItem = item.GetComponent<ItemId>();
            _minute = chooseItem.Value;
            OnListViewSnapTargetChanged(listView, currSnappedIndex);
        }

        private void OnHourSnapTargetChanged(LoopListView2 listView, LoopListViewItem2 item)
        {
            int currSnappedIndex = listView.GetIndexInShownItemList(item);
            if (currSnappedIndex < 0)
            {
                return;
            }

            ItemId chooseItem = item.GetComponent<ItemId>();
            // In 24-hour mode the item value is the hour; in 12-hour mode 12 is added while PM is
            // selected, so item 3 with PM gives 15.
            _hour = hourMode == HourMode.Hours24 ? chooseItem.Value : (_amPm == 0 ? chooseItem.Value : (chooseItem.Value + 12));
            OnListViewSnapTargetChanged(listView, currSnappedIndex);
        }

        /// <summary>
        /// Wraps like the other endless wheels; in 12-hour mode hour 0 keeps the value 0 but is
        /// labelled 12.
        /// </summary>
        private LoopListViewItem2 OnGetHoursByIndex(LoopListView2 arg1, int index)
        {            
            LoopListViewItem2 item = hoursScroll.NewListViewItem(hoursScroll.ItemPrefabDataList[0].mItemPrefab.name);
            ItemId itemId = item.GetComponent<ItemId>();
            
            int val;
            if (index >= 0)
            {
                val = index % (int) hourMode;
            }
            else
            {
                val = (int) hourMode + (index + 1) % (int) hourMode - 1;
            }
                
            val += mFirstHour;
            int lVal = val;
            if (val == 0 && hourMode == HourMode.Hours12)
            {
                lVal = 12;
            }
            
            itemId.SetIdAndLabel(val, $"{lVal:D2}");
            return item;
        }

        /// <summary>
        /// Colors every shown item, giving selectColor only to the one at targetIndex within the
        /// shown list.
        /// </summary>
        private void OnListViewSnapTargetChanged(LoopListView2 listView, int targetIndex)
        {
            for (int i = 0; i < listView.ShownItemCount; ++i)
            {
                LoopListViewItem2 item = listView.GetShownItemByIndex(i);
                ItemId itemId = item.GetComponent<ItemId>();
                itemId.SetColor(i == targetIndex ? selectColor : baseColor);
            }
        }
        
        /// <summary>
        /// disableAmPm true selects 24-hour mode, otherwise 12-hour.
        /// </summary>
        public void SelectTime(bool disableAmPm, int hours, int minutes, Action<DateTime> timeSelected, Action cancel = null, MinuteMode minute = MinuteMode.Minute1)
        {
            SelectTime(hours, minutes, timeSelected, cancel, disableAmPm ? HourMode.Hours24 : HourMode.Hours12, minute);
        }

        /// <summary>
        /// The date part is today's, so only hours and minutes matter; DateTime throws if hours is
        /// outside 0..23 or minutes is outside 0..59.
        /// </summary>
        public void SelectTime(int hours, int minutes, Action<DateTime> timeSelected, Action cancel = null, HourMode hourAmPm = HourMode.Hours12, MinuteMode minute = MinuteMode.Minute1)
        {
            _cancel = cancel;
            _dateSelected = timeSelected;
            minuteMode = minute;
            hourMode = hourAmPm;
            
            timeInput.SetActive(true);
            dateInput.SetActive(false);
            
            // The AM-PM controls appear only in 12-hour mode.
            foreach (var o in amPmObj)
            {
                o.SetActive(hourMode == HourMode.Hours12);
            }
            
            _initDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hours, minutes, 0);
            
            SetInitDate();
            
            mainWindow.Show();
        }

        /// <summary>
        /// Copies _initDate into the fields and scrolls each wheel to an index one below the
        /// value's zero-based position; e.g. day 15 gives 15 - 1 - 1 = 13, and 15:00 in 12-hour
        /// mode gives hour index 3 - 1 = 2.
        /// </summary>
        private void SetInitDate()
        {
            _year = _initDate.Year;
            _day = _initDate.Day;
            _month = _initDate.Month;
            _hour = _initDate.Hour;
            _minute = _initDate.Minute;
            // Gives 0 for hours 0 to 11 and 1 for hours 12 to 23, matching the AM-PM item values.
            _amPm = _initDate.Hour / 12;
            
            int yearIndex = (_year - DateTime.Now.Year) + yearsOffset - 1;
            yearScroll.MovePanelToItemIndex(yearIndex, 0);
            
            int monthIndex = (_month - mFirstMonth) - 1;
            monthScroll.MovePanelToItemIndex(monthIndex, 0);
            
            int dayIndex = (_day - mFirstDay) - 1;
            daysScroll.MovePanelToItemIndex(dayIndex, 0);
            
            int hourIndex = (hourMode == HourMode.Hours12 ? _hour % 12 : _hour) - 1;
            hoursScroll.MovePanelToItemIndex(hourIndex, 0);
            
            int minuteIndex = _minute - 1;
            // Turns the minute into a slot index when the wheel steps by more than one minute.
            minuteIndex = GetClosestMinute(minuteIndex);
            minuteScroll.MovePanelToItemIndex(minuteIndex, 0);
            
            amPmScroll.MovePanelToItemIndex(_amPm, 0);

            // All wheels are snapped at once; UpdateDays then clamps the day, rereads it from the
            // day wheel and refreshes the date text.
            yearScroll.FinishSnapImmediately();
            monthScroll.FinishSnapImmediately();
            hoursScroll.FinishSnapImmediately();
            minuteScroll.FinishSnapImmediately();
            amPmScroll.FinishSnapImmediately();
            daysScroll.FinishSnapImmediately();
            
            UpdateDays();
        }

        /// <summary>
        /// For stepped modes, divides by the step, rounds and subtracts one: in 15-minute mode, 37
        /// arrives as 36, 36 / 15 = 2.4 rounds to 2, and the result is 1. One-minute mode passes
        /// the value through.
        /// </summary>
        private int GetClosestMinute(int initDateMinute)
        {
            switch (minuteMode)
            {
                case MinuteMode.Minute15:
                {
                    return Mathf.RoundToInt(initDateMinute / 15f) - 1;
                }
                case MinuteMode.Minute10:
                {
                    return Mathf.RoundToInt(initDateMinute / 10f) - 1;
                }
                case MinuteMode.Minute5:
                {
                    return Mathf.RoundToInt(initDateMinute / 5f) - 1;
                }
                default:
                {
                    return initDateMinute;
                }
            }
        }
        
        public void SelectDate(bool dayFirst, DateTime date, Action<DateTime> dateSelected, Action cancel = null)
        {
            timeInput.SetActive(false);
            dateInput.SetActive(true);
            
            _cancel = cancel;
            _dateSelected = dateSelected;

            _initDate = date;
            // dayFirst swaps the day and month wheels between sibling positions 0 and 2, which
            // changes their display order.
            daysScroll.transform.SetSiblingIndex(dayFirst ? 0 : 2);
            monthScroll.transform.SetSiblingIndex(dayFirst ? 2 : 0);
            
            SetInitDate();

            mainWindow.Show();
        }

        public void Apply()
        {
            // Built from the fields rather than taken from _initDate, so the last hour and AM-PM
            // snaps are included.
            _initDate = new DateTime(_year, _month, _day, _hour, _minute, 0);
            
            _dateSelected?.Invoke(_initDate);
            Back();
        }

        public void Cancel()
        {
            _cancel?.Invoke();
            Back();
        }

        /// <summary>
        /// Clearing the callbacks after hiding keeps a later Apply or Cancel from reaching a caller
        /// that has already had its answer.
        /// </summary>
        private void Back()
        {
            mainWindow.Hide();
            _cancel = null;
            _dateSelected = null;
        }
    }
}
