/*
 * Shows the list of in-progress competitions in a recycling scroll view that loads more pages as
 * the user nears the end. LoadData replaces or extends the backing list and rebuilds the view.
 * OnGetItemByIndex fills each visible row from that list and, near the tail, starts GetNextData,
 * which fetches the next page from the competition API and passes it to AppendData. The
 * _isNewDataLoading flag is shared between those two so only one page request runs at a time.
 * SelectCompetition and GetCompetitionTab look rows up by uuid in the same list.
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
    public class ActiveCompeitionContainer : MonoBehaviour, ICompetitionContainer
    {
        [SerializeField] private LoopListView2 _loopListView2;

        [Space(10)]
        [SerializeField] private CompetitionTab dataButtonPrefab;
        [SerializeField] private RectTransform dataContainer;

        /// <summary>
        /// Set when a page request starts and cleared after its data is appended; while it is true,
        /// rows requested near the end start no new request.
        /// </summary>
        private bool _isNewDataLoading;

        private IUIEffect baseEffect = new UIEffectScaleY();

        private List<CompetitionData> _listOfData = new List<CompetitionData>();

        private void Awake()
        {
            Initialize();
            // The view starts with a count of 10000. GenerateUI or AppendData later set the real
            // list size, and until then OnGetItemByIndex returns null for indexes past the list.
            _loopListView2.InitListView(10000, OnGetItemByIndex);
        }

        private void OnEnable() => baseEffect.OnStart();

        public void OnCreateButtonClicked() => CompetitionSection.Instance.createCompetitionPanel.Open();

        public void Initialize() => baseEffect.Initalize(transform);

        public void SelectCompetition(string competitionID)
        {
            for (int i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].uuid == competitionID)
                {
                    // The panel is moved first so that the row at index i is on screen.
                    // GetShownItemByItemIndex only finds rows that are currently shown.
                    _loopListView2.MovePanelToItemIndex(i, 0);
                    _loopListView2.GetShownItemByItemIndex(i)?.GetComponent<CompetitionTab>().OnClick();
                }
            }
        }

        /// <summary>
        /// With reset false the new entries are added after the existing ones, and GenerateUI still
        /// rebuilds the view from the start.
        /// </summary>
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

            // Passes false to both calls, unlike GenerateUI, so the list grows under the user
            // without jumping back to the top.
            _loopListView2.SetListItemCount(_listOfData.Count, false);
            _loopListView2.ResetListView(false);
        }

        public CompetitionTab GetCompetitionTab(string id)
        {
            for (int i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].uuid == id)
                {
                    // Returns null when the matching row is scrolled out of view, since only shown
                    // rows exist as objects.
                    LoopListViewItem2 shownItem = _loopListView2.GetShownItemByItemIndex(i);
                    return shownItem != null ? shownItem.GetComponent<CompetitionTab>() : null;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the data through the shown tab, so it returns null for a competition whose row is
        /// not currently on screen.
        /// </summary>
        public CompetitionData GetCompetitionData(string id)
        {
            CompetitionTab r = GetCompetitionTab(id);
            if (r != null)
                return r.GetData();

            return null;
        }

        IEnumerator GetNextData(int page)
        {
            yield return API.SysalinCompetitionAPI.GetListOfActiveCompetition(page);

            AppendData(API.SysalinCompetitionAPI.ActiveCompetitionData);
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

            // Loading starts once a row among the last four is requested and the server total is
            // not yet reached: with 10 entries, asking for index 6 qualifies.
            if (index >= _listOfData.Count - 4 && _listOfData.Count < API.SysalinCompetitionAPI.ActiveCompetitionCount)
            {
                if (!_isNewDataLoading)
                {
                    _isNewDataLoading = true;
                    // Integer division picks the page after the ones already held: 23 entries
                    // gives 23 / 10 = 2, so page 3 is requested.
                    StartCoroutine(GetNextData(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
                }
            }

            LoopListViewItem2 item = listItem.NewListViewItem("ChallengeAndTournamentButton");
            CompetitionTab tournamentTab = item.GetComponent<CompetitionTab>();
            tournamentTab.SetData(_listOfData[index]);
            tournamentTab.SetPhase(CompetitionPhase.InProgress);
            return item;
        }
    }
}
