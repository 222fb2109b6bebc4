/*
 * Runs a virtualized LoopListView2 with a pull-down refresh header and page-by-page loading. Row 0
 * of the list is always the loading-tip item, and row i above 0 shows _data[i - 1], so the list
 * count is _data.Count + 1. TryLoadPage runs in two cases: when a row past the threshold is
 * requested, it fetches the next page; when the user releases after pulling past the tip height,
 * it reloads from page 1. UpdateDataList then pushes the new data into the list. Drag callbacks
 * and Update move loadingStatus through None, WaitRelease, WaitLoad, Loaded and back to None, and
 * UpdateLoadingTip redraws the tip for each state.
 */
using API;
using Core;
using SuperScrollView;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	public abstract class PullToUpdateList : MonoBehaviour

	{
		[SerializeField]
		protected LoopListView2 mLoopListView;

		[SerializeField]
		private float mLoadingTipItemHeight = 70f;

		/// <summary>
		/// Only the first value reaches InitListView in Start; each UpdateDataList replaces it with
		/// _data.Count + 1.
		/// </summary>
		[SerializeField]
		private int totalItemCount = 1000;

		/// <summary>
		/// Fraction of the loaded items after which the next page is requested. With 20 items and
		/// 0.7, rows 15 and above trigger it (15 &gt; 14).
		/// </summary>
		[SerializeField]
		[Range(0f, 1f)]
		private float thresholdToUpdate = 0.7f;

		[SerializeField]
		protected Effects.UiShowUpEffectBase empty;

		[SerializeField]
		private LoadingStatus loadingStatus;

		/// <summary>
		/// Cleared when a next-page request starts and set again by ResetCanLoad five seconds
		/// later, so next-page requests are at least five seconds apart. ReloadList does not check
		/// it.
		/// </summary>
		private bool _canLoadNext;

		/// <summary>
		/// Seconds left before the "Refreshed" tip collapses; set in UpdateLoadingTip and counted
		/// down in Update.
		/// </summary>
		private float _DataLoadedTipShowLeftTime;

		protected List<IScrollBase> _data;

		/// <summary>
		/// Page number starting at 1. It is changed before TryLoadPage runs: reset to 1 on reload,
		/// or increased by one for the next page.
		/// </summary>
		protected int _currentPage = 1;

		/// <summary>
		/// Set by each UpdateDataList call; LoadNextPage stops once _currentPage reaches it.
		/// </summary>
		protected int maxPages = 1;

		/// <summary>
		/// Receives a null item, so the implementation must create the row itself. index is the
		/// list row, one more than the data index.
		/// </summary>
		protected abstract LoopListViewItem2 FillData(LoopListViewItem2 item, IScrollBase itemData, int index);

		/// <summary>
		/// Called for a reload and for each next page; UpdateDataList is what shows the new data in
		/// the list.
		/// </summary>
		protected abstract void TryLoadPage();

		/// <summary>
		/// Only registers callbacks and shows the empty placeholder; nothing is loaded here.
		/// </summary>
		public void Start()
		{
			_canLoadNext = true;
			_data = new List<IScrollBase>();
			mLoopListView.InitListView(totalItemCount, OnGetItemByIndex);
			mLoopListView.mOnDragingAction = new Action(OnDraging);
			mLoopListView.mOnEndDragAction = new Action(OnEndDrag);
			empty.Show();
		}

		/// <summary>
		/// Example: 25 items give a count of 26, the tip row plus 25 data rows. An empty _data
		/// still leaves the tip row and shows the placeholder.
		/// </summary>
		protected void UpdateDataList(int newMaxPages)
		{
			maxPages = newMaxPages;
			if (_data.Count > 0)
			{
				empty.Hide();
			}
			else
			{
				empty.Show();
			}
			totalItemCount = _data.Count + 1;
			mLoopListView.SetListItemCount(totalItemCount, false);
			mLoopListView.RefreshAllShownItem();
			// Turns a pull-triggered WaitLoad tip into Loaded; next-page loads leave the status
			// unchanged.
			OnDataSourceRefreshFinished();
		}

		private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
		{
			// Valid rows are 0 through _data.Count inclusive, because of the extra tip row.
			if (index < 0 || index > _data.Count)
			{
				return null;
			}
			LoopListViewItem2 loopListViewItem = null;
			if (index == 0)
			{
				// The tip stays in the list at all times; while the status is None,
				// UpdateLoadingTip gives it zero height so it is invisible.
				loopListViewItem = listView.NewListViewItem("PullDownPrefab");
				UpdateLoadingTip(loopListViewItem);
				return loopListViewItem;
			}
			int index2 = index - 1;
			IScrollBase itemData = _data[index2];
			// The threshold is checked against the list row, so index 3 shows _data[2] but is
			// compared as 3.
			if (CanLoadNextPage(index))
			{
				LoadNextPage();
			}
			return FillData(loopListViewItem, itemData, index);
		}

		private void LoadNextPage()
		{
			if (_currentPage < maxPages && _canLoadNext)
			{
				_currentPage++;
				_canLoadNext = false;
				// Unity's Invoke finds the method by its name string, so renaming ResetCanLoad
				// silently stops the flag from being restored.
				Invoke("ResetCanLoad", 5f);
				TryLoadPage();
			}
		}

		/// <summary>
		/// Subclasses may override this to change when the next page is requested.
		/// </summary>
		protected virtual bool CanLoadNextPage(int index)
		{
			return (float)index > (float)_data.Count * thresholdToUpdate;
		}

		/// <summary>
		/// Reacts only in the None and WaitRelease states, so the tip is not disturbed while a load
		/// or the "Refreshed" message is showing.
		/// </summary>
		private void OnDraging()
		{
			if (mLoopListView.ShownItemCount == 0)
			{
				return;
			}
			if (loadingStatus != LoadingStatus.None && loadingStatus != LoadingStatus.WaitRelease)
			{
				return;
			}
			LoopListViewItem2 shownItemByItemIndex = mLoopListView.GetShownItemByItemIndex(0);
			if (!(shownItemByItemIndex == null))
			{
				// Content pulled down further than the tip height. With a height of 70, y = -80
				// arms the refresh and the tip is grown and placed at y 70. Dragging back above
				// -70 disarms it and collapses the tip.
				if (mLoopListView.ScrollRect.content.anchoredPosition3D.y < 0f - mLoadingTipItemHeight)
				{
					if (loadingStatus != LoadingStatus.None)
					{
						return;
					}
					loadingStatus = LoadingStatus.WaitRelease;
					UpdateLoadingTip(shownItemByItemIndex);
					shownItemByItemIndex.CachedRectTransform.anchoredPosition3D = new Vector3(0f, mLoadingTipItemHeight, 0f);
				}
				else
				{
					if (loadingStatus != LoadingStatus.WaitRelease)
					{
						return;
					}
					loadingStatus = LoadingStatus.None;
					UpdateLoadingTip(shownItemByItemIndex);
					shownItemByItemIndex.CachedRectTransform.anchoredPosition3D = new Vector3(0f, 0f, 0f);
				}
			}
		}

		/// <summary>
		/// Relays out the tip row after its size changed while dragging. A release while armed
		/// moves to WaitLoad and reloads from page 1; a release in None only relays out.
		/// </summary>
		private void OnEndDrag()
		{
			if (mLoopListView.ShownItemCount != 0 && (loadingStatus == LoadingStatus.None || loadingStatus == LoadingStatus.WaitRelease))
			{
				LoopListViewItem2 shownItemByItemIndex = mLoopListView.GetShownItemByItemIndex(0);
				if (!(shownItemByItemIndex == null))
				{
					mLoopListView.OnItemSizeChanged(shownItemByItemIndex.ItemIndex);
					if (loadingStatus == LoadingStatus.WaitRelease)
					{
						loadingStatus = LoadingStatus.WaitLoad;
						UpdateLoadingTip(shownItemByItemIndex);
						ReloadList();
					}
				}
			}
		}

		/// <summary>
		/// Does not clear _data or change loadingStatus, so a direct call outside a pull shows no
		/// loading tip.
		/// </summary>
		public void ReloadList()
		{
			empty.Hide();
			_currentPage = 1;
			TryLoadPage();
		}

		private void ResetCanLoad()
		{
			if (!_canLoadNext)
			{
				_canLoadNext = true;
			}
		}

		/// <summary>
		/// Does nothing unless the item carries a PullToUpdateItem. Entering Loaded starts a
		/// 0.7-second display timer.
		/// </summary>
		private void UpdateLoadingTip(LoopListViewItem2 item)
		{
			if (!(item == null))
			{
				PullToUpdateItem component = item.GetComponent<PullToUpdateItem>();
				if (!(component == null))
				{
					if (loadingStatus == LoadingStatus.None)
					{
						component.mRoot.SetActive(false);
						item.CachedRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
					}
					else if (loadingStatus == LoadingStatus.WaitRelease)
					{
						component.mRoot.SetActive(true);
						component.mText.text = "Release to Refresh";
						component.mArrow.SetActive(true);
						component.mWaitingIcon.SetActive(false);
						item.CachedRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, mLoadingTipItemHeight);
					}
					else if (loadingStatus == LoadingStatus.WaitLoad)
					{
						component.mRoot.SetActive(true);
						component.mArrow.SetActive(false);
						component.mWaitingIcon.SetActive(true);
						component.mText.text = "Loading ...";
						item.CachedRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, mLoadingTipItemHeight);
					}
					else if (loadingStatus == LoadingStatus.Loaded)
					{
						component.mRoot.SetActive(true);
						component.mArrow.SetActive(false);
						component.mWaitingIcon.SetActive(false);
						component.mText.text = "Refreshed Successfully";
						item.CachedRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, mLoadingTipItemHeight);
						_DataLoadedTipShowLeftTime = 0.7f;
					}
				}
			}
		}

		/// <summary>
		/// The countdown runs only while the list is active, has shown items and is in Loaded. When
		/// it expires, the tip is collapsed, moved up by its height, and row 0 is relaid out.
		/// </summary>
		private void Update()
		{
			if (mLoopListView.gameObject.activeInHierarchy && mLoopListView.ShownItemCount != 0 && loadingStatus == LoadingStatus.Loaded)
			{
				_DataLoadedTipShowLeftTime -= Time.deltaTime;
				if (_DataLoadedTipShowLeftTime <= 0f)
				{
					loadingStatus = LoadingStatus.None;
					LoopListViewItem2 shownItemByItemIndex = mLoopListView.GetShownItemByItemIndex(0);
					if (!(shownItemByItemIndex == null))
					{
						UpdateLoadingTip(shownItemByItemIndex);
						shownItemByItemIndex.CachedRectTransform.anchoredPosition3D = new Vector3(0f, 0f - mLoadingTipItemHeight, 0f);
						mLoopListView.OnItemSizeChanged(0);
					}
				}
			}
		}

		public LoopListViewItem2 GetIndexShownByUuid(string uuid)
		{
			// Only the first item with a matching Uuid is found.
			int dataIndex = _data.FindIndex((IScrollBase m) => m.Uuid == uuid);
			if (dataIndex == -1)
			{
				return null;
			}
			// The + 1 skips the tip row: data index 4 is list row 5.
			return mLoopListView.GetShownItemByItemIndex(dataIndex + 1);
		}

		/// <summary>
		/// Acts only after a pull-triggered reload, which is the only path that sets WaitLoad.
		/// </summary>
		private void OnDataSourceRefreshFinished()
		{
			if (mLoopListView.ShownItemCount != 0 && loadingStatus == LoadingStatus.WaitLoad)
			{
				loadingStatus = LoadingStatus.Loaded;
				LoopListViewItem2 shownItemByItemIndex = mLoopListView.GetShownItemByItemIndex(0);
				if (!(shownItemByItemIndex == null))
				{
					UpdateLoadingTip(shownItemByItemIndex);
					mLoopListView.RefreshAllShownItem();
				}
			}
		}
	}
}
