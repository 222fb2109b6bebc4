/*
 * Drives the dashboard screen. It builds one filter chip per DashboardFilter and reloads the list
 * for the selected filter whenever a chip is clicked, the object is re-enabled, or a status update
 * is reported. Each load clears the handler, shows the loader, waits on the matching
 * SysalinMyDayAPI request, passes that API's static result to AppointmentsHandler.Load, and hides
 * the loader. Sort flips a sort flag and repeats the request for the date of the last load. Awake
 * must set the selected filter and date before Start's first load uses them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using My_Day.Widget.Chips;
using UI.Effects;
using UnityEngine;
using TMPro;

namespace My_Day.Widget.Dashboard
{
    public class MayDayDashboard : MonoBehaviour
    {
        [SerializeField] private AppointmentsHandler appointmentsHandler;
        [Header("Tasks")]
        [SerializeField] private UiFadeAlpha uiLoader;
        [SerializeField] private TMP_Text titleDateText;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private Widget.Chips.ChipManager chipManager;
        
        /// <summary>
        /// The first entry becomes the initial selection in Awake. Because the field is serialized,
        /// values set in the inspector replace these defaults.
        /// </summary>
        [SerializeField] private List<DashboardFilter> filters = new List<DashboardFilter>
        {
            new DashboardFilter{Name = "APPOINTMENTS", type = DashboardFilterType.APPOINTMENTS},
            new DashboardFilter{Name = "NEEDS UPDATE", type = DashboardFilterType.NEEDS_UPDATE},
            new DashboardFilter{Name = "TASKS", type = DashboardFilterType.TASKS},
            new DashboardFilter{Name = "FOLLOW UP", type = DashboardFilterType.FOLLOW_UP},
        };

        private Coroutine _coroutineLock;
        
        /// <summary>
        /// Unity calls OnEnable before Start on the first activation. This flag stays false until
        /// Start finishes, so that first OnEnable does not load a second time. Later re-enables do
        /// reload.
        /// </summary>
        [Space(10)] private bool _isInited = false;
        /// <summary>
        /// Reset to true by every load, so sorting always starts from the ascending request.
        /// </summary>
        private bool _isSortedAsc = true;
        /// <summary>
        /// Holds the date of the last load so that Sort re-requests the same day.
        /// </summary>
        private DateTime _selectedTime;
        private DateTime _selectedDate;
        private DashboardFilter _selectedFilter;
        
        private void Awake()
        {
            titleDateText.text = DateTime.Now.ToLongDateString();
            // Set once here to the current moment and passed to every load.
            _selectedDate = DateTime.Now;
            _selectedFilter = filters[0];
        }

        private void Start()
        {
            LoadFilters();
            LoadAppointments();
            SysalinMyDayAPI.onStatusUpdated += UpdateNeed;
            _isInited = true;
        }

        private void OnEnable()
        {
            if(!_isInited)
                return;
            LoadAppointments();
        }

        private void OnDestroy()
        {
            SysalinMyDayAPI.onStatusUpdated -= UpdateNeed;
        }

        /// <summary>
        /// Ignores which item changed and reloads the whole current list.
        /// </summary>
        private void UpdateNeed(string arg1, string arg2)
        {
            LoadAppointments();
        }

        private void LoadFilters()
        {
            var chips = new List<Widget.Chips.ChipData>();
            foreach (var filter in filters)
            {
                chips.Add(new Widget.Chips.ChipData(
                    chipText: filter.Name,
                    onClick: () =>
                    {
                        _selectedFilter = filter;
                        LoadAppointments();
                    }));
            }
            chipManager.CreateChips(chips);
        }
        /// <summary>
        /// Stopping this component's running coroutines first keeps an earlier load or sort from
        /// continuing and overwriting the list after a newer request.
        /// </summary>
        public void LoadAppointments() { StopAllCoroutines(); StartCoroutine(LoadAppointmentsInternal(_selectedDate)); }
        IEnumerator LoadAppointmentsInternal(DateTime date)
        {
            appointmentsHandler.Clear();
            uiLoader.Show();
            titleText.text = _selectedFilter.Name;
            _selectedTime = date;
            _isSortedAsc = true;
            // A filter type that matches no case loads nothing, but the loader is still hidden.
            switch (_selectedFilter.type)
            {
                case DashboardFilterType.APPOINTMENTS: 
                    yield return SysalinMyDayAPI.GetApptsData(date); 
                    appointmentsHandler.Load(SysalinMyDayAPI.apptData); 
                    break;
                case DashboardFilterType.TASKS: 
                    yield return SysalinMyDayAPI.GetTasksData(date); 
                    appointmentsHandler.Load(SysalinMyDayAPI.tsksData); 
                    break;
                case DashboardFilterType.FOLLOW_UP: 
                    yield return SysalinMyDayAPI.GetFollowUpData(date); 
                    appointmentsHandler.Load(SysalinMyDayAPI.followUpData); 
                    break;
                case DashboardFilterType.NEEDS_UPDATE: 
                    yield return SysalinMyDayAPI.GetNeedsUpdateData(date);
                    appointmentsHandler.Load(SysalinMyDayAPI.needsUpdateData); 
                    break;
            }
            uiLoader.Hide();
        }

        public void Sort() { StartCoroutine(SortData()); }

        IEnumerator SortData()
        {
            appointmentsHandler.Clear();
            uiLoader.Show();
            // After a load the flag is true, so the first Sort requests with false and the next
            // with true again.
            _isSortedAsc = !_isSortedAsc;
            switch (_selectedFilter.type)
            {
                case DashboardFilterType.APPOINTMENTS: 
                    yield return SysalinMyDayAPI.GetApptsData(_selectedTime, _isSortedAsc); 
                    appointmentsHandler.Load(SysalinMyDayAPI.apptData); 
                    break;
                case DashboardFilterType.TASKS: 
                    yield return SysalinMyDayAPI.GetTasksData(_selectedTime, _isSortedAsc); 
                    appointmentsHandler.Load(SysalinMyDayAPI.tsksData); 
                    break;
                case DashboardFilterType.FOLLOW_UP: 
                    yield return SysalinMyDayAPI.GetFollowUpData(_selectedTime, _isSortedAsc); 
                    appointmentsHandler.Load(SysalinMyDayAPI.followUpData); 
                    break;
                case DashboardFilterType.NEEDS_UPDATE: 
                    yield return SysalinMyDayAPI.GetNeedsUpdateData(_selectedTime, _isSortedAsc);
                    appointmentsHandler.Load(SysalinMyDayAPI.needsUpdateData); 
                    break;
            }
            uiLoader.Hide();
        }
    }
}
