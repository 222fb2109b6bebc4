/*
 * Drives a searchable record list inside a modal. Open resets the list and fetches the searchable
 * sections for a dropdown, then loads the chosen section's model and finally its paged list data.
 * Each stage starts the next from its own success callback, and the _isModelLoaded and
 * _isDataLoaded flags stop rows from being built before the model and the data exist. The virtual
 * list keeps row 0 for a pull-to-refresh tip, shows records from row 1 on, and fetches further
 * pages as the user scrolls near the end. Drag callbacks, Update and a coroutine move the tip
 * through ReadyToLoad, Loading and DataLoaded and then back to Idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using Sysalin.UI.Animations;
using SimpleJSON;
using SuperScrollView;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.NavigationMenu
{
    public class SearchItemMenu : MonoBehaviour
    {
        private const int k_EnteriesPerPage = 10;
        /// <summary>
        /// Height of the pull-to-refresh tip row. Pulling the content past this distance arms a
        /// refresh, and the tip is offset by it while it is shown.
        /// </summary>
        private float _loadingTipItemHeight = 100.0f;
        private Dictionary<string, string> combinedDictionary = new Dictionary<string, string>();

        [Header("Header")] [SerializeField] private TMP_Text _titleLabel;
        [SerializeField] private GameObject _networkErrorCover;
        [SerializeField] private GameObject _emptyCover;
        [SerializeField] private GameObject _loadingCover;

        [Space(10)] [SerializeField] private LoopListView2 _loopListView2;
        
        /// <summary>
        /// Flat copy of the loaded items, rebuilt from _currentListViewCmdData on every response.
        /// List row N shows entry N-1.
        /// </summary>
        private List<ListViewCmdData.Item> _listOfData = new List<ListViewCmdData.Item>();

        /// <summary>
        /// Pull-to-refresh tip state, shared by OnDraging, OnEndDrag, Update and
        /// OnDataSourceRefreshFinished.
        /// </summary>
        private LoadingTipStatus mLoadingTipStatus = LoadingTipStatus.Idle;
        /// <summary>
        /// Seconds left to show the DataLoaded tip before Update returns it to Idle.
        /// </summary>
        private float _dataLoadedTipShowLeftTime = 0;

        [SerializeField] private UIModalTweenerController _uiModalTweenerController;

        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private Searchbar searchText;

        private MenuElementData _currentMenuElementData;
        private ListViewModelData _currentMenuModelData;
        private ListViewCmdData _currentListViewCmdData;
        private List<MenuElementData> _listOfSearchableSections = new List<MenuElementData>();

        /// <summary>
        /// Starts true so that no extra page is requested before the first response arrives.
        /// OnListDataReceived clears it, and paging sets it while a request is in flight.
        /// </summary>
        private bool _isNewDataLoading = true;
        /// <summary>
        /// Holds the page last requested or returned. Paging compares it with _totalPagesForCMD,
        /// which stays -1 until a first page arrives, so no further page is fetched before then.
        /// </summary>
        private int _currentPageIndexForCMD = 1;
        private int _totalPagesForCMD = -1;

        private bool _isDropdownLoaded;
        private bool _isModelLoaded;
        private bool _isDataLoaded;
        private bool _isCreateRecordCall;
        private bool _isAdmin;

        private string _selectedSortName = "";
        private string _selectedSortOrder = "";
        private string _additionalQuery = "";

        /// <summary>
        /// Intialize list view with data and setup callback
        /// </summary>
        private void Awake()
        {
            // The callback returns null until the model and the data are loaded, and ResetUI later
            // sets the real item count to zero.
            _loopListView2.InitListView(10000, OnGetItemByIndex);
            _loopListView2.mOnDragingAction = OnDraging;
            _loopListView2.mOnEndDragAction = OnEndDrag;
        }

        private void OnEnable()
        {
            // Subscribed only while enabled, so a hidden menu does not refresh when a web view
            // closes.
            ListScreen.WebViewController.OnWebViewClose += OnWebViewClose;
        }

        private void OnDisable()
        {
            ListScreen.WebViewController.OnWebViewClose -= OnWebViewClose;
            // This also stops any pending OnItemLoaded and OnDataSourceRefreshFinished coroutines.
            StopAllCoroutines();
        }

        /// <summary>
        /// Open the search screen
        /// </summary>
        public void Open()
        {
            _uiModalTweenerController.Open();

            // Admin rights are read each time the menu opens, and they decide whether rows show a
            // delete button.
            if (SysalinAPI.DefaultUser != null)
            {
                _isAdmin = SysalinAPI.DefaultUser.IsAdmin();
            }
            else
            {
                _isAdmin = false;
            }

            ResetUI();
            LoadSearchDropdown();
        }

        public void Close()
        {
            _uiModalTweenerController.Close();
        }

        public void Refresh()
        {
            // Reloads from page 1 with the current search text and sort.
            LoadListData(1, "", searchText.GetText(), _selectedSortName, _selectedSortOrder);
        }

        private void OnWebViewClose()
        {
            // Only a web view opened by AddRecord triggers a reload. The flag is cleared first, so
            // later closes do nothing.
            if (!_isCreateRecordCall)
            {
                return;
            }

            _isCreateRecordCall = false;
            Refresh();
        }

        private void ResetUI()
        {
            _currentPageIndexForCMD = 1;
            _totalPagesForCMD = -1;

            _isDropdownLoaded = false;

            _loadingCover.SetActive(true);
            _networkErrorCover.SetActive(false);
            _emptyCover.SetActive(false);

            searchText.ClearText();

            mLoadingTipStatus = LoadingTipStatus.Idle;
            // The first shown item may still be on screen at this point, so its tip, if it has
            // one, is set back to Idle.
            UpdateLoadingTip(_loopListView2.GetShownItemByIndex(0));

            _listOfData.Clear();
            // The list is emptied before the new dropdown loads, so rows from the previous section
            // are not shown.
            _loopListView2.SetListItemCount(0, false);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
        }

        // Load Available Search Categories
        private void LoadSearchDropdown()
        {
            _networkErrorCover.SetActive(false);
            dropdown.ClearOptions();

            SysalinMenuAPI.GetDropdownData(node =>
                {
                    // Show dropdown gameobject only when there are options
                    dropdown.transform.parent.gameObject.SetActive(node["dropdown"].AsArray.Count != 0);

                    List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
                    _listOfSearchableSections.Clear();

                    foreach (KeyValuePair<string, JSONNode> items in node["dropdown"].AsArray)
                    {
                        MenuElementData element = new MenuElementData(items.Value);
                        _listOfSearchableSections.Add(element);

                        TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData(element.Label);
                        options.Add(data);
                    }

                    dropdown.AddOptions(options);
                    _emptyCover.SetActive(false);
                    // The server's default section name is compared case-insensitively by lowering
                    // both sides. An empty default falls back to the first option.
                    string defaultValue = node["default"].Value.ToLower();
                    // With no options, the empty cover is shown and no model is loaded.
                    if (options.Count == 0)
                    {
                        _emptyCover.SetActive(true);
                        _loadingCover.SetActive(false);
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(defaultValue))
                    {
                        defaultValue = options[0].text.ToLower();
                    }

                    // If the default text matches no option, FindIndex gives -1 and the first
                    // option is used instead.
                    var index = options.FindIndex(x => x.text.ToLower() == defaultValue);
                    if (index < 0)
                    {
                        index = 0;
                    }
                    // _listOfSearchableSections and options are filled in the same loop, so an
                    // option's index is also its section's index.
                    _currentMenuElementData = _listOfSearchableSections[index];
                    // The value is set without notify so OnSearchDropdownChanged does not fire and
                    // load the model a second time.
                    dropdown.SetValueWithoutNotify(index);
                    _isDropdownLoaded = true;
                    // Load Model Data
                    LoadModelData();
                },
                () => { _networkErrorCover.SetActive(true); });
        }

        private void LoadModelData()
        {
            // Clearing both flags makes OnGetItemByIndex return null for every row until the new
            // model and its data arrive.
            _isDataLoaded = false;
            _isModelLoaded = false;
            _selectedSortOrder = "";
            // _additionalQuery is reset here and is passed by the paging requests in
            // OnGetItemByIndex.
            _additionalQuery = "";
            _loadingCover.SetActive(true);

            NetworkManager.GetRequest(SysalinAPI.BaseUrl + "/" + _currentMenuElementData.Model,
                OnModelDataReceived, () => { Notification.Instance.ShowError("Network error."); _loadingCover.SetActive(false); });
        }

        private void OnModelDataReceived(JSONNode jsonNode)
        {
            ListViewModelData data = new ListViewModelData(jsonNode);
            _currentMenuModelData = data;
            
            _selectedSortName = "";
            // Sort column rule: use the model's sortname if it is set, otherwise the first orderby
            // entry, otherwise no sort.
            if (!string.IsNullOrWhiteSpace(_currentMenuModelData.sortname))
            {
                _selectedSortName = _currentMenuModelData.sortname;
            }
            else if (_currentMenuModelData.orderby.Count > 0)
            {
                _selectedSortName = _currentMenuModelData.orderby[0].Name;
            }

            _selectedSortOrder = _currentMenuModelData.sortorder;

            _titleLabel.text = _currentMenuElementData.Label ?? "";

            _isModelLoaded = true;
            // Load List Data
            LoadListData(1, "", "", _selectedSortName, _selectedSortOrder);
        }

        private void LoadListData(int pageNo = 1, string qType = "", string query = "", string sortName = "",
            string sortOrder = "", string extraQuery = "")
        {
            _isDataLoaded = false;
            _loadingCover.SetActive(true);

            // The page is recorded before the request so OnListDataReceived can tell a first page,
            // which replaces the data, from a later page, which is appended.
            _currentPageIndexForCMD = pageNo;

            SysalinMenuAPI.GetListData(_currentMenuElementData.Cmd, pageNo, true, qType, query, sortName, sortOrder, extraQuery,
                OnListDataReceived, () =>
                {
                    Notification.Instance.ShowError("Network error.");
                    _loadingCover.SetActive(false);

                    // Reset List Footer
                    mLoadingTipStatus = LoadingTipStatus.Idle;
                    UpdateLoadingTip(_loopListView2.GetShownItemByIndex(0));
                });
        }


        private void OnListDataReceived(JSONNode node)
        {
            _loadingCover.SetActive(false);

            // Page 1 replaces the whole dataset and takes the page number and page count from the
            // response, while any other page is appended.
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

            // _listOfData is rebuilt from the full item set each time, so after page 2 is appended
            // it holds pages 1 and 2 together.
            _listOfData.Clear();
            foreach (ListViewCmdData.Item item in _currentListViewCmdData.items)
            {
                _listOfData.Add(item);
            }

            // One extra row is added for the tip at index 0, so 10 records give an item count of
            // 11.
            _loopListView2.SetListItemCount(_listOfData.Count + 1, false);
            _loopListView2.ResetListView(false);

            _isNewDataLoading = false;
            _isDataLoaded = true;

            // Unity cannot start a coroutine on an inactive object, so the tip update is skipped
            // while the menu is hidden.
            if (gameObject.activeSelf)
            {
                StartCoroutine(OnDataSourceRefreshFinished());
            }
        }

        private void HandleFilterReset()
        {
            _loadingCover.SetActive(true);
            _currentPageIndexForCMD = 1;
        }

        public void OnSearchDropdownChanged(int index)
        {
            // Load Model Data
            _currentMenuElementData = _listOfSearchableSections[index];
            // Switching section clears the search text, and the new model then loads its first
            // page without a query.
            searchText.ClearText();
            LoadModelData();
        }

        // Search Name on Click Search and Keypad enter
        public void OnSearchButtonClick()
        {
            // Blank or whitespace queries are ignored, and a search always restarts at page 1.
            if (searchText != null && !string.IsNullOrWhiteSpace(searchText.GetText()))
            {
                Debug.Log("Search Query: " + searchText.GetText());
                LoadListData(1, "", searchText.GetText(), _selectedSortName, _selectedSortOrder);
            }
        }

        public void OnSearchReset()
        {
            int _page_no = 1;
            string _qType = "";
            string _query = "";
            string _sortName = _selectedSortName;
            string _sortOrder = _selectedSortOrder;
            // Reloads page 1 without a query but keeps the current sort.
            LoadListData(_page_no, _qType, _query, _sortName, _sortOrder);
        }

        public void AddRecord()
        {
            // Set before either branch so that OnWebViewClose refreshes the list once a web view
            // closes.
            _isCreateRecordCall = true;

            // If the add definition lacks a model or a list, the add URL opens in a web view.
            // Otherwise the customer list view opens with that definition.
            if (string.IsNullOrEmpty(_currentMenuModelData.add.Model) || string.IsNullOrEmpty(_currentMenuModelData.add.List))
            {
                NavigationMenu.Instance.OpenWebView("Creating Record", _currentMenuModelData.add.Url);
            }
            else
            {
                NavigationMenu.Instance.CustomerListView.Open(_currentMenuModelData.add, false);
            }
        }

        /// <summary>
        /// When Each Item is Acquired
        /// </summary>
        /// <param name="listItem">LoopList Instance</param>
        /// <param name="index">Index of List</param>
        /// <returns>LoopListViewItem2</returns>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (!_isDataLoaded || !_isModelLoaded)
            {
                return null;
            }

            // Valid indexes run from 0 to _listOfData.Count inclusive, because row 0 is the tip.
            if (index < 0 || index > _listOfData.Count)
            {
                return null;
            }

            // Prefetch: with 10 records, building any row from 6 to 10 requests the next page, as
            // long as one exists and no request is already in flight.
            if (index >= _listOfData.Count - 4)
            {
                if (_currentPageIndexForCMD < _totalPagesForCMD && !_isNewDataLoading)
                {
                    _isNewDataLoading = true;
                    _currentPageIndexForCMD++;

                    // Get List Data
                    SysalinMenuAPI.GetListData(_currentMenuElementData.Cmd, _currentPageIndexForCMD, true, "", searchText.GetText(),
                        _selectedSortName, _selectedSortOrder, _additionalQuery, OnListDataReceived,
                        () => {
                            Notification.Instance.ShowError("Network error.");
                            // On failure the page number is rolled back and paging is unlocked, so
                            // the next scroll near the end tries again.
                            _currentPageIndexForCMD--;
                            _isNewDataLoading = false;
                        });
                }
            }

            LoopListViewItem2 item = null;

            if (index == 0)
            {
                item = listItem.NewListViewItem("LoadingListItem");
                UpdateLoadingTip(item);
            }
            else
            {
                // Record rows are shifted down by one because of the tip row.
                int i = index - 1;
                item = listItem.NewListViewItem("SearchRecord");
                item.GetComponent<SearchRecord>().SetData(_listOfData[i], _currentMenuModelData, _isAdmin);
                // The row is measured again a frame later, after its labels have been set.
                StartCoroutine(OnItemLoaded(index));
            }

            return item;
        }

        private IEnumerator OnItemLoaded(int index)
        {
            yield return new WaitForEndOfFrame();
            // Tells the list that this row's size changed, so the positions of the rows below it
            // are worked out again.
            _loopListView2.OnItemSizeChanged(index);
        }


        private void Update()
        {
            if (_loopListView2.ShownItemCount == 0)
            {
                return;
            }

            if (mLoadingTipStatus == LoadingTipStatus.DataLoaded)
            {
                // Counts down the 0.7 seconds set by OnDataSourceRefreshFinished, then returns the
                // tip to Idle and shifts it by minus its height on y.
                _dataLoadedTipShowLeftTime -= Time.deltaTime;
                if (_dataLoadedTipShowLeftTime <= 0)
                {
                    mLoadingTipStatus = LoadingTipStatus.Idle;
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


        private IEnumerator OnDataSourceRefreshFinished()
        {
            // A short delay after new data before the tip changes. Only a pull-to-refresh, which
            // leaves the state at Loading, moves on to DataLoaded, and other loads leave the tip
            // as it is.
            yield return new WaitForSeconds(0.1f);

            if (_loopListView2.ShownItemCount == 0)
            {
                yield break;
            }

            if (mLoadingTipStatus == LoadingTipStatus.Loading)
            {
                mLoadingTipStatus = LoadingTipStatus.DataLoaded;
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

        private void OnDraging()
        {
            if (_loopListView2.ShownItemCount == 0)
            {
                return;
            }

            if (mLoadingTipStatus != LoadingTipStatus.Idle && mLoadingTipStatus != LoadingTipStatus.ReadyToLoad)
            {
                return;
            }

            LoopListViewItem2 item = _loopListView2.GetShownItemByItemIndex(0);
            if (item == null)
            {
                return;
            }

            ScrollRect sr = _loopListView2.ScrollRect;

            // Dragging the content down past the tip height (y below -100) arms a refresh: the tip
            // becomes ReadyToLoad and is placed at y = 100.
            if (sr.content.anchoredPosition3D.y < -_loadingTipItemHeight)
            {
                if (mLoadingTipStatus != LoadingTipStatus.Idle)
                {
                    return;
                }

                mLoadingTipStatus = LoadingTipStatus.ReadyToLoad;

                UpdateLoadingTip(item);
                item.CachedRectTransform.anchoredPosition3D = new Vector3(0, _loadingTipItemHeight, 0);

                return;
            }

            // Dragging back above that point while armed disarms the refresh and puts the tip back
            // at y = 0.
            if (mLoadingTipStatus != LoadingTipStatus.ReadyToLoad)
            {
                return;
            }

            mLoadingTipStatus = LoadingTipStatus.Idle;

            UpdateLoadingTip(item);
            item.CachedRectTransform.anchoredPosition3D = new Vector3(0, 0, 0);
        }

        private void OnEndDrag()
        {
            if (_loopListView2.ShownItemCount == 0)
            {
                return;
            }

            if (mLoadingTipStatus != LoadingTipStatus.Idle && mLoadingTipStatus != LoadingTipStatus.ReadyToLoad)
            {
                return;
            }

            LoopListViewItem2 item = _loopListView2.GetShownItemByItemIndex(0);
            if (item == null)
            {
                return;
            }

            // The tip row is measured again on release, whether or not a refresh starts.
            _loopListView2.OnItemSizeChanged(item.ItemIndex);

            if (mLoadingTipStatus != LoadingTipStatus.ReadyToLoad)
            {
                return;
            }

            // Releasing while armed starts the refresh. Page 1 is reloaded with the current search
            // and sort, and the tip stays at Loading until OnDataSourceRefreshFinished runs.
            mLoadingTipStatus = LoadingTipStatus.Loading;

            UpdateLoadingTip(item);

            LoadListData(1, "", searchText.GetText(), _selectedSortName, _selectedSortOrder);
        }

        /// <summary>
        /// Update Loading Tip UI
        /// </summary>
        /// <param name="item">LoopListViewItem2 Instance</param>
        private void UpdateLoadingTip(LoopListViewItem2 item)
        {
            // Rows without a LoadItem component, such as record rows, are left as they are.
            if (item == null)
            {
                return;
            }

            LoadItem itemScript = item.GetComponent<LoadItem>();
            if (itemScript == null)
            {
                return;
            }

            itemScript.UpdateState(mLoadingTipStatus);
        }
    }
}
