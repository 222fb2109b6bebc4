/*
 * Drives one column of a kanban board: it fetches that column's cards page by page from the board
 * API and feeds them to a recycling list view that builds JobCard items on demand. SetApiData,
 * setData and InitCardListView must run before loading, because GetCardsColumnData reads the
 * command URL, code, type, filters and the column's Uuid. OnEnable starts a first-page load
 * whenever a URL is set. Items requested near the end of the loaded cards trigger the next page,
 * and card clicks are passed up through OnCardClickedInColumn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SuperScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Sysalin.JobBoard
{
    public class JobBoardCardsContainer : UIBehaviour
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _jobsCountText;
        [SerializeField] private TMP_Text _additionalInfoText;
        [SerializeField] private LoopListView2 _cardListView;
        [SerializeField] private ScrollConflictManager _conflictManager;
        [Space(10)]
        [SerializeField] private JobCardDropArea _dropArea;
        
        private KanbanColumnData _data;
        public Action<string> OnCardClickedInColumn;
        
        public bool isJobBoard;
        
        /// <summary>
        /// Set when a next-page request starts and cleared when GetCardsColumnData finishes, so
        /// only one page request runs at a time.
        /// </summary>
        private bool _isNewDataLoading;
        private string boardCmdUrl;
        private string boardType;
        private string boardCode;
        private Dictionary<string, string> filterMap;

        private const int MaxCardsCount = 10000;
        private const int RecordPerPage = 30;

        private List<CardData> cardList = new List<CardData>();
        /// <summary>
        /// Last page requested. Paging compares it with the number of full pages loaded to tell
        /// whether the last page came back full.
        /// </summary>
        private int currentPage = 1;
        
        public void SetName(string name)
        {
            _titleText.text = name;
        }

        public void SetJobCount(int count)
        {
            var countText = count.ToString();
            if (isJobBoard)
            {
                countText += " Jobs";
            }
            else
            {
                countText += " Deals";
            }
            _jobsCountText.text = countText;
        }

        protected override void OnEnable()
        {
            if (!String.IsNullOrEmpty(boardCmdUrl))
            {
                StartCoroutine(GetCardsColumnData());
            }
        }

        /// <summary>
        /// An empty amount shows as 0 and an empty kW value drops the kW part. So ("1500", "12")
        /// gives "$ 1500 - 12 Kw" and ("", "") gives "$ 0".
        /// </summary>
        public void SetAdditionalInfo(string usdCount, string kwCount)
        {
            if (String.IsNullOrEmpty(usdCount))
                usdCount = "0";
            if (!String.IsNullOrEmpty(kwCount))
            {
                _additionalInfoText.text = "$ " + usdCount + " - " + kwCount + " Kw";
            }
            else
            {
                _additionalInfoText.text = "$ " + usdCount;
            }
        }

        public void SetParentScrollRect(ScrollRect _parentScrollRect)
        {
            _conflictManager.setParentScrollRect(_parentScrollRect);
        }

        /// <summary>
        /// The card is registered with this column's drop area and flagged as an initial load, so
        /// no status change is reported. It is then moved under the area's content and placed last.
        /// </summary>
        public void AddCardToBoard(JobCard card)
        {
            _dropArea.AddJobCard(card);
            card.SetCurrentDropContainer(_dropArea, true);
            card.transform.parent = _dropArea.ContentArea;
            card.transform.SetAsLastSibling();
        }

        public void setData(KanbanColumnData data)
        {
            _data = data;
        }

        public KanbanColumnData Data => _data;

        public void InitCardListView()
        {
            _cardListView.InitListView(MaxCardsCount, OnGetCardByIndexPaging);
        }

        private LoopListViewItem2 OnGetCardByIndexPaging(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= cardList.Count)
            {
                return null;
            }

            var dataSource = cardList[index];
            // Requests the next page when the view reaches one of the last five cards, no request
            // is running, and the loaded count fills every page asked for. With 30 cards and
            // currentPage 1, index 25 requests page 2. If page 2 brings 12 cards, 42/30 = 1 is
            // below 2, so paging stops.
            if (index >= cardList.Count - 5 && cardList.Count < MaxCardsCount && _isNewDataLoading == false &&
                Mathf.FloorToInt(cardList.Count / RecordPerPage) >= currentPage)
            {
                _isNewDataLoading = true;
                if (!String.IsNullOrEmpty(boardCmdUrl))
                {
                    StartCoroutine(GetCardsColumnData(Mathf.FloorToInt(cardList.Count / RecordPerPage) + 1));
                }
            }

            var item = listItem.NewListViewItem("JobCard");

            var jobCard = item.GetComponent<JobCard>();
            jobCard.SetJobCard(dataSource);
            // Removing before adding keeps exactly one subscription when the list view hands back
            // a recycled card.
            jobCard.onCardClicked -= HandleCardClicked;
            jobCard.onCardClicked += HandleCardClicked;
            AddCardToBoard(jobCard);
            
            return item;
        }

        public IEnumerator GetCardsColumnData(int pageNo = 1)
        {
            currentPage = pageNo;
            
            if (pageNo == 1)
            {
                cardList.Clear();
            }
            
            yield return API.SysalinAPI.GetBoardDetailsPerColumn(boardCmdUrl, boardCode, boardType, filterMap, _data.Uuid, pageNo, RecordPerPage);
            
            // Only a failed first page shows the error; later pages go on to read the per-column
            // cache.
            if (API.SysalinAPI.boardDetailsData == null && pageNo == 1)
            {
                Notification.Instance.ShowError(
                    "Network error. Please reopen document window.");
                yield break;
            }

            // Only the column whose uuid matches this container contributes cards, appended after
            // those already loaded.
            var dataArray = API.SysalinAPI.boardDetailsColumnData[_data.Uuid]["columns"].AsArray;
            foreach (var value in dataArray.Values)
            {
                if (value["uuid"] == _data.Uuid)
                {
                    var jobArray = value["data"].AsArray;
                    foreach (var job in jobArray.Values)
                    {
                        var card = CardData.Parse(job);
                        cardList.Add(card);
                    }
                }
            }

            // A first page resets the list to the top and redraws the visible items. Later pages
            // pass false so the scroll position is kept while the count grows.
            if (pageNo == 1)
            {
                _cardListView.SetListItemCount(cardList.Count);
                _cardListView.ResetListView();
                _cardListView.RefreshAllShownItem();
            }
            else
            {
                _cardListView.SetListItemCount(cardList.Count,false);
                _cardListView.ResetListView(false);
            }
            _isNewDataLoading = false;
        }

        /// <summary>
        /// This method is triggered when a card is clicked within the column.
        /// It performs the following actions:
        /// 1. Calls the OnCardClickedInColumn event with the provided UUID.
        /// </summary>
        /// <param name="uuid">The unique identifier of the clicked card.</param>
        private void HandleCardClicked(string uuid)
        {
            OnCardClickedInColumn?.Invoke(uuid);
        }

        public void IsJobBoard(bool _isJobBoard)
        {
            isJobBoard = _isJobBoard;
        }

        public void SetApiData(string boardCmdUrl, string boardType, string boardCode, Dictionary<string, string> filterMap)
        {
            this.boardCmdUrl = boardCmdUrl;
            this.boardType = boardType;
            this.boardCode = boardCode;
            this.filterMap = filterMap;
        }
    }
}
