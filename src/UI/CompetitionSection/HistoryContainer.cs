/*
 * Shows completed competitions in a recycling scroll view and pages more in as the user scrolls
 * toward the end. Rows are built on demand by OnGetItemByIndex from _listOfData. When a row in the
 * last five is requested and fewer entries are held than the server's history count, GetNextData
 * fetches the next page and AppendData adds it without moving the view. The _isNewDataLoading flag
 * keeps a second request from starting until the first has been appended.
 */
using SimpleJSON;
using SuperScrollView;
using System.Collections;
using System.Collections.Generic;
using UI.Effect;
using UnityEngine;
using UnityEngine.UI;

namespace UI.CompetitionSection
{
    public class HistoryContainer : MonoBehaviour, ICompetitionContainer
    {
        [SerializeField] private LoopListView2 _loopListView2;

        private bool _isNewDataLoading;

        private IUIEffect baseEffect = new UIEffectScaleY();

        private List<CompetitionData> _listOfData = new List<CompetitionData>();

        private void Awake()
        {
            Initialize();
            // The initial count of 10000 is a placeholder until LoadData or AppendData sets the
            // real size; indexes past the list yield no row.
            _loopListView2.InitListView(10000, OnGetItemByIndex);
        }

        private void OnEnable() => baseEffect.OnStart();

        public void Initialize() => baseEffect.Initalize(transform);

        public void SelectCompetition(string competitionID)
        {
            for (int i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].uuid == competitionID)
                {
                    // Moving the panel first brings row i into view, because
                    // GetShownItemByItemIndex only returns rows that are currently shown.
                    _loopListView2.MovePanelToItemIndex(i, 0);
                    _loopListView2.GetShownItemByItemIndex(i).GetComponent<CompetitionTab>().OnClick();
                }
            }
        }

        public void LoadData(JSONNode jsonNode, bool reset = true)
        {
            if (reset)
            {
                ResetUI();
            }

            foreach (JSONNode node in jsonNode.AsArray.Values)
            {
                CompetitionData data = CompetitionData.Parse(node);

                _listOfData.Add(data);
            }

            GenerateUI();
        }

        public void AppendData(JSONNode jsonNode)
        {
            foreach (JSONNode node in jsonNode.AsArray.Values)
            {
                CompetitionData data = CompetitionData.Parse(node);
                _listOfData.Add(data);
            }

            // Passing false keeps the current scroll position while the item count grows, unlike
            // GenerateUI, which uses the default.
            _loopListView2.SetListItemCount(_listOfData.Count, false);
            _loopListView2.ResetListView(false);
        }

        public CompetitionTab GetCompetitionTab(string id)
        {
            for (int i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].uuid == id)
                {
                    LoopListViewItem2 shownItem = _loopListView2.GetShownItemByItemIndex(i);
                    return shownItem != null ? shownItem.GetComponent<CompetitionTab>() : null;
                }
            }

            return null;
        }

        public CompetitionData GetCompetitionData(string id)
        {
            // Goes through the shown tab, so a competition scrolled out of view yields null even
            // though it is in the list.
            CompetitionTab r = GetCompetitionTab(id);
            if (r != null)
                return r.GetData();

            return null;
        }

        IEnumerator GetNextData(int page)
        {
            yield return API.SysalinCompetitionAPI.GetListOfHistoryCompetition(page);

            AppendData(API.SysalinCompetitionAPI.HistoryCompetitionData);
            _isNewDataLoading = false;
        }

        public void GenerateUI()
        {
            _loopListView2.SetListItemCount(_listOfData.Count);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
        }

        public void ResetUI()
        {
            _listOfData.Clear();
        }

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _listOfData.Count) return null;

            // With 10 entries held, requesting index 5 or later starts the load, provided the
            // server reports more than 10 history entries.
            if (index >= _listOfData.Count - 5 && _listOfData.Count < API.SysalinCompetitionAPI.HistoryCompetitionCount)
            {
                if (!_isNewDataLoading)
                {
                    _isNewDataLoading = true;
                    // The page number is the count of full tens held plus one: 10 entries gives
                    // page 2, and 19 entries also gives page 2.
                    StartCoroutine(GetNextData(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
                }
            }

            LoopListViewItem2 item = listItem.NewListViewItem("ChallengeAndTournamentButton");
            CompetitionTab tournamentTab = item.GetComponent<CompetitionTab>();
            tournamentTab.SetData(_listOfData[index]);
            // The phase is fixed for every row in this list rather than read from the row's data.
            tournamentTab.SetPhase(CompetitionPhase.Completed);
            return item;
        }
    }
}
