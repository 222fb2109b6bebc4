/*
 * Shows the paged notes of one uuid inside a modal, with a LoopListView2 virtualized list drawing
 * rows from the _listOfData cache. Open initializes the list view once, then either rebinds the
 * cached notes when the same uuid is reopened or clears everything and fetches page 1 through
 * GetNotesData. OnGetItemByIndex builds each row and starts loading the next page when one of the
 * last five rows is requested; _isNewDataLoading keeps page loads from overlapping. While enabled,
 * NotesManager events trigger a full reload after an add, an in-place body patch after an update,
 * and a local row removal after a delete.
 */
using System.Collections;
using System.Collections.Generic;
using SuperScrollView;
using Sysalin.Notes;
using Sysalin.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class NotesController : MonoBehaviour
    {
        [SerializeField] private UIModalTweenerController _uiModalTweenerController;

        [Space(10)] [SerializeField] private LoopListView2 _loopListView2;

        [SerializeField] private ScrollRect _scrollRect;

        [Space(10)] [SerializeField] private Button _addNoteButton;

        [SerializeField] private GameObject _emptyViewObject;
        [SerializeField] private GameObject _loadingObject;

        /// <summary>
        /// Notes for _lastOpenUuid; the index in this list is the item index in the list view.
        /// </summary>
        private List<Sysalin.Notes.NoteData> _listOfData = new List<Sysalin.Notes.NoteData>();


        private List<string> deletedNotes = new List<string>();

        private string _uuid = "";
        /// <summary>
        /// Uuid whose notes are in _listOfData; set to empty to force a refetch on the next Open,
        /// as ResetUI and a failed first page do.
        /// </summary>
        private string _lastOpenUuid = "";
        /// <summary>
        /// True while a page fetch or the one-second removal delay is in progress; while set,
        /// OnGetItemByIndex starts no new page load.
        /// </summary>
        private bool _isNewDataLoading = false;

        /// <summary>
        /// Subscriptions exist only while enabled, so note events raised while the object is
        /// inactive are not applied to the cache.
        /// </summary>
        private void OnEnable()
        {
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


        private bool _isInit = false;

        public void Open(string uuid)
        {
            if (!_isInit)
            {
                _isInit = true;
                // InitListView has to run once before any SetListItemCount call; both Open and
                // ResetUI guard it with _isInit.
                _loopListView2.InitListView(10_000, OnGetItemByIndex);
            }


            _uuid = uuid;
            _uiModalTweenerController.Open();

            // A different uuid, or a cleared _lastOpenUuid, refetches from page 1; the same uuid
            // rebinds the cached notes without a request.
            if (_uuid != _lastOpenUuid)
            {
                ResetUI();
                StartCoroutine(GetNotesData());
            }
            else
            {
                _loopListView2.SetListItemCount(_listOfData.Count);

                _loopListView2.ResetListView();

                _loopListView2.RefreshAllShownItem();

                _emptyViewObject.SetActive(_listOfData.Count == 0);

                _loadingObject.SetActive(false);

                _isNewDataLoading = false;
            }

            _lastOpenUuid = _uuid;

            _isNewDataLoading = false;
        }

        private void OnNoteSubmitted()
        {
            // An added note is not inserted locally; the list is cleared and reloaded from page 1.
            ResetUI();
            StartCoroutine(GetNotesData());
        }


        /// <summary>
        /// Updates only the matching cached note and, if its row is on screen, that row's text; no
        /// request is made, and an unknown uuid changes nothing.
        /// </summary>
        private void OnNoteUpdated(string uuid, string newText)
        {
            _loadingObject.SetActive(true);

            for (int i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].Uuid == uuid)
                {
                    _listOfData[i].Body = newText;
                    // Returns null for rows not currently shown; those read the new Body from
                    // _listOfData when they are rebuilt.
                    var shownItem = _loopListView2.GetShownItemByItemIndex(i);
                    if (shownItem != null)
                    {
                        shownItem.GetComponent<NoteRecord>().UpdateBodyText(newText);
                    }
                    break;
                }
            }

            _emptyViewObject.SetActive(_listOfData.Count == 0);

            _loadingObject.SetActive(false);
        }

        private void OnNoteRemoved(string uuid)
        {
            // Blocks page loads that the rebind below could trigger; NoteRemoveCoroutine clears
            // the flag one second later.
            _isNewDataLoading = true;
            _loadingObject.SetActive(true);

            for (int i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].Uuid == uuid)
                {
                    _listOfData.RemoveAt(i);
                    break;
                }
            }

            // The list view count shrinks together with _listOfData so OnGetItemByIndex is never
            // asked for an index past the end.
            _loopListView2.SetListItemCount(_listOfData.Count, false);

            _loopListView2.ResetListView(false);

            _loopListView2.RefreshAllShownItem();

            _emptyViewObject.SetActive(_listOfData.Count == 0);

            StartCoroutine(NoteRemoveCoroutine());
        }

        private IEnumerator NoteRemoveCoroutine()
        {
            yield return new WaitForSeconds(1);
            _loadingObject.SetActive(false);
            _isNewDataLoading = false;
        }


        /// <summary>
        /// Empties the cache and the list view and shows the loading state; clearing _lastOpenUuid
        /// makes the next Open refetch even for the same uuid.
        /// </summary>
        public void ResetUI()
        {
            _listOfData.Clear();
            _lastOpenUuid = "";

            _isNewDataLoading = true;

            _emptyViewObject.SetActive(false);
            _loadingObject.SetActive(true);

            if (!_isInit)
            {
                _isInit = true;
                _loopListView2.InitListView(10_000, OnGetItemByIndex);
            }


            _loopListView2.SetListItemCount(0);

            _loopListView2.ResetListView();

            _loopListView2.RefreshAllShownItem();
        }


        /// <summary>
        /// Fetches one 1-based page for _uuid and appends it to the cache; page 1 replaces the
        /// cache and rebinds from the top, later pages only extend the item count.
        /// </summary>
        private IEnumerator GetNotesData(int pageNo = 1)
        {
            if (pageNo == 1)
            {
                _loadingObject.SetActive(true);
                _listOfData.Clear();
            }

            yield return API.SysalinNotesAPI.GetNotesList(_uuid, pageNo);

            // The response is read from a static on SysalinNotesAPI after the request coroutine
            // finishes; null means the request failed.
            var json = API.SysalinNotesAPI.CurrentNotesJson;

            if (json == null)
            {
                // Error.
                if (pageNo == 1)
                {
                    Notification.Instance.ShowError("Network error. Please try again.");
                    // Only a failed first page is reported, and it clears _lastOpenUuid so
                    // reopening retries; a failed later page is dropped and can be requested again
                    // when rows near the end are rebuilt.
                    _lastOpenUuid = "";
                }

                _loadingObject.SetActive(false);
                _isNewDataLoading = false;
                yield break;
            }


            // After a removal the next page starts with notes that are already loaded; those are
            // skipped, so each note is listed once.
            int loaded = _listOfData.Count - (pageNo - 1) * API.SysalinNotesAPI.RecordsPerCall;
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> r in json["list"].AsArray)
            {
                // Tests before decrementing, so exactly "loaded" entries are skipped; zero or a
                // negative value skips none.
                if (loaded-- > 0) continue;
                _listOfData.Add(new Sysalin.Notes.NoteData(r.Value));
            }


            // Page 1 rebinds from the top and refreshes shown rows; later pages pass false to both
            // calls and do not refresh rows already on screen.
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

            _emptyViewObject.SetActive(_listOfData.Count == 0);
            _loadingObject.SetActive(false);
            _isNewDataLoading = false;
        }


        // Call from button.
        public void Close()
        {
            _uiModalTweenerController.Close();
        }


        // Call from plus button.
        public void AddNote()
        {
            // The list is not changed here; it reloads when NotesManager raises OnNoteAdded and
            // OnNoteSubmitted runs.
            NotesManager.Instance.CreateNote(_uuid, "C");
        }

        /// <summary>
        /// Row factory for LoopListView2: returns null for an index outside 0..Count-1, otherwise a
        /// "NoteRecord" row bound to that note.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _listOfData.Count)
            {
                return null;
            }

            var knowledgeBaseItemData = _listOfData[index];

            // Prefetches when one of the last five cached rows is built, the cache is below
            // MaxNotesCount and no load is running. The page is Count / 10 + 1 in integer
            // division: 20 notes request page 3, 19 notes request page 2, and the overlap is
            // skipped in GetNotesData.
            if (index >= _listOfData.Count - 5 && _listOfData.Count < API.SysalinNotesAPI.MaxNotesCount &&
                !_isNewDataLoading)
            {
                _isNewDataLoading = true;
                StartCoroutine(GetNotesData(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
            }

            var item = listItem.NewListViewItem("NoteRecord");
            item.GetComponent<NoteRecord>().SetData(listItem, index, knowledgeBaseItemData);

            return item;
        }
    }
}
