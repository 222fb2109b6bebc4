/*
 * Generic base for paged, virtualised lists: subclasses supply search data and fill _itemScrolls,
 * and this class drives the dynamic scroll. Scrolling near the end of the loaded data advances
 * _currentPage and calls TrySendSearchCommand, at most once per five seconds. A map release sets
 * _needUpdate, and Update rebuilds the local list once the touch has ended and the frame will
 * render. FillItems, run one frame after Start, builds the list in MarkerLocal mode, initiating
 * the scroll on the first non-empty fill and replacing its data afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Core;
using dynamicscroll;
using Offline;
using UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace ListScreen
{
    public class BaseListView<T, T1> : MonoBehaviour where T : TScroll where T1 : DynamicScrollBase<T>
    {
        [SerializeField] protected ListController _listController;
        [SerializeField] private int spacing = 5;
        [SerializeField] private DynamicScrollRect itemScroll;
        [SerializeField] private GameObject itemListGameObject;
        [SerializeField] protected ListMode _listMode;
        [SerializeField] private int _itemsPerPage = 30;
        private int _currentPage;
        /// <summary>
        /// Cleared when a page is requested and set again by ResetCanLoad five seconds later.
        /// </summary>
        private bool _canLoadNext = true;
        protected string _searchField;
        private bool _needUpdate;

        protected DynamicScroll<T, T1> dynamicScroll = new();
        protected T1 currentSelection;
        protected List<T> _itemScrolls;
        /// <summary>
        /// Set once the scroll has been initiated; FillItems calls ChangeList only after that.
        /// </summary>
        bool _listInited = false;

        void Awake()
        {
            _itemScrolls = new List<T>();
            itemScroll.onValueChanged.AddListener(TryLoadNextPage);
            dynamicScroll.spacing = spacing;
        }

        IEnumerator Start()
        {
            // Resumes on the next frame, after other objects created in the same frame have run
            // Start.
            yield return null;
            OnlineMaps.instance.control.OnMapRelease += SetUpdate;
            FillItems();
        }

        private void TryLoadNextPage(Vector2 coords)
        {
            if (_currentPage >= SysalinListAPI.listMaxPages)
            {
                return;
            }

            if (!_canLoadNext)
            {
                return;
            }

            var currentIndex = dynamicScroll.GetCentralizedObject().CurrentIndex;

            // A page is requested only once the centred item is past half a page and within 70% of
            // a page of the end; e.g. with 30 per page and 60 rows, index 38 returns early and
            // index 39 loads, as 60 - 21 = 39.
            if (currentIndex < _itemsPerPage / 2f ||
                currentIndex < dynamicScroll.RawDataList.Count - _itemsPerPage * 0.7f)
            {
                return;
            }

            _currentPage++;
            _canLoadNext = false;
            // ResetCanLoad runs after 5 seconds, so at most one page request starts per five
            // seconds.
            Invoke(nameof(ResetCanLoad), 5);
            TrySendSearchCommand();
        }

        protected virtual bool TrySendSearchCommand()
        {
            // Compares with the last recorded search; with the base GetSearchData, the first call
            // records an empty string and returns true, and later calls return false.
            if (_searchField == GetSearchData())
            {
                return false;
            }

            _searchField = GetSearchData();
            return true;
        }

        protected virtual string GetSearchData()
        {
            return string.Empty;
        }

        void ResetCanLoad()
        {
            if (!_canLoadNext)
            {
                _canLoadNext = true;
            }
        }

        protected virtual void TryUpdateList()
        {
            _needUpdate = false;

            // All and Area modes are skipped; only the other modes rebuild from local data here.
            if (_listMode == ListMode.All || _listMode == ListMode.Area)
            {
                return;
            }

            _itemScrolls.Clear();

            PopulateLocalList();

            dynamicScroll.ChangeList(_itemScrolls, 0, false);
            _listController.totalText.text = $"Total {_itemScrolls.Count}";
            // (0, 1) is the top of a vertical ScrollRect, so the rebuilt list is shown from its
            // first row.
            dynamicScroll.ScrollRect.normalizedPosition = new Vector2(0, 1);
        }

        protected virtual void PopulateLocalList()
        {
        }

        void SetUpdate()
        {
            _needUpdate = true;
        }

        void Update()
        {
            if (!_needUpdate)
            {
                return;
            }

            // Waiting for the touch to end keeps the rebuild from running during the gesture that
            // released the map.
            if (!Controls.EndTouch())
            {
                return;
            }

            if (!OnDemandRendering.willCurrentFrameRender)
            {
                return;
            }

            TryUpdateList();
        }

        protected virtual void FillItems()
        {
            if (_listMode == ListMode.MarkerLocal)
            {
                PopulateLocalList();


                // An empty result before the first initiation leaves the scroll uninitiated; it is
                // initiated only once items exist.
                if (_itemScrolls.Count == 0)
                {
                    if (_listInited)
                    {
                        dynamicScroll.ChangeList(_itemScrolls, -1, false);
                    }
                }
                else
                {
                    if (!_listInited)
                    {
                        dynamicScroll.Initiate(itemScroll, _itemScrolls, 0, itemListGameObject, true, _itemsPerPage);
                        _listInited = true;
                    }
                    else
                    {
                        dynamicScroll.ChangeList(_itemScrolls, -1, false);
                    }
                }

                _listController.totalText.text = $"Total{_itemScrolls.Count}";
            }
        }
    }
}
