/*
 * Shows a searchable, sortable and filterable customer list in a modal, paged from a server list
 * command. Open sets the model and list endpoints, clears the UI and requests the model first.
 * OnModelDataReceived stores the sort defaults, fills the search dropdown and only then calls
 * LoadListData for page 1. LoadListData builds the query and sends the request, and
 * OnListDataReceived replaces or appends items and resizes the LoopListView2. OnGetItemByIndex
 * draws CustomerRecord rows and requests later pages near the end. _listRequestId stamps each
 * request so replies from a superseded search, sort or filter are dropped, and _isNewDataLoading
 * keeps one next-page request in flight at a time.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Sysalin.UI.Animations;
using SuperScrollView;
using TMPro;
using UI;
using UnityEngine;


namespace Sysalin.NavigationMenu
{
    public class CustomerListView : MonoBehaviour
    {
        [SerializeField] private UIModalTweenerController _uiModalTweenerController;
        [SerializeField] private LoopListView2 _loopListView2;
        [SerializeField] private GameObject _emptyCover;
        [SerializeField] private GameObject _loadingCover;
        [SerializeField, Space(10)] private AdvanceFilterPopup _advanceFilterPopup;
        [SerializeField] private TMP_Dropdown _searchTermsDropdown;
        [SerializeField] private GameObject _advanceSearchFilterButton;
        [SerializeField] private Searchbar searchText;

        /// <summary>
        /// Copy of the items in _currentListViewCmdData, rebuilt on every reply; rows are drawn
        /// from this list.
        /// </summary>
        private List<ListViewCmdData.Item> _listOfData = new List<ListViewCmdData.Item>();

        [Space(10)] private ListViewModelData _currentMenuModelData;

        private string _currentModelURL = "";
        private string _currentCmdURL = "";
        private string _webURL = "";
        private ListViewCmdData _currentListViewCmdData;
        /// <summary>
        /// Starts true, so no next-page request is made before the first list reply clears it.
        /// </summary>
        private bool _isNewDataLoading = true;

        /// <summary>
        /// _isModelLoaded gates the advanced filter popup, and together with _isDataLoaded it gates
        /// row drawing.
        /// </summary>
        private bool _isModelLoaded;
        private bool _isDataLoaded;
        /// <summary>
        /// Page last requested; on a page-1 reply it is replaced by the page number the server
        /// reports.
        /// </summary>
        private int _currentPageIndexForCMD = 1;
        private int _totalPagesForCMD = 0;
        /// <summary>
        /// Rows per page, sent as rp on every list request.
        /// </summary>
        private const int k_EnteriesPerPage = 10;

        /// <summary>
        /// Relative to SysalinAPI.BaseUrl. LoadModelData appends &amp;embed=1, so this path must
        /// already contain a query string.
        /// </summary>
        private const string k_DefaultModelAPI = "modules/crm/customer_cmd.jsp?cmd=mobile_model";
        /// <summary>
        /// Has no query string, because list requests append ?cmd=list and the other parameters.
        /// </summary>
        private const string k_DefaultListAPI = "modules/crm/customer_cmd.jsp";

        private string _selectedSearchId = "";
        private string _selectedSortOrder = "";
        private string _selectedSortName = "";
        /// <summary>
        /// Increases with each LoadListData call. A reply is handled only if its captured id still
        /// equals this value, so a newer search or sort discards older replies.
        /// </summary>
        private int _listRequestId;
        /// <summary>
        /// Filter query from the advanced filter popup, appended as is after the other parameters
        /// of list requests.
        /// </summary>
        private string _additionalQuery = "";

        private bool _isTask;

        private void Awake()
        {
            // 10000 is only a starting count; SetListItemCount replaces it when data arrives.
            _loopListView2.InitListView(10000, OnGetItemByIndex);
        }

        private void OnEnable()
        {
            _advanceFilterPopup.OnAdvanceFiltersApplied += OnAdvanceFiltersApplied;
        }

        private void OnDisable()
        {
            _advanceFilterPopup.OnAdvanceFiltersApplied -= OnAdvanceFiltersApplied;
        }

        private void OnAdvanceFiltersApplied(string query)
        {
            _additionalQuery = query;
            // The filter query carries its own sortname, so the model's default is not sent
            // before it on this or later requests.
            _selectedSortName = "";
            // Requests page 1 with only the sort order and the filter query; the current search
            // field and term are not included.
            LoadListData(1, sortOrder: _selectedSortOrder, extraQuery: query);
        }

        public void Open()
        {
            _uiModalTweenerController.Open();
            _currentPageIndexForCMD = 1;
            // The plain Open always uses the default customer endpoints and an empty web URL, so
            // CustomerRecord ignores taps on the rows.
            _currentModelURL = k_DefaultModelAPI;
            _currentCmdURL = k_DefaultListAPI;
            _webURL = "";
            ResetUI();
            LoadModelData();
        }

        public void Open(AddItemData addItemData, bool isTask = false)
        {
            _uiModalTweenerController.Open();
            _isTask = isTask;
            _currentPageIndexForCMD = 1;
            // A blank Model or List falls back to the customer defaults; Url is kept even when
            // empty.
            _currentModelURL = string.IsNullOrWhiteSpace(addItemData.Model)
                ? k_DefaultModelAPI
                : addItemData.Model;
            _currentCmdURL = string.IsNullOrWhiteSpace(addItemData.List)
                ? k_DefaultListAPI
                : addItemData.List;
            _webURL = addItemData.Url;
            ResetUI();
            LoadModelData();
        }

        public void Close()
        {
            _uiModalTweenerController.Close();
        }

        public void Refresh()
        {
            // Requests page 1 again with the current search, sort and filter.
            LoadListData(qType: _selectedSearchId, query: searchText.GetText(), sortName: _selectedSortName,
                sortOrder: _selectedSortOrder, extraQuery: _additionalQuery);
        }

        private void ResetUI()
        {
            _loadingCover.SetActive(true);
            _searchTermsDropdown.value = 0;
            searchText.ClearText();
            _listOfData.Clear();
            // Items are cleared here so no stale rows are drawn while the model and list reload.
            _loopListView2.SetListItemCount(0, false);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
        }

        private void LoadModelData()
        {
            _isDataLoaded = false;
            _isModelLoaded = false;
            // Sort and filter choices reset on every model load; OnModelDataReceived then sets the
            // sort defaults from the model.
            _selectedSortOrder = "";
            _selectedSortName = "";
            _additionalQuery = "";
            _loadingCover.SetActive(true);
            // On failure the error is shown and the cover is hidden; _isModelLoaded stays false,
            // so the filter button reports that data is not loaded.
            NetworkManager.GetRequest($"{SysalinAPI.BaseUrl}/{_currentModelURL}&embed=1",
                OnModelDataReceived, () =>
                {
                    Notification.Instance.ShowError("Network error.");
                    _loadingCover.SetActive(false);
                });
        }

        private void OnModelDataReceived(SimpleJSON.JSONNode jsonNode)
        {
            var newMenuModelData = new ListViewModelData(jsonNode);
            _currentMenuModelData = newMenuModelData;
            var qorderProp = "";
            // The default sort column is the first orderby entry; when the model has none,
            // sortname is left out of the request.
            if (_currentMenuModelData.orderby.Count > 0)
            {
                qorderProp = _currentMenuModelData.orderby[0].Name;
            }

            _selectedSortOrder = _currentMenuModelData.sortorder;
            _selectedSortName = qorderProp;

            SetupSearchDropdown(newMenuModelData);
            // The advanced filter button appears when the model offers any advanced search item,
            // quick filter or sort option.
            _advanceSearchFilterButton.SetActive(newMenuModelData.advsearchitems.Count > 0 ||
                                                 newMenuModelData.quickfilter.Count > 0 ||
                                                 newMenuModelData.orderby.Count > 0);
            _isModelLoaded = true;

            // The list loads only after the model, so the first request carries the model's sort
            // defaults.
            LoadListData(sortName: qorderProp, sortOrder: _selectedSortOrder);
        }

        private void LoadListData(int pageNo = 1, string qType = "", string query = "",
            string sortName = "", string sortOrder = "", string extraQuery = "")
        {
            _isDataLoaded = false;
            _loadingCover.SetActive(true);
            var queryString = "";
            // Only the emptiness of qType and query is checked; the values actually sent are
            // _selectedSearchId and the escaped search box text.
            if (!string.IsNullOrWhiteSpace(qType))
            {
                queryString += $"&qtype={_selectedSearchId}";
            }

            if (!string.IsNullOrWhiteSpace(query))
            {
                queryString += $"&query={System.Uri.EscapeDataString(searchText.GetText())}";
            }

            if (!string.IsNullOrWhiteSpace(sortName))
            {
                queryString += $"&sortname={sortName}";
            }

            if (!string.IsNullOrWhiteSpace(sortOrder))
            {
                queryString += $"&sortorder={sortOrder}";
            }

            _currentPageIndexForCMD = pageNo;
            // Taking a new id makes any reply to an earlier list or next-page request stale.
            var requestId = ++_listRequestId;


            // With page 2 and both sort values set, the URL ends in
            // ?cmd=list&mobile=1&embed=1&page=2&rp=10&sortname=X&sortorder=Y, followed by
            // extraQuery.
            NetworkManager.GetRequest(
                $"{SysalinAPI.BaseUrl}/{_currentCmdURL}?cmd=list&mobile=1&embed=1" +
                $"&page={pageNo}&rp={k_EnteriesPerPage}" + queryString + extraQuery,
                node => { if (requestId == _listRequestId) OnListDataReceived(node); }, () =>
                {
                    Notification.Instance.ShowError("Network error.");
                    _loadingCover.SetActive(false);
                });
        }

        private void OnListDataReceived(SimpleJSON.JSONNode node)
        {
            _loadingCover.SetActive(false);
            // A page-1 reply replaces the whole data set and the page counters; a later page is
            // appended to the existing ListViewCmdData.
            if (_currentPageIndexForCMD == 1)
            {
                _currentListViewCmdData = new ListViewCmdData(node);
                // The page and maxPages reported by the server decide whether OnGetItemByIndex
                // asks for more.
                _currentPageIndexForCMD = _currentListViewCmdData.page;
                _totalPagesForCMD = _currentListViewCmdData.maxPages;
                _listOfData.Clear();
                _loopListView2.ResetListView();
                _loopListView2.RefreshAllShownItem();
                // The empty cover is set only on page-1 replies, from the server's item count.
                _emptyCover.SetActive(_currentListViewCmdData.items.Count <= 0);
            }
            else
            {
                _currentListViewCmdData.AppendItems(node);
            }

            // The view list is rebuilt from the accumulated items on every reply, so it mirrors
            // _currentListViewCmdData.
            _listOfData.Clear();
            foreach (var data in _currentListViewCmdData.items)
            {
                _listOfData.Add(data);
            }

            _loopListView2.SetListItemCount(_listOfData.Count, false);
            _loopListView2.ResetListView(false);
            // Clearing the flag lets the next near-end row trigger another page.
            _isNewDataLoading = false;
            _isDataLoaded = true;
        }


        private void SetupSearchDropdown(ListViewModelData newModelData)
        {
            // With no search items the dropdown's parent is hidden, and _selectedSearchId keeps
            // whatever value it held before.
            if (newModelData.searchitems.Count <= 0)
            {
                _searchTermsDropdown.transform.parent.gameObject.SetActive(false);
                return;
            }

            _searchTermsDropdown.options.Clear();
            _searchTermsDropdown.transform.parent.gameObject.SetActive(true);
            // The first search item becomes the default field, matching dropdown index 0.
            _selectedSearchId = newModelData.searchitems[0].Name;
            // The caption is written directly, because assigning value 0 when the dropdown is
            // already at 0 does not refresh it.
            _searchTermsDropdown.captionText.text = newModelData.searchitems[0].Display;
            var listOfOptions = new List<TMP_Dropdown.OptionData>();
            foreach (var data in newModelData.searchitems)
            {
                listOfOptions.Add(new TMP_Dropdown.OptionData(data.Display));
            }

            _searchTermsDropdown.AddOptions(listOfOptions);
            _searchTermsDropdown.value = 0;
        }

        private void HandleFilterReset()
        {
            _loadingCover.SetActive(true);
            _currentPageIndexForCMD = 1;
            _searchTermsDropdown.value = 0;
        }

        public void OnSearchDropdownChanged(int index)
        {
            // The index follows the order in which SetupSearchDropdown added options, so it maps
            // directly into searchitems.
            _selectedSearchId = _currentMenuModelData.searchitems[index].Name;
        }

        public void OnSearchButtonClick()
        {
            // An empty search box does nothing here; clearing a search goes through OnSearchReset.
            if (searchText != null && !string.IsNullOrEmpty(searchText.GetText()))
            {
                Debug.Log("Search Query: " + searchText.GetText());
                LoadListData(qType: _selectedSearchId, query: searchText.GetText(), sortName: _selectedSortName,
                    sortOrder: _selectedSortOrder, extraQuery: _additionalQuery);
            }
        }
        
        public void OnSearchReset()
        {
            // Sends an empty query parameter in place of the stored filter query, while the sort
            // settings stay applied.
            LoadListData(qType: _selectedSearchId, query: "", sortName: _selectedSortName, sortOrder: _selectedSortOrder,
                extraQuery: "&query=");
        }

        public void OpenAdvanceFilters()
        {
            if (!_isModelLoaded)
            {
                Notification.Instance.ShowError("Please try again, data not loaded yet.");
                return;
            }

            _advanceFilterPopup.Open(_currentMenuModelData);
        }

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            // No rows are drawn until both the model and a list reply have arrived; LoadListData
            // clears _isDataLoaded at the start of each request.
            if (!_isDataLoaded || !_isModelLoaded)
            {
                return null;
            }

            if (index < 0 || index >= _listOfData.Count)
            {
                return null;
            }

            // Loads the next page when a row within 4 of the end is drawn and more pages remain.
            // The flag blocks duplicate requests until a reply arrives. A failure clears the flag
            // and steps the page counter back.
            if (index >= _listOfData.Count - 4 && _currentPageIndexForCMD < _totalPagesForCMD && !_isNewDataLoading)
            {
                _isNewDataLoading = true;
                _currentPageIndexForCMD++;
                // Captures the current id without incrementing it, so this page is dropped if a
                // new search or sort starts before it returns.
                var requestId = _listRequestId;

                // This URL always sends sortorder, qtype and query even when they are empty,
                // unlike LoadListData, which omits blank ones.
                NetworkManager.GetRequest(
                    $"{SysalinAPI.BaseUrl}/{_currentCmdURL}?cmd=list&mobile=1&embed=1" +
                    $"&page={_currentPageIndexForCMD}&rp={k_EnteriesPerPage}" +
                    $"&sortorder={_selectedSortOrder}&qtype={_selectedSearchId}" +
                    (string.IsNullOrWhiteSpace(_selectedSortName) ? "" : $"&sortname={_selectedSortName}") +
                    $"&query={System.Uri.EscapeDataString(searchText.GetText())}" + _additionalQuery,
                    node => { if (requestId == _listRequestId) OnListDataReceived(node); }, () =>
                    {
                        if (requestId != _listRequestId) return;
                        _currentPageIndexForCMD--;
                        _isNewDataLoading = false;
                    });
            }

            var itemResult = listItem.NewListViewItem("CustomerRecord");
            itemResult.GetComponent<CustomerRecord>().SetData(_listOfData[index], _webURL, _isTask);
            // A row's height can change once its text lays out, so its size is measured again at
            // the end of the frame.
            StartCoroutine(OnItemLoaded(index));
            return itemResult;
        }

        private IEnumerator OnItemLoaded(int index)
        {
            yield return new WaitForEndOfFrame();
            _loopListView2.OnItemSizeChanged(index);
        }
    }
}
