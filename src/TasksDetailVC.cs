/*
 * Shows one task list's items in a recycled scroll list and sends the user's edits back. open or
 * init fetches the status list first, then the task details; OnTaskListReceived copies the API's
 * items into _listOfData, and AddData fills the rows and then looks up the customer of the first
 * item for the header. Rows talk back through TaskItemTVC's static events, which update
 * _listOfData or ask to delete an item. _isDataLoaded gates row creation while data is loading or
 * a delete is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using API;
using UI;
using SuperScrollView;
using TMPro;
using UIThemes;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TasksDetailVC : MonoBehaviour
{
    [SerializeField] private ActionScreenLoader actionScreen;
    [SerializeField] private LoopListView2 _loopListView2Detail;


    [SerializeField] private TMP_Text userAddressLbl;
    [SerializeField] private TMP_Text userNameLbl;

    [SerializeField] private TMP_Text loadingLbl;
    [SerializeField] private TaskListVC taskListVc;

    public string _deletingItemUuid = "";
    public string _taskUUid = "";
    public string _parentuuid = "";

    private int selectedRow = -1;


    public StatusListData _statusListDataMain;
    public bool _isFromNotification;
    private bool _isDataLoaded;
    private List<TaskDetailsData> _listOfData = new List<TaskDetailsData>();

    private void Awake()
    {
        // The starting count is replaced by SetListItemCount in AddData and ClearList. Until then
        // _isDataLoaded is false, so the item callback returns null for every index.
        _loopListView2Detail.InitListView(10000, OnGetItemByIndexDetail);
    }

    public event Action onRefeshList;

    private void OnEnable()
    {
        // These events are static, so any TaskItemTVC can raise them. They are handled only while
        // this panel is enabled.
        TaskItemTVC.OnDeletedEvent += OnDeleteDelete;
        TaskItemTVC.OnValueChange += OnValueChange;
    }


    private void OnDisable()
    {
        TaskItemTVC.OnDeletedEvent -= OnDeleteDelete;
        TaskItemTVC.OnValueChange -= OnValueChange;
    }
    
    public void FetchCustomer(string uuid)
    {
        StartCoroutine(FetchCustomerCoroutine(uuid));
    }

    /// <summary>
    /// Polls once a second while ApiBuffer still holds a marker for this uuid, then requests the
    /// details. The handler is subscribed before the request starts, so the reply is not missed.
    /// </summary>
    private System.Collections.IEnumerator FetchCustomerCoroutine(string uuid)
    {
        while (ApiBuffer.TryGetMarker(uuid, out _))
        {
            yield return new WaitForSeconds(1);
        }


        SysalinAPI.onCustomerFetch += OnCustomerFetched;
        SysalinPreviewCardAPI.PreviousPreviewCardUUID = uuid;
        yield return SysalinAPI.FetchCustomerDetails(uuid);
    }

    private void OnCustomerFetched(SysalinCustomer customer)
    {
        // Unsubscribes on the first reply, so each FetchCustomer call handles exactly one result.
        SysalinAPI.onCustomerFetch -= OnCustomerFetched;
        // A null customer puts the placeholder labels back instead of leaving blanks.
        if (customer == null)
        {
            userNameLbl.text = "Customer";
            userAddressLbl.text = "Address";
            return;
        }

        userNameLbl.text = customer.name;
        userAddressLbl.text =
            $"{customer.address}, {customer.city}, {customer.state}, {customer.zip}";
    }

    /// <summary>
    /// Status list first, then task details: rows need _statusListDataMain for their status
    /// choices.
    /// </summary>
    public void open(string taskUUid)
    {
        _taskUUid = taskUUid;
        _isDataLoaded = false;

        userNameLbl.text = "Customer";
        userAddressLbl.text = "Address";
        gameObject.SetActive(true);
        loadingLbl.gameObject.SetActive(true);
        loadingLbl.text = "Loading..";
        _listOfData.Clear();

        StartCoroutine(SysalinTasksAPI.GetStatusList(OnStatusListReceived));
    }

    private void OnStatusListReceived(StatusListData statusListData)
    {
        _statusListDataMain = statusListData;
        StartCoroutine(SysalinTasksAPI.GetTaskDetails(_taskUUid, OnTaskListReceived));
    }

    /// <summary>
    /// Same reload as open, but it keeps the current _taskUUid and does not change the panel's
    /// active state.
    /// </summary>
    public void init()
    {
        _isDataLoaded = false;
        userNameLbl.text = "Customer";
        userAddressLbl.text = "Address";
        loadingLbl.gameObject.SetActive(true);
        loadingLbl.text = "Loading..";
        _listOfData.Clear();
        StartCoroutine(SysalinTasksAPI.GetStatusList(OnStatusListReceived));
    }

    public void OpenCustomerCardForcely()
    {
        _isFromNotification = true;
        openCustomer();
    }

    public void openCustomer()
    {
        // The notification path opens the customer of the first task in the API's own list. If
        // that list is empty, it does nothing.
        if (_isFromNotification)
        {
            _isFromNotification = false;
            if (SysalinTasksAPI.ListOfTaskDetailData.Count > 0)
            {
                gameObject.SetActive(false);
                actionScreen.LoadCustomer(SysalinTasksAPI.ListOfTaskDetailData[0].listCustomerUuid);
            }
            
            return;
        }
        
            gameObject.SetActive(false);
            taskListVc.gameObject.SetActive(false);
        
        
    }

    /// <summary>
    /// The Contains check keeps repeated reloads of the same status list from adding more blank
    /// entries. This matters after a delete, which refetches tasks but not statuses.
    /// </summary>
    private void addEmptyUserAndStatus()
    {
        // Adding an empty item to the beginning of the status list
        if (!_statusListDataMain.data.Contains(" "))
        {
            _statusListDataMain.data.Insert(0, " ");
        }
    }

    private void OnTaskListReceived()
    {
        addEmptyUserAndStatus();

        if (SysalinTasksAPI.ListOfTaskDetailData.Count > 0)
        {
            loadingLbl.gameObject.SetActive(false);

            // isStartedLocal is set on the API's objects before they are serialized, so the copies
            // start with that value if the field is serialized.
            foreach (TaskDetailsData task in SysalinTasksAPI.ListOfTaskDetailData.ToArray())
            {
                task.isStartedLocal = task.isStarted;
            }

            // The JSON round trip builds new TaskDetailsData objects. Edits made through the rows
            // then change these copies, not the entries in SysalinTasksAPI.ListOfTaskDetailData.
            var convertedData = SysalinTasksAPI.ListOfTaskDetailData.Select(task =>
                JsonUtility.FromJson<TaskDetailsData>(JsonUtility.ToJson(task))).ToArray();

            AddData(convertedData);
        }
        else
        {
            loadingLbl.gameObject.SetActive(true);
            // An empty reply, e.g. after the last task is deleted, empties the rows too.
            AddData(Array.Empty<TaskDetailsData>());
        }

        // This text is visible only in the empty branch, because the label is hidden when there
        // are items.
        loadingLbl.text = "No data found.";
        _isDataLoaded = true;
    }

    /// <summary>
    /// Replaces the whole list rather than appending, so a reload never duplicates rows. The view
    /// is reset to match the new count.
    /// </summary>
    private void AddData(TaskDetailsData[] data)
    {
        _listOfData.Clear();
        _listOfData.AddRange(data);

        _loopListView2Detail.SetListItemCount(_listOfData.Count, true);
        _loopListView2Detail.ResetListView();
        _loopListView2Detail.RefreshAllShownItem();

        _isDataLoaded = true;

        // Check if the customer UUID is available
        if (_listOfData.Count > 0 && !string.IsNullOrEmpty(_listOfData[0].listCustomerUuid))
        {
            FetchCustomer(_listOfData[0].listCustomerUuid);
        }
        else
        {
            Debug.LogWarning("No customer UUID found in _listOfData[0]");
        }
    }


    /// <summary>
    /// A linear scan by _itemUuid. It returns false for an empty list.
    /// </summary>
    public bool ContainsItemUuid(List<TaskItemTVC> listOfTaskItems, string itemUuid)
    {
        foreach (TaskItemTVC taskItem in listOfTaskItems)
        {
            if (taskItem._itemUuid == itemUuid)
            {
                return true;
            }
        }

        return false;
    }

    public void onCompleteAllClicked()
    {
    }

    [Obsolete("Obsolete")]
    public void onSaveClicked()
    {
        loadingLbl.gameObject.SetActive(true);
        loadingLbl.text = "Updating task..";

        // Each item is stamped with the open task list's uuid before the update request.
        foreach (TaskDetailsData task in _listOfData)
        {
            task.TaskListUuid = _taskUUid;
        }

        // With no items, no request is sent and the label stays on "Updating task..".
        if (_listOfData.Count > 0)
        {
            StartCoroutine(SysalinTasksAPI.Updatetasks(_listOfData, OnUpdateTaskList));
        }
    }

    /// <summary>
    /// The refresh runs whatever isSuccess is; only success clears and closes.
    /// </summary>
    private void OnUpdateTaskList(bool isSuccess)
    {
        // Even on failure, listeners are refreshed and the loading label is hidden. The panel
        // stays open with the user's edits.
        if (isSuccess) Notification.Instance.ShowMessageGreen("Task updated successfully");
        else Notification.Instance.ShowError("Error in Task update");
        if (onRefeshList != null)
        {
            onRefeshList();
        }
        else
        {
            Debug.LogWarning("onRefeshList delegate is null. Ensure there are subscribers.");
        }

        loadingLbl.gameObject.SetActive(false);
        if (isSuccess)
        {
            ClearList();
            loadingLbl.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }

    public void OnClosedClicked()
    {
        ClearList();
        gameObject.SetActive(false);
    }

    private void ClearList()
    {
        _listOfData.Clear();
        _loopListView2Detail.SetListItemCount(_listOfData.Count, true);
        _loopListView2Detail.ResetListView();
        _loopListView2Detail.RefreshAllShownItem();
    }

    public void OnStatusClicked()
    {
    }

    //-----------------------------------------------------------------

    private LoopListViewItem2 OnGetItemByIndexDetail(LoopListView2 listItemDetail, int index)
    {
        // Returning null leaves the row undrawn while data is loading or a delete confirmation is
        // pending.
        if (!_isDataLoaded)
        {
            return null;
        }

        if (index < 0 || index >= _listOfData.Count)
        {
            return null;
        }

        TaskDetailsData data = _listOfData[index];
        // Each row gets this panel as taskListManager and the shared status list that holds the
        // blank first entry.
        LoopListViewItem2 item = listItemDetail.NewListViewItem("TaskItemPrebs 1");
        TaskItemTVC tvc = item.GetComponent<TaskItemTVC>();
        tvc.SetData(data, _statusListDataMain);
        tvc.taskListManager = this;


        return item;
    }

    /// <summary>
    /// Returns a yyyy-MM-dd string, or an empty string when the date is missing or fails
    /// DateTime.TryParse.
    /// </summary>
    private string GetFormattedCompletionDate(TaskDetailsData data)
    {
        string completionDate = "";
        if (!string.IsNullOrEmpty(data.itemCompDate) && DateTime.TryParse(data.itemCompDate, out DateTime compDate))
        {
            completionDate = compDate.ToString("yyyy-MM-dd");
        }

        return completionDate;
    }

    private void OnValueChange(TaskDetailsData data)
    {
        for (int i = 0; i < _listOfData.Count; i++)
        {
            // Only the first item with a matching itemUuid is replaced. An unknown uuid changes
            // nothing. The rows are not redrawn here.
            if (_listOfData[i].itemUuid == data.itemUuid)
            {
                _listOfData[i] = data; // Update the specific item with new data
                break;
            }
        }
    }

    private void OnDeleteDelete(string itemUuid)
    {
        // Rows stop drawing until the list is reloaded after the delete, or the delete is
        // cancelled or fails.
        _isDataLoaded = false;
        // Kept in a field because the confirmation callback takes no arguments.
        _deletingItemUuid = itemUuid;
        Confirmation.Instance.CanConfirm("Do You Want to Delete?", DeleteTaskClicked, () => _isDataLoaded = true);
    }

    private void DeleteTaskClicked()
    {
        loadingLbl.text = "Deleting..";
        // _isDataLoaded stays false here. OnTaskDelete either reloads, which sets it back to true
        // in OnTaskListReceived, or restores it on failure.
        StartCoroutine(SysalinTasksAPI.DeleteTaskDetails(_deletingItemUuid, OnTaskDelete));
    }

    private void OnTaskDelete(bool isSuccess)
    {
        if (isSuccess)
        {
            Notification.Instance.ShowMessageGreen("Task deleted successfully");
            loadingLbl.text = "Loading..";
            onRefeshList?.Invoke();
            // Only the task details are refetched. The existing _statusListDataMain is reused, and
            // addEmptyUserAndStatus sees it already holds the blank entry.
            StartCoroutine(SysalinTasksAPI.GetTaskDetails(_taskUUid, OnTaskListReceived));
        }
        else _isDataLoaded = true;
    }
}
