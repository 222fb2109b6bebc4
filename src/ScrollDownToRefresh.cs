/*
 * Adds pull-to-refresh to a ScrollRect through a small state machine shown by _loadDataHeader.
 * Dragging the content below -_loadingTipItemHeight arms PullToRefresh, and releasing there moves
 * to RequestingNewData, pins the content and fires OnRefreshedCalled. OnRefreshComplete, called
 * once the data is ready, moves to RequestDataLoadedOK after 0.1 s. Update then restores the view
 * after a further 0.7 s.
 */
using System.Collections;
using SuperScrollView;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollDownToRefresh : MonoBehaviour, IDragHandler, IEventSystemHandler, IEndDragHandler
{
	[SerializeField]
	private ScrollRect _scrollRect;
	[SerializeField]
	private LoadItem _loadDataHeader;
	[SerializeField]
	private UnityEngine.Events.UnityEvent OnRefreshedCalled;

	/// <summary>
	/// Pull distance that arms a refresh; it is also the offset used to place the header and to
	/// hold the content.
	/// </summary>
	private float _loadingTipItemHeight = 100f;
	private LoadingTipStatus mLoadingTipStatus;
	private float _dataLoadedTipShowLeftTime = 0f;
	/// <summary>
	/// Captured in Start because a refresh switches the ScrollRect to Unrestricted, and Update puts
	/// this value back.
	/// </summary>
	private ScrollRect.MovementType _defaultMovementType;

	private void Start()
	{
		_defaultMovementType = _scrollRect.movementType;
		mLoadingTipStatus = LoadingTipStatus.None;
		UpdateLoadingTip();
	}

	private void Update()
	{
		// Both tip states count down their show time. At zero the tip hides, movement returns to
		// the stored type, the content goes back to the origin and the header is parked at
		// -_loadingTipItemHeight.
		if (mLoadingTipStatus == LoadingTipStatus.RequestDataLoadedOK ||
			mLoadingTipStatus == LoadingTipStatus.NoMoreDataShow)
		{
			_dataLoadedTipShowLeftTime -= Time.deltaTime;
			if (_dataLoadedTipShowLeftTime <= 0)
			{
				mLoadingTipStatus = LoadingTipStatus.None;
				UpdateLoadingTip();

				_scrollRect.movementType = _defaultMovementType;
				_scrollRect.content.anchoredPosition3D = new Vector3(0, 0, 0);
				_loadDataHeader.BaseRectTransform.anchoredPosition3D = new Vector3(0, -_loadingTipItemHeight, 0);
			}
		}
	}

	public void OnRefreshComplete()
	{
		StartCoroutine(OnDataSourceRefreshFinished());
	}

	IEnumerator OnDataSourceRefreshFinished()
	{
		yield return new WaitForSeconds(0.1f);

		// Only a pending request advances, so a call made while idle or pulling has no effect.
		if (mLoadingTipStatus == LoadingTipStatus.RequestingNewData)
		{
			_dataLoadedTipShowLeftTime = 0.7f;

			mLoadingTipStatus = LoadingTipStatus.RequestDataLoadedOK;
			UpdateLoadingTip();
		}
	}

	void UpdateLoadingTip()
	{
		if (_loadDataHeader == null)
			return;
		_loadDataHeader.UpdateState(mLoadingTipStatus);
	}

	public void OnDrag(PointerEventData eventData)
	{
		// Drags are ignored while a request or result tip is showing.
		if (mLoadingTipStatus != LoadingTipStatus.None && 
			mLoadingTipStatus != LoadingTipStatus.PullToRefresh)
			return;

		var scrollRect = _scrollRect;
		var curOffsetPos =  scrollRect.GetComponent<RectTransform>().anchoredPosition3D;
		
		// For example, with the default 100, content y -120 arms the pull once; moving back above
		// -100 disarms it.
		if (scrollRect.content.anchoredPosition3D.y < -_loadingTipItemHeight)
		{
			if (mLoadingTipStatus != LoadingTipStatus.None)
				return;
			mLoadingTipStatus = LoadingTipStatus.PullToRefresh;
			UpdateLoadingTip();
			_loadDataHeader.BaseRectTransform.anchoredPosition3D = new Vector3(0, _loadingTipItemHeight, 0);
		}
		else
		{
			if (mLoadingTipStatus != LoadingTipStatus.PullToRefresh)
				return;
			mLoadingTipStatus = LoadingTipStatus.None;
			UpdateLoadingTip();
			_loadDataHeader.BaseRectTransform.anchoredPosition3D = new Vector3(0, 0, 0);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (mLoadingTipStatus != LoadingTipStatus.None && 
			mLoadingTipStatus != LoadingTipStatus.PullToRefresh)
			return;

		// Releasing without the pull armed leaves the state at None. Unrestricted movement holds
		// the content at -_loadingTipItemHeight instead of letting it spring back while data
		// loads.
		if (mLoadingTipStatus == LoadingTipStatus.PullToRefresh)
		{
			mLoadingTipStatus = LoadingTipStatus.RequestingNewData;
			UpdateLoadingTip();

			_scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
			_scrollRect.content.anchoredPosition3D = new Vector3(0, -_loadingTipItemHeight, 0);

			OnRefreshedCalled?.Invoke();
		}
	}
}
