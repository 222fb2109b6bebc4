/*
 * Controls a screen that lists the tasks under a parent id. Open stores the id, clears the list,
 * and starts three concurrent requests: one for the task list, one for the status list, and one
 * for the dropdown of all task lists. Task-list results are read from the static
 * SysalinTasksAPI.ListOfTaskData and copied into _listOfData. That list backs the LoopListView2
 * virtual list through OnGetItemByIndex, while _isDataLoaded gates row creation. Picking a
 * dropdown entry, creating a task, or a refresh from the detail view each fetch the list again.
 */
using System;
using System.Collections.Generic;
using API;
using SuperScrollView;
using TMPro;
using UnityEngine;

public class TaskListVC : MonoBehaviour
{
    [SerializeField]
    private LoopListView2 _loopListView2;

    [SerializeField]
    private DropDownTask taskListDropDown;

    [SerializeField]
    private TMP_Text loadingLbl;

    [SerializeField]
    private TasksDetailVC tasksDetailVC;

    /// <summary>
    /// Row data for the virtual list, where a row index equals the list index.
    /// </summary>
    private List<TaskData> _listOfData = new List<TaskData>();
    private StatusListData _statusListDataMain;
    private UserModel _allTaskList;

    public AddNewTaskVC addNewTaskVC;
    public GameObject addBtn;
    bool _isDataLoaded;
    string id;

    private void Awake()
    {
        // Starts with a placeholder count of 10000. SetListItemCount later replaces it with the
        // real count once data arrives.
        _loopListView2.InitListView(10000, OnGetItemByIndex);
    }


    public void Open(string id)
    {
        this.id = id;
        _isDataLoaded = false;
        gameObject.SetActive(true);
        loadingLbl.gameObject.SetActive(true);
        ClearList();
        // The three requests finish in any order. Row clicks do nothing until the status list has
        // arrived.
        StartCoroutine(SysalinTasksAPI.GetTaskList(id, OnTaskListReceived));
        StartCoroutine(SysalinTasksAPI.GetStatusList(OnStatusListReceived));
        StartCoroutine(SysalinTasksAPI.GetAllTaskList(OnGetAllTaskList));
    }

    private void OnTaskCreated(bool isSuccess)
    {
        if (!isSuccess)
        {
            Notification.Instance.ShowError("Error in Task creation");
            return;
        }

        Notification.Instance.ShowMessageGreen("Task created successfully");
        loadingLbl.gameObject.SetActive(true);
        _isDataLoaded = false;
        // The list is only fetched again when creation succeeds.
        StartCoroutine(
            SysalinTasksAPI.GetTaskList(id, OnTaskListReceived)
        );
    }

    private void OnStatusListReceived(StatusListData statusListData)
    {
        _statusListDataMain = statusListData;
    }

    private void OnGetAllTaskList(UserModel userListData)
    {
        _allTaskList = userListData;
        Debug.Log("Refresh List triggered with empty parameters.");
        Debug.Log(_allTaskList.data.Count);
        List<string> taskNames = new List<string>();
        foreach (UserModelDataList userModelDataList in userListData.data)
        {
            taskNames.Add(userModelDataList.name);
        }

        taskListDropDown.setList(taskNames);
        // Clearing the listeners first keeps repeated Opens from stacking handlers; stacked
        // handlers would add the same task list once per Open.
        taskListDropDown.dropdown.onValueChanged.RemoveAllListeners();
        taskListDropDown.dropdown.onValueChanged.AddListener(a =>
        {
            // The index argument is ignored. The selected text is mapped back to a uuid by name,
            // so with duplicate names the first match wins.
            DropdownValueChanged(taskListDropDown.GetSelectedValue());
        });
    }

    private void DropdownValueChanged(string task)
    {
        if (FindUuidByTaskName(task) != null)
        {
            StartCoroutine(SysalinTasksAPI.AddTaskList(id, FindUuidByTaskName(task), "c", OnAddTaskList));
        }
    }

    public string FindUuidByTaskName(string name)
    {
        foreach (UserModelDataList data in _allTaskList.data)
        {
            if (data.name == name)
            {
                return data.uuid;
            }
        }

        // A null result makes DropdownValueChanged skip the add request.
        return null;
    }

    private void OnAddTaskList(AddTaskListModel addTaskListModel)
    {
        Notification.Instance.ShowMessageGreen("New task list created successfully");
        _isDataLoaded = false;
        StartCoroutine(SysalinTasksAPI.GetTaskList(id, OnTaskListReceived));
    }

    /// <summary>
    /// The callback carries no data, so the results are read from the static SysalinTasksAPI list.
    /// </summary>
    private void OnTaskListReceived()
    {
        ClearList();
        if (SysalinTasksAPI.ListOfTaskData.Count > 0)
        {
            loadingLbl.gameObject.SetActive(false);
            AddData(SysalinTasksAPI.ListOfTaskData.ToArray());
        }
        else
        {
            // The label is left showing this text instead of the loading state.
            loadingLbl.text = "No Data found";
        }
    }

    private void AddData(TaskData[] data)
    {
        _listOfData.Clear();

        foreach (TaskData taskData in data)
        {
            _listOfData.Add(taskData);
        }

        // Data only arrives here non-empty from OnTaskListReceived, so this branch only runs when
        // an empty array is passed in directly.
        if (_listOfData.Count <= 0)
        {
            loadingLbl.text = "No Data found";
            loadingLbl.gameObject.SetActive(true);
        }

        // Resetting and refreshing after the count change makes the view rebuild its visible rows
        // through OnGetItemByIndex.
        _loopListView2.SetListItemCount(_listOfData.Count);
        _loopListView2.ResetListView();
        _loopListView2.RefreshAllShownItem();
        _isDataLoaded = true;
    }

    private void AppendData(TaskData[] data)
    {
        _listOfData.AddRange(data);
        _loopListView2.SetListItemCount(_listOfData.Count, false);
        _loopListView2.ResetListView(false);
        _isDataLoaded = true;
    }

    private void ClearList()
    {
        _listOfData.Clear();
        // Setting the count to zero empties the view; _isDataLoaded is left unchanged.
        _loopListView2.SetListItemCount(_listOfData.Count);
        _loopListView2.ResetListView();
        _loopListView2.RefreshAllShownItem();
        _listOfData.Clear();
    }

    private void OnPrefabClick(int row)
    {
        // Clicks are ignored until both the sales and setter users list and the status list are
        // non-empty, because the detail view is passed the status list.
        if (SysalinAPI.SalesAndSetterUsers != null && SysalinAPI.SalesAndSetterUsers.Count > 0 &&
            _statusListDataMain != null && _statusListDataMain.data != null &&
            _statusListDataMain.data.Count > 0)
        {
            var data = _listOfData[row];
            tasksDetailVC._statusListDataMain = _statusListDataMain;
            tasksDetailVC._taskUUid = data.TaskListUuid;
            tasksDetailVC._parentuuid = id;
            tasksDetailVC._isFromNotification = false;
            tasksDetailVC.gameObject.SetActive(true);
            // Removing before adding keeps exactly one subscription, however many rows are
            // clicked.
            tasksDetailVC.onRefeshList -= OnRefreshListEmpty;
            tasksDetailVC.onRefeshList += OnRefreshListEmpty;
            tasksDetailVC.init();
        }
    }

    private void OnRefreshListEmpty()
    {
        Debug.Log("Refresh List triggered with empty parameters.");
        StartCoroutine(SysalinTasksAPI.GetTaskList(id, OnTaskListReceived));
    }


    public void cancelClicked()
    {
        gameObject.SetActive(false);
    }

    public void AddTaskClicked()
    {
        addNewTaskVC._parentuuid = id;
        // Start is called directly so the form reinitialises before it is shown again.
        addNewTaskVC.Start();
        addNewTaskVC.onRefeshList -= RefreshList;
        addNewTaskVC.onRefeshList += RefreshList;
        addNewTaskVC.gameObject.SetActive(true);
    }

    /// <summary>
    /// Posts the task model from the add form; OnTaskCreated then reloads the list.
    /// </summary>
    private void RefreshList(AddNewtaskObjectModel adNewtaskObjectModel)
    {
        StartCoroutine(SysalinTasksAPI.AddNewTask(adNewtaskObjectModel, OnTaskCreated));
    }

    LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
    {
        // Returns null while data is loading or when the index is out of range, so no row is built
        // for it.
        if (_isDataLoaded == false)
        {
            return null;
        }

        if (index < 0 || index >= _listOfData.Count)
        {
            return null;
        }

        // The name must match a prefab registered on the LoopListView2.
        LoopListViewItem2 item = listItem.NewListViewItem("TaskItemListTVC");
        var itemScript = item.GetComponent<TasksListTVC>();
        itemScript.SetData(_listOfData[index], OnPrefabClick);
        itemScript.row = index;
        return item;
    }
}
