/*
 * A modal list screen that shows the records behind a menu element, with search, sorting, filters,
 * paging and pull-to-refresh. Open resets the view and requests the element's model from BaseUrl
 * plus Model. The model response sets the title, buttons, search dropdown and default sort, then
 * requests page 1 of list data through Cmd. List responses replace or extend the stored items and
 * feed LoopListView2, where row 0 is a loading-tip item and row i shows record i-1. Requesting a
 * row near the end fetches the next page. Pulling past the tip height and releasing reloads page 1
 * through the LoadingTipStatus states, which Update returns to eNone after a short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using SimpleJSON;
using Sysalin.UI.Animations;
using SuperScrollView;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.NavigationMenu
{
    public class MenuListView : MonoBehaviour
    {
        [Header("Header")]
        [SerializeField] private TMP_Text _titleLabel;
        [SerializeField] private TMP_Text _totalRecordLabel;
        [SerializeField] private GameObject _barcodeButton;
        [SerializeField] private GameObject _emptyCover;
        [SerializeField] private GameObject _loadingCover;

        [Space(10)]
        [SerializeField] private LoopListView2 _loopListView2;

        /// <summary>
        /// How far the content must be pulled down before a release triggers a refresh, and the
        /// offset applied to the tip item while it is shown.
        /// </summary>
        private float _loadingTipItemHeight = 100;
        /// <summary>
        /// Pull-to-refresh state: eNone, then eReadyRefresh while pulled far enough, eRefreshing
        /// after release, eRefrshFinished for a short display, then eNone again.
        /// </summary>
        private LoadingTipStatus mLoadingTipStatus = LoadingTipStatus.eNone;
        /// <summary>
        /// Seconds the finished tip stays visible. It is set to 0.7 in OnDataSourceRefreshFinished
        /// and counted down in Update.
        /// </summary>
        private float _dataLoadedTipShowLeftTime = 0;

        // Filter sections
        [SerializeField] private AdvanceFilterPopup _advanceFilterPopup;
        [SerializeField] private UIModalTweenerController _uiModalTweenerController;
        [SerializeField] private GameObject _addRecordButton;

        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private GameObject _advanceSearchFilterButton;
        [SerializeField] private Searchbar searchText;

        private MenuElementData _currentMenuElementData;
        private ListViewModelData _currentMenuModelData;
        private ListViewCmdData _currentListViewCmdData;
        private Dictionary<string, string> combinedDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Mirrors _currentListViewCmdData.items. Record i is drawn at list row i+1.
        /// </summary>
        private List<ListViewCmdData.Item> _listOfData = new List<ListViewCmdData.Item>();
        /// <summary>
        /// Starts true, so no next-page fetch can start before the first list response clears it.
        /// </summary>
        private bool _isNewDataLoading = true;
        private int _currentPageIndexForCMD = 1;
        /// <summary>
        /// Set to -1 by ResetUI, so the prefetch test "page &lt; total" fails until a page-1
        /// response supplies maxPages.
        /// </summary>
        private int _totalPagesForCMD;

        private string _selectedSortName = "";
        private string _selectedSortOrder = "";
        private string _selectedSearchId = "";
        /// <summary>
        /// Extra "&amp;key=value" parameters from the advanced filter popup, sent with every list
        /// request, including next-page fetches.
        /// </summary>
        private string _additionalQuery = "";
        private bool _isModelLoaded = false;
        /// <summary>
        /// OnGetItemByIndex builds no rows until both the model and the list data are marked
        /// loaded.
        /// </summary>
        private bool _isDataLoaded = false;

        // To handle record update, should refresh listView
        private bool _isRecordUpdateCall;

        /// <summary>
        /// Read once per Open and passed to every record row.
        /// </summary>
        private bool _isAdmin;

        private void Awake()
        {
            // The initial count of 10000 is replaced by SetListItemCount in ResetUI and
            // OnListDataReceived.
            _loopListView2.InitListView(10000, OnGetItemByIndex);
            _loopListView2.mOnDragingAction = OnDraging;
            _loopListView2.mOnEndDragAction = OnEndDrag;
        }

        private void OnEnable()
        {
            _advanceFilterPopup.OnAdvanceFiltersApplied += OnAdvanceFiltersApplied;
            // Closing a web view can trigger a reload, but only after AddRecord (see
            // OnWebViewClose).
            ListScreen.WebViewController.OnWebViewClose += OnWebViewClose;
        }

        private void OnDisable()
        {
            _advanceFilterPopup.OnAdvanceFiltersApplied -= OnAdvanceFiltersApplied;
            ListScreen.WebViewController.OnWebViewClose -= OnWebViewClose;
        }

        /// <summary>
        /// The order matters. ResetUI clears the old element's rows before LoadModelData, and the
        /// list request is only made after the model arrives.
        /// </summary>
        public void Open(MenuElementData menuElement)
        {
            _uiModalTweenerController.Open();
            
            if(API.SysalinAPI.DefaultUser != null)
                _isAdmin = API.SysalinAPI.DefaultUser.IsAdmin();
            else 
                _isAdmin = false;
            
            _currentMenuElementData = menuElement;

            // Reset UI
            ResetUI();

            // Load Model Data
            LoadModelData();
        }

        public void Close()
        {
            _uiModalTweenerController.Close();
        }

        public void Refresh()
        {
            // Reloads page 1 with the current search item, search text, sort and additional
            // filters.
            LoadListData(1, _selectedSearchId, searchText.GetText(), _selectedSortName, _selectedSortOrder);
        }

        private void OnWebViewClose()
        {
            // Web views closed for any other reason leave the list untouched.
            if (!_isRecordUpdateCall) return;

            _isRecordUpdateCall = false;
            NavigationMenu.Instance.CustomerListView.Close();
            Refresh();
        }
        
        #region Reset
        private void ResetUI()
        {
            // Make required variables to default to avoid conflicts
            _currentPageIndexForCMD = 1;
            // Marks the page count as unknown (see _totalPagesForCMD).
            _totalPagesForCMD = -1;

            _totalRecordLabel.text = "";
            
            // Dropdown
            dropdown.value = 0;
            
            // Search
            searchText.ClearText();

            mLoadingTipStatus = LoadingTipStatus.eNone;
            // The tip item may not be shown yet. UpdateLoadingTip ignores a null item.
            UpdateLoadingTip(_loopListView2.GetShownItemByIndex(0));
            
            _listOfData.Clear();
            // A count of 1 leaves only the loading-tip row until data arrives.
            _loopListView2.SetListItemCount(1);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
        }
        #endregion

        /// <summary>
        /// Example: "&amp;sortname=date&amp;status=open" splits into "", "sortname=date" and
        /// "status=open". The sort name becomes "date", the empty piece is skipped and
        /// _additionalQuery becomes "&amp;status=open". A query without "sortname" is kept whole
        /// and the sort name stays as it was.
        /// </summary>
        private void OnAdvanceFiltersApplied(string query)
        {
            _additionalQuery = ""; // Clear additional query for every apply

            if(query.Contains("sortname"))
            {
                string[] parameters = query.Split("&");
                foreach (var item in parameters)
                {
                    if (item.Contains("sortname"))
                        _selectedSortName = item.Split("=")[1];
                    else
                    {
                        if(!string.IsNullOrWhiteSpace(item)) 
                            _additionalQuery += "&" + item;
                    }
                }
            }
            else
                _additionalQuery = query;

            LoadListData(1, _selectedSearchId, searchText.GetText(), _selectedSortName, _selectedSortOrder);
        }

        private void LoadModelData()
        {
            _isDataLoaded = false;
            _isModelLoaded = false;

            // Reset selected sorting
            _selectedSortOrder = "";
            _additionalQuery = "";

            _loadingCover.SetActive(true);
            // On failure only the error and cover change. _isModelLoaded stays false, so no list
            // data is requested and OpenAdvanceFilters refuses to open.
            NetworkManager.GetRequest(API.SysalinAPI.BaseUrl + "/" + _currentMenuElementData.Model, OnModelDataReceived, () =>
            {
                Notification.Instance.ShowError("Network error.");
                _loadingCover.SetActive(false);
            });
        }

        private void OnModelDataReceived(JSONNode jsonNode)
        {
            ListViewModelData newModelData = new ListViewModelData(jsonNode);
            // Reference
            _currentMenuModelData = newModelData;

            // For proposal edit url is wrong from model
            if(_currentMenuModelData.title == "Proposal")
                _currentMenuModelData.edit = "google.com";

            // Select default first sorting if nothing given
            _selectedSortName = "";
            // Sort choice falls back in order: the model's sortname, then the first orderby
            // entry's Name, then empty.
            if (!string.IsNullOrWhiteSpace(_currentMenuModelData.sortname))
                _selectedSortName = _currentMenuModelData.sortname;
            else if (_currentMenuModelData.orderby.Count > 0)
                _selectedSortName = _currentMenuModelData.orderby[0].Name;

            _selectedSortOrder = _currentMenuModelData.sortorder;
            
            // UI Update
            _titleLabel.text = _currentMenuModelData.title ?? "";
            // The barcode button appears only for a model titled exactly "Product".
            _barcodeButton.SetActive(_currentMenuModelData.title == "Product");
            _addRecordButton.SetActive(_currentMenuModelData.@add is not null);

            SetupSearchDropdown(newModelData);
            // The filter button is shown when the model has at least one advanced search item,
            // quick filter or orderby entry.
            _advanceSearchFilterButton.SetActive(newModelData.advsearchitems.Count > 0 || 
                                                 newModelData.quickfilter.Count > 0 || newModelData.orderby.Count > 0);

            _isModelLoaded = true;
            
            // Load Data after model
            LoadListData(1, "", "", _selectedSortName, _selectedSortOrder);
        }

        /// <summary>
        /// Every request made here routes its result to OnListDataReceived. On failure the tip
        /// state goes back to eNone, so a pull-to-refresh does not stay in eRefreshing.
        /// </summary>
        private void LoadListData(int pageNo = 1, string qType = "", string query = "", string sortName = "", 
            string sortOrder = "")
        {
            _isDataLoaded = false;
            _loadingCover.SetActive(true);

            _currentPageIndexForCMD = pageNo;
            SysalinMenuAPI.GetListData(_currentMenuElementData.Cmd, pageNo, false, qType, query, sortName, 
                sortOrder, _additionalQuery, OnListDataReceived, 
                () => {
                    Notification.Instance.ShowError("Network error.");
                    _loadingCover.SetActive(false);
                    mLoadingTipStatus = LoadingTipStatus.eNone;
                    UpdateLoadingTip(_loopListView2.GetShownItemByIndex(0));
                });
        }

        private void OnListDataReceived(JSONNode node)
        {
            _loadingCover.SetActive(false);
            
            // Page 1 replaces the whole result, taking page and maxPages from the response. Later
            // pages are appended to the existing result.
            if (_currentPageIndexForCMD == 1)
            {
                _currentListViewCmdData = new ListViewCmdData(node);
                _currentPageIndexForCMD = _currentListViewCmdData.page;
                _totalPagesForCMD = _currentListViewCmdData.maxPages;
                _listOfData.Clear();
                
                _loopListView2.ResetListView();
                _loopListView2.RefreshAllShownItem();
                _emptyCover.SetActive(_currentListViewCmdData.items.Count <= 0);
            }
            else
            {
                _currentListViewCmdData.AppendItems(node);
            }

            // Rebuilt from the full running item list each time, so after page 2 it holds the
            // items from pages 1 and 2.
            _listOfData.Clear();
            foreach (var item in _currentListViewCmdData.items)
            {
                _listOfData.Add(item);
            }

            _totalRecordLabel.text = "<size=20>Records:</size><br>" + _currentListViewCmdData.totalRows.ToString();

            // One extra row is added for the loading tip. For example, 25 items give 26 rows, and
            // rows 1 to 25 show items 0 to 24.
            _loopListView2.SetListItemCount(_listOfData.Count + 1, false);
            _loopListView2.ResetListView(false);
            // Clearing this flag allows the next prefetch in OnGetItemByIndex.
            _isNewDataLoading = false;
            _isDataLoaded = true;
            
            // A coroutine cannot start on an inactive object, so the tip update is skipped when
            // the screen is hidden.
            if (gameObject.activeSelf)
                StartCoroutine(OnDataSourceRefreshFinished());
        }

        /// <summary>
        /// With no search items the dropdown's parent is hidden. Otherwise the first item becomes
        /// the default and options follow model order, so a dropdown index matches a searchitems
        /// index, as OnSearchDropdownChanged expects.
        /// </summary>
        private void SetupSearchDropdown(ListViewModelData newModelData)
        {
            if (newModelData.searchitems.Count <= 0)
            {
                dropdown.transform.parent.gameObject.SetActive(false);
                return;
            }
            
            // Reset dropdown
            dropdown.options.Clear();
            dropdown.transform.parent.gameObject.SetActive(true);
            
            _selectedSearchId = newModelData.searchitems[0].Name;
            dropdown.captionText.text = newModelData.searchitems[0].Display;
            List<TMP_Dropdown.OptionData> sortingOptions = new();
            foreach (var sortItem in newModelData.searchitems)
            {
                sortingOptions.Add(new TMP_Dropdown.OptionData(sortItem.Display));
            }

            dropdown.AddOptions(sortingOptions);
        }
        
        private void HandleFilterReset()
        {
            _loadingCover.SetActive(true);
            _currentPageIndexForCMD = 1;
            dropdown.value = 0;
        }

        public void OnSearchDropdownChanged(int index)
        {
            _selectedSearchId = _currentMenuModelData.searchitems[index].Name;
        }

        /// <summary>
        /// Blank search text does nothing here. OnSearchReset is the path that loads without search
        /// terms.
        /// </summary>
        public void OnSearchButtonClick()
        {
            if(searchText != null && !string.IsNullOrWhiteSpace(searchText.GetText()))
            {
                Debug.Log("Search Query: " + searchText.GetText());
                LoadListData(1, _selectedSearchId, searchText.GetText(), _selectedSortName, _selectedSortOrder);
            }
        }

        public void OnSearchReset()
        {
            // Requests page 1 without search terms but keeps the sort and additional filters.
            // _selectedSearchId and the text field are not cleared, so a later Refresh searches
            // again.
            LoadListData(1, "", "", _selectedSortName, _selectedSortOrder);
        }

        public void OnBarCodeClick()
        {
            NavigationMenu.Instance.OpenWebView("Barcode", "index.jsp?nomenu=1&page=mobile/modules/inventory/barcode.jsp");
        }

        /// <summary>
        /// The flag is set first so that closing the opened web view reloads this list. When add
        /// lacks Model or List, add.Url opens in a web view. Otherwise the customer list view
        /// opens, told whether the lower-cased title contains "task".
        /// </summary>
        public void AddRecord()
        {
            _isRecordUpdateCall = true;
            
            if (string.IsNullOrEmpty(_currentMenuModelData.add.Model)
                || string.IsNullOrEmpty(_currentMenuModelData.add.List))
            {
                NavigationMenu.Instance.OpenWebView("Creating Record", _currentMenuModelData.add.Url);
                return;
            }
            
            NavigationMenu.Instance.CustomerListView.Open(_currentMenuModelData.add, 
                _currentMenuModelData.title.ToLower().Contains("task"));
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
            if (!_isDataLoaded || !_isModelLoaded) return null;
            // index == Count is valid because the row count is Count + 1.
            if (index < 0 || index > _listOfData.Count) return null;
            
            // Prefetch the next page once a row within the last four records is requested;
            // _isNewDataLoading keeps this to one request at a time and stays set until
            // OnListDataReceived or a failure clears it.
            if (index >= _listOfData.Count - 4
                && _currentPageIndexForCMD < _totalPagesForCMD
                && !_isNewDataLoading)
            {
                _isNewDataLoading = true;
                _currentPageIndexForCMD += 1;
                SysalinMenuAPI.GetListData(_currentMenuElementData.Cmd, _currentPageIndexForCMD, false, 
                    _selectedSearchId, searchText.GetText(), _selectedSortName, 
                    _selectedSortOrder, _additionalQuery, OnListDataReceived,
                    () => {
                        Notification.Instance.ShowError("Network error.");
                        // Rolls the page back and clears the guard so the next scroll near the end
                        // retries the same page.
                        _currentPageIndexForCMD -= 1;
                        _isNewDataLoading = false;
                    });
            }
            
            LoopListViewItem2 item = null;
            if (index == 0)
            {
                // Row 0 is always the loading tip, drawn in the current refresh state.
                item = listItem.NewListViewItem((string) "LoadingListItem");
                UpdateLoadingTip(item);
                return item;
            }

            // Shifts past the tip row: row 1 shows _listOfData[0].
            var fixedIndex = index - 1;
            item = listItem.NewListViewItem((string) "ListViewRecord");
            item.GetComponent<MenuListRecord>().SetData(_listOfData[fixedIndex], _currentMenuModelData, _isAdmin);
            
            // Waits until the end of the frame so the record's layout has settled, then asks the
            // list to measure that row again.
            StartCoroutine(OnItemLoaded(index));
            return item;
        }

        private IEnumerator OnItemLoaded(int index)
        {
            yield return new WaitForEndOfFrame();
            _loopListView2.OnItemSizeChanged(index);
        }

        /// <summary>
        /// When the finished or failed tip has shown long enough, resets it to eNone, moves the tip
        /// item up by _loadingTipItemHeight and remeasures row 0.
        /// </summary>
        private void Update()
        {
            if (_loopListView2.ShownItemCount == 0)
            {
                return;
            }
            
            if (mLoadingTipStatus == LoadingTipStatus.eRefrshFinished || mLoadingTipStatus == LoadingTipStatus.eRefrshFailed)
            {
                _dataLoadedTipShowLeftTime -= Time.deltaTime;
                if (_dataLoadedTipShowLeftTime <= 0)
                {
                    mLoadingTipStatus = LoadingTipStatus.eNone;
                    LoopListViewItem2 item = _loopListView2.GetShownItemByItemIndex(0);
                    if (item == null)
                    {
                        return;
                    }
                    UpdateLoadingTip(item);
                    item.CachedRectTransform.anchoredPosition3D = new Vector3(0, -_loadingTipItemHeight, 0);
                    _loopListView2.OnItemSizeChanged(0);
                }
            }
        }
        
        /// <summary>
        /// After 0.1 s, acts only if a pull-to-refresh is in eRefreshing. It then shows the
        /// finished state and starts the 0.7 s timer. Loads that did not come from a pull leave the
        /// tip as it is.
        /// </summary>
        IEnumerator OnDataSourceRefreshFinished()
        {
            yield return new WaitForSeconds(0.1f);
            if (_loopListView2.ShownItemCount == 0)
            {
                yield break;
            }
            if (mLoadingTipStatus == LoadingTipStatus.eRefreshing)
            {
                mLoadingTipStatus = LoadingTipStatus.eRefrshFinished;
                _dataLoadedTipShowLeftTime = 0.7f;
                
                LoopListViewItem2 item = _loopListView2.GetShownItemByItemIndex(0);
                if (item == null)
                {
                    yield break;
                }
                UpdateLoadingTip(item);
                _loopListView2.RefreshAllShownItem();
            }
        }

        /// <summary>
        /// While dragging in eNone or eReadyRefresh, pulling the content below
        /// -_loadingTipItemHeight (-100 by default) enters eReadyRefresh and offsets the tip by
        /// +100. Moving back above that line returns to eNone and clears the offset.
        /// </summary>
        void OnDraging()
        {
            if (_loopListView2.ShownItemCount == 0)
            {
                return;
            }
            if (mLoadingTipStatus != LoadingTipStatus.eNone && mLoadingTipStatus != LoadingTipStatus.eReadyRefresh)
            {
                return;
            }
            LoopListViewItem2 item = _loopListView2.GetShownItemByItemIndex(0);
            if (item == null)
            {
                return;
            }
            ScrollRect sr = _loopListView2.ScrollRect;
            RectTransform v = sr.GetComponent<RectTransform>();
            Vector3 pos = v.anchoredPosition3D;
            Vector3 pos1 = sr.content.anchoredPosition3D;
            if (pos1.y < -_loadingTipItemHeight)
            {
                if (mLoadingTipStatus != LoadingTipStatus.eNone)
                {
                    return;
                }
                mLoadingTipStatus = LoadingTipStatus.eReadyRefresh;
                UpdateLoadingTip(item);
                item.CachedRectTransform.anchoredPosition3D = new Vector3(0, _loadingTipItemHeight, 0);
            }
            else
            {
                if (mLoadingTipStatus != LoadingTipStatus.eReadyRefresh)
                {
                    return;
                }
                mLoadingTipStatus = LoadingTipStatus.eNone;
                UpdateLoadingTip(item);
                item.CachedRectTransform.anchoredPosition3D = new Vector3(0, 0, 0);
            }
        }
        
        /// <summary>
        /// On release, remeasures the first shown row. If the pull had reached eReadyRefresh, moves
        /// to eRefreshing and reloads page 1 with the current search, sort and filters.
        /// </summary>
        void OnEndDrag()
        {
            if (_loopListView2.ShownItemCount == 0)
            {
                return;
            }
            if (mLoadingTipStatus != LoadingTipStatus.eNone && mLoadingTipStatus != LoadingTipStatus.eReadyRefresh)
            {
                return;
            }
            LoopListViewItem2 item = _loopListView2.GetShownItemByItemIndex(0);
            if (item == null)
            {
                return;
            }
            _loopListView2.OnItemSizeChanged(item.ItemIndex);
            if (mLoadingTipStatus == LoadingTipStatus.eReadyRefresh)
            {
                mLoadingTipStatus = LoadingTipStatus.eRefreshing;
                UpdateLoadingTip(item);
                LoadListData(1, _selectedSearchId, searchText.GetText(), _selectedSortName, _selectedSortOrder);
            }
        }

        /// <summary>
        /// Does nothing when the row is missing or has no LoadItem component. Otherwise the row
        /// shows the current mLoadingTipStatus.
        /// </summary>
        private void UpdateLoadingTip(LoopListViewItem2 item)
        {
            if (item == null)
            {
                return;
            }
            LoadItem ti = item.GetComponent<LoadItem>();
            if (ti == null)
            {
                return;
            }
            ti.UpdateState(mLoadingTipStatus);
        }
    }
}
