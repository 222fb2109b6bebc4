// Stand-in of SuperScrollView (namespace SuperScrollView): LoopListView2 and its item, DragEventHelperEx,
// ClickEventListener. The list builds its items through the app's callback: it shows a window of at most
// LoopListView2.VisibleItemCount consecutive item indexes starting at the first shown index (0 after init/reset,
// the target of MovePanelToItemIndex, moved back when a new count leaves fewer items from it than the view holds),
// stopping where the callback returns null or the item count ends; each frame a window with room asks for the next items again.
// Items are instantiated from the prefab registered under a name (the prefab GameObject's name) under the
// ScrollRect's content, and recycled (deactivated and reused) when no longer shown.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SuperScrollView
{
    public enum ItemCornerEnum { LeftBottom, LeftTop, RightTop, RightBottom }
    public enum ListItemArrangeType { TopToBottom, BottomToTop, LeftToRight, RightToLeft }

    [Serializable]
    public class ItemPrefabConfData
    {
        public GameObject mItemPrefab;
        public float mPadding;
        public int mInitCreateCount;
        public float mStartPosOffset;
    }

    public class LoopListViewInitParam { }

    public class LoopListViewItem2 : MonoBehaviour
    {
        public int ItemIndex { get; set; } = -1;
        public int ItemId { get; set; } = -1;
        public bool IsInitHandlerCalled { get; set; }
        public object UserObjectData { get; set; }
        public int UserIntData1 { get; set; }
        public int UserIntData2 { get; set; }
        public string UserStringData1 { get; set; }
        public string UserStringData2 { get; set; }
        public string ItemPrefabName { get; set; }
        public float Padding { get; set; }
        public LoopListView2 ParentListView { get; set; }
        public RectTransform CachedRectTransform => transform as RectTransform;
        public float ItemSize => CachedRectTransform != null ? (ParentListView != null && !ParentListView.IsVertList ? CachedRectTransform.sizeDelta.x : CachedRectTransform.sizeDelta.y) : 0f;
        public float ItemSizeWithPadding => ItemSize + Padding;
    }

    public class LoopListView2 : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        /// <summary>Most items shown at once (a plain viewport).</summary>
        public static int VisibleItemCount = 20;

        [SerializeField] public List<ItemPrefabConfData> mItemPrefabDataList = new List<ItemPrefabConfData>();
        [SerializeField] public ListItemArrangeType mArrangeType = ListItemArrangeType.TopToBottom;
        /// <summary>Stand-in only, in place of the viewport's snap pivot: the slot below the panel's first item that sits at the
        /// snap position (0 = the first item; a wheel that shows three items snaps its middle one: 1).</summary>
        [SerializeField] public int mSnapSlot;

        public Action mOnBeginDragAction, mOnDragingAction, mOnEndDragAction;
        public Action<LoopListView2, LoopListViewItem2> mOnSnapItemFinished, mOnSnapNearestChanged;

        Func<LoopListView2, int, LoopListViewItem2> mOnGetItemByIndex;
        readonly List<LoopListViewItem2> mShown = new List<LoopListViewItem2>();
        readonly List<LoopListViewItem2> mHandedOut = new List<LoopListViewItem2>();
        readonly List<LoopListViewItem2> mPool = new List<LoopListViewItem2>();
        int mItemTotalCount, mFirstIndex, mNextItemId, mCurSnapNearestItemIndex = -1;
        bool mInited, mSnapNearestPending, mRetryFill;
        ScrollRect mScrollRect;

        public List<ItemPrefabConfData> ItemPrefabDataList => mItemPrefabDataList;
        public bool IsVertList => mArrangeType == ListItemArrangeType.TopToBottom || mArrangeType == ListItemArrangeType.BottomToTop;
        public ScrollRect ScrollRect => mScrollRect != null ? mScrollRect : (mScrollRect = GetComponent<ScrollRect>());
        public RectTransform ContainerTrans => ScrollRect != null && ScrollRect.content != null ? ScrollRect.content : transform as RectTransform;
        public RectTransform ViewPortTrans => ScrollRect != null && ScrollRect.viewport != null ? ScrollRect.viewport : transform as RectTransform;
        public int ItemTotalCount => mItemTotalCount;
        public int ShownItemCount => mShown.Count;
        public int CurSnapNearestItemIndex => mCurSnapNearestItemIndex;

        public void InitListView(int itemTotalCount, Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex, LoopListViewInitParam initParam = null)
        {
            mOnGetItemByIndex = onGetItemByIndex;
            mItemTotalCount = itemTotalCount;
            mFirstIndex = 0;
            mInited = true;
            Rebuild();
            if (mShown.Count > mSnapSlot) SetSnapNearest(mShown[mSnapSlot].ItemIndex);
        }

        public void SetListItemCount(int itemCount, bool resetPos = true)
        {
            mItemTotalCount = itemCount;
            if (resetPos) mFirstIndex = 0;
            else if (itemCount >= 0) mFirstIndex = Mathf.Min(mFirstIndex, Mathf.Max(0, itemCount - VisibleItemCount)); // the content shrinks back to fill the view
            Rebuild();
        }

        public void ResetListView(bool resetPos = true)
        {
            if (resetPos) mFirstIndex = 0;
            Rebuild();
        }

        public void RefreshAllShownItem() => Rebuild();

        public void OnItemSizeChanged(int itemIndex) => Layout();

        public void MovePanelToItemIndex(int itemIndex, float offset = 0)
        {
            mFirstIndex = mItemTotalCount >= 0 ? Mathf.Clamp(itemIndex, 0, Mathf.Max(0, mItemTotalCount - 1)) : itemIndex;
            Rebuild();
            SetSnapNearest(itemIndex + mSnapSlot);
        }

        public void SetSnapTargetItemIndex(int itemIndex, float offset = 0)
        {
            if (GetShownItemByItemIndex(itemIndex) == null) MovePanelToItemIndex(itemIndex);
            else SetSnapNearest(itemIndex);
        }

        public void FinishSnapImmediately()
        {
            FlushSnapNearest();
            var item = GetShownItemByItemIndex(mCurSnapNearestItemIndex);
            if (item != null) mOnSnapItemFinished?.Invoke(this, item);
        }

        public void ClearSnapData() { }
        public void UpdateAllShownItemSnapData() { }

        public LoopListViewItem2 GetShownItemByItemIndex(int itemIndex) => mShown.Find(i => i != null && i.ItemIndex == itemIndex);
        public LoopListViewItem2 GetShownItemByIndex(int index) => index >= 0 && index < mShown.Count ? mShown[index] : null;
        public LoopListViewItem2 GetShownItemByIndexWithoutCheck(int index) => mShown[index];
        public int GetIndexInShownItemList(LoopListViewItem2 item) => item == null ? -1 : mShown.IndexOf(item);

        public LoopListViewItem2 GetShownItemNearestItemIndex(int itemIndex)
        {
            LoopListViewItem2 best = null;
            foreach (var it in mShown)
                if (best == null || Math.Abs(it.ItemIndex - itemIndex) < Math.Abs(best.ItemIndex - itemIndex)) best = it;
            return best;
        }

        public Vector3 GetItemCornerPosInViewPort(LoopListViewItem2 item, ItemCornerEnum corner = ItemCornerEnum.LeftBottom)
        {
            var rt = item.CachedRectTransform;
            if (rt == null) return Vector3.zero;
            Vector2 p = rt.anchoredPosition + (ContainerTrans != null && ContainerTrans != rt ? ContainerTrans.anchoredPosition : Vector2.zero);
            Vector2 size = rt.sizeDelta;
            switch (corner)
            {
                case ItemCornerEnum.LeftTop: return new Vector3(p.x, p.y, 0);
                case ItemCornerEnum.RightTop: return new Vector3(p.x + size.x, p.y, 0);
                case ItemCornerEnum.RightBottom: return new Vector3(p.x + size.x, p.y - size.y, 0);
                default: return new Vector3(p.x, p.y - size.y, 0);
            }
        }

        public LoopListViewItem2 NewListViewItem(string itemPrefabName)
        {
            mPool.RemoveAll(i => i == null);
            var item = mPool.FindLast(i => i.ItemPrefabName == itemPrefabName);
            if (item != null) mPool.Remove(item);
            if (item == null)
            {
                var conf = mItemPrefabDataList.Find(c => c != null && c.mItemPrefab != null && c.mItemPrefab.name == itemPrefabName);
                if (conf == null) return null;
                var go = Instantiate(conf.mItemPrefab, ContainerTrans);
                go.name = itemPrefabName;
                item = go.GetComponent<LoopListViewItem2>();
                if (item == null) item = go.AddComponent<LoopListViewItem2>();
                item.ItemPrefabName = itemPrefabName;
                item.Padding = conf.mPadding;
                item.IsInitHandlerCalled = false;
            }
            item.ParentListView = this;
            item.gameObject.SetActive(true);
            item.transform.SetAsLastSibling();
            mHandedOut.Add(item);
            return item;
        }

        void Recycle(LoopListViewItem2 item)
        {
            if (item == null) return;
            item.gameObject.SetActive(false);
            if (!mPool.Contains(item)) mPool.Add(item);
        }

        void Rebuild()
        {
            if (!mInited || mOnGetItemByIndex == null) return;
            var old = new List<LoopListViewItem2>(mShown);
            mShown.Clear();
            foreach (var it in old) Recycle(it);
            mRetryFill = true;
            Extend();
        }

        /// <summary>Requests the items after the last shown one while the window has room.</summary>
        void Extend()
        {
            mHandedOut.Clear();
            for (int index = mShown.Count > 0 ? mShown[mShown.Count - 1].ItemIndex + 1 : mFirstIndex; mShown.Count < VisibleItemCount; index++)
            {
                if (mItemTotalCount >= 0 && index >= mItemTotalCount) break;
                var item = mOnGetItemByIndex(this, index);
                if (item == null) break;
                item.ItemIndex = index;
                item.ItemId = mNextItemId++;
                item.ParentListView = this;
                mShown.Add(item);
            }
            foreach (var it in mHandedOut)
                if (!mShown.Contains(it)) Recycle(it);
            mHandedOut.Clear();
            Layout();
        }

        void Layout()
        {
            float pos = 0;
            foreach (var it in mShown)
            {
                var rt = it.CachedRectTransform;
                if (rt == null) continue;
                rt.anchoredPosition = IsVertList ? new Vector2(rt.anchoredPosition.x, -pos) : new Vector2(pos, rt.anchoredPosition.y);
                pos += it.ItemSizeWithPadding;
            }
        }

        // The nearest item changes at once; its event is raised on the next frame (or by FinishSnapImmediately), as the list settles.
        void SetSnapNearest(int itemIndex)
        {
            if (itemIndex == mCurSnapNearestItemIndex) return;
            mCurSnapNearestItemIndex = itemIndex;
            mSnapNearestPending = true;
        }

        void FlushSnapNearest()
        {
            if (!mSnapNearestPending) return;
            mSnapNearestPending = false;
            var item = GetShownItemByItemIndex(mCurSnapNearestItemIndex);
            if (item != null) mOnSnapNearestChanged?.Invoke(this, item);
        }

        // As the real list does every frame, a window with room asks for more items (a callback that returned null may
        // have data now); a callback that threw is not asked again until the next refresh.
        void Update()
        {
            if (mInited && mOnGetItemByIndex != null && mRetryFill && mShown.Count < VisibleItemCount)
            {
                mRetryFill = false;
                Extend();
                mRetryFill = true;
            }
            FlushSnapNearest();
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { mOnBeginDragAction?.Invoke(); }
        public virtual void OnDrag(PointerEventData eventData) { mOnDragingAction?.Invoke(); }
        public virtual void OnEndDrag(PointerEventData eventData) { mOnEndDragAction?.Invoke(); }
    }

    // Forwards drag and click events of an item to handlers set by the app, with Param as the extra argument.
    public class DragEventHelperEx : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public delegate void OnDragEventHandler(PointerEventData eventData, object param);
        public OnDragEventHandler mOnBeginDragHandler, mOnDragHandler, mOnEndDragHandler, mOnClickHandler;
        public object Param;

        public virtual void OnBeginDrag(PointerEventData eventData) => mOnBeginDragHandler?.Invoke(eventData, Param);
        public virtual void OnDrag(PointerEventData eventData) => mOnDragHandler?.Invoke(eventData, Param);
        public virtual void OnEndDrag(PointerEventData eventData) => mOnEndDragHandler?.Invoke(eventData, Param);
        public virtual void OnPointerClick(PointerEventData eventData) => mOnClickHandler?.Invoke(eventData, Param);
    }

    public class ClickEventListener : MonoBehaviour, IPointerClickHandler
    {
        Action<GameObject> mClickedHandler;
        public static ClickEventListener Get(GameObject obj)
        {
            var l = obj.GetComponent<ClickEventListener>();
            return l != null ? l : obj.AddComponent<ClickEventListener>();
        }
        public void SetClickEventHandler(Action<GameObject> handler) => mClickedHandler = handler;
        public void OnPointerClick(PointerEventData eventData) => mClickedHandler?.Invoke(gameObject);
    }
}
