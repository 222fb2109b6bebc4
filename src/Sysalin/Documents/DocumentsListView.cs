/*
 * Shows a paged, scrolling list of documents for one owner uuid and opens them in a web view. Open
 * initialises the LoopListView2 once, stores the uuid and calls GetDocumentData, which resets the
 * UI and restarts the page coroutine from page 1. The coroutine waits on SysalinDocumentAPI, turns
 * the reply's items into DocumentData and resizes the list. OnGetItemByIndex builds rows and
 * starts the next page when a row near the end is drawn. _isNewDataLoading is the shared guard
 * against a second page request while one is pending, and the static OnWebViewClose event triggers
 * a reload from page 1.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using ListScreen;
using Sysalin.UI.Animations;
using SuperScrollView;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Documents
{
    public class DocumentsListView : MonoBehaviour
    {
        [SerializeField] private UIModalTweenerController _uiModalTweenerController;
        [SerializeField] private WebViewController _webViewController;
        [SerializeField, Space(10)] private LoopListView2 _loopListView2;
        [SerializeField] private ScrollRect _scrollRect;
        /// <summary>
        /// Grows across pages and is cleared only when page 1 is requested, so later pages append
        /// to it.
        /// </summary>
        private List<DocumentData> _listOfData = new List<DocumentData>();
        private string _uuid;
        /// <summary>
        /// True while a page request is pending; ResetUI sets it to block near-end loads during a
        /// reload, and the coroutine clears it when a page completes or a later page fails.
        /// </summary>
        private bool _isNewDataLoading;
        private bool _isInit;
        [SerializeField, Space(10)] private GameObject _emptyViewObject;
        [SerializeField] private GameObject _loadingObject;


        private void OnEnable()
        {
            // Reloads from page 1 when the web view closes, so a document added through AddDoc
            // appears in the list.
            WebViewController.OnWebViewClose += GetDocumentData;
        }

        private void OnDisable()
        {
            WebViewController.OnWebViewClose -= GetDocumentData;
        }

        public void ResetUI()
        {
            _isNewDataLoading = true;
            _scrollRect.verticalNormalizedPosition = 1;
            // Empties the list view before new data arrives; the loading object covers it in the
            // meantime.
            _loopListView2.SetListItemCount(0, true);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
            _emptyViewObject.SetActive(false);
            _loadingObject.SetActive(true);
        }

        public void Open(string uuid)
        {
            if (!_isInit)
            {
                _isInit = true;
                // The 10000 count is only a starting value that SetListItemCount replaces once
                // data loads; InitListView runs on the first Open only.
                _loopListView2.InitListView(10000, OnGetItemByIndex);
            }

            _uuid = uuid;
            _uiModalTweenerController.Open();
            _isNewDataLoading = false;
            GetDocumentData();
        }

        private void GetDocumentData()
        {
            ResetUI();
            // Stops any page coroutine still running, so its reply cannot append to the list after
            // the reload clears it.
            StopAllCoroutines();
            StartCoroutine(GetDocumentData(1));
        }

        public IEnumerator GetDocumentData(int pageNo = 1)
        {
            if (pageNo == 1)
            {
                _listOfData.Clear();
            }

            yield return SysalinDocumentAPI.GetDocumentList(_uuid, pageNo);
            // Only a failed first page shows an error. A failed later page ends quietly, so
            // scrolling near the end can request it again.
            if (SysalinDocumentAPI.CurrentDocumentListJson == null)
            {
                if (pageNo == 1)
                {
                    Notification.Instance.ShowError("Network error. Please reopen document window.");
                    yield break;
                }

                _isNewDataLoading = false;
                _loadingObject.SetActive(false);
                yield break;
            }

            // Each element of the reply's items array becomes one DocumentData, appended in reply
            // order.
            foreach (var docData in SysalinDocumentAPI.CurrentDocumentListJson["items"].AsArray)
            {
                var doc = new DocumentData(docData.Value);
                _listOfData.Add(doc);
            }

            if (pageNo == 1)
            {
                // The first page resets the list and its position; later pages pass false so the
                // scroll position is kept while the count grows.
                _loopListView2.SetListItemCount(_listOfData.Count);
                _loopListView2.ResetListView();
                _loopListView2.RefreshAllShownItem();
            }
            else
            {
                _loopListView2.SetListItemCount(_listOfData.Count, false);
                _loopListView2.ResetListView(false);
            }

            _isNewDataLoading = false;
            // The empty view appears only when no documents are loaded, for example when page 1
            // returns zero items.
            _emptyViewObject.SetActive(_listOfData.Count == 0);
            _loadingObject.SetActive(false);
        }

        public void OpenDocument(string url, string title)
        {
            // Click paths are relative, so the base URL and a slash are prepended.
            _webViewController.StartWebView($"{SysalinAPI.BaseUrl}/{url}", title);
        }

        public void Close()
        {
            _uiModalTweenerController.Close();
        }

        public void AddDoc()
        {
            // The endpoint is concatenated directly with the uuid, with no separator added.
            _webViewController.StartWebView(SysalinDocumentAPI.AddDocEndPoint + _uuid, $"Add Document");
        }

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _listOfData.Count)
            {
                return null;
            }

            var item = _listOfData[index];

            // Starts the next page when one of the last five rows is drawn, fewer than
            // MaxDocumentsCount items are loaded and no request is pending.
            if (index >= _listOfData.Count - 5
                && _listOfData.Count < SysalinDocumentAPI.MaxDocumentsCount
                && !_isNewDataLoading)
            {
                _isNewDataLoading = true;
                // The page number assumes ten items per page: with 20 items loaded, 20 / 10 + 1
                // requests page 3. Integer division happens before FloorToInt, so 25 items also
                // gives page 3.
                StartCoroutine(GetDocumentData(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
            }

            // The row prefab name must match one registered with the LoopListView2.
            var itemResult = listItem.NewListViewItem("DocumentListRecord");
            itemResult.GetComponent<DocumentListRecord>().SetData(item, OpenDocument);
            return itemResult;
        }
    }
}
