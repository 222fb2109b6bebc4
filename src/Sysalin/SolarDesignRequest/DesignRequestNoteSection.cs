/*
 * Lists the notes of one design request in a recycling LoopListView2, loading them page by page
 * from SysalinNotesAPI as the user scrolls toward the end. OnEnable reloads only when
 * DesignRequestUuid differs from LastOpenUuid or a load was left pending. It also subscribes to
 * the NotesManager events for added, edited and removed notes, and OnDisable unsubscribes from
 * them. _listOfData backs every row. _isNewDataLoading keeps page loads from overlapping while a
 * fetch or a removal is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SuperScrollView;
using SimpleJSON;
using API;
using Sysalin.Notes;

namespace Sysalin.SolarDesignRequest
{
    public class DesignRequestNoteSection : MonoBehaviour
    {
        /// <summary>
        /// The uuid whose notes are currently loaded. ResetUI and a failed first page set it to
        /// empty, so the next enable reloads.
        /// </summary>
        [HideInInspector]
        public string LastOpenUuid = "";
        public string DesignRequestUuid { get; set; }

        [SerializeField]
        private LoopListView2 _loopListView2 = null;
        [SerializeField]
        private GameObject _blockInteractionCover = null;
        [SerializeField]
        private CanvasGroup _blockCanvasGroup = null;

        [Space(10)]
        [SerializeField]
        private GameObject _loadingCover = null;
        [SerializeField]
        private GameObject _emptyCover = null;
        [SerializeField]
        private Button _addNoteButton = null;

        private List<NoteData> _listOfData = new List<NoteData>();
        /// <summary>
        /// True while a page is being fetched or a removal is settling. While it is set,
        /// OnGetItemByIndex starts no new page, and OnEnable reloads from scratch.
        /// </summary>
        private bool _isNewDataLoading = false;
        /// <summary>
        /// InitListView may run only once; later resets only set the item count.
        /// </summary>
        private bool _isInit = false;
        /// <summary>
        /// Set through SetRequestStatus. When true, the add button is disabled and ResetUI keeps
        /// the section blocked.
        /// </summary>
        private bool _isRequestCompleted = false;

        private void OnEnable()
        {
            // Reloads when a different request is opened or an earlier load did not finish;
            // otherwise reopening the same one keeps the loaded list.
            if (DesignRequestUuid != LastOpenUuid || _isNewDataLoading)
            {
                ResetUI();
                LastOpenUuid = DesignRequestUuid;
                StartCoroutine(GetNotesData());
            }
            
            _addNoteButton.interactable = !_isRequestCompleted;
            NotesManager.OnNoteAdded += OnNoteSubmitted;
            NotesManager.OnNoteUpdated += OnNoteUpdated;
            NotesManager.OnNoteRemoved += OnNoteRemoved;
        }

        private void OnDisable()
        {
            NotesManager.OnNoteAdded -= OnNoteSubmitted;
            NotesManager.OnNoteUpdated -= OnNoteUpdated;
            NotesManager.OnNoteRemoved -= OnNoteRemoved;
        }

        /// <summary>
        /// A new note is not inserted locally; the list is rebuilt from page 1, so it matches what
        /// GetNotesList returns.
        /// </summary>
        private void OnNoteSubmitted()
        {
            ResetUI();
            StartCoroutine(GetNotesData());
        }

        /// <summary>
        /// Edits the matching note in place without refetching. The loading cover shows only for
        /// the length of this call.
        /// </summary>
        private void OnNoteUpdated(string uuid, string newText)
        {
            _loadingCover.SetActive(true);
            for (var i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].Uuid == uuid)
                {
                    _listOfData[i].Body = newText;
                    // GetShownItemByItemIndex returns only items currently on screen; an off-screen
                    // note shows the new body when it is next shown.
                    var shownItem = _loopListView2.GetShownItemByItemIndex(i);
                    if (shownItem != null)
                    {
                        shownItem.GetComponent<NoteRecord>().UpdateBodyText(newText);
                    }
                    break;
                }
            }

            _emptyCover.SetActive(_listOfData.Count == 0);
            _loadingCover.SetActive(false);
        }

        /// <summary>
        /// Removes the note locally and shrinks the list without going back to page 1.
        /// _isNewDataLoading stays true for one second through NoteRemoveCoroutine, so the refresh
        /// cannot start a page load meanwhile.
        /// </summary>
        private void OnNoteRemoved(string uuid)
        {
            _isNewDataLoading = true;
            _loadingCover.SetActive(true);
            for (var i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].Uuid == uuid)
                {
                    _listOfData.RemoveAt(i);
                    break;
                }
            }
            _loopListView2.SetListItemCount(_listOfData.Count, false);
            _loopListView2.ResetListView(false);
            _loopListView2.RefreshAllShownItem();
            _emptyCover.SetActive(_listOfData.Count == 0);

            StartCoroutine(NoteRemoveCoroutine());
        }

        private IEnumerator NoteRemoveCoroutine()
        {
            yield return new WaitForSeconds(1f);
            _loadingCover.SetActive(false);
            _isNewDataLoading = false;
        }

        public void SetBlockingLayerStatus(bool status)
        {
            _blockCanvasGroup.blocksRaycasts = !status;
            _blockCanvasGroup.interactable = !status;
            _blockInteractionCover.SetActive(status);
        }
        
        public void SetRequestStatus(bool status) => _isRequestCompleted = status;
        
        /// <summary>
        /// Empties the list and marks a load as pending, so it must be followed by GetNotesData,
        /// which clears both the flag and the loading cover.
        /// </summary>
        public void ResetUI()
        {
            SetBlockingLayerStatus(_isRequestCompleted);
            _listOfData.Clear();
            LastOpenUuid = "";
            _isNewDataLoading = true;
            _emptyCover.SetActive(false);
            _loadingCover.SetActive(true);

            if (!_isInit)
            {
                _isInit = true;
                _loopListView2.InitListView(10000, OnGetItemByIndex);
            }
            _loopListView2.SetListItemCount(0);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
        }

        /// <summary>
        /// Page 1 replaces the list and resets the view; later pages append to it.
        /// </summary>
        private IEnumerator GetNotesData(int pageNo = 1)
        {
            if (pageNo == 1)
            {
                _loadingCover.SetActive(true);
                _listOfData.Clear();
            }

            yield return SysalinNotesAPI.GetNotesList(DesignRequestUuid, pageNo);
            JSONNode data = SysalinNotesAPI.CurrentNotesJson; 
            if (data == null)
            {
                // Only a failed first page shows an error. On that early exit paging is allowed
                // again and the loading cover is hidden.
                if (pageNo == 1)
                {
                    Notification.Instance.ShowError("Network error. Please try again.");
                    LastOpenUuid = "";
                }
                _isNewDataLoading = false;
                _loadingCover.SetActive(false);
                yield break;
            }

            // After a removal the next page starts with notes that are already loaded; those are
            // skipped, so each note is listed once.
            int loaded = _listOfData.Count - (pageNo - 1) * SysalinNotesAPI.RecordsPerCall;
            // With a page size of 10, 19 notes held and page 2 requested, loaded is 19 - 10 = 9,
            // so the first nine entries are skipped and one is added. When fewer notes are held
            // than earlier pages supplied, loaded is negative and nothing is skipped.
            foreach (var jsonNode in data["list"].AsArray)
            {                
                if (loaded-- > 0) continue;
                _listOfData.Add(new NoteData(jsonNode.Value));
            }

            // Page 1 resets the view fully. Later pages call the same methods with false, so the
            // list grows rather than being reset.
            if (pageNo == 1)
            {
                _loopListView2.SetListItemCount(_listOfData.Count);
                _loopListView2.ResetListView();
                _loopListView2.RefreshAllShownItem();
            }
            else
            {
                _loopListView2.SetListItemCount(_listOfData.Count, false);
                _loopListView2.ResetListView(false);
            }
            
            _emptyCover.SetActive(_listOfData.Count == 0);
            _isNewDataLoading = false;
            _loadingCover.SetActive(false);
        }

        /// <summary>
        /// The new note arrives through NotesManager.OnNoteAdded, which reloads the list while this
        /// section is enabled.
        /// </summary>
        public void AddNote()
        {
            NotesManager.Instance.CreateNote(DesignRequestUuid, "S");
        }
        
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            // Out-of-range indices return null, which also covers an empty list.
            if (index < 0 || index >= _listOfData.Count)
            {
                return null;
            }
            NoteData data = _listOfData[index];
            // When one of the last five loaded items is requested, the next page is fetched. The
            // page size is taken as 10, e.g. 20 loaded notes fetch page 3. Stops at
            // SysalinNotesAPI.MaxNotesCount, and _isNewDataLoading prevents duplicate requests.
            if (index >= _listOfData.Count - 5 && _listOfData.Count < SysalinNotesAPI.MaxNotesCount && !_isNewDataLoading)
            {
                _isNewDataLoading = true;
                StartCoroutine(GetNotesData(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
            }

            // Each row is built from the "NoteRecord" prefab and given its index and its note.
            LoopListViewItem2 item = listItem.NewListViewItem("NoteRecord");
            item.GetComponent<NoteRecord>().SetData(listItem, index, data);
            return item;
        }
    }
}
