/*
 * Drives a list of pins, appointments and areas tied to the map, in the Marker, MarkerLocal, Area
 * and AreaLocal modes: remote modes page rows in from SysalinListAPI, and local modes rebuild rows
 * from the markers, appointments and areas enabled on the map. Each mode keeps a cache of rows
 * keyed by uuid in _scrolls. ApplyFilter copies the rows that pass every quick-filter predicate
 * into _scrollsDisplay, which LoopListView2 reads by index through OnGetItemByIndex. Filter,
 * search and map events do not reload directly: Search and SetUpdate only raise flags, and
 * LateUpdate turns them into a remote request or a local rebuild. Remote requests go through
 * TrySendSearchCommand, which skips a request whose key matches the last one sent, and replies
 * arrive through onPinListRecieved into LoadNewPins. The selection is an index into the display
 * list and is kept in step with map selections in both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Map;
using Markers;
using ListScreen;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Orientation;
using Sysalin.Maps;
using SuperScrollView;
using TMPro;
using Utils;
using Widgets;
using Helper = Utils.Helper;
using Math = System.Math;
using Random = UnityEngine.Random;

namespace Core
{
    public class ListController : MonoBehaviour
    {
        [SerializeField] private ActionScreenLoader actionScreen;
        /// <summary>
        /// Recycling list view. It asks OnGetItemByIndex for each row that comes into view and
        /// keeps only the shown items, so per-row state must come from _scrollsDisplay and
        /// _currentSelection.
        /// </summary>
        [SerializeField] private LoopListView2 listView;
        [SerializeField] private TabToggle tabToggle;
        [SerializeField] private CanvasToScreenPosition rect;
        [SerializeField] private Toggle localToggle;
        [SerializeField] public TMP_Text totalText;
        /// <summary>
        /// Indexed by the searchType dropdown's value. Start fills the dropdown from these labels
        /// in the same order, so option i's value is the field key used for searching.
        /// </summary>
        [SerializeField] private List<DropDownOption> searchOptions;
        [SerializeField] private TMP_Dropdown searchType;
        [SerializeField] private AreaInteraction areaInteraction;
        [SerializeField] private ApptSpawner apptSpawner;
        [SerializeField] private Appt3dEdit apptEdit;
        [SerializeField] private MarkerSpawner _markerSpawner;
        [SerializeField] private MarkerEdit markerEdit;
        [SerializeField] private MapMover mapMover;
        [SerializeField] private MarkerData markerData;
        [SerializeField] private AreaData areaData;
        [SerializeField] private QuickFilter quickFilter;
        [SerializeField] private MyAreasWidget myAreas;
        [SerializeField] private ApptFilter apptFilter;
        [SerializeField] private UiShowUpEffectBase loading;
        [SerializeField] private UiShowUpEffectBase empty;
        /// <summary>
        /// Shown in marker modes and hidden in area modes. FillMarkers activates these and
        /// FillAreas deactivates them, and areasModeShow is flipped the opposite way.
        /// </summary>
        [SerializeField] private GameObject[] areasModeHide;
        [SerializeField] private GameObject[] areasModeShow;
        [SerializeField, Space(10)] private AreaSpawner _areaSpawner;
        [SerializeField] private FilterPopupOld filterPopupOld;
        [SerializeField] private FilterController filterController;
        [SerializeField] private PathManager.PathManager pathManager;
        [SerializeField] private GameObject loadingScreen;

        /// <summary>
        /// Item count given to InitListView in Start. The real count is set later by
        /// SetListItemCount in UpdateListView, and OnGetItemByIndex returns null for indexes past
        /// the display list.
        /// </summary>
        public int mTotalDataCount = 10000;
        /// <summary>
        /// Per-mode cache of every row fetched or collected. It is keyed by uuid, so a later page,
        /// an appointment or a saved edit for the same uuid replaces or merges into one row instead
        /// of adding another.
        /// </summary>
        private Dictionary<ListMode, Dictionary<string, TScroll>> _scrolls;
        /// <summary>
        /// Per-mode rows that passed ApplyFilter, in display order. List indexes and
        /// _currentSelection are positions in this list, so they go stale whenever ApplyFilter
        /// rebuilds it.
        /// </summary>
        private Dictionary<ListMode, List<TScroll>> _scrollsDisplay;
        [SerializeField] private ListMode _listMode;
        private bool _areasInited;
        /// <summary>
        /// Set true once a page reply has been merged. LoadNextPage clears it while a request is
        /// pending, so scrolling cannot queue several pages at once.
        /// </summary>
        private bool _canLoadNext;
        /// <summary>
        /// One-based page of the current remote query. It is reset to 1 whenever the query changes.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Search key of the last request sent. TrySendSearchCommand skips a request whose key
        /// equals it, so writing any other string here forces the next request through.
        /// </summary>
        private string _searchField;
        private bool _needUpdate;
        private bool _isInited;
        private bool _acending;
        /// <summary>
        /// Index into the current display list of the selected row, or -1 when nothing is selected.
        /// </summary>
        private int _currentSelection = -1;
        /// <summary>
        /// Set by Search and consumed once in LateUpdate. Several filter changes in one frame
        /// therefore lead to a single SearchInternal call.
        /// </summary>
        private bool _needSearch;
        /// <summary>
        /// Unscaled time of the last forced paging reset. It allows a retry of a stalled page at
        /// most every 3 seconds.
        /// </summary>
        private float _time;
        /// <summary>
        /// Page sizes sent to the list API for marker and area queries.
        /// </summary>
        private int _markersPerPage = 30;
        private int _areasPerPage = 15;

        public static event Action OnListViewEnable;
        public static event Action OnListViewDisable;

        private void Awake()
        {
            // One cache dictionary and one display list are created for each ListMode value, so
            // every _scrolls[_listMode] and _scrollsDisplay[_listMode] lookup finds an entry. The
            // cast of i assumes the enum values run from 0 with no gaps.
            _scrolls = new Dictionary<ListMode, Dictionary<string, TScroll>>();
            for (var i = 0; i < Enum.GetNames(typeof(ListMode)).Length; i++)
            {
                _scrolls.Add((ListMode)i, new Dictionary<string, TScroll>());
            }
            
            _scrollsDisplay = new Dictionary<ListMode, List<TScroll>>();
            for (var i = 0; i < Enum.GetNames(typeof(ListMode)).Length; i++)
            {
                _scrollsDisplay.Add((ListMode)i, new List<TScroll>());
            }

            // Saves, selections and deletions made elsewhere reach the list through these events.
            // The selection handler SelectInTeList is overloaded for Marker3d and Appt3d.
            MarkerData.OnMarkerSave += UpdateCard;
            areaData.onAreaSave += UpdateCard;
            markerEdit.onMarkerSelect += SelectInTeList;
            apptEdit.onApptSelect += SelectInTeList;
            markerEdit.onMarkerDelete += UpdateList;
            areaInteraction.onAreaDelete += UpdateList;
            // Remote pages arrive through this static event after the coroutine started in
            // TrySendSearchCommand has run.
            API.SysalinListAPI.onPinListRecieved += LoadNewPins;
            // Starts in ascending order. This also runs UpdateList, which flags a refresh and
            // requests a search.
            SetAscending();
        }

        private void OnEnable()
        {
            // These flags are set before the _isInited check, so they hold even on the first
            // enable, before Start has wired the filters.
            OrientationManager.OnOrientationChangeDealyed += OnOrientationChange;
            quickFilter.IsList = true;
            pathManager.isInListMode = true;
            OnListViewEnable?.Invoke();
            // Until Start has wired the filters and the list view, only the flags above are set.
            // Start calls OnEnable itself once it is done.
            if (!_isInited) return;
            UpdatePath();
            // Area modes use only the assigned-user filter. Marker modes reapply every marker
            // filter, and each of those requests a search and a redraw.
            if (_listMode is ListMode.Area or ListMode.AreaLocal)
            {
                UpdateFilterAssignedToUserId();
            }
            else
            {
                UpdateFilterAppt();
                UpdateFilterJob();
                UpdateMyDayJob();
                UpdateFilterSalesUserId();
                UpdateFilterUserId();
                UpdateFilterPinType();
                UpdateDates();
            }

            // Loads the current mode only if its cache is empty, so returning to the list keeps
            // earlier results.
            TryToFillList();
            MapGesturesController.Instance.Redraw();
        }

        private void OnDisable()
        {
            OrientationManager.OnOrientationChangeDealyed -= OnOrientationChange;
            quickFilter.IsList = false;
            // When a non-marker filter is active on exit from the list, SwitchAll(true) turns
            // every quick toggle back on.
            if (quickFilter.HasAnyNotMarkerFilter)
            {
                quickFilter.SwitchAll(true);
            }

            pathManager.isInListMode = false;
            OnListViewDisable?.Invoke();
            pathManager.ClearPath();
            // Everything after this uses the map. Without an OnlineMaps instance, the setter
            // filter and the date ranges are left as they were.
            if (!OnlineMaps.instance) return;
            quickFilter.SetSetterFilter(new List<string>());
            quickFilter.ResetApptDates();
            quickFilter.ResetCreateDates();
            quickFilter.ResetCustDates();
            MapGesturesController.Instance.Redraw();
        }

        private void OnOrientationChange(OrientationType type)
        {
            // A rotation changes item sizes, so the view is reset and all shown items are rebuilt.
            listView.ResetListView(true);
            listView.RefreshAllShownItem();
        }

        private void UpdateList(string uuid)
        {
            // Ignored while the list object is inactive. The string is stored as the last search
            // key, so it no longer matches GetSearchData, and the next TrySendSearchCommand sends
            // even when the filters are unchanged.
            if (!gameObject.activeSelf) return;
            SetUpdate();
            _searchField = uuid;
            Search();
        }

        public void SetAscending()
        {
            _acending = true;
            UpdateList();
        }

        public void SetDescending()
        {
            _acending = false;
            UpdateList();
        }

        /// <summary>
        /// Handles an area save. It selects the saved area's row, pushes the new data into its
        /// spawned area if one exists, then refilters and redraws the shown rows. Marker modes
        /// ignore it.
        /// </summary>
        private void UpdateCard(AreaScroll areaData)
        {
            switch (_listMode)
            {
                case ListMode.Area:
                case ListMode.AreaLocal:
                    TrySetSelected(areaData.uuid);
                    if (_areaSpawner.Areas.ContainsKey(areaData.uuid))
                    {
                        _areaSpawner.Areas[areaData.uuid].UpdateData(areaData);
                    }

                    ApplyFilter();
                    listView.RefreshAllShownItem();
                    break;
            }
        }

        private IEnumerator Start()
        {
            // The dropdown options are built from searchOptions in order, so the dropdown value
            // doubles as an index into searchOptions elsewhere.
            searchType.ClearOptions();
            var options = new List<string>();
            foreach (var option in searchOptions)
            {
                options.Add(option.label);
            }

            searchType.AddOptions(options);
            searchType.onValueChanged.AddListener(
                (int arg0) =>
                {
                    Search();
                });
            searchType.SetValueWithoutNotify(0);

            // The toggle is set without notify to match the serialized mode. It is then wired to
            // SwitchLocal, so later changes switch between a remote mode and its local
            // counterpart.
            localToggle.SetIsOnWithoutNotify(_listMode is ListMode.MarkerLocal or ListMode.AreaLocal);
            localToggle.onValueChanged.AddListener(SwitchLocal);

            apptFilter.AllData = true;
            // The list view starts with the placeholder count and the item callback.
            // UpdateListView sets the real count later.
            listView.InitListView(mTotalDataCount, OnGetItemByIndex);
            // Panning or zooming only flags a local rebuild. LateUpdate applies it after touches
            // end.
            OnlineMaps.instance.OnChangePosition += SetUpdate;
            OnlineMaps.instance.OnChangeZoom += SetUpdate;
            // Each filter reloads through its own handler. start_date also triggers a search when
            // its popup closes.
            filterController.GetFilter("pins1").OnValueChangeInstaReload += UpdateFilterPinType;
            filterController.GetFilter("uuid_setter").OnValueChangeInstaReload += UpdateFilterUserId;
            filterController.GetFilter("uuid_sales").OnValueChangeInstaReload += UpdateFilterSalesUserId;
            filterController.GetFilter("uuid_assigned").OnValueChangeInstaReload +=
                UpdateFilterAssignedToUserId;
            filterController.GetFilter("uuid_team").OnValueChangeInstaReload += UpdateFilterTeamsUserId;
            filterController.GetFilter("appt").OnValueChangeInstaReload += UpdateFilterAppt;
            filterController.GetFilter("jobs").OnValueChangeInstaReload += UpdateFilterJob;
            filterController.GetFilter("myDay").OnValueChangeInstaReload += UpdateMyDayJob;
            filterController.GetFilter("search").OnValueChangeInstaReload += Search;
            filterController.GetFilter("start_date").OnValueChangeInstaReload += UpdateDates;
            filterController.GetFilter("start_date").OnClose += Search;
            _isInited = true;

            // Start opens in marker mode whatever the serialized value is. After a 0.2 second wait
            // it runs the full enable path by hand and selects the first tab.
            _listMode = ListMode.Marker;
            yield return new WaitForSeconds(0.2f);
            OnEnable();
            tabToggle.Select(0);
        }

        /// <summary>
        /// Reapplies all four date bounds to the quick filter. It then requests a search, refilters
        /// the cached rows, rebuilds the path and redraws.
        /// </summary>
        private void UpdateDates()
        {
            SetStartDateInternal();
            SetEndDateInternal();
            SetStartApptDateInternal();
            SetEndApptDateInternal();
            Search();
            UpdateListView();
            UpdatePath();
            MapGesturesController.Instance.Redraw();
        }

        /// <summary>
        /// A path is drawn only for one setter on a single day: exactly one uuid_setter value and
        /// equal, non-blank start and end dates, with the day passed as its end-of-day
        /// milliseconds. Two setters, or a range running from one day to the next, clear the path.
        /// </summary>
        private void UpdatePath()
        {
            var setters = filterController.GetFilter("uuid_setter").GetValue();
            var startDate = filterController.GetFilter("start_date").GetFirstValue();
            var endDate = filterController.GetFilter("end_date").GetFirstValue();
            if (setters.Count == 1
                && !string.IsNullOrWhiteSpace(startDate)
                && !string.IsNullOrWhiteSpace(endDate)
                && startDate == endDate)
            {
                pathManager.InitPath(setters[0], Helper.GetMillisecondsDateEndDay(startDate));
            }
            else
            {
                pathManager.ClearPath();
            }
        }

        private void SetEndApptDate()
        {
            SetEndApptDateInternal();
            UpdateListView();
            MapGesturesController.Instance.Redraw();
        }

        private void SetEndApptDateInternal()
        {
            // An empty or unparseable end date falls back to 100 years from now, which leaves the
            // appointment range with no practical upper bound.
            if (!DateTime.TryParse(
                    filterController
                        .GetFilter("appt_end_date")
                        .GetFirstValue(),
                    Helper.UsCulture,
                    DateTimeStyles.None,
                    out var date))
            {
                date = DateTime.Now;
                date = date.AddYears(100);
            }

            quickFilter.SetApptToDate(date);
        }

        private void SetStartApptDate()
        {
            SetStartApptDateInternal();
            UpdateListView();
            MapGesturesController.Instance.Redraw();
        }

        private void SetStartApptDateInternal()
        {
            // TryParse leaves date as DateTime.MinValue when it fails, so a blank start date puts
            // no lower bound on the appointment range.
            DateTime.TryParse(filterController.GetFilter("appt_start_date").GetFirstValue(),
                Helper.UsCulture,
                DateTimeStyles.None,
                out var date);
            quickFilter.SetApptFromDate(date);
        }

        private void SetEndDate()
        {
            SetEndDateInternal();
            UpdateListView();
            MapGesturesController.Instance.Redraw();
        }

        private void SetEndDateInternal()
        {
            // Uses the same 100-year fallback as the appointment end date, here applied to the
            // create-date range.
            if (!DateTime.TryParse(
                    filterController
                        .GetFilter("end_date")
                        .GetFirstValue(),
                    Helper.UsCulture,
                    DateTimeStyles.None,
                    out var date))
            {
                date = DateTime.Now;
                date = date.AddYears(100);
            }

            quickFilter.SetCreateToDate(date);
        }

        private void SetStartDate()
        {
            SetStartDateInternal();
            UpdateListView();
            MapGesturesController.Instance.Redraw();
        }

        private void SetStartDateInternal()
        {
            // An unparsed start date stays DateTime.MinValue, so the create-date range has no
            // lower bound.
            DateTime.TryParse(filterController.GetFilter("start_date").GetFirstValue(),
                Helper.UsCulture,
                DateTimeStyles.None,
                out var date);
            quickFilter.SetCreateFormDate(date);
        }

        private void UpdateList()
        {
            // A random number string used as the search key cannot equal GetSearchData, so the
            // next request is always sent.
            UpdateList(Random.value.ToString());
        }

        private void UpdateFilterJob()
        {
            // Restarts paging at page 1 and hands the job list to both apptFilter and the quick
            // filter. SwitchAll receives true only when no job is chosen. The remote search runs
            // in LateUpdate, while UpdateListView refilters the cached rows now.
            _currentPage = 1;
            var jobFilters = filterController.GetFilter("jobs").GetValue();
            apptFilter.jobFilters = jobFilters;
            quickFilter.SwitchAll(jobFilters.Count == 0);
            quickFilter.SetJobFilter(jobFilters);
            Search();
            UpdateListView();
            MapGesturesController.Instance.Redraw();
        }

        private void UpdateFilterAppt()
        {
            // Same flow as UpdateFilterJob, applied to appointment statuses.
            _currentPage = 1;
            var apptFilters = filterController.GetFilter("appt").GetValue();
            apptFilter.apptFilters = apptFilters;
            quickFilter.SwitchAll(apptFilters.Count == 0);
            quickFilter.SetApptFilter(apptFilters);
            Search();
            UpdateListView();
            MapGesturesController.Instance.Redraw();
        }

        private void UpdateMyDayJob()
        {
            // Same flow, applied to my-day statuses. The second Search, made while the my-day
            // filter is active, only sets the flag and the search text again, and both calls merge
            // into one LateUpdate pass.
            _currentPage = 1;
            var myDayFilters = filterController.GetFilter("myDay").GetValue();
            apptFilter.myDayFilters = myDayFilters;
            quickFilter.SwitchAll(myDayFilters.Count == 0);
            quickFilter.SetMyDayFilter(myDayFilters);
            Search();
            UpdateListView();
            if (quickFilter.HasMyDayFilter)
            {
                Search();
            }

            MapGesturesController.Instance.Redraw();
        }

        /// <summary>
        /// Item provider for LoopListView2, called for each row that scrolls into view. Indexes
        /// outside the display list return null, so the view gets no item for them. Prefab 0
        /// renders marker rows and prefab 1 renders area rows. Recycled items are reset with
        /// SelectInstant or Deselect, so the highlight follows _currentSelection rather than what
        /// the item showed before.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _scrollsDisplay[_listMode].Count)
            {
                return null;
            }

            var prefabId = 0;
            if (_listMode is ListMode.Area or ListMode.AreaLocal)
            {
                prefabId = 1;
            }

            var item = listView.NewListViewItem(listView.ItemPrefabDataList[prefabId].mItemPrefab.name);

            if (prefabId == 0)
            {
                // In a marker mode, a row that is not a MarkerScroll is returned without data.
                if (_scrollsDisplay[_listMode][index] is MarkerScroll markerScroll)
                {
                    var script = item.GetComponent<MarkerDynamicScroll>();
                    if (!script) return null;
                    script.CurrentIndex = index;
                    script.InitData(markerScroll);
                    script.SetData(markerScroll);

                    if (index == _currentSelection)
                    {
                        script.SelectInstant();
                    }
                    else
                    {
                        script.Deselect();
                    }
                }
            }
            else
            {
                var script = item.GetComponent<AreaDynamicScroll>();
                if (!script) return null;
                script.CurrentIndex = index;
                script.InitData((AreaScroll)_scrollsDisplay[_listMode][index]);
                script.SetData((AreaScroll)_scrollsDisplay[_listMode][index]);

                if (index == _currentSelection)
                {
                    script.SelectInstant();
                }
                else
                {
                    script.Deselect();
                }
            }

            // Paging trigger: when a row past 70% of the display list is requested, the next page
            // is asked for. With 30 rows, index 22 passes (22 > 21) and index 21 does not.
            if (index > _scrollsDisplay[_listMode].Count * 0.7f)
            {
                // If paging is still blocked after more than 3 seconds, ResetCanLoad steps the
                // page back and clears the key, so the LoadNextPage below sends the same page
                // again. For example, with page 2 pending, the reset makes _currentPage 1 and
                // LoadNextPage raises it to 2 again.
                if (!_canLoadNext)
                {
                    if (Time.unscaledTime - _time > 3)
                    {
                        ResetCanLoad();
                        _time = Time.unscaledTime;
                    } 
                }

                LoadNextPage();
            }

            return item;
        }

        /// <summary>
        /// On a setter filter change, the setters are copied into the quick filter and the rows are
        /// refiltered now. A new search is forced with the filter name as the key, and the path is
        /// rebuilt because it depends on a single setter.
        /// </summary>
        private void UpdateFilterUserId()
        {
            UpdateFilterUserId(filterController.GetFilter("uuid_setter").GetValue());
            UpdateListView();
            UpdateList("uuid_setter");
            UpdatePath();
            MapGesturesController.Instance.Redraw();
        }

        /// <summary>
        /// Sales filter changes feed the same quick-filter setter list as the setter filter.
        /// </summary>
        private void UpdateFilterSalesUserId()
        {
            UpdateFilterUserId(filterController.GetFilter("uuid_sales").GetValue());
            UpdateListView();
            UpdateList("uuid_sales");
            MapGesturesController.Instance.Redraw();
        }

        /// <summary>
        /// The team filter has no quick-filter counterpart. It only refilters and forces a new
        /// request, and uuid_team is sent only with area queries.
        /// </summary>
        private void UpdateFilterTeamsUserId()
        {
            UpdateListView();
            UpdateList("uuid_teams");
            MapGesturesController.Instance.Redraw();
        }

        private void UpdateFilterAssignedToUserId()
        {
            // Assigned users also go into the quick filter's setter list, which FilterSetter
            // checks against an area's userId.
            UpdateFilterUserId(filterController.GetFilter("uuid_assigned").GetValue());
            UpdateListView();
            UpdateList("uuid_assigned");
            MapGesturesController.Instance.Redraw();
        }

        private void UpdateFilterUserId(List<string> users)
        {
            quickFilter.SetSetterFilter(users);
        }

        private void UpdateFilterPinType()
        {
            // Applies the pin type toggles before refiltering, so FilterType already sees the new
            // types.
            var value = filterController.GetFilter("pins1").GetValue();
            UpdateFilterPinType(value);
            UpdateListView();
            MapGesturesController.Instance.Redraw();
            UpdateList("pins1");
        }

        private void ApplyFilter()
        {
            // Rebuilds the current mode's display list from its cache. A row is shown only when
            // every predicate passes, and the && chain stops at the first failure. Display order
            // follows the enumeration of the cache dictionary.
            if (_scrollsDisplay[_listMode] == null)
            {
                _scrollsDisplay[_listMode] = new List<TScroll>();
            }
            else
            {
                _scrollsDisplay[_listMode].Clear();
            }

            if (_scrolls[_listMode] == null) return;
            // The field key of the selected search option and the search text are read once for
            // the whole pass.
            var filter = searchOptions[searchType.value].value;
            var searchText = filterController.GetFilter("search").GetFirstValue();
            foreach (var scroll in _scrolls[_listMode].Values)
            {
                if (FilterType(scroll)
                    && FilterSales(scroll)
                    && FilterSetter(scroll)
                    && FliterAppt(scroll)
                    && FliterJob(scroll)
                    && FilterMyDay(scroll)
                    && FilterCreateDate(scroll)
                    && FilterApptDate(scroll)
                    && FilterSearch(scroll, searchText, filter))
                {
                    _scrollsDisplay[_listMode].Add(scroll);
                }
            }
        }

        private bool FilterSearch(TScroll argValue, string searchText, string searchFilter)
        {
            // Client-side text match, applied to marker rows only. Blank search text, area rows
            // and an active my-day filter all pass. The field key picks which row field goes to
            // the quick filter's string check, and an unrecognised key passes every row.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return true;
            }

            if (argValue is not MarkerScroll data)
            {
                return true;
            }
            
            if (quickFilter.HasMyDayFilter)
            {
                return true;
            }

            if (searchFilter == "firstname")
            {
                return quickFilter.FilteredByString(data.firstName);
            }
            
            if (searchFilter == "lastname")
            {
                return quickFilter.FilteredByString(data.lastName);
            }
            
            if (searchFilter == "address1")
            {
                return quickFilter.FilteredByString(data.address);
            }
            
            if (searchFilter == "city")
            {
                return quickFilter.FilteredByString(data.address);
            }
            
            if (searchFilter == "status")
            {
                return quickFilter.FilteredByString(data.status) || !quickFilter.FilteredByString(data.pincode);
            }
            
            
            return true;
        }

        private bool FilterCreateDate(TScroll argValue)
        {
            // Marker rows outside the quick filter's create-date range are dropped. An active
            // my-day filter skips this check, and other row types pass.
            if (argValue is MarkerScroll data)
            {
                return quickFilter.HasMyDayFilter ? true : !quickFilter.FilteredByCreateDate(data.createDate);
            }
            return true;
        }
        
        /// <summary>
        /// Same rule as FilterCreateDate, applied to the appointment date.
        /// </summary>
        private bool FilterApptDate(TScroll argValue) => 
            argValue is MarkerScroll data ? quickFilter.HasMyDayFilter ? true : !quickFilter.FilteredByApptDate(data.apptDate) : true;

        private bool FilterSales(TScroll argValue)
        {
            // When any sales filter is active, a marker row needs a non-blank salesId that the
            // filter does not exclude. Area rows always pass.
            if (argValue is not MarkerScroll data)
            {
                return true;
            }

            return !quickFilter.HasAnySalesFilter ||
                   !string.IsNullOrWhiteSpace(data.salesId) && !quickFilter.FilteredSales(data.salesId);
        }

        private bool FilterSetter(TScroll argValue)
        {
            // When a canvasser filter is active, a marker row with a non-blank canvasserId passes
            // if either its canvasser id or its sales id is not excluded. Area rows are checked by
            // userId. A marker row without a canvasserId is dropped, and so is any row that is
            // neither a marker nor an area.
            if (!quickFilter.HasAnyCanvasserFilter)
            {
                return true;
            }
            switch (argValue)
            {
                case MarkerScroll data:
                {
                    if (!string.IsNullOrWhiteSpace(data.canvasserId))
                    {
                        return !quickFilter.FilteredSetter(data.canvasserId) || !quickFilter.FilteredSetter(data.salesId);
                    }

                    break;
                }
                case AreaScroll data:
                    return !quickFilter.FilteredSetter(data.userId);
                default:
                    return false;
            }

            return false;
        }

        private bool FliterJob(TScroll scroll)
        {
            // While the job filter is active, marker rows with no appointment are dropped.
            // Otherwise the appointment's service_status is checked.
            if (!quickFilter.HasJobFilter)
            {
                return true;
            }

            if (scroll is not MarkerScroll m) return true;
            return m.appt != null && !quickFilter.FilteredJob(m.appt.service_status);
        }
        
        private bool FilterMyDay(TScroll scroll)
        {
            if (!quickFilter.HasMyDayFilter)
            {
                return true;
            }

            if (scroll is not MarkerScroll m) return true;
            // All spaces are removed from the my-day status before the lookup, so a status of "a
            // b" is tested as "ab".
            return m.appt != null && !quickFilter.FilteredMyDay(m.appt.myday_status.Replace(" ", "").Trim());
        }

        private bool FliterAppt(TScroll scroll)
        {
            // While the appointment filter is active, marker rows with no appointment are dropped.
            // Otherwise appt_status is checked.
            if (!quickFilter.HasApptFilter)
            {
                return true;
            }

            if (scroll is not MarkerScroll m) return true;
            return m.appt != null && !quickFilter.FilteredAppt(m.appt.appt_status);
        }

        public bool FilterType(TScroll scroll)
        {
            // Marker rows are tested by pincode against the enabled marker types. While a
            // non-marker filter is active, type filtering is skipped.
            if (scroll is not MarkerScroll m)
            {
                return true;
            }

            if (quickFilter.HasAnyNotMarkerFilter)
            {
                return true;
            }

            return !quickFilter.FilteredMarkerType(m.pincode);
        }

        private void UpdateFilterPinType(List<string> filerValue)
        {
            // A null or empty selection turns every type on and returns without flagging a local
            // rebuild. Otherwise only the listed types stay enabled, spawned markers update their
            // visibility, and a local rebuild is flagged.
            if (filerValue == null || filerValue.Count == 0)
            {
                quickFilter.SwitchAll(true);
                return;
            }

            quickFilter.SwitchToggleDisableAll(filerValue);
            _markerSpawner.UpdateMarkerVisibility();
            SetUpdate();
        }

        private void SetUpdate()
        {
            _needUpdate = true;
        }

        /// <summary>
        /// Deferred work runs here. A pending search runs at once. A pending local rebuild waits
        /// until Controls.EndTouch() returns true and the current frame will render, so the list is
        /// not rebuilt on every frame of a map drag.
        /// </summary>
        private void LateUpdate()
        {
            if (_needSearch)
            {
                _needSearch = false;
                SearchInternal();
            }

            if (!_needUpdate) return;
            if (!Controls.EndTouch()) return;
            if (!OnDemandRendering.willCurrentFrameRender) return;
            TryUpdateList();
        }

        /// <summary>
        /// Fills the current mode only when its cache is empty. FillMarkers and FillAreas pick the
        /// mode again from the local toggle.
        /// </summary>
        public void TryToFillList()
        {
            switch (_listMode)
            {
                case ListMode.Marker:
                case ListMode.MarkerLocal:
                    if (_scrolls[_listMode].Count == 0)
                    {
                        FillMarkers();
                    }

                    break;
                case ListMode.Area:
                case ListMode.AreaLocal:
                    if (_scrolls[_listMode].Count == 0)
                    {
                        FillAreas();
                    }

                    break;
            }
        }

        private void TryUpdateList()
        {
            // Rebuilds the local caches from what is enabled on the map. Remote modes only clear
            // the flag, because their rows come from the API. In MarkerLocal, each enabled marker
            // becomes a row, and each enabled appointment is then attached to the row with the
            // same uuid or becomes a row of its own.
            _needUpdate = false;
            if (_listMode is ListMode.Marker or ListMode.Area)
            {
                return;
            }

            _scrolls[_listMode].Clear();
            switch (_listMode)
            {
                case ListMode.MarkerLocal:
                    foreach (var marker in _markerSpawner.EnabledMarkers.Values)
                    {
                        var scroll = marker.data.GetScrollData();
                        scroll.marker = marker.data;
                        scroll.list = this;
                        _scrolls[_listMode][scroll.uuid] = scroll;
                    }

                    foreach (var marker in apptSpawner.EnabledAppts)
                    {
                        if (_scrolls[_listMode].ContainsKey(marker.data.uuid))
                        {
                            ((MarkerScroll)_scrolls[_listMode][marker.data.uuid]).appt = marker.data;
                        }
                        else
                        {
                            var scroll = marker.data.GetScrollData();
                            scroll.list = this;
                            _scrolls[_listMode][scroll.uuid] = scroll;
                        }
                    }

                    break;
                case ListMode.AreaLocal:
                    foreach (var area in _areaSpawner.EnabledAreas)
                    {
                        var scroll = area.data.GetScrollData();
                        scroll.area = area;
                        scroll.list = this;
                        _scrolls[_listMode][scroll.uuid] = scroll;
                    }

                    break;
            }

            UpdateListView();
            // The local total is the number of rows that passed the filters, not an API count.
            totalText.text = $"Total {_scrollsDisplay[_listMode].Count}";
            loadingScreen.SetActive(false);
        }

        private void SwitchLocal(bool IsOn)
        {
            // Drops the selection, because indexes differ between modes. Turning local on records
            // the current key as already sent, flags a local rebuild and hides the loading effect.
            // Turning it off runs Search, which sends a request because the recorded key contains
            // the local mode's name.
            _currentSelection = -1;
            if (IsOn)
            {
                if (_listMode is ListMode.Marker)
                {
                    _listMode = ListMode.MarkerLocal;
                }
                else if (_listMode is ListMode.Area)
                {
                    _listMode = ListMode.AreaLocal;
                }

                _searchField = GetSearchData();
                // AllData is true only in the remote marker mode, so here it is false for both
                // local modes.
                apptFilter.AllData = _listMode is ListMode.Marker;
                SetUpdate();
                loading.Hide();
            }
            else
            {
                if (_listMode is ListMode.MarkerLocal)
                {
                    _listMode = ListMode.Marker;
                }
                else if (_listMode is ListMode.AreaLocal)
                {
                    _listMode = ListMode.Area;
                }

                apptFilter.AllData = _listMode is ListMode.Marker;
                Search();
            }
        }

        /// <summary>
        /// Pushes the search text and the field key into the quick filter now for client-side
        /// matching, and leaves the remote request to LateUpdate.
        /// </summary>
        public void Search()
        {
            _needSearch = true;
            quickFilter.SetFilterByString(filterController.GetFilter("search").GetFirstValue(),
                searchOptions[searchType.value].value);
        }

        private void SearchInternal()
        {
            // Local modes never query the server. Otherwise paging restarts at 1. Only when a
            // request is actually sent are the cache cleared and the searching state shown, so an
            // unchanged key leaves the current rows in place.
            _needSearch = false;
            if (_listMode is ListMode.MarkerLocal or ListMode.AreaLocal)
            {
                return;
            }

            _currentPage = 1;
            if (!TrySendSearchCommand())
            {
                return;
            }

            totalText.text = "Searching...";
            loadingScreen.SetActive(true);
            _scrolls[_listMode].Clear();
            UpdateListView();
        }

        private void LoadNextPage()
        {
            // Asks for the page after the current one, unless the known page count is reached or a
            // page is still pending. The page number is advanced before the key is built, so the
            // key differs from the last one and the request goes out.
            if (_currentPage >= API.SysalinListAPI.listMaxPages)
            {
                return;
            }

            if (!_canLoadNext)
            {
                return;
            }

            _currentPage++;
            _canLoadNext = false;
            TrySendSearchCommand();
        }

        private void ResetCanLoad()
        {
            // Unblocks paging after a stalled request. It steps _currentPage back to the page
            // before the pending one and empties the key, so that same page can be sent again.
            if (!_canLoadNext)
            {
                _canLoadNext = true;
                _currentPage--;
                _searchField = string.Empty;
            }
        }

        private void LoadNewPins()
        {
            // Merges a received page into the current remote cache, and local modes ignore
            // replies. Rows whose uuid is among ApiBuffer's delete keys are skipped. Rows with a
            // uuid already cached are replaced, so a page received twice does not duplicate rows.
            if (_listMode is ListMode.AreaLocal or ListMode.MarkerLocal)
            {
                return;
            }

            loading.Hide();

            // dataList holds the reply for each mode, and only the current mode's rows are read.
            foreach (var obj in API.SysalinListAPI.dataList[_listMode])
            {
                var scroll = obj.GetScrollData();
                if (API.ApiBuffer.HasDeleteOldKey(scroll.uuid)
                    || API.ApiBuffer.HasAreaDeleteKey(scroll.uuid))
                {
                    continue;
                }

                scroll.list = this;
                _scrolls[_listMode][scroll.uuid] = scroll;
            }


            // In marker mode each appointment is merged into a pin row. A pin already known to
            // SysalinAPI is rebuilt and the appointment attached to it. An existing row only gets
            // the appointment attached. Otherwise the appointment becomes a row of its own.
            if (_listMode is ListMode.Marker)
            {
                foreach (var appt in API.SysalinListAPI.appts.Values)
                {
                    if (API.SysalinAPI.currentPins.ContainsKey(appt.uuid))
                    {
                        var scroll = API.SysalinAPI.currentPins[appt.uuid].GetScrollData();
                        scroll.appt = appt;
                        scroll.list = this;
                        _scrolls[_listMode][scroll.uuid] = scroll;
                    }
                    else if (_scrolls[_listMode].ContainsKey(appt.uuid))
                    {
                        ((MarkerScroll)_scrolls[_listMode][appt.uuid]).appt = appt;
                    }
                    else
                    {
                        var scroll = appt.GetScrollData();
                        scroll.list = this;
                        _scrolls[_listMode][scroll.uuid] = scroll;
                    }
                }
            }

            UpdateListView();
            // The total shows the API's row count rather than the number of rows loaded. Paging is
            // unblocked only after the reply has been merged.
            totalText.text = $"Total {API.SysalinListAPI.totalRows}";
            loadingScreen.SetActive(false);
            _canLoadNext = true;
            MapGesturesController.Instance.Redraw();
        }

        private void UpdateListView()
        {
            // Refilters, gives the list view the new item count with the second argument false,
            // and redraws the shown rows. The empty effect shows only when no row passes the
            // filters and the loading screen is not up.
            ApplyFilter();
            listView.SetListItemCount(_scrollsDisplay[_listMode].Count, false);
            listView.RefreshAllShownItem();
            if ( _scrollsDisplay[_listMode].Count == 0  && !loadingScreen.activeInHierarchy)
            {
                empty.Show();
            }
            else
            {
                empty.Hide();
            }
        }

        private void SelectInTeList(Appt3d marker)
        {
            // Mirrors a map selection of an appointment into the list. It is ignored while the
            // list is not the active view, in area modes, and for appointments that are not
            // enabled or not in the display list. A null appointment only forces a refresh.
            if (!quickFilter.IsList)
            {
                return;
            }

            if (!marker)
            {
                UpdateList(string.Empty);
                return;
            }

            switch (_listMode)
            {
                case ListMode.Area:
                case ListMode.AreaLocal:
                    return;
            }

            if (marker.data == null)
            {
                return;
            }

            if (!apptSpawner.EnabledAppts.Contains(marker))
            {
                return;
            }

            // fromEvent true keeps TrySetSelected from animating the map object that raised the
            // event.
            var index = TrySetSelected(marker.data.uuid, true);
            if (index < 0)
            {
                return;
            }

            // The cached row takes the spawned marker, if there is one, and the appointment, so
            // the row carries both.
            var scroll = _scrolls[_listMode][marker.data.uuid];
            scroll.list = this;
            if (scroll is MarkerScroll s)
            {
                if (_markerSpawner.AllMarkers.ContainsKey(marker.data.uuid))
                {
                    s.marker = _markerSpawner.AllMarkers[marker.data.uuid];
                }

                s.appt = marker.data;
            }

            listView.MovePanelToItemIndex(index);
        }

        private void SelectInTeList(Marker3d marker)
        {
            // Same flow for a pin selected on the map. Only pins in EnabledMarkers are followed.
            if (!quickFilter.IsList)
            {
                return;
            }

            if (!marker)
            {
                UpdateList(string.Empty);
                return;
            }

            switch (_listMode)
            {
                case ListMode.Area:
                case ListMode.AreaLocal:
                    return;
            }

            if (marker.data == null)
            {
                return;
            }

            if (!_markerSpawner.EnabledMarkers.ContainsKey(marker.data.uuid))
            {
                return;
            }

            var index = TrySetSelected(marker.data.uuid, true);
            if (index < 0)
            {
                return;
            }

            var scroll = _scrolls[_listMode][marker.data.uuid];
            scroll.list = this;
            if (scroll is MarkerScroll s)
            {
                s.marker = marker.data;
            }

            listView.MovePanelToItemIndex(index);
        }

        private int TrySetSelected(string markerUuid, bool fromEvent = false)
        {
            // Finds the uuid in the display list and makes it the selection. It returns the index,
            // or -1 when the row is filtered out or not loaded. Unless called from a map event, it
            // also animates the map object in marker modes: the enabled appointment for that uuid
            // if there is one, otherwise the pin.
            var index = _scrollsDisplay[_listMode].FindIndex(m => m.uuid == markerUuid);
            if (index < 0)
            {
                return -1;
            }

            if (!fromEvent)
            {
                switch (_listMode)
                {
                    case ListMode.Marker:
                    case ListMode.MarkerLocal:
                        if (apptSpawner.AllAppts.TryGetValue(markerUuid, out var appt) &&
                            appt.IsEnabled)
                        {
                            appt.AnimateSelection();
                        }
                        else
                        {
                            _markerSpawner.SetAnimate(markerUuid);
                        }

                        break;
                }
            }

            // select in list, if found
            if (index != _currentSelection)
            {
                Deselect();
            }

            _currentSelection = index;
            TrySelectInList();
            return index;
        }

        private void TrySelectInList()
        {
            // Only a row currently on screen can be highlighted here. Off-screen rows pick up the
            // selection in OnGetItemByIndex when they scroll into view.
            var item = listView.GetShownItemByItemIndex(_currentSelection);
            if (item)
            {
                item.GetComponent<ISelectableScrollItem>().Select();
            }
        }

        private void Deselect()
        {
            // The cached index clears the old row's highlight only if that row is on screen. The
            // index is reset in either case.
            if (_currentSelection < 0)
            {
                return;
            }

            var item = listView.GetShownItemByItemIndex(_currentSelection);
            if (item)
            {
                item.GetComponent<ISelectableScrollItem>().Deselect();
            }

            _currentSelection = -1;
        }

        private void UpdateCard(API.SysalinMarker marker)
        {
            // Handles a marker save. It does nothing without a selection, and replaces the cached
            // row only when the uuid is already cached. It then redraws the selected shown item
            // with the new data, reading that item as a MarkerDynamicScroll.
            if (_currentSelection < 0)
            {
                return;
            }

            var scroll = marker.GetScrollData();
            if (_scrolls[_listMode].ContainsKey(marker.uuid))
            {
                _scrolls[_listMode][marker.uuid] = scroll;
            }

            var item = listView.GetShownItemByItemIndex(_currentSelection);
            if (item)
            {
                var script = item.GetComponent<MarkerDynamicScroll>();
                scroll.list = this;
                script.InitData(scroll);
                script.SetData(scroll);
            }

            ApplyFilter();
            listView.RefreshAllShownItem();
        }

        private void OnDestroy()
        {
            // Detaches from the filter, map-edit and API events attached in Awake and Start.
            // MarkerData.OnMarkerSave and onPinListRecieved are static, so they keep their
            // handlers after this component is destroyed unless removed here.
            filterController.GetFilter("pins1").OnValueChangeInstaReload -= UpdateFilterPinType;
            filterController.GetFilter("uuid_setter").OnValueChangeInstaReload -= UpdateFilterUserId;
            filterController.GetFilter("uuid_sales").OnValueChangeInstaReload -= UpdateFilterSalesUserId;
            filterController.GetFilter("uuid_assigned").OnValueChangeInstaReload -=
                UpdateFilterAssignedToUserId;
            filterController.GetFilter("uuid_team").OnValueChangeInstaReload -= UpdateFilterTeamsUserId;
            filterController.GetFilter("appt").OnValueChangeInstaReload -= UpdateFilterAppt;
            filterController.GetFilter("jobs").OnValueChangeInstaReload -= UpdateFilterJob;
            filterController.GetFilter("myDay").OnValueChangeInstaReload -= UpdateMyDayJob;
            filterController.GetFilter("search").OnValueChangeInstaReload -= Search;
            filterController.GetFilter("start_date").OnValueChangeInstaReload -= UpdateDates;
            filterController.GetFilter("start_date").OnClose -= Search;
            MarkerData.OnMarkerSave -= UpdateCard;
            areaData.onAreaSave -= UpdateCard;
            markerEdit.onMarkerSelect -= SelectInTeList;
            apptEdit.onApptSelect -= SelectInTeList;
            API.SysalinListAPI.onPinListRecieved -= LoadNewPins;
            markerEdit.onMarkerDelete -= UpdateDeletedList;
            areaInteraction.onAreaDelete -= UpdateDeletedList;
        }

        private void UpdateDeletedList(string uuid)
        {
            // Drops a deleted uuid from the current cache, then forces a refresh with a fresh
            // search key.
            if (_scrolls[_listMode].ContainsKey(uuid))
            {
                _scrolls[_listMode].Remove(uuid);
            }

            UpdateList();
        }

        public void FillMarkers()
        {
            // Enters a marker mode chosen by the local toggle; the numeric casts depend on
            // ListMode's declaration order. The marker-mode objects are shown, the filters
            // reapplied and the cache cleared. Local mode fills from the enabled markers at once,
            // and remote mode restarts at page 1 and sends the first request.
            Deselect();
            areaInteraction.SetMarkersMode();
            _listMode = (ListMode)(localToggle.isOn ? 1 : 0);
            foreach (var go in areasModeHide)
            {
                go.SetActive(true);
            }

            foreach (var go in areasModeShow)
            {
                go.SetActive(false);
            }

            filterPopupOld.SetMode(_listMode);
            UpdateFilterPinType();
            UpdateFilterUserId();
            _scrolls[_listMode].Clear();

            if (_listMode == ListMode.MarkerLocal)
            {
                foreach (var marker in _markerSpawner.EnabledMarkers.Values)
                {
                    var scroll = marker.data.GetScrollData();
                    scroll.marker = marker.data;
                    scroll.list = this;
                    _scrolls[_listMode][scroll.uuid] = scroll;
                }

                UpdateListView();
                totalText.text = $"Total{_scrollsDisplay[_listMode].Count}";
                loadingScreen.SetActive(false);
            }
            else
            {
                // Paging stays blocked until LoadNewPins has merged the first reply.
                _canLoadNext = false;
                _currentPage = 1;
                if (TrySendSearchCommand())
                {
                    totalText.text = "Getting data...";
                    loadingScreen.SetActive(true);
                    // A repeat call after one second. It returns early when the key is unchanged,
                    // so it only sends again if the query changed in the meantime.
                    Invoke(nameof(TrySendSearchCommand), 1);
                }
            }
        }

        private string GetSearchData()
        {
            // Builds the request key from the page number, the mode name and every filter's search
            // string, concatenated. In the remote marker mode the search-field key is added as
            // well. Two calls give the same key only when none of these has changed.
            var search = _currentPage.ToString() + _listMode;
            return _listMode switch
            {
                ListMode.Marker => search + filterPopupOld.GetAllSearches() +
                                   searchOptions[searchType.value].value + filterController.GetAllSearches(),
                _ => search + filterPopupOld.GetAllSearches() + filterController.GetAllSearches(),
            };
        }

        private bool TrySendSearchCommand()
        {
            // dont spam
            if (_searchField == GetSearchData())
            {
                return false;
            }

            if (_scrollsDisplay.Count == 0)
            {
                loading.Show();
            }

            StopAllCoroutines();
            if (!gameObject.activeSelf) return false;
            // The known page count is set to the current page and the total is zeroed before the
            // reply. LoadNextPage refuses further pages until that count is raised above the
            // current page.
            API.SysalinListAPI.listMaxPages = _currentPage;
            API.SysalinListAPI.totalRows = 0;

            // Marker queries send every marker filter, plus date bounds in milliseconds, with each
            // start at the start of its day and each end at the end of its day. The search-field
            // key is sent only with non-blank search text. Local modes start no request here but
            // still record the key.
            if (_listMode == ListMode.Marker)
            {
                var start = Helper.GetMillisecondsDate(filterController.GetFilter("start_date").GetFirstValue());
                var end = Helper.GetMillisecondsDateEndDay(filterController.GetFilter("end_date").GetFirstValue());
                var startAppt = Helper.GetMillisecondsDate(filterController.GetFilter("appt_start_date").GetFirstValue());
                var endAppt = Helper.GetMillisecondsDateEndDay(filterController.GetFilter("appt_end_date").GetFirstValue());
                StartCoroutine(API.SysalinListAPI.LoadAllAppt(quickFilter._apptFilter,
                    quickFilter._jobFilter,
                    quickFilter._myDayFilter,
                    filterController.GetFilter("uuid_setter").GetValue(),
                    filterController.GetFilter("uuid_sales").GetValue(),
                    filterController.GetFilter("pins1").GetValue(),
                    _currentPage,
                    _markersPerPage,
                    start,
                    end,
                    startAppt,
                    endAppt,
                    filterPopupOld.GetFilterValue("sortname"),
                    _acending,
                    filterController.GetFilter("search").GetFirstValue(),
                    string.IsNullOrWhiteSpace(filterController.GetFilter("search").GetFirstValue()) ? string.Empty : searchOptions[searchType.value].value,
                    filterPopupOld.GetFilterValue("state"), filterPopupOld.GetFilterValue("county"), filterPopupOld.GetFilterValue("city")));
            }
            else if (_listMode == ListMode.Area)
            {
                // Area queries send the sort, the assigned users, the teams and the paging values.
                StartCoroutine(API.SysalinListAPI.LoadAreasList(string.Empty,
                    filterPopupOld.GetFilterValue("sortname"),
                    _acending,
                    filterController.GetFilter("uuid_assigned").GetValue(),
                    filterController.GetFilter("uuid_team").GetValue(),
                    _areasPerPage,
                    _currentPage,
                    string.Empty));
            }

            _searchField = GetSearchData();
            return true;
        }

        public void FillAreas()
        {
            // Enters an area mode. If area mode is already on, its area selection is dropped;
            // otherwise area mode is switched on. The area objects are then shown and the mode is
            // picked from the local toggle, as in FillMarkers. Local mode lists the enabled areas
            // at once, and remote mode shows the loading state and sends page 1.
            Deselect();
            if (AreaInteraction.IsAreaMode)
            {
                areaInteraction.Deselect();
            }
            else
            {
                areaInteraction.SetAreaMode();
            }

            foreach (var go in areasModeHide)
            {
                go.SetActive(false);
            }

            foreach (var go in areasModeShow)
            {
                go.SetActive(true);
            }

            UpdateFilterAssignedToUserId();
            _listMode = (ListMode)(localToggle.isOn ? 3 : 2);
            _scrolls[_listMode].Clear();
            filterPopupOld.SetMode(_listMode);
            if (_listMode == ListMode.AreaLocal)
            {
                foreach (var area in _areaSpawner.EnabledAreas)
                {
                    var scroll = area.data.GetScrollData();
                    scroll.area = area;
                    scroll.list = this;
                    _scrolls[_listMode][scroll.uuid] = scroll;
                }

                UpdateListView();
                totalText.text = $"Total{_scrollsDisplay[_listMode].Count}";
                loadingScreen.SetActive(false);
            }
            else
            {
                _canLoadNext = false;
                _currentPage = 1;
                totalText.text = "Getting data...";
                loadingScreen.SetActive(true);
                TrySendSearchCommand();
            }
        }

        public void ShowData<T>(T scroll) where T : TScroll
        {
            // Opens the details for a row and moves the map to it. A marker row not spawned on the
            // map gets a minimal SysalinMarker built from the row, whose label falls back to the
            // pin code when no pin type is found. TryAdd keeps any entry already in currentPins.
            if (scroll is MarkerScroll data)
            {
                Marker3d marker = null;
                if (!_markerSpawner.EnabledMarkers.ContainsKey(data.uuid))
                {
                    var m = new API.SysalinMarker()
                    {
                        uuid = data.uuid,
                        longitude = data.coords.x,
                        latitude = data.coords.y,
                        code = data.pincode,
                    };
                    m.pinType = API.SysalinAPI.TryGetPinTypeOrUnknown(m.code);
                    m.label = m.pinType != null ? m.pinType.label : m.code;
                    API.SysalinAPI.currentPins.TryAdd(m.uuid, m);
                    _markerSpawner.AddMarkerInstant(m);
                    marker = _markerSpawner.EnabledMarkers[data.uuid];
                }
                else
                {
                    marker = _markerSpawner.EnabledMarkers[data.uuid];
                }

                markerData.ShowMarkerData(marker.data, false);
                markerEdit.SetCurrent(marker);
                CenterMap(scroll);
            }
            else if (scroll is AreaScroll areaScroll)
            {
                areaData.ShowAreaData(areaScroll);
                // An area row takes its zoom from currentAreas when that area is loaded, so
                // CenterMap zooms to it.
                if (API.SysalinAPI.currentAreas.TryGetValue(scroll.uuid, out var area))
                {
                    scroll.zoom = area.GetScrollData().zoom;
                }

                CenterMap(scroll);
            }

            TrySetSelected(scroll.uuid);
        }

        public void CenterMap<T>(T scroll) where T : TScroll
        {
            // Coordinates equal to Vector2.zero are treated as missing and only show a message.
            // Areas are centred through CenterArea, and other rows zoom the map to their
            // coordinates.
            if (scroll.coords != Vector2.zero)
            {
                if (scroll is AreaScroll a)
                {
                    CenterArea(a);
                }
                else
                {
                    StopAllCoroutines();
                    mapMover.ZoomToCluster(scroll.coords, Widgets.MyAreasWidget.GetAreaZoom(scroll.zoom), rect);
                }
            }
            else
            {
                Notification.Instance.ShowMessage("No coordinates for that item");
            }

            TrySetSelected(scroll.uuid);
        }

        public void DeleteItem<T>(T scroll) where T : TScroll
        {
            // Deletion goes through the marker editor or the area confirmation. The list itself
            // changes later, through the delete events wired in Awake.
            if (scroll is MarkerScroll m)
            {
                markerEdit.DeleteMarker(m);
            }

            if (scroll is AreaScroll a)
            {
                areaInteraction.DeleteWithConfirmationUuid(a);
            }
        }

        public void OpenCRM(MarkerDynamicScroll marker)
        {
            // Opens the action screen for the row's uuid, as a job when the item reports one and
            // as a pin card otherwise.
            if (marker.IsJob)
            {
                actionScreen.LoadJob(marker.Uuid);
            }
            else
            {
                actionScreen.LoadCardPin(marker.Uuid);
            }
        }

        public void UpdateSize(int currentIndex)
        {
            // Only the selected row may report a size change, and the list view then lays out that
            // item again.
            if (_currentSelection != currentIndex)
            {
                return;
            }

            listView.OnItemSizeChanged(_currentSelection);
        }

        public bool ApptIsHidden()
        {
            // True when the list is inactive or is showing areas.
            if (!gameObject.activeSelf)
            {
                return true;
            }

            return _listMode is ListMode.Area or ListMode.AreaLocal;
        }

        public void CenterArea(AreaScroll areaScroll)
        {
            // Stops this component's coroutines, then centres the map on the area through
            // MyAreasWidget.Go.
            StopAllCoroutines();
            StartCoroutine(myAreas.Go(new API.SysalinAreaList
            {
                uuid = areaScroll.uuid,
                longitude = areaScroll.coords.x,
                latitude = areaScroll.coords.y,
            }, rect));
        }

        public void GoToArea(AreaScroll areaScroll)
        {
            // Same as CenterArea, but through GoAndSelect.
            StopAllCoroutines();
            StartCoroutine(myAreas.GoAndSelect(new API.SysalinAreaList
            {
                uuid = areaScroll.uuid,
                longitude = areaScroll.coords.x,
                latitude = areaScroll.coords.y,
            }, rect));
        }
    }
}
