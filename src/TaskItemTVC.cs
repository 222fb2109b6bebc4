/*
 * Shows and edits one task item row in the details list. SetData resets the row, then fills
 * points, SLA, dates, the status and assignee dropdowns, the started toggle and the complete
 * button from a TaskDetailsData. Each edit writes straight into that same data object and raises
 * the static OnValueChange; the delete button raises the static OnDeletedEvent with the item uuid.
 * All rows share these events, and TasksDetailVC listens while it is enabled. OnDisable unhooks
 * the due-date picker and resets the row, so a reused row starts blank.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UIThemes;
using API;
using System;
using CustomDropdown;
using UI;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using AdvancedInputFieldPlugin;

public class TaskItemTVC : MonoBehaviour
{
    public TMP_Text taskNameLbl;

    [SerializeField] public DropDownTask statusDropDown;
    [SerializeField] private TMP_Dropdown_Modified assigneUserDropDown;
    [SerializeField] public ColorToggle toggle;
    [SerializeField] public TMP_Text markAsCompete;
    [SerializeField] public GameObject markAsCompeteFadedPanel;

    public bool _isComplete;
    public bool _isStarted;
    public bool _isStartedLocal;
     public bool _backlog;
    [SerializeField] public DateInput completionDateTVC;
    [SerializeField] public DateInput dueDateTVC;
    [SerializeField] public AdvancedInputAddNextField slaLbl;
    [SerializeField] public AdvancedInputAddNextField ptsLbl;
    [SerializeField] private TMP_InputField _slaLabel;
    [SerializeField] private TMP_InputField _ptsLabel;
    public Button deleteBtn;
    
    public int _index = -1;
    public TasksDetailVC taskListManager;
    public string _itemUuid;
    /// <summary>
    /// The object that every handler below edits. It is null after Reset until SetData runs again.
    /// </summary>
    public TaskDetailsData _data;
    /// <summary>
    /// Built once per row instance and kept across SetData calls. Key 0 is the "None" option with
    /// an empty uuid, and keys from 1 up follow SysalinAPI.SalesAndSetterUsers.
    /// </summary>
    private Dictionary<int, string> _users = new Dictionary<int, string>();

    /// <summary>
    /// Static, so one subscription receives events from every row.
    /// </summary>
    public static event System.Action<string> OnDeletedEvent;
    public static event System.Action<TaskDetailsData> OnValueChange;
    
    //------------------------------------------------------

    private void OnEnable()
    {
        dueDateTVC.onEndPick += OnDueDatePicked;


    }

    private void OnDisable()
    {
        dueDateTVC.onEndPick -= OnDueDatePicked;
        Reset();
    }

    private void Reset()
    {
        _data = null;
        _slaLabel.text = "";
        _ptsLabel.text = "";
        completionDateTVC.SetValue("");
        markAsCompete.text = "MARK AS COMPLETE";
        _isComplete = false;
        SetPanelColor("#FFCC00", 98);
    }

    public void SetData(TaskDetailsData data, StatusListData statusListDataMain)
    {
        Reset();
        _data = data;
        this._itemUuid = data.itemUuid;
        taskNameLbl.text = data.taskName ;
        _isStarted = data.isStarted;
        _isStartedLocal = data.isStartedLocal;
        SetPtsAndSla(data);
        SetDates(data);
        SetDropDowns(data, statusListDataMain);

        // Only admins see the delete button.
        deleteBtn.gameObject.SetActive(SysalinAPI.DefaultUser.IsAdmin());

        // A task the server already reports as started cannot be toggled; the toggle shows the
        // local flag.
        toggle.enabled = !_isStarted;
        toggle.SetToggleValue(_isStartedLocal);
        toggle.ColorOther(_isStartedLocal);  
        
        // An empty completion date means not complete. Any non-empty text counts as complete and
        // gets the red panel.
        if (string.IsNullOrEmpty(data.itemCompDate))
        {
            markAsCompete.text = "MARK AS COMPLETE";
            _isComplete = false;
            SetPanelColor("#FFCC00", 98);
        }
        else
        {
            markAsCompete.text = "MARK AS INCOMPLETE";
            _isComplete = true;
            SetPanelColor("#FF2A2A", 98); 
        }
        
    }
    
    private void SetPanelColor(string hexColor, byte alpha)
    {
        Image panelImage = markAsCompeteFadedPanel.GetComponent<Image>();
        if (panelImage == null)
        {
            Debug.LogError("Image component not found on markAsCompeteFadedPanel");
            return;
        }

        if (ColorUtility.TryParseHtmlString(hexColor, out Color newColor))
        {
            // Alpha is on a 0 to 255 scale, so the 98 used by callers gives 98 / 255, about 0.38
            // opacity.
            newColor.a = alpha / 255f;
            panelImage.color = newColor;
        }
        else
        {
            Debug.LogError("Invalid hex color code");
        }
    }
    public void OnDeleteClicked()
    {
        OnDeletedEvent?.Invoke(_data.itemUuid);
    }

    private void SetDates(TaskDetailsData data)
    {
        // With no due date the field shows today as MM-dd-yyyy, but _data.itemDateDue stays empty
        // until a date is picked.
        dueDateTVC.SetValue(string
            .IsNullOrEmpty(data.itemDateDue) ? DateTime.Now.ToString("MM-dd-yyyy") : data.itemDateDue);

        if (!string.IsNullOrWhiteSpace(data.itemCompDate))
        {
            completionDateTVC.SetValue(data.itemCompDate);
        }
        else
        {
            completionDateTVC.SetValue("");
        }

    }

    private void SetPtsAndSla(TaskDetailsData data)
    {
        _slaLabel.text = $"{data.sla}";
        _ptsLabel.text = $"{data.pts}";
    }

    private void SetDropDowns(TaskDetailsData data, StatusListData statusListDataMain)
    {
        statusDropDown.setTitle("Status");
        statusDropDown.setList(statusListDataMain.data.ToList());
        // setValue matches data.status against the option texts. An unknown or null status selects
        // option 0.
        statusDropDown.setValue(statusListDataMain.data.Select(d => d).ToList(), data.status);

        // A reused row already has its options and listeners, so it only reselects the assignee.
        // Adding the listeners again would call each handler twice per change.
        if (_users.Count > 0)
        {
            if (!string.IsNullOrEmpty(data.assignedUserUuid) && _users.ContainsValue(data.assignedUserUuid))
            {
                assigneUserDropDown.SetValue(data.assignedUserUuid);
            }
            else
            {
                assigneUserDropDown.SetValue(assigneUserDropDown.options[0].text);
            }

            return;
        }

        int index = 0;
        _users = new Dictionary<int, string>();
        
        _users[index] = string.Empty;
        assigneUserDropDown.ClearAllOptions();
        assigneUserDropDown.CreateItemPrefab("None", "None", null, Color.gray, null);

        foreach (SysalinUser user in SysalinAPI.SalesAndSetterUsers)
        {
            assigneUserDropDown.CreateItemPrefab(user.label, user.uuid, null, user.color, null, false, user.imgLink);
            index++;
            _users[index] = user.uuid;
        }

        assigneUserDropDown.InitializeDropdownOptions();
        assigneUserDropDown.onValueChanged.AddListener(OnUserDropdownValueChanged);
        statusDropDown.dropdown.onValueChanged.AddListener(OStatusValueChange);

        // The uuid becomes the selection only when it belongs to a known user; otherwise the first
        // option is chosen.
        if (!string.IsNullOrEmpty(data.assignedUserUuid) && _users.ContainsValue(data.assignedUserUuid))
        {
            assigneUserDropDown.SetValue(data.assignedUserUuid);
        }
        else
        {
            assigneUserDropDown.SetValue(assigneUserDropDown.options[0].text);
        }
    }

    /// <summary>
    /// Ignored once the server reports the task started. Otherwise it flips the local flag and
    /// writes it to both isStarted and isStartedLocal, so the posted value matches the toggle.
    /// </summary>
    public void MarkAsStarted()
    {
        if(_isStarted)
        {
            return;
        }

        _isStartedLocal = !_isStartedLocal;
        toggle.SetToggleValue(_isStartedLocal);
        _data.isStarted = _isStartedLocal;
        _data.isStartedLocal = _isStartedLocal;
        
        
        OnValueChange?.Invoke(_data);
    }
    
    private void OnUserDropdownValueChanged(int index)
    {
        if (_users.Count == 0)
        {
            return;
        }

        // Index 0 stores an empty uuid, which clears the assignee.
        _data.assignedUserUuid = _users[index];
        OnValueChange?.Invoke(_data);
    }
    
    private void OStatusValueChange(int newStatus)
    {
        // The index is looked up in SysalinTasksAPI.StatusListData.data, not in the list passed to
        // SetData; the early return covers an empty list.
        if (SysalinTasksAPI.StatusListData.data.Count == 0)
        {
            return;
        }
        _data.status = SysalinTasksAPI.StatusListData.data[newStatus];

        OnValueChange?.Invoke(_data);
    }

    private void OnDueDatePicked()
    {
        // ParseExact throws FormatException if the picker text is not in MM-dd-yyyy form.
        DateTime parsedDate = DateTime.ParseExact(dueDateTVC.GetValue(),
            "MM-dd-yyyy", CultureInfo.InvariantCulture);


        // Convert the DateTime object to a string in the "yyyy-MM-dd" format
        string outputDate = parsedDate.ToString("yyyy-MM-dd");
        // Stored in yyyy-MM-dd order, which CovertPostJson then posts as dueDate.
        _data.itemDateDue = outputDate;


        OnValueChange?.Invoke(_data);
    }

    /// <summary>
    /// Each call flips the state. Marking complete writes today's date as MM-dd-yyyy into the field
    /// and itemCompDate, marking incomplete clears both, and either way subscribers get the changed
    /// data.
    /// </summary>
    public void MarkAsComplete()
    {
        _isComplete = !_isComplete;
        string todaysDate = DateTime.Now.ToString("MM-dd-yyyy");
        
        if (_isComplete)
        {
            markAsCompete.text = "MARK AS INCOMPLETE";
            
            SetPanelColor("#FF2A2A", 98); 
            completionDateTVC.SetValue(todaysDate);
            _data.itemCompDate = todaysDate;
        }
        else
        {
            markAsCompete.text = "MARK AS COMPLETE";
            
            SetPanelColor("#FFCC00", 98); 
            completionDateTVC.SetValue("");
            _data.itemCompDate = "";
        }

        OnValueChange?.Invoke(_data);
    }
}
