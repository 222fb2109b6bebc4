/*
 * Shows a metric-type selector and a paged, sortable list of sales metrics, with data fetched
 * through SalesMetricsAPI. Start loads the categories, selects the first and requests page one;
 * the group, period and custom-date dropdowns, type taps and matching header taps each reset the
 * page to 1 and request again. Results land in LoadMetricsUI, which rebuilds the list on page one
 * and appends otherwise, skipping rows whose label1 is present. Scrolling near the end requests
 * the next page, guarded by _isNewDataLoading. The page number is kept both here and in
 * SalesMetricsAPI.currentPage, and the two are reset together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using API;
using SuperScrollView;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Widgets;


public class MetricsListVC : MonoBehaviour{

    [Header("UI Elements")]
    [SerializeField]
    private LoopListView2 _metricTypeLoopList;

    [SerializeField]
    private CustomDate customDate;
    
    [SerializeField]
    private LoopListView2 _metricsitemLoopList;

    [SerializeField]
    private TMP_Text loadingLabel;

    [SerializeField]
    private TMP_Text startDateLabel;
    [SerializeField]

    private TMP_Text endDateLabel;

    [SerializeField]
    private GameObject loading;

    [SerializeField]
    private TMP_Dropdown groupTypeDropDown;

    [SerializeField]
    private TMP_Dropdown dateDropDown;

    /// <summary>
    /// Index into period that the date dropdown shows at start; it is set without invoking the
    /// change listener.
    /// </summary>
    [SerializeField]
    private int periodDefaultId;
    [SerializeField]
    private List<DropDownOption> period;
    /// <summary>
    /// Period value sent with each request; replaced from period[...].value when the date dropdown
    /// changes.
    /// </summary>
    private string _selectedDateType = "today";

    /// <summary>
    /// Both dates are yyyy-MM-dd strings, or empty when a preset period is used.
    /// </summary>
    private string _startDate = "";
    private string _endDate = "";
    private string _groupType = "user";

    private bool _isMetricListDataLoaded = false;
    private bool _isMetricTypeDataLoaded = false;
    /// <summary>
    /// Set while a next-page request is running, so item callbacks do not start a second one.
    /// </summary>
    private bool _isNewDataLoading = false;
    private string _selectedmetricsType;
    private string _sortType = "asc";
    /// <summary>
    /// Sort key id found from the header text; empty means no sort key is sent.
    /// </summary>
    private string _sortby = "";
    private List<MetricType> _metricTypeArr = new List<MetricType>();

    //array to store responese in list
    private List<SalesMetricsEntry> _listOfData = new List<SalesMetricsEntry>();

    /// <summary>
    /// Page to request; raised by one for each load-more and synced back from the API afterward.
    /// </summary>
    private int _currentPage = 1;

    private void Awake()
    {
        // The list is set up before any data exists, so its item callback returns null until the
        // first load sets _isMetricListDataLoaded.
        _metricsitemLoopList.InitListView(10000, OnGetMetricsListItemByIndex);
    }

    public IEnumerator Start()
    {
        
        // Both dates are empty at this point, so this hides the two date labels.
        UpdateDateLabels(_startDate, _endDate);
        loading.SetActive(true);
        loadingLabel.gameObject.SetActive(false);
        dateDropDown.ClearOptions();
        var list = new List<string>();
        foreach (var option in period)
        {
            list.Add(option.label);
        }
        dateDropDown.AddOptions(list);
        dateDropDown.onValueChanged.AddListener(OnDateDropdownValueChanged);
        // Shows the default period without firing OnDateDropdownValueChanged, so no request starts
        // before the metric types exist.
        dateDropDown.SetValueWithoutNotify(periodDefaultId);
        dateDropDown.placeholder.gameObject.SetActive(true);
        //first time call
        yield return InitMetricTypes();
        // With no categories, nothing is selected and no metrics request is made.
        if (_metricTypeArr.Count > 0)
        {
            _metricTypeArr[0].IsSelected = true;
            _selectedmetricsType = _metricTypeArr[0].Id;
            yield return FetchSalesMetricsData(true);
            
        }
        
    }
    
    

    public void UpdateDateLabels(string startDate, string endDate)
    {
        // Turns yyyy-MM-dd into MM-dd-yyyy; text that does not parse is shown unchanged.
        string FormatDate(string date)
        {
            if (DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
            {
                return parsedDate.ToString("MM-dd-yyyy"); // Convert to MM-dd-yyyy
            }
            return date; // Return original if parsing fails
        }

        bool hasStart = !string.IsNullOrEmpty(startDate);
        bool hasEnd = !string.IsNullOrEmpty(endDate);

        // A start without an end shows today as the end date.
        if (hasStart && !hasEnd)
        {
            string currentDate = DateTime.Now.ToString("MM-dd-yyyy");
            startDateLabel.text = "Start: " + FormatDate(startDate);
            endDateLabel.text = "End: " + currentDate;
            startDateLabel.gameObject.SetActive(true);
            endDateLabel.gameObject.SetActive(true);
        }
        else if (hasStart && hasEnd)
        {
            startDateLabel.text = "Start: " + FormatDate(startDate);
            endDateLabel.text = "End: " + FormatDate(endDate);
            startDateLabel.gameObject.SetActive(true);
            endDateLabel.gameObject.SetActive(true);
        }
        else
        {
            startDateLabel.gameObject.SetActive(false);
            endDateLabel.gameObject.SetActive(false);
        }
    }



    public string GetSelectedGroupType()
    {
        
        // Lowercases the text of the current option, so the result depends on how the options are
        // labelled.
        var selectedoption = groupTypeDropDown.options[groupTypeDropDown.value].text;
        return selectedoption.ToLower();
    }

    /// <summary>
    /// Adding here and removing in OnDisable keeps a single subscription across disable and enable
    /// cycles.
    /// </summary>
    private void OnEnable()
    {
        groupTypeDropDown.onValueChanged.AddListener(OnDropdownValueChanged);
    }

    private void OnDisable()
    {
        groupTypeDropDown.onValueChanged.RemoveListener(OnDropdownValueChanged);
    }

    /// <summary>
    /// Follows the same reset path as the other handlers: clear the view and data, set both page
    /// counters to 1, then request page one.
    /// </summary>
    private void OnDropdownValueChanged(int index)
    {
        _groupType = groupTypeDropDown.options[index].text.ToLower();
        ClearList();
       
        loading.SetActive(true);
        loadingLabel.gameObject.SetActive(false);
        _listOfData.Clear();
        _currentPage = 1;

        // LoadMetricsUI chooses between rebuild and append by SalesMetricsAPI.currentPage, so it
        // must be reset as well as _currentPage.
        SalesMetricsAPI.currentPage = 1;

        StartCoroutine(FetchSalesMetricsData(true)); // true to reset the list
        
    }
   


   

    private void OnDateDropdownValueChanged(int index)
    {
        _selectedDateType = period[dateDropDown.value].value;
        // Custom opens the date picker instead of fetching; the request happens in
        // OnCustomDateSelected.
        if (dateDropDown.options[index].text == "Custom")
        {
            customDate.ShowDate();
            // Handlers are added on each Custom pick and removed by Unsub on either select or
            // cancel.
            customDate.OnDateSelected += OnCustomDateSelected;
            customDate.OnDateSelectCancel += Unsub;
            // Clears the shown selection without calling this handler, so picking Custom again
            // still counts as a change.
            dateDropDown.SetValueWithoutNotify(-1);
            return;
        }
        
        
        
        // Preset periods send empty dates and rely on _selectedDateType.
        _startDate = "";
        _endDate = "";
        UpdateDateLabels(_startDate, _endDate);
        
        ClearList();
       
        loading.SetActive(true);
        loadingLabel.gameObject.SetActive(false);
        _listOfData.Clear();
        _currentPage = 1;
        SalesMetricsAPI.currentPage = 1;

        StartCoroutine(FetchSalesMetricsData(true)); // true to reset the list
        
    }

    /// <summary>
    /// Removes both picker handlers; called on cancel and at the end of a selection.
    /// </summary>
    private void Unsub()
    {
        customDate.OnDateSelected -= OnCustomDateSelected;
        customDate.OnDateSelectCancel -= Unsub;
    }
    private void OnCustomDateSelected()
    {
        string customStartDate = customDate.GetStartDate();
        string customEndDate = customDate.GetEndDate();
        // Equal start and end give a single "Date:" label and the same value for both dates.
        bool isSingleDate = customStartDate == customEndDate;

        // The picker gives MM/dd/yyyy; requests use yyyy-MM-dd.
        _startDate = ConvertDateFormat(customStartDate);
        _endDate = isSingleDate ? _startDate : ConvertDateFormat(customEndDate);
        
      
        if (isSingleDate)
        {
            startDateLabel.text = "Date: " + FormatDateForLabel(_startDate);
            startDateLabel.gameObject.SetActive(true);
            endDateLabel.gameObject.SetActive(false);
        }
        else
        {
            startDateLabel.text = "Start: " + FormatDateForLabel(_startDate);
            endDateLabel.text = "End: " + FormatDateForLabel(_endDate);
            startDateLabel.gameObject.SetActive(true);
            endDateLabel.gameObject.SetActive(true);
        }


        ClearList();

        
        loading.SetActive(true);
        loadingLabel.gameObject.SetActive(false);
        _listOfData.Clear();
        _currentPage = 1;

        SalesMetricsAPI.currentPage = 1;
        
        StartCoroutine(FetchSalesMetricsData(true));

        // Unsubscribing after the request starts means each Custom pick triggers one fetch.
        Unsub();
    }

    private string FormatDateForLabel(string date)
    {
        if (DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
        {
            return parsedDate.ToString("MM-dd-yyyy");
        }
        return date;
    }


    /// <summary>
    /// Parses exactly MM/dd/yyyy; on FormatException it returns the fixed message text instead of a
    /// date.
    /// </summary>
    private string ConvertDateFormat(string inputDate)
    {
        try
        {
            // Parse the input date string
            DateTime parsedDate = DateTime.ParseExact(inputDate, "MM/dd/yyyy", CultureInfo.InvariantCulture);

            // Convert the parsed date to the desired format
            return parsedDate.ToString("yyyy-MM-dd");
        }
        catch (FormatException)
        {
            return "Invalid Date Format!";
        }
    }


    //1st API Cal
    private IEnumerator InitMetricTypes()
    {
        // A fresh list, so running this again does not append to earlier types.
        _metricTypeArr = new List<MetricType>();

        yield return SalesMetricsAPI.GetMetricsCategories(() =>
        {
            
            foreach (var category in SalesMetricsAPI.MetricsCategories)
            {
                // Each category becomes an unselected type; Start marks the first one.
                _metricTypeArr.Add(new MetricType(category.cmd, category.label,false));
            }
            // The type list is set up only after categories arrive, then sized to them and
            // redrawn.
            _metricTypeLoopList.InitListView(10000, OnGetItemByIndex);

            _metricTypeLoopList.SetListItemCount(_metricTypeArr.Count);
            _metricTypeLoopList.ResetListView();
            _metricTypeLoopList.RefreshAllShownItem();
            _isMetricTypeDataLoaded = true;
        });


    }



    //2nd API Cal
    private IEnumerator FetchSalesMetricsData(bool isNewRequest )
    {
        // An empty sort field is sent as null.
        string sortingKey = string.IsNullOrEmpty(_sortby) ? null : _sortby; // Use null if empty
        
         // isNewRequest is passed through; the UI update runs in the callback once the API holds
         // the data.
         yield return SalesMetricsAPI.GetSalesMetricsData(_currentPage, _startDate, _endDate,
             _groupType, _selectedmetricsType,_selectedDateType,_sortType, sortingKey,
            () =>
            {
                
                LoadMetricsUI();
            }, isNewRequest);
    }
  

    private void LoadMetricsUI()
    {

        loading.SetActive(false);
        // The "No Data found" label follows the size of this response.
        _isMetricListDataLoaded = SalesMetricsAPI.SalesMetricsCombinedData.Count > 0;
        loadingLabel.gameObject.SetActive(!_isMetricListDataLoaded);
        loadingLabel.text = _isMetricListDataLoaded ? "" : "No Data found";

        if (SalesMetricsAPI.currentPage == 1)
        {
            _listOfData.Clear();
        }
        foreach (var data in SalesMetricsAPI.SalesMetricsCombinedData)
        {
            // Rows whose label1 matches an existing row are skipped, so a row a later page repeats
            // from an earlier page is added only once.
            if (_listOfData.FirstOrDefault(x => x.label1 == data.label1) == null)
            {
                _listOfData.Add(data);
            }
        }
        // Recomputed from the merged list, which is what the item callback checks.
        _isMetricListDataLoaded = _listOfData.Count > 0;

            // First API call
            if (SalesMetricsAPI.currentPage == 1)
            {
                // Initialize for infinity scroll
                _metricsitemLoopList.SetListItemCount(_listOfData.Count, true);
                // Page one resets the scroll position to the start along with the new count.
                _metricsitemLoopList.ResetListView(true);
                _metricsitemLoopList.RefreshAllShownItem();
            }
            else
            {
                // Subsequent API calls (Infinity Scroll)
                _metricsitemLoopList.SetListItemCount(_listOfData.Count, false);
                // Later pages only raise the count without resetting, so the scroll position is
                // kept.
                _metricsitemLoopList.RefreshAllShownItem();
            }

            // Lets the item callback request the next page again.
            _isNewDataLoading = false;

     
    }

    private void ClearList()
    {
        // Empties the view with its position reset, before each fresh request, so old rows are not
        // shown while loading.
        _metricsitemLoopList.SetListItemCount(0, true);
        _metricsitemLoopList.ResetListView(true);
        _metricsitemLoopList.RefreshAllShownItem();
    }

    private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
    {
        // Returns null outside the loaded types, so no item is created there.
        if (!_isMetricTypeDataLoaded || index < 0 || index >= _metricTypeArr.Count)
        {
            return null;
        }

        var item = listItem.NewListViewItem("MetricsItemPrefabTVC");
        var itemTVC = item.GetComponent<MetricsItemTVC>();
        itemTVC.SetData(_metricTypeArr[index], OnPrefabClick);
        // OnPrefabClick receives this row index to pick the type.
        itemTVC.row = index;
        return item;

    }




    private LoopListViewItem2 OnGetMetricsListItemByIndex(LoopListView2 listItem, int index)
    {
        // Until data is loaded, and for indexes past the merged list, no item is made.
        if (!_isMetricListDataLoaded || index < 0 || index >= _listOfData.Count)
        {
            return null;
        }

        var item = listItem.NewListViewItem("MetricsItemListTVC");
        var itemTVC = item.GetComponent<MetricsItemListTVC>();

        itemTVC.SetData(_listOfData[index], index, OnTextPrefabClick);

        // Load more data when reaching the end
        if (index >= _listOfData.Count - 5 && SalesMetricsAPI.hasMoreData && !_isNewDataLoading)
        {
            _isNewDataLoading = true;
            _currentPage++;
            StartCoroutine(FetchMoreMetricsData());
        }

        return item;
    }

    /// <summary>
    /// Case-insensitive match of header text against SalesMetricsAPI._metricSortTypeArray; null
    /// when no name matches.
    /// </summary>
    public static string FindMetricIdByName(string name)

    {
        foreach (var metric in SalesMetricsAPI._metricSortTypeArray)
        {
            if (metric.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return metric.Id;
            }
        }
        return null; // Return null if not found
    }
    private void OnTextPrefabClick(string headerText, string sortOrder)
    {
        string metricId = FindMetricIdByName(headerText); // Call the static method correctly

        // Headers with no matching sort id are ignored.
        if (metricId != null)
        {
            _sortby = metricId;
            _sortType = sortOrder;
            // Records the sort order for the selected column in MetricsItemListTVC's static state.
            MetricsItemListTVC.SetSortingState(MetricsItemListTVC.GetSelectedIndex(), sortOrder);
            _metricTypeLoopList.RefreshAllShownItem();
            ClearList();
           
            loading.SetActive(true);
            loadingLabel.gameObject.SetActive(false);
            _listOfData.Clear();
            _currentPage = 1;

            SalesMetricsAPI.currentPage = 1;
            StartCoroutine(FetchSalesMetricsData(true));
            // Cleared so that load-more works again for the new list.
            _isNewDataLoading = false;
        }

            
    }



    /// <summary>
    /// Marks only the tapped row as selected, switches the metric type and clears any sorting
    /// before requesting page one.
    /// </summary>
    private void OnPrefabClick(int row)
    {
            for (int i = 0; i < _metricTypeArr.Count; i++)
            {
                _metricTypeArr[i].IsSelected = i == row;
            }

            _selectedmetricsType = _metricTypeArr[row].Id;
            MetricsItemListTVC.ResetSorting();
            _sortby = "";
            _sortType = "asc";
            _metricTypeLoopList.RefreshAllShownItem(); //update the UI
            ClearList();
          
            loading.SetActive(true);
            loadingLabel.gameObject.SetActive(false);
            _listOfData.Clear();
            _currentPage = 1;

            SalesMetricsAPI.currentPage = 1;
            
            StartCoroutine(FetchSalesMetricsData(true)); // true to reset the list
            _isNewDataLoading = false;
    }

    private IEnumerator FetchMoreMetricsData()
    {
        // Waits for the whole page request before syncing the page number.
        yield return FetchSalesMetricsData(false); // false for additional pages
        // A failed page puts the API's page back, so the same page is asked for again.
        _currentPage = SalesMetricsAPI.currentPage;
        _isNewDataLoading = false;
    }
}
