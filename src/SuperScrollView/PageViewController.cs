/*
 * Drives a paged LoopListView2 with one indicator dot per page and shows it only in one screen
 * orientation. Each orientation change shows or hides the object and brings the dot count into
 * line with the page count. The first time the matching orientation is seen, it initialises the
 * pages, deferring to OnEnable if the object is inactive in the hierarchy. Initialisation counts
 * pages from the list's item prefabs, creates the dots, and hooks the list's end-drag and
 * snap-changed callbacks. Dot clicks and MoveToNextPage/MoveToPrevPage set a snap target.
 * OnEndDrag chooses the target from the drag velocity and the current page's position.
 */
using System.Collections;
using System.Collections.Generic;
using Orientation;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Serialization;

namespace SuperScrollView
{
    public class PageViewController : MonoBehaviour
    {
        /// <summary>
        /// One indicator: the root object, plus its child 0 (normal look) and child 1 (selected
        /// look), which are toggled in opposite states.
        /// </summary>
        private class DotElem
        {
            public GameObject mDotElemRoot;
            public GameObject mDotNormal;
            public GameObject mDotSelect;
        }

        public LoopListView2 mLoopListView;
        public RectTransform mDotsRoot;
        public RectTransform mDotTemplate;

        /// <summary>
        /// A dot's position in this list equals its page index, and each dot's click handler relies
        /// on that.
        /// </summary>
        private readonly List<DotElem> mDotElemList = new List<DotElem>();

        private int mPageCount;
        private bool _initialised = false;
        
        [SerializeField] private OrientationType orientationType;
        [SerializeField] private List<OrientationObjectTransferor> orientationObjectTransferors;

        /// <summary>
        /// Set when the matching orientation arrives while the object is inactive in the hierarchy;
        /// OnEnable then runs the initialisation it had to skip.
        /// </summary>
        private bool _needInit;
        
        /// <summary>
        /// Subscribed in Awake and removed in OnDestroy rather than in OnEnable/OnDisable, because
        /// the handler itself deactivates this object and must still hear the change that should
        /// reactivate it.
        /// </summary>
        private void Awake()
        {
            OrientationManager.OnOrientationChange += OnOrientationChange;
        }

        private void OnDestroy()
        {
            OrientationManager.OnOrientationChange -= OnOrientationChange;
        }

        private void Start()
        {
            // Applies the orientation current at startup through the same path as a later change.
            OnOrientationChange(OrientationManager.CurrentOrientation);
        }

        private void OnOrientationChange(OrientationType newOrientation)
        {
            // Before initialisation mPageCount and the dot list are both 0, so this returns
            // without doing anything.
            ResetDots();
            // After initialisation the transferors are hidden and the list is cleared, so this
            // happens only on the first orientation change after the pages were set up.
            if (_initialised && orientationObjectTransferors.Count > 0)
            {
                DisableObjectTransferors();
            }
                
            gameObject.SetActive(newOrientation == orientationType);
            // Returns here when pages are already set up or this is not the orientation this view
            // belongs to.
            if (_initialised || newOrientation != orientationType)
            {
                return;
            }
                

            // A coroutine cannot start on an object that is inactive in the hierarchy, for example
            // under an inactive parent, so initialisation is postponed until OnEnable.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(InitialisePages());
            }
            else
            {
                _needInit = true;
            }
        }
        
        /// <summary>
        /// Checks only that the current page index is in range; selectedIndex + 1 is passed to
        /// SetSnapTargetItemIndex as is, even on the last page.
        /// </summary>
        public void MoveToNextPage()
        {
            int selectedIndex = mLoopListView.CurSnapNearestItemIndex;
            bool validPage = (selectedIndex < mPageCount && selectedIndex >= 0);
            if (!validPage)
            {
                return;
            }

            mLoopListView.SetSnapTargetItemIndex(selectedIndex + 1);
        }

        public void MoveToPrevPage()
        {
            int selectedIndex = mLoopListView.CurSnapNearestItemIndex;
            bool validPage = (selectedIndex < mPageCount && selectedIndex >= 0);
            if (!validPage)
            {
                return;
            }

            mLoopListView.SetSnapTargetItemIndex(selectedIndex - 1);
        }

        private void DisableObjectTransferors()
        {
            foreach (var t in orientationObjectTransferors)
            {
                t.gameObject.SetActive(false);
            }
            
            orientationObjectTransferors.Clear();
        }
        
        void OnEnable()
        {
            if (!_needInit)
            {
                return;
            }

            StartCoroutine(InitialisePages());
            _needInit = false;
        }

        /// <summary>
        /// Waits until the end of the frame in which it was started, then sets the page count
        /// before creating dots and before InitListView, which needs that count.
        /// </summary>
        private IEnumerator InitialisePages()
        {
            yield return new WaitForEndOfFrame();
            
            mPageCount = mLoopListView.ItemPrefabDataList.Count;
            InitAllDots();
            // The callbacks are attached before InitListView so that snap changes during the
            // list's setup already update the dots.
            mLoopListView.mOnEndDragAction = this.OnEndDrag;
            mLoopListView.mOnSnapNearestChanged = this.OnSnapNearestChanged;
            mLoopListView.InitListView(mPageCount, OnGetItemByIndex, null);

            _initialised = true;

        }

        /// <summary>
        /// Page i is built from the i-th item prefab, looked up by the prefab's name; indexes
        /// outside 0..mPageCount-1 yield no item.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= mPageCount)
                return null;
            return listView.NewListViewItem(listView.ItemPrefabDataList[pageIndex].mItemPrefab.name);
        }

        void InitAllDots()
        {
            mDotTemplate.gameObject.SetActive(false);
            CreateDots(mPageCount);
        }
        
        void CreateDots(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                CreateOneDot(mDotsRoot, mDotTemplate);
            }
        }
        
        void CreateOneDot(RectTransform rectParent, RectTransform rectTemplate)
        {
            // The index is taken before the dot is added, so it equals the dot's final position.
            // The click lambda captures this local copy, so each dot keeps its own index.
            int dotIndex = mDotElemList.Count;
            GameObject obj = GameObject.Instantiate(rectTemplate.gameObject, rectParent);
            obj.gameObject.name = "dot" + dotIndex;
            obj.gameObject.SetActive(true);
            RectTransform rt = obj.GetComponent<RectTransform>();
            // Resets the copy's local transform so every dot sits under the parent with no
            // inherited offset, rotation or scale.
            rt.localScale = Vector3.one;
            rt.localEulerAngles = Vector3.zero;
            rt.anchoredPosition3D = Vector3.zero;
            rt.SetAsLastSibling();

            DotElem dot = new DotElem();
            dot.mDotElemRoot = obj;
            dot.mDotNormal = obj.transform.GetChild(0).gameObject;
            dot.mDotSelect = obj.transform.GetChild(1).gameObject;
            mDotElemList.Add(dot);
            ClickEventListener.Get(dot.mDotElemRoot).SetClickEventHandler((tmpObj) =>
            {
                OnDotClicked(dotIndex);
            });
        }
        /// <summary>
        /// Does nothing when the current snap index is outside the pages or the clicked dot is
        /// already the current page.
        /// </summary>
        public void OnDotClicked(int index)
        {
            int selectedIndex = mLoopListView.CurSnapNearestItemIndex;
            bool validPage = (selectedIndex < mPageCount && selectedIndex >= 0);
            if (!validPage)
            {
                return;
            }

            if (index == selectedIndex)
            {
                return;
            }
            mLoopListView.SetSnapTargetItemIndex(index);

        }
        /// <summary>
        /// Refreshes only when the snapped index is a valid page that also has a dot.
        /// </summary>
        void UpdateAllDots()
        {
            int selectedIndex = mLoopListView.CurSnapNearestItemIndex;
            if (selectedIndex < 0 || selectedIndex >= mPageCount)
            {
                return;
            }
            int dotCount = mDotElemList.Count;
            if (selectedIndex >= dotCount)
            {
                return;
            }
            RefreshAllDots(selectedIndex);
        }
        void RefreshAllDots(int selectedIndex)
        {
            for (int i = 0; i < mDotElemList.Count; ++i)
            {
                DotElem item = mDotElemList[i];
                if (i != selectedIndex)
                {
                    item.mDotNormal.SetActive(true);
                    item.mDotSelect.SetActive(false);
                }
                else
                {
                    item.mDotNormal.SetActive(false);
                    item.mDotSelect.SetActive(true);
                }

            }
        }

        /// <summary>
        /// Adds or removes dots at the end until there is one per page, then re-highlights. With 3
        /// pages and 5 dots, two are destroyed. An out-of-range snap index leaves every dot in its
        /// normal look.
        /// </summary>
        void ResetDots()
        {
            if (mPageCount == mDotElemList.Count)
                return;
            if (mPageCount > mDotElemList.Count)
            {
                int addCount = mPageCount - mDotElemList.Count;
                AppendDots(addCount);
            }
            else
            {
                int delCount = mDotElemList.Count - mPageCount;
                RemoveDots(delCount);
            }
            int selectedIndex = mLoopListView.CurSnapNearestItemIndex;
            RefreshAllDots(selectedIndex);

        }
        void AppendDots(int count)
        {
            CreateDots(count);
        }
        
        /// <summary>
        /// Removes from the end so the remaining dots keep indices that still match their captured
        /// click indexes.
        /// </summary>
        void RemoveDots(int count)
        {
            for (; count > 0; count--)
            {
                int dotIndex = mDotElemList.Count - 1;
                var dotElem = mDotElemList[dotIndex];
                mDotElemList.RemoveAt(dotIndex);
                GameObject.Destroy(dotElem.mDotElemRoot);
            }
        }

        void OnSnapNearestChanged(LoopListView2 listView, LoopListViewItem2 item)
        {
            UpdateAllDots();
        }

        /// <summary>
        /// Below 50 units of horizontal speed it snaps back to the nearest page. Otherwise the
        /// page's left-top corner x decides. Example: nearest page 2 with x = -30 and velocity -200
        /// snaps to page 3. With x = -30 and velocity +200 it stays on page 2. When x is exactly 0,
        /// the sign of the velocity alone picks the previous or next page. If the nearest page is
        /// not shown, snap data is cleared instead.
        /// </summary>
        private void OnEndDrag()
        {
            float velocityX = mLoopListView.ScrollRect.velocity.x;
            int curSnapNearestItemIndex = mLoopListView.CurSnapNearestItemIndex;
            LoopListViewItem2 curSnapNearestItem = mLoopListView.GetShownItemByItemIndex(curSnapNearestItemIndex);
            if (curSnapNearestItem == null)
            {
                mLoopListView.ClearSnapData();
                return;
            }
            if (Mathf.Abs(velocityX) < 50)
            {
                mLoopListView.SetSnapTargetItemIndex(curSnapNearestItemIndex);
                return;
            }
            Vector3 itemSelfPos = mLoopListView.GetItemCornerPosInViewPort(curSnapNearestItem, ItemCornerEnum.LeftTop);
            if (itemSelfPos.x > 0)
            {
                if (velocityX > 0)
                {
                    mLoopListView.SetSnapTargetItemIndex(curSnapNearestItemIndex - 1);
                }
                else
                {
                    mLoopListView.SetSnapTargetItemIndex(curSnapNearestItemIndex);
                }
            }
            else if (itemSelfPos.x < 0)
            {
                if (velocityX > 0)
                {
                    mLoopListView.SetSnapTargetItemIndex(curSnapNearestItemIndex);
                }
                else
                {
                    mLoopListView.SetSnapTargetItemIndex(curSnapNearestItemIndex + 1);
                }
            }
            else //itemSelfPos.x == 0
            {
                if (velocityX > 0)
                {
                    mLoopListView.SetSnapTargetItemIndex(curSnapNearestItemIndex - 1);
                }
                else
                {
                    mLoopListView.SetSnapTargetItemIndex(curSnapNearestItemIndex + 1);
                }
            }
        }
    }
}
