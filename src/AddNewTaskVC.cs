/*
 * Collects a new task's name, assignee and due date from a form and hands them to subscribers as
 * an AddNewtaskObjectModel. Start clears the fields and builds the assignee dropdown from
 * SysalinAPI.SalesAndSetterUsers. It keeps an index-to-uuid map that the dropdown callback reads
 * to record the selected user. SaveClicked checks that the name and due date are filled, converts
 * the date, raises onRefeshList with the model and hides the form; it sends nothing itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AdvancedInputFieldPlugin;
using API;
using CustomDropdown;
using SuperScrollView;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;


public class AddNewTaskVC : MonoBehaviour
{
    [SerializeField] private Transform ContentWindow;

    [SerializeField] private TMP_Dropdown_Modified assigneUserDropDown;
    [SerializeField] private AdvancedInputAddNextField taskNameInputTVC;

    [SerializeField] private TMP_Text _taskNameInputTVCLabel;
    [SerializeField] private AdvancedInputFieldPlugin.AdvancedInputField _tasknameLbl;
    [SerializeField] private TMP_InputField _taskNameInputTVCField;
    [SerializeField] private DateInput dueDateTVC;
    /// <summary>
    /// Copied into parent_uuid of each model built by SaveClicked.
    /// </summary>
    public string _parentuuid;

    /// <summary>
    /// Maps a dropdown option index to a user uuid. Index 0 is the "None" option and maps to an
    /// empty string, so the indexes line up with the order in which options are created.
    /// </summary>
    private Dictionary<int, string> _users;
    private string _selectedUser;

    /// <summary>
    /// Raised once per save that passes both checks; the subscriber decides what to do with the
    /// model.
    /// </summary>
    public event System.Action<AddNewtaskObjectModel> onRefeshList;
    private AddNewtaskObjectModel _addNewtaskObjectModel;

    /// <summary>
    /// Unity runs Start once per component lifetime, so hiding the form and showing it again does
    /// not clear its fields.
    /// </summary>
    public void Start()
    {
        Debug.Log("working");
        dueDateTVC.SetValue("");
        _taskNameInputTVCLabel.text = "Task Name";
        _taskNameInputTVCField.text = "";
        _tasknameLbl.PlaceHolderText = "Enter task name..";
        _tasknameLbl.Text = "";
        _selectedUser = "";
        setDropDowns();
    }

    private void setDropDowns()
    {
        Debug.Log("start---------");

        assigneUserDropDown.onValueChanged.RemoveAllListeners(); // Remove previous listeners
        assigneUserDropDown.ClearAllOptions();
        int index = 0;
        _users = new Dictionary<int, string>();

        _users[index] = string.Empty;
        assigneUserDropDown.CreateItemPrefab("None", "None", null, Color.gray, null);

        // Each user adds one option and one map entry. With three users the map holds keys 0 to 3,
        // and key 0 is empty.
        foreach (SysalinUser user in SysalinAPI.SalesAndSetterUsers)
        {
            assigneUserDropDown.CreateItemPrefab(user.label, user.uuid, null, user.color, null, false, user.imgLink);
            index++;
            _users[index] = user.uuid;
        }

        assigneUserDropDown.onValueChanged.AddListener(OnUserDropdownValueChanged);
        assigneUserDropDown.InitializeDropdownOptions();
        assigneUserDropDown.SetValue(assigneUserDropDown.options[0].text);
    }

    private void OnUserDropdownValueChanged(int index)
    {
        Debug.Log("ValueTuple changed");
        Debug.Log(_users[index]);
        Debug.Log(assigneUserDropDown.options[index].text);
        // Stores the uuid from _users, not the option text.
        _selectedUser = _users[index];
    }

    public void CloseClicked()
    {
        this.gameObject.SetActive(false);
    }

    public void SaveClicked()
    {
        Debug.Log(_tasknameLbl.Text);

        // Either failed check shows an error and returns with the form left open.
        if (string.IsNullOrEmpty(_tasknameLbl.Text))
        {
            Notification.Instance.ShowError("Task name is Empty");
            return;
        }

        if (string.IsNullOrEmpty(dueDateTVC.GetValue()))
        {
            Notification.Instance.ShowError("Due date is Empty");
            return;
        }

        // The date input gives MM-dd-yyyy text. ParseExact throws FormatException for any other
        // shape, and the model carries the date as yyyy-MM-dd.
        DateTime parsedDate = DateTime.ParseExact(dueDateTVC.GetValue(),
            "MM-dd-yyyy", CultureInfo.InvariantCulture);

        string outputDate = parsedDate.ToString("yyyy-MM-dd");

        // assigned_user is the empty string when "None" is chosen or nothing was picked, and
        // cmp_dt is empty for a new task.
        _addNewtaskObjectModel = new AddNewtaskObjectModel()
        {
            title = _tasknameLbl.Text,
            assigned_user = _selectedUser,
            due_by = outputDate,
            cmp_dt = "",
            parent_uuid = _parentuuid
        };
        onRefeshList?.Invoke(_addNewtaskObjectModel);

        this.gameObject.SetActive(false);
    }
}
