/*
 * Holds the map's quick-filter state and answers, for each marker, whether it should be hidden.
 * Start waits for SysalinAPI to initialize. It then builds one FilterItem per pin-type code and
 * fills the user dropdown, mapping dropdown indexes from 1 upward to user uuids. Toggle, dropdown
 * and date-picker callbacks change filters, setterIds and the date ranges, and most of them end
 * with MapGesturesController.Instance.Redraw so the map asks the Filtered* predicates again; these
 * return true when an item should be excluded. GetFilers turns the same state into key/list pairs,
 * leaving out pin types when all are shown and dates still at their reset values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using CustomDropdown;
using DeadMosquito.AndroidGoodies.Internal;
using Markers;
using Sysalin.Maps;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Widgets
{
    public class QuickFilter : MonoBehaviour
    {
        [SerializeField] private AreaInteraction areaInteraction;
        [SerializeField] private Toggle dateToggle;
        [SerializeField] private GameObject dateExpandButton;
        [SerializeField] private AccordeonElement dateAccordeonElement;
        [SerializeField] private TextMeshProUGUI _startDateTxt;
        [SerializeField] private TextMeshProUGUI _endDateTxt;
        [SerializeField] private DateInput _startDate;
        [SerializeField] private DateInput _endDate;
        [SerializeField] private Toggle allToggle;
        [SerializeField] private Toggle homeOwners;
        [SerializeField] private Transform itemParent;
        [SerializeField] private FilterItem filterPrefab;
        [SerializeField] private TextMeshProUGUI totalMarkerCount;
        [SerializeField] private TMP_Dropdown_Modified userSelection;
        [SerializeField] private Sprite allSprite;
        [SerializeField] private Color allColor;

        /// <summary>
        /// Pin-type codes currently shown; FilteredMarkerType hides any marker whose code is
        /// absent. SetFilters fills it with every code, and its count is compared with _initCount
        /// to tell whether the pin types have been narrowed.
        /// </summary>
        [SerializeField] public List<string> filters = new List<string>();
	    /// <summary>
	    /// Creator uuids to keep; an empty list means no canvasser filter, and FilteredSetter then
	    /// excludes nothing.
	    /// </summary>
	    [SerializeField] public List<string> setterIds = new List<string>();
	    public List<string> salesIds = new List<string>();
	    
	    /// <summary>
	    /// One FilterItem per pin-type code, keyed the same way as filters; codes without an entry
	    /// are ignored by SwitchToggle.
	    /// </summary>
	    private Dictionary<string, FilterItem> filterInstances = new Dictionary<string, FilterItem>();
	    
	    private ColorToggle _allColorToggle = null;
	    private int _total;

#pragma warning disable IDE1006
	    /// <summary>
	    /// Dropdown option index to user uuid, filled from 1 in Start; SetSetterFilter(int) maps
	    /// index 0 to an empty uuid, which clears the canvasser filter.
	    /// </summary>
	    private Dictionary<int, string> _user;
	    /// <summary>
	    /// The create-date range is reset to default(DateTime) and now plus 100 years; both act as
	    /// open bounds in FilteredByCreateDate and are skipped by GetFilers.
	    /// </summary>
	    private DateTime _fromCreateDate;
	    private DateTime _toCreateDate;
	    public DateTime _fromApptDate;
	    public DateTime _toApptDate;
	    public DateTime _fromCustDate;
	    public DateTime _toCustDate;
	    [FormerlySerializedAs("_name")] public string _searchText = string.Empty;
	    public List<string> _apptFilter = new List<string>();
		public List<string> _jobFilter = new List<string>();
		public List<string> _myDayFilter = new List<string>();
#pragma warning restore IDE1006
	    private string _filterType;
	    /// <summary>
	    /// Set by SetFilterByString to whether the search text is non-blank.
	    /// </summary>
	    [SerializeField] private bool _filterStringActive = false;
	    private ColorToggle _homeOwnerToggle;

	    public bool IsList { get; set; }

#pragma warning disable IDE1006
	    public bool HasDateFilter => dateToggle.isOn;
        public bool HasAnyCanvasserFilter => setterIds.Count > 0;
		/// <summary>
		/// True only when some but not all pin types are shown; for example, with _initCount 5,
		/// three shown codes give true, while five or zero give false.
		/// </summary>
		public bool HasAnyPinTypeFilter => _initCount > filters.Count && filters.Count != 0;
		public bool HasAnySalesFilter => salesIds.Count > 0;
		public bool HasAnyBaseFilter => HasAnyCanvasserFilter && HasAnyPinTypeFilter;
		public bool HasApptFilter => _apptFilter.Count > 0;
		public bool HasJobFilter => _jobFilter.Count > 0;
		public bool HasMyDayFilter => _myDayFilter.Count > 0;
		/// <summary>
		/// Also true whenever SysalinAPI.DefaultScreen is 0, even with all three status lists
		/// empty.
		/// </summary>
		public bool HasAnyNotMarkerFilter => API.SysalinAPI.DefaultScreen == 0 || HasApptFilter || HasJobFilter || HasMyDayFilter;
		/// <summary>
		/// Always false in list mode, whatever the toggle shows.
		/// </summary>
		public bool DisplayHomeOwners => !IsList && homeOwners.isOn;
		
		/// <summary>
		/// Number of codes in filters right after SetFilters, i.e. the "everything shown" count.
		/// </summary>
		private int _initCount;
		/// <summary>
		/// Mirrors the homeOwners toggle so SwitchHomeOwners can ignore repeated values.
		/// </summary>
		private bool _displayHomeOwners;
#pragma warning restore IDE1006
		
		/// <summary>
		/// The "all" and home-owner listeners are attached before waiting. Everything that needs
		/// pin types or users waits until SysalinAPI.IsInitialized, plus one more frame.
		/// </summary>
		private IEnumerator Start()
		{
			allToggle.isOn = true;
			homeOwners.isOn = true;
			_displayHomeOwners = true;

			_allColorToggle = allToggle.GetComponent<ColorToggle>();
			_homeOwnerToggle = homeOwners.GetComponent<ColorToggle>();
			allToggle.onValueChanged.AddListener(SwitchAllInternal);
			homeOwners.onValueChanged.AddListener(SwitchHomeOwners);

			yield return new WaitUntil(() => SysalinAPI.IsInitialized);
			yield return null;

			SetFilters(SysalinAPI.pinTypes);

			_user = new Dictionary<int, string>();

			// Starts at 1 so the first user gets dropdown index 1, leaving 0 for no user filter.
			int index = 1;
			userSelection.ClearOptions();
			userSelection.ResetOptions();

			foreach (var user in SysalinAPI.users.Values)
			{
				_user[index] = user.uuid;
				userSelection.CreateItemPrefab(user.label, user.uuid, null, user.color, null, false,
					user.imgLink);
				index++;
			}

			userSelection.InitializeDropdownOptions(false);
			userSelection.SetValue("all_elements");
			// Subscribed only after the dropdown and _user are filled, because both handlers read
			// _user.
			MarkerPlacer.OnPinCreated += UpdateFilter;
			userSelection.OnMultipleValueChanged += SetSetterFilter;

			_startDate.onDatePicked += SetCreateFormDate;
			_endDate.onDatePicked += SetCreateToDate;

			dateToggle.onValueChanged.AddListener(DateToggle);

			// The date fields are reset last, so all three ranges start open whatever state was
			// serialized.
			ResetCreateDates();
			ResetApptDates();
			ResetCustDates();
		}

	    /// <summary>
	    /// When switched on, a picker whose year is 1980 or earlier counts as unset and is seeded
	    /// with today, then both picker dates are applied. When switched off, only the create range
	    /// is reopened; the pickers keep their values.
	    /// </summary>
	    private void DateToggle(bool isOn)
	    {
		    dateExpandButton.SetActive(isOn);
		    if (isOn)
		    {
			    dateAccordeonElement.Expand();
			    var start = _startDate.GetDate();
			    var end = _endDate.GetDate();
			    if (start.Year <= 1980) _startDate.SetValue(DateTime.Now);
			    if (end.Year <= 1980) _endDate.SetValue(DateTime.Now);
			    SetCreateFormDate(_startDate.GetDate());
			    SetCreateToDate(_endDate.GetDate());
			    MapGesturesController.Instance.Redraw();
		    }
		    else
		    {
			    dateAccordeonElement.Collapse(true);
			    ResetCreateDates();
			    MapGesturesController.Instance.Redraw();
		    }
	    }
		
	    public void ResetCustDates()
	    {
		    ResetFromCustTime();
		    ResetCustToDate();
	    }

	    public void ResetCreateDates()
	    {
		    ResetCreateFromDaate();
		    ResetCreateToDate();
	    }
	    /// <summary>
	    /// Now plus 100 years; GetFilers treats any year at or beyond now plus 90 as open, so this
	    /// value is never sent.
	    /// </summary>
	    public void ResetCreateToDate()
		{
			_toCreateDate = DateTime.Now;
			_toCreateDate = _toCreateDate.AddYears(100);
		}

	    /// <summary>
	    /// default(DateTime) is year 1, below the 1990 cutoff in GetFilers and before any real
	    /// create date.
	    /// </summary>
	    public void ResetCreateFromDaate()
		{
			_fromCreateDate = new DateTime();
		}

		public void ResetApptDates()
		{
			ResetFromApptTime();
			ResetApptToDate();
		}
		public void ResetApptToDate()
		{
			_toApptDate = DateTime.Now;
			_toApptDate = _toApptDate.AddYears(100);
		}
		
		public void ResetCustToDate()
		{
			_toCustDate = DateTime.Now;
			_toCustDate = _toCustDate.AddYears(100);
		}

		public void ResetFromApptTime()
		{
			_fromApptDate = new DateTime();
		}
		
		public void ResetFromCustTime()
		{
			_fromCustDate = new DateTime();
		}
		private void OnDestroy()
		{
			_startDate.onDatePicked -= SetCreateFormDate;
			_endDate.onDatePicked -= SetCreateToDate;
			MarkerPlacer.OnPinCreated -= UpdateFilter;
			userSelection.OnMultipleValueChanged -= SetSetterFilter;
		}

		/// <summary>
		/// Runs when a pin is created. It shows the pin's type if that type is hidden. If a
		/// specific user is selected and the creator is not in setterIds, it clears the canvasser
		/// filter through SetSetterFilter(0), so the new pin stays visible.
		/// </summary>
		private void UpdateFilter(SysalinMarker marker)
		{
			if (marker?.pinType == null) return;
			if (FilteredMarkerType(marker.pinType.code)) SwitchToggle(marker.pinType.code, true);
			if (userSelection.value == 0) return;
			if (setterIds.Contains(marker.createUserUuid))
				return;
			SetSetterFilter(0);
		}

		/// <summary>
		/// For example, val 3 selects _user[3]; val 0 passes an empty string, which clears the
		/// filter. An index with no entry in _user throws KeyNotFoundException.
		/// </summary>
		private void SetSetterFilter(int val)=> SetSetterFilter(val == 0 ? string.Empty : _user[val]);

		public void SetSalesFilter(List<string> uuids)
		{
			salesIds.Clear();
			salesIds.AddRange(uuids);
			MapGesturesController.Instance.Redraw();
		}
		
        /// <summary>
        /// A null or empty list sets the dropdown to "None" and returns with setterIds empty and no
        /// redraw. "all_elements" selects index 0 and leaves the list empty. Otherwise each uuid is
        /// added once, even if no such user is known, and the dropdown ends on the last known user
        /// in the list.
        /// </summary>
        public void SetSetterFilter(List<string> uuids)
		{
			setterIds.Clear();
			if (uuids == null || uuids.Count == 0)
			{
				userSelection.SetValue("None");
				return;
			}

			if (uuids.Contains("all_elements"))
			{
				userSelection.SetValueWithoutNotify(0);
				MapGesturesController.Instance.Redraw();
				return;
			}
			
			foreach (var uuid in uuids)
			{
				if (SysalinAPI.users.TryGetValue(uuid, out var user))
					if (_user.ContainsValue(user.uuid))
					{
						var idValue = _user.FirstOrDefault(u => u.Value == user.uuid).Key;
						userSelection.SetValueWithoutNotify(idValue);
					}

				if (!setterIds.Contains(uuid))
					setterIds.Add(uuid);
			}

			MapGesturesController.Instance.Redraw();
		}

		/// <summary>
		/// A blank uuid clears the filter and selects index 0. Otherwise the uuid is stored even
		/// when SysalinAPI.users lacks it, and the dropdown moves only for known users; if several
		/// indexes hold the uuid, the last one enumerated wins.
		/// </summary>
		public void SetSetterFilter(string uuid)
		{
			setterIds.Clear();
			if (string.IsNullOrWhiteSpace(uuid))
			{
				userSelection.SetValueWithoutNotify(0);
				MapGesturesController.Instance.Redraw();
				return;
			}

			if (SysalinAPI.users.TryGetValue(uuid, out var user))
				if (user != null && !string.IsNullOrWhiteSpace(user.uuid) && _user.ContainsValue(user.uuid))
				{
					var idValue = 0;
					foreach (var pair in _user)
					{
						if (string.IsNullOrWhiteSpace(pair.Value)) continue;
						if (pair.Value == user.uuid) idValue = pair.Key;
					}

					userSelection.SetValueWithoutNotify(idValue);
				}

			if (!setterIds.Contains(uuid))
				setterIds.Add(uuid);

			MapGesturesController.Instance.Redraw();
		}

		private void SwitchAllInternal(bool isOn)=> SwitchAll(isOn);

		/// <summary>
		/// Items are set without notify so their own listeners do not run. SwitchToggle still
		/// updates filters and redraws once for every code whose membership changes.
		/// </summary>
		public void SwitchAll(bool isOn)
		{
			allToggle.SetIsOnWithoutNotify(isOn);
			foreach (var instance in filterInstances)
			{
				instance.Value.filterToggle.SetIsOnWithoutNotify(isOn);
				SwitchToggle(instance.Key, isOn);
				instance.Value.SetView(isOn);
			}
		}

		/// <summary>
		/// Codes that are blank or already present are skipped. An extra item is then made for the
		/// first entry of SysalinAPI.pinTypes, and _initCount records the final count of filters.
		/// </summary>
		private void SetFilters(List<SysalinPinType> pinTypes)
		{
			foreach (var type in pinTypes)
			{
				if (string.IsNullOrWhiteSpace(type.code)) continue;
				if (filterInstances.ContainsKey(type.code)) continue;

				var item = Instantiate(filterPrefab, itemParent);
				item.SetType(type);
				// Since C# 5, each foreach iteration captures its own type, so each item's
				// listener toggles its own code.
				item.filterToggle.onValueChanged.AddListener((bool isOn) => SwitchToggleDisableAll(type.code, isOn));
				filterInstances.Add(type.code, item);
				filters.Add(type.code);
			}

			var item2 = Instantiate(filterPrefab, itemParent);
			SysalinPinType unkowntype = SysalinAPI.pinTypes[0];
			item2.SetType(unkowntype);
			item2.filterToggle.onValueChanged.AddListener((bool isOn) =>
				SwitchToggleDisableAll(unkowntype.code, isOn));
			filterInstances.Add(unkowntype.code, item2);
			filters.Add(unkowntype.code);

			_initCount = filters.Count;
		}

		/// <summary>
		/// Applies one item's change, then forces the "all" toggle on without notify and recolours
		/// it.
		/// </summary>
		private void SwitchToggleDisableAll(string item, bool isOn)
		{
			SwitchToggle(item, isOn);
			allToggle.SetIsOnWithoutNotify(true);
			_allColorToggle.ColorOther(true);
		}

		private void SwitchSubToggle(string item, string parent, bool isOn)
		{
			if (isOn) SwitchToggleDisableAll(parent, isOn);
		}

		/// <summary>
		/// Replaces filters wholesale with items, including codes that have no FilterItem, and sets
		/// each item's toggle and view to whether its code is listed.
		/// </summary>
		public void SwitchToggleDisableAll(List<string> items)
		{
			foreach (var instance in filterInstances)
			{
				instance.Value.filterToggle.SetIsOnWithoutNotify(items.Contains(instance.Key));
				instance.Value.SetView(items.Contains(instance.Key));
			}

			filters.Clear();
			filters.AddRange(items);

			allToggle.SetIsOnWithoutNotify(true);
			_allColorToggle.ColorOther(true);

			MapGesturesController.Instance.Redraw();
		}

		/// <summary>
		/// Unknown codes are ignored. Turning a code on also turns the "all" toggle on, and a
		/// redraw happens only when filters actually gains or loses the code.
		/// </summary>
		private void SwitchToggle(string item, bool isOn)
		{
			if (!filterInstances.ContainsKey(item)) return;
			filterInstances[item].filterToggle.SetIsOnWithoutNotify(isOn);
			filterInstances[item].SetView(isOn);
			if (isOn)
			{
				if (!allToggle.isOn)
				{
					allToggle.SetIsOnWithoutNotify(true);
					_allColorToggle.ColorOther(true);
				}

				if (filters.Contains(item)) return;
				filters.Add(item);

				MapGesturesController.Instance.Redraw();
			}
			else
			{
				if (!filters.Contains(item)) return;
				filters.Remove(item);

				MapGesturesController.Instance.Redraw();
			}
		}

		/// <summary>
		/// Tallies the active markers by pin-type code. Items with no markers show 0, and the total
		/// counts every active marker, including ones whose type has no item.
		/// </summary>
		public void UpdateCounts(IReadOnlyDictionary<string, Marker3d> activeMarkers)
		{
			var data = new Dictionary<string, int>();

			foreach (var marker in activeMarkers.Values)
			{
				var type = marker.data.pinType.code;
				if (!data.ContainsKey(type))
				{
					data.Add(type, 1);
				}
				else
				{
					data[type] += 1;
				}
			}

			foreach (var instance in filterInstances)
			{
				var count = 0;

				if (data.TryGetValue(instance.Key, out var count2)) count = count2;
				if (instance.Key.Equals("block"))
				{
					// Hidden only when toggled on with no markers; for example, on with count 0
					// hides it, and off always shows it.
					instance.Value.gameObject.SetActive(!instance.Value.filterToggle.isOn || count > 0);
				}

				instance.Value.SetCount(count);
			}

			_total = activeMarkers.Count;
			totalMarkerCount.text = _total.ToString();
		}

		/// <summary>
		/// Like the other Filtered* checks, true means exclude, and an empty list excludes nothing.
		/// </summary>
		public bool FilteredSetter(string uuid)
		{
			return setterIds.Count > 0 && !setterIds.Contains(uuid);
		}

		public bool FilteredSetter(List<string> uuids)
		{
			// Kept when any setter id appears in the marker's list of uuids.
			return setterIds.Count > 0 && !setterIds.Any(uuids.Contains);
		}

		public bool FilteredAppt(string uuid)
		{
			return _apptFilter.Count > 0 && !_apptFilter.Contains(uuid);
		}

		public bool FilteredJob(string uuid)
		{
			return _jobFilter.Count > 0 && !_jobFilter.Contains(uuid);
		}

		public bool FilteredMyDay(string status)
		{
			if (!HasMyDayFilter) return false;
			// An entry matches when, with its spaces removed, it contains status ignoring case;
			// for example, "Not Home" becomes "NotHome", which matches "nothome" or "Home".
			return _myDayFilter.Count > 0 && !_myDayFilter.Any(s => s.Replace(" ", "").Trim().Contains(status, StringComparison.OrdinalIgnoreCase));
		}

		public bool FilteredSales(string uuid)
		{
			return salesIds.Count > 0 && !salesIds.Contains(uuid);
		}

		public bool FilteredMarkerType(string pintype)
		{
			// Block markers are always hidden in list mode.
			if (pintype.Equals("block") && IsList) return true;
			return !filters.Contains(pintype);
		}

		public bool FilteredApptForMarker(string uuid)
		{
			return HasAnyNotMarkerFilter && SysalinListAPI.apptsAll.ContainsKey(uuid);
		}

		public void SetCreateFormDate(DateTime from)
		{
			// Label text is only updated outside list mode; the range itself is always stored.
			if (!IsList) _startDateTxt.text = "Start:" + from.ToString("MM/dd/yyyy");
			_fromCreateDate = from;
			MapGesturesController.Instance.Redraw();
		}

		public void SetCreateToDate(DateTime to)
		{
			if (!IsList) _endDateTxt.text = "End:" + to.ToString("MM/dd/yyyy");
			_toCreateDate = to;
			MapGesturesController.Instance.Redraw();
		}

		public void SetApptFromDate(DateTime from)
		{
			_fromApptDate = from;
		}

		public void SetApptToDate(DateTime to)
		{
			_toApptDate = to;
		}

		/// <summary>
		/// Compares calendar days only, with both bounds inclusive; for example, a from of 03/01
		/// and a to of 03/05 keep a pin created on 03/05 at 23:59.
		/// </summary>
		public bool FilteredByCreateDate(DateTime createDate)
		{
			return createDate.Date < _fromCreateDate.Date || createDate.Date > _toCreateDate.Date;
		}
		public bool FilteredByApptDate(DateTime apptDate)
		{
			return apptDate.Date < _fromApptDate.Date || apptDate.Date > _toApptDate.Date;
		}

		public void SetFilterByString(string searchText, string filterType)
		{
			_searchText = searchText;
			_filterType = filterType;
			_filterStringActive = !string.IsNullOrWhiteSpace(_searchText);
		}

		/// <summary>
		/// Returns true when the text contains the search term ignoring case; blank text returns
		/// true only when no search is active. The marker overloads negate it.
		/// </summary>
		public bool FilteredByString(string stringData)
		{
			if (string.IsNullOrWhiteSpace(stringData)) return !_filterStringActive;
			return stringData.Contains(_searchText, StringComparison.InvariantCultureIgnoreCase);
		}

		public void SetApptFilter(List<string> filter)
		{
			_apptFilter = filter;
		}
		
		public void SetJobFilter(List<string> filter)
		{
			_jobFilter = filter;
		}
		
		public void SetMyDayFilter(List<string> filter)
		{
			_myDayFilter = filter;
		}
		
		/// <summary>
		/// Returns true to exclude when the field chosen by _filterType lacks the term, and false
		/// for any other filter type. For apptStatus, the marker is excluded only if the pin-type
		/// label misses and either there is no appointment data or its status misses too.
		/// </summary>
		public bool FilteredByString(SysalinMarker marker)
		{
			// After SetFilterByString with blank text, _filterStringActive is false, so nothing is
			// excluded.
			if (string.IsNullOrWhiteSpace(_searchText)) return _filterStringActive;
			switch (_filterType)
			{
				case "first_name":
					return !FilteredByString(marker.firstname);
				case "last_name":
					return !FilteredByString(marker.lastname);
				case "address1":
					return !FilteredByString(marker.address1);
				case "city":
					return !FilteredByString(marker.city);
				case "apptStatus":
					return (marker.apptData == null || !FilteredByString(marker.apptData.appt_status)) &&
						!FilteredByString(marker.pinType.label);
			}

			return false;
		}

		/// <summary>
		/// The name searches keep the pin if either the title or the chosen name field matches.
		/// </summary>
		public bool FilteredByString(SysalinApptPin marker)
		{
			if (string.IsNullOrWhiteSpace(_searchText)) return _filterStringActive;
			switch (_filterType)
			{
				case "first_name":
					return !FilteredByString(marker.title) && !FilteredByString(marker.firstname);
				case "last_name":
					return !FilteredByString(marker.title) && !FilteredByString(marker.lastname);
				case "address1":
					return !FilteredByString(marker.address);
				case "city":
					return !FilteredByString(marker.region);
				case "apptStatus":
					return !FilteredByString(marker.appt_status) && !FilteredByString(marker.service_status);
			}

			return false;
		}

		/// <summary>
		/// Can also be called from code, so it syncs the toggle without notify; if the state is
		/// unchanged it does nothing, not even redraw.
		/// </summary>
		public void SwitchHomeOwners(bool isOn)
		{
			if (_displayHomeOwners == isOn) return;
			_displayHomeOwners = isOn;
			homeOwners.SetIsOnWithoutNotify(isOn);
			_homeOwnerToggle.ColorOther(isOn);
			MapGesturesController.Instance.Redraw();
		}

		/// <summary>
		/// The lists are added as they are, not copied, so later changes to filters or setterIds
		/// show up in a returned dictionary. Dates are sent as milliseconds since epoch of the
		/// date's midnight, as computed by CommonUtils.ToMillisSinceEpoch.
		/// </summary>
		public Dictionary<string, List<string>> GetFilers()
		{
			var result = new Dictionary<string, List<string>>();

			// For example, with _initCount 6, six shown codes are omitted as "all" and four are
			// sent.
			if (filters.Count > 0 && filters.Count != _initCount) result.Add("pinType", filters);
			if (setterIds.Count > 0) result.Add("setter", setterIds);
			if (salesIds.Count > 0) result.Add("salesRep", salesIds);
			if (_fromApptDate.Year > 1990)
				result.Add("appt_start", new List<string>()
				{
					CommonUtils.ToMillisSinceEpoch(_fromApptDate.Date).ToString()
				});
			// The cutoff of now plus 90 years sits below the reset value of now plus 100, so an
			// open end date is never sent.
			if (_toApptDate.Year < DateTime.Now.AddYears(90).Year)
				result.Add("appt_end", new List<string>()
				{
					CommonUtils.ToMillisSinceEpoch(_toApptDate.Date).ToString()
				});
			if (_fromCreateDate.Year > 1990)
				result.Add("pin_start", new List<string>()
				{
					CommonUtils.ToMillisSinceEpoch(_fromCreateDate.Date).ToString()
				});
			if (_toCreateDate.Year < DateTime.Now.AddYears(90).Year)
				result.Add("pin_end", new List<string>()
				{
					CommonUtils.ToMillisSinceEpoch(_toCreateDate.Date).ToString()
				});
			if (_fromCustDate.Year > 1990)
				result.Add("cust_start", new List<string>()
				{
					CommonUtils.ToMillisSinceEpoch(_fromCustDate.Date).ToString()
				});
			if (_toCustDate.Year < DateTime.Now.AddYears(90).Year)
				result.Add("cust_end", new List<string>()
				{
					CommonUtils.ToMillisSinceEpoch(_toCustDate.Date).ToString()
				});
			if (_myDayFilter.Count > 0)
			{
				result.Add("my_day", _myDayFilter);
			}
			if (_jobFilter.Count > 0)
			{
				result.Add("job_status", _jobFilter);
			}
			if (_apptFilter.Count > 0)
				result.Add("appt_status", _apptFilter);
			return result;
		}
    }
}
