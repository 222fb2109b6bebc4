using TMPro;
using UnityEngine;

/// <summary>
/// The states of a list's loading tip. Three lists use it, each its own set of names:
/// ScrollDownToRefresh (None … NoMoreDataShow), MenuListView (eNone … eRefrshFailed) and
/// SearchItemMenu (Idle … DataLoaded); LoadItem shows any of them.
/// </summary>
public enum LoadingTipStatus
{
    None,
    PullToRefresh,
    RequestingNewData,
    RequestDataLoadedOK,
    NoMoreDataShow,
    eNone,
    eReadyRefresh,
    eRefreshing,
    eRefrshFinished,
    eRefrshFailed,
    Idle,
    ReadyToLoad,
    Loading,
    DataLoaded
}

/// <summary>
/// The loading tip row of a list: a line of text and a spinner while data is requested.
/// </summary>
public class LoadItem : MonoBehaviour
{
    [SerializeField] private TMP_Text _text;
    [SerializeField] private GameObject _waitingIcon;

    public RectTransform BaseRectTransform => (RectTransform)transform;

    public void UpdateState(LoadingTipStatus status)
    {
        var isWaiting = status is LoadingTipStatus.RequestingNewData or LoadingTipStatus.eRefreshing or LoadingTipStatus.Loading;
        if (_waitingIcon)
        {
            _waitingIcon.SetActive(isWaiting);
        }
        if (_text)
        {
            _text.text = status switch
            {
                LoadingTipStatus.PullToRefresh or LoadingTipStatus.eReadyRefresh => "Release to refresh",
                LoadingTipStatus.ReadyToLoad => "Release to load more",
                LoadingTipStatus.RequestingNewData or LoadingTipStatus.eRefreshing or LoadingTipStatus.Loading => "Loading...",
                LoadingTipStatus.RequestDataLoadedOK or LoadingTipStatus.eRefrshFinished or LoadingTipStatus.DataLoaded => "Loaded",
                LoadingTipStatus.NoMoreDataShow => "No more data",
                LoadingTipStatus.eRefrshFailed => "Refresh failed",
                _ => string.Empty
            };
        }
    }
}
