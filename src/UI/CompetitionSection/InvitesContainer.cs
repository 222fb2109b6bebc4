/*
 * Shows the competitions the user has been invited to, either all at once through GetAllInvites or
 * page by page as the user scrolls. Both paths add API pages to _listOfData through AppendData,
 * which resizes the recycling view while keeping its position. OnGetItemByIndex builds each
 * visible row with the Invited phase. Unlike the tab lookup, GetCompetitionData reads the list
 * directly, so it finds entries whose rows are off screen.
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
    public class InvitesContainer : MonoBehaviour, ICompetitionContainer
    {
        [SerializeField] private LoopListView2 _loopListView2;

        [Space(10)]
        [SerializeField] private CompetitionTab dataButtonPrefab;
        [SerializeField] private RectTransform dataContainer;

        private bool _isNewDataLoading;

        private IUIEffect baseEffect = new UIEffectScaleY();

        private List<CompetitionData> _listOfData = new List<CompetitionData>();

        private void Awake()
        {
            Initialize();
            _loopListView2.InitListView(10000, OnGetItemByIndex);
        }

        private void OnEnable() => baseEffect.OnStart();

        public void Initialize() => baseEffect.Initalize(transform);

        /// <summary>
        /// Restarts from page 1 and keeps requesting pages until the held count reaches the
        /// server's invite count. With 23 invites and pages returning 10, 10 and 3 entries, the
        /// loop runs three times.
        /// </summary>
        public IEnumerator GetAllInvites()
        {
            // Clears only the data list; the view is resized by the first AppendData call.
            _listOfData.Clear();

            int pageIndex = 1;
            do
            {
                yield return API.SysalinCompetitionAPI.GetListOfInvitesCompetition(pageIndex);
                int countBefore = _listOfData.Count;
                AppendData(API.SysalinCompetitionAPI.InvitesCompetitionData);

                // If a page comes back empty, the loop stops asking for further pages.
                if (_listOfData.Count == countBefore) yield break;
                pageIndex++;
            }
            while (_listOfData.Count < API.SysalinCompetitionAPI.InvitesCompetitionCount);
        }

        /// <summary>
        /// Returns true on the first uuid match, after moving to and clicking that row, and returns
        /// false when no entry matches.
        /// </summary>
        public bool SelectCompetition(string competitionID)
        {
            for (int i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].uuid == competitionID)
                {
                    _loopListView2.MovePanelToItemIndex(i, 0);
                    _loopListView2.GetShownItemByItemIndex(i).GetComponent<CompetitionTab>().OnClick();

                    return true;
                }
            }

            return false;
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

            // Passing false keeps the scroll position as the list grows.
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

        /// <summary>
        /// Searches the data list rather than the shown rows. It returns the entry even when its
        /// row is not visible, and returns null only when no uuid matches.
        /// </summary>
        public CompetitionData GetCompetitionData(string id)
        {
            for (int i = 0; i < _listOfData.Count; i++)
            {
                if (_listOfData[i].uuid == id)
                {
                    return _listOfData[i];
                }
            }

            return null;
        }

        IEnumerator GetNextData(int page)
        {
            yield return API.SysalinCompetitionAPI.GetListOfInvitesCompetition(page);

            AppendData(API.SysalinCompetitionAPI.InvitesCompetitionData);
            // Cleared only after the data is appended, so rows requested in the meantime do not
            // start a duplicate page request.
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

            // Within five of the end and below the server count, a single next-page request
            // starts: with 20 entries, index 15 triggers page 20 / 10 + 1 = 3.
            if (index >= _listOfData.Count - 5 && _listOfData.Count < API.SysalinCompetitionAPI.InvitesCompetitionCount)
            {
                if (!_isNewDataLoading)
                {
                    _isNewDataLoading = true;
                    StartCoroutine(GetNextData(Mathf.FloorToInt(_listOfData.Count / 10) + 1));
                }
            }

            LoopListViewItem2 item = listItem.NewListViewItem("ChallengeAndTournamentButton");
            CompetitionTab tournamentTab = item.GetComponent<CompetitionTab>();
            tournamentTab.SetData(_listOfData[index]);
            tournamentTab.SetPhase(CompetitionPhase.Invited);
            return item;
        }
    }
}
