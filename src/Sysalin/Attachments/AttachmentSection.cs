/*
 * Runs the attachment list screen in one of two ways. Opened for a pin, it fetches pages of
 * attachments from SysalinAttachmentAPI with an optional type filter and search. Opened with a
 * ready array, it shows that array locally in form mode. Items live in _listOfAttachmentData,
 * which the virtualized LoopListView2 reads through OnGetItemByIndex; that callback also requests
 * the next page when the user nears the end. Image thumbnails are queued, downloaded, scaled and
 * cached in a static dictionary keyed by uuid, and OnImageCached announces each one. Popup events
 * for added or removed attachments update the list, and Close destroys the cached sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using API;
using Core;
using SimpleJSON;
using SuperScrollView;
using Sysalin.AppNavigation;
using Sysalin.Attachments;
using Sysalin.UI.Animations;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;
using Application = UnityEngine.Device.Application;

namespace Sysalin.Attachments
{
    public class AttachmentSection : MonoBehaviour
    {
        public const string LinkPrefix = "";
        public const int MaxImageSize = 2048;

        public static AttachmentSection Instance;
        /// <summary>
        /// Pin identifier passed to the server fetch and stamped as filecode on attachments added
        /// in form mode.
        /// </summary>
        public static string Uuid { get; set; }
        public Action OnSectionClose;

        [SerializeField] private UIModalTweenerController _uiModalTweenerController;
        [SerializeField] private Sprite _defaultRecordImage;

        [Space(10)] [SerializeField] private LoopListView2 _loopListView2;
        [SerializeField] private GameObject _filtersDropdownContainer;
        [SerializeField] private TMP_Dropdown _filterDropdown;
        [SerializeField] private ScrollRect _scrollRect;

        [Header("Popup")] public AttachmentPopup AttachmentPopup;
        [SerializeField] private AttachmentPreviewPopup attachmentPreviewPopup;
        [SerializeField] private ListScreen.WebViewController _webViewController;

        [Space(10)] [SerializeField] private GameObject _emptyViewObject;
        [SerializeField] private GameObject _loadingObject;
        [SerializeField] private GameObject _searchAreaObject;
        [SerializeField] private RectTransform _headerContainer;
        [SerializeField] private RectTransform _contentArea;

        private List<AttachmentData> _listOfAttachmentData = new();
        /// <summary>
        /// _isNewDataLoading blocks the paging trigger in OnGetItemByIndex while a load or list
        /// rebuild runs. It starts true, so nothing pages before the first load finishes.
        /// </summary>
        private bool _isForm, _isNewDataLoading = true;
        private string _currentSelectedFilter, _currentSearchType, _currentSearchQuery;
        /// <summary>
        /// Each GetAttachmentData call increments this; a response is applied only if no newer call
        /// started while it waited.
        /// </summary>
        private int _loadRequestId;

        public static event Action<string, Sprite> OnImageCached;

        /// <summary>
        /// Static, so cached thumbnails are shared across instances until Close destroys them.
        /// </summary>
        private static Dictionary<string, Sprite> _dictionaryOfImages = new();
        public static string ParentID = "";
        /// <summary>
        /// Pending (uuid, address) pairs for thumbnail downloads.
        /// </summary>
        private Queue<(string, string)> _requestURLs = new();

        private void Awake()
        {
            Instance = this;
            _filterDropdown.ClearOptions();
            _loopListView2.InitListView(10000, OnGetItemByIndex);
        }

        private void OnEnable()
        {
            AttachmentPopup.OnAttacmentAdded += AddAttacment;
            AttachmentPopup.OnAttacmentRemoved += DeleteAttachment;
        }

        private void OnDisable()
        {
            AttachmentPopup.OnAttacmentAdded -= AddAttacment;
            AttachmentPopup.OnAttacmentRemoved -= DeleteAttachment;
        }

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsReady);
            // Building the filter options needs the types list, so it waits until the API has
            // loaded it.
            yield return new WaitUntil(() => SysalinAttachmentAPI.AttachmentTypesData != null);

            GenerateFilterTags();
        }

        private void GenerateFilterTags()
        {
            if (SysalinAttachmentAPI.AttachmentTypesData == null) return;

            _filterDropdown.ClearOptions();

            // Options are added in Types order, so dropdown index i maps to Types[i] in
            // OnFilterApply(int).
            var options = new List<TMP_Dropdown.OptionData>();
            foreach (var type in SysalinAttachmentAPI.AttachmentTypesData.Types)
            {
                options.Add(new TMP_Dropdown.OptionData(type.Label));
            }

            _filterDropdown.AddOptions(options);
        }

        private void ResetUI()
        {
            _filterDropdown.value = 0;
            // Expects AttachmentTypesData to be loaded. The default filter is the first type in
            // sorted order, which matches dropdown value 0.
            if (SysalinAttachmentAPI.AttachmentTypesData.Types.Count > 0)
            {
                _currentSelectedFilter = SysalinAttachmentAPI.AttachmentTypesData.Types[0].Code;
            }

            _loadingObject.SetActive(true);
            // Both indicators stay visible until a load finishes and CheckForEmptyView decides.
            _emptyViewObject.SetActive(true);

            _scrollRect.verticalNormalizedPosition = 1.0f;

            _listOfAttachmentData.Clear();

            _loopListView2.SetListItemCount(0);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
        }

        private void ChangeLayoutForForm()
        {
            // Filters are hidden for forms and when no attachment types exist.
            _filtersDropdownContainer.SetActive(!_isForm && SysalinAttachmentAPI.IsThereAttachmentTypes());
        }

        private void CheckForEmptyView()
        {
            _emptyViewObject.SetActive(_listOfAttachmentData.Count == 0);
        }

        private void UpdateLoopListView(bool resetPosition = false)
        {
            _loopListView2.SetListItemCount(_listOfAttachmentData.Count, resetPosition);
            _loopListView2.ResetListView(resetPosition);
        }

        public void Open(string pinIdentifer, bool isForm = false)
        {
            _isForm = isForm;
            Uuid = pinIdentifer;
            ResetUI();
            ChangeLayoutForForm();
            // Shown here regardless, replacing the visibility ChangeLayoutForForm just set for
            // this opening.
            _filtersDropdownContainer.SetActive(true);
            _searchAreaObject.SetActive(true);

            _uiModalTweenerController.Open();
            StartCoroutine(GetAttachmentData());
            // A taller header fits the filter and search row. The content top is then pinned to
            // the header's bottom offset, so the header must be resized first.
            _headerContainer.sizeDelta =
                new Vector2(_headerContainer.sizeDelta.x, 200f);
            _contentArea.offsetMax = new Vector2(_contentArea.offsetMax.x, _headerContainer.offsetMin.y);
        }

        public void Open(AttachmentData[] attachments)
        {
            // Form mode with a given array: no server fetch is made, and the array is shown sorted
            // newest first.
            _isForm = true;
            ResetUI();
            ChangeLayoutForForm();
            _filtersDropdownContainer.SetActive(false);
            _searchAreaObject.SetActive(false);

            _uiModalTweenerController.Open();
            OnProcessedDataReceive(attachments);
            // A shorter header, since filter and search are hidden.
            _headerContainer.sizeDelta = new Vector2(_headerContainer.sizeDelta.x, 100f);
            _contentArea.offsetMax = new Vector2(_contentArea.offsetMax.x, _headerContainer.offsetMin.y);
        }

        private IEnumerator GetAttachmentTypesCoroutine()
        {
            yield return SysalinAttachmentAPI.GetAttachmentTypes();
            GenerateFilterTags();
            ChangeLayoutForForm();
        }

        private void AddAttacment(List<AttachmentData> attachments)
        {
            StartCoroutine(AddAttachmentCoroutine(attachments));
        }

        private IEnumerator AddAttachmentCoroutine(List<AttachmentData> attachments)
        {
            _loadingObject.SetActive(true);
            // Waits until APIFileUploader reports no pending elements before touching the list.
            yield return new WaitUntil(() => APIFileUploader.HasElements() == false);
            if (_isForm)
            {
                // In form mode, entries are appended locally. The item count is raised before they
                // are added, and OnGetItemByIndex returns null for indexes not yet in the list.
                // The view is rebuilt at the end of the frame once the entries are in.
                var newSize = _listOfAttachmentData.Count + attachments.Count;
                _loopListView2.SetListItemCount(newSize, false);
                _loopListView2.RefreshAllShownItem();
                _loadingObject.SetActive(true);
                foreach (var f in attachments)
                {
                    f.isForm = _isForm;
                    f.filecode = Uuid;
                    _listOfAttachmentData.Add(f);
                }

                yield return new WaitForEndOfFrame();
                _loopListView2.ResetListView(false);

                _loadingObject.SetActive(false);
                CheckForEmptyView();
                yield return null;
            }
            else
            {
                // Outside form mode, the list is reloaded from page 1 instead of appended.
                ResetUI();
                StartCoroutine(GetAttachmentData());
            }
        }

        public void DeleteAttachment(List<string> uuids)
        {
            StartCoroutine(Delete(uuids));
        }

        private IEnumerator Delete(List<string> uuids)
        {
            var newSize = uuids.Count > _listOfAttachmentData.Count
                ? 0
                : _listOfAttachmentData.Count - uuids.Count;
            _loadingObject.SetActive(true);

            // Deletes run one after another against a copy. An entry is removed only when the API
            // reports that its delete succeeded, and the copy replaces the list after all calls
            // finish. Example: with three uuids where the second delete fails, that entry stays in
            // the list.
            var temp = new List<AttachmentData>(_listOfAttachmentData);
            foreach (var uuid in uuids)
            {
                yield return SysalinAttachmentAPI.DeleteAttachment(uuid);
                if (SysalinAttachmentAPI.IsAttachmentDeleted)
                    temp = temp.Where(x => x.uuid != uuid).ToList();
            }

            yield return new WaitForEndOfFrame();
            // Set while the view rebuilds, so item callbacks during the refresh cannot start a
            // page load.
            _isNewDataLoading = true;
            _listOfAttachmentData = temp;
            _loopListView2.SetListItemCount(_listOfAttachmentData.Count, false);
            _loopListView2.ResetListView(false);
            _loopListView2.RefreshAllShownItem();
            _isNewDataLoading = false;

            _loadingObject.SetActive(false);
            CheckForEmptyView();
        }


        public IEnumerator GetAttachmentData(int pageNo = 1, string filecode = "")
        {
            // Example: typing "a" then "ab" starts requests 1 and 2. When response 1 arrives,
            // _loadRequestId is already 2, so response 1 is dropped and only response 2 fills the
            // list.
            var requestId = ++_loadRequestId;
            // Page 1 replaces the list; later pages append to it.
            if (pageNo == 1) _listOfAttachmentData.Clear();

            // Types are loaded on demand. If they exist but the dropdown is still empty, only the
            // options are rebuilt.
            if (!SysalinAttachmentAPI.IsThereAttachmentTypes())
            {
                yield return GetAttachmentTypesCoroutine();
            }
            else if (_filterDropdown.options.Count == 0)
            {
                GenerateFilterTags();
            }

            yield return SysalinAttachmentAPI.GetAttachmentsForPin(Uuid, pageNo, filecode, _currentSearchType,
                _currentSearchQuery);
            if (requestId != _loadRequestId) yield break;
            if (SysalinAttachmentAPI.CurrentAttachmentsJson != null)
                foreach (var entry in SysalinAttachmentAPI.CurrentAttachmentsJson["items"].AsArray)
                {
                    var attachmentData = JsonUtility.FromJson<AttachmentData>(entry.Value.ToString());
                    attachmentData.isForm = _isForm;
                    // The filecode is kept only when its trimmed value matches a known type code;
                    // otherwise it becomes empty. Example: " A1 " becomes "A1" when A1 is a type
                    // code.
                    var filecodeTrimmed = attachmentData.filecode.Trim();
                    attachmentData.filecode = SysalinAttachmentAPI.AttachmentTypesData.ContainsCode(filecodeTrimmed)
                        ? filecodeTrimmed
                        : string.Empty;

                    // create_date is parsed with the US culture; when parsing fails, TryParse
                    // leaves default(DateTime) in the field.
                    DateTime.TryParse(entry.Value["create_date"], Helper.UsCulture, System.Globalization.DateTimeStyles.None,
                        out attachmentData.create_date);
                    _listOfAttachmentData.Add(attachmentData);
                }

            // A first page scrolls back to the top; later pages keep the scroll position while the
            // count grows.
            if (pageNo == 1)
            {
                _loopListView2.SetListItemCount(_listOfAttachmentData.Count);
                _loopListView2.ResetListView(true);
                _loopListView2.RefreshAllShownItem();
            }
            else
            {
                _loopListView2.SetListItemCount(_listOfAttachmentData.Count, false);
                _loopListView2.ResetListView(false);
            }

            _isNewDataLoading = false;

            CheckForEmptyView();
            _loadingObject.SetActive(false);
        }

        private void OnProcessedDataReceive(AttachmentData[] arrayOfAttachment)
        {
            // Replaces the list with a copy sorted by create_date, newest first. An empty array
            // also opens the upload popup in form mode.
            _listOfAttachmentData =
                arrayOfAttachment.OrderByDescending(a => a.create_date).ToList();

            if (arrayOfAttachment.Length == 0)
            {
                AttachmentPopup.Open(null, true);
            }

            _loadingObject.SetActive(false);
            UpdateLoopListView();
            CheckForEmptyView();
        }

        public void OpenWebView(string url, string label)
        {
            _webViewController.StartWebView(SysalinAPI.BaseUrl + "/" + url, label);
        }

        public void OnFilterApply(int optionIndex)
        {
            // optionIndex is a dropdown index and maps directly to Types, because the options were
            // built in Types order.
            OnFilterApply(SysalinAttachmentAPI.AttachmentTypesData.Types[optionIndex].Code);
        }

        public void OnFilterApply(string fileCode)
        {
            _currentSelectedFilter = fileCode;
            _loadingObject.SetActive(true);
            StartCoroutine(GetAttachmentData(1, _currentSelectedFilter));
        }

        public void OnSearchTermUpdated(string newString)
        {
            _currentSearchQuery = newString;
            // Short queries containing a dot search by file type; all others search by label.
            // Example: ".pdf" has 4 characters, so it is a fileType search, while "a.pdf" has 5
            // and is a label search.
            if (_currentSearchQuery.Contains(".") && _currentSearchQuery.Length < 5)
            {
                _currentSearchType = "fileType";
            }
            else _currentSearchType = "label";

            _loadingObject.SetActive(true);
            StartCoroutine(GetAttachmentData(1, _currentSelectedFilter));
        }

        public void OnSearchReset()
        {
            _currentSearchQuery = "";
            _currentSearchType = "";
            _loadingObject.SetActive(true);
            StartCoroutine(GetAttachmentData(1, _currentSelectedFilter));
        }

        public void UploadNewFile()
        {
            AttachmentPopup.Open(null, _isForm);
        }

        public void Close()
        {
            // Cached sprites are destroyed before the dictionary is cleared. Pending downloads are
            // then dropped and unused assets unloaded.
            foreach (var image in _dictionaryOfImages)
            {
                Destroy(image.Value);
            }

            _dictionaryOfImages.Clear();
            _requestURLs.Clear();
            Resources.UnloadUnusedAssets();
            OnSectionClose?.Invoke();
            _uiModalTweenerController.Close();
        }

        #region Loop List view

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _listOfAttachmentData.Count)
            {
                return null;
            }

            var data = _listOfAttachmentData[index];
            // When one of the last five items is built, outside form mode, below
            // MaxAttachmentCount and with no load running, the next page is requested. The page
            // number assumes ten items per page: with 20 items loaded, building index 15 requests
            // page 3.
            if (!_isForm && index >= _listOfAttachmentData.Count - 5 &&
                _listOfAttachmentData.Count < SysalinAttachmentAPI.MaxAttachmentCount && !_isNewDataLoading)
            {
                _isNewDataLoading = true;
                StartCoroutine(GetAttachmentData(
                    Mathf.FloorToInt(_listOfAttachmentData.Count / 10) + 1, _currentSelectedFilter));
            }

            LoopListViewItem2 item = listItem.NewListViewItem("AttachmentListRecord");
            var obj = item.GetComponent<AttachmentListRecord>();
            // Each item starts with the default image; image attachments then get a cached or
            // downloaded thumbnail.
            obj.SetThumbnail(_defaultRecordImage);
            obj.SetData(data, index);
            if (data.IsImageType())
            {
                SetThumbnail(obj, data);
            }

            return item;
        }

        private void SetThumbnail(AttachmentListRecord obj, AttachmentData data)
        {
            if (_dictionaryOfImages.ContainsKey(data.uuid))
            {
                obj.SetThumbnail(_dictionaryOfImages[data.uuid]);
                return;
            }

            // With more than ten pending requests, the oldest is dropped, so fast scrolling keeps
            // only recent ones.
            if (_requestURLs.Count > 10)
            {
                _requestURLs.Dequeue();
            }

            // The address prefers thumbnail, then preview, then download.
            string osStaticLink = string.IsNullOrWhiteSpace(data.preview) ? data.download : data.preview;
            var address = string.IsNullOrWhiteSpace(data.thumbnail) ? osStaticLink : data.thumbnail;
            // An address without a slash may already be held by ImageLoadManager under BaseUrl
            // plus preview; if so, that sprite is used without queuing a download.
            if (address != null && !address.Contains("/") && ImageLoadManager.Instance.TryGetSprite(
                    SysalinAPI.BaseUrl + "/" + data.preview, out var cachedSprite))
            {
                obj.SetThumbnail(cachedSprite);
                return;
            }
            else
            {
                _requestURLs.Enqueue((data.uuid, address));
            }

            // Each queued request starts a drain coroutine. The drains share the queue, so each
            // entry is taken by only one of them.
            StartCoroutine(DownloadImage());
        }

        private IEnumerator DownloadImage()
        {
            // Waiting for the end of the frame lets other items built in the same frame enqueue
            // first.
            yield return new WaitForEndOfFrame();
            while (_requestURLs.Count > 0)
            {
                var entry = _requestURLs.Dequeue();
                yield return LoadNextImage(entry.Item1, entry.Item2);
            }
        }

        private IEnumerator LoadNextImage(string uuid, string address)
        {
            // The address is resolved against BaseUrl, and the request is disposed when the
            // coroutine ends.
            using var www = UnityWebRequestTexture.GetTexture(SysalinAPI.BaseUrl + "/" + address);
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                // A failed download is only logged, and the item keeps the default image.
                Debug.Log(www.error);
            }
            else
            {
                var downloadHandlerTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
                // The texture is scaled to 128 by 128 before it becomes a sprite, with the pivot
                // at the bottom-left corner.
                downloadHandlerTexture = NativeAccess.RescaleTexture(downloadHandlerTexture, 128, 128);
                var spriteImage = Sprite.Create(downloadHandlerTexture,
                    new Rect(0, 0, downloadHandlerTexture.width, downloadHandlerTexture.height),
                    Vector2.zero);
                // The sprite is cached by uuid so later SetThumbnail calls hit the cache, and the
                // event lets shown records swap in the image.
                _dictionaryOfImages[uuid] = spriteImage;
                OnImageCached?.Invoke(uuid, spriteImage);
            }
        }

        #endregion
    }
}
