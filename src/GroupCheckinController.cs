/*
 * Drives the group check-in screen for one job. OpenGroupCheckin hooks up the dropdowns and search
 * bar and starts LoadGroupCheckin, which clears the selection, asks GroupCheckinAPI for employees,
 * work types and modes, and builds one GroupCheckInUserItem row per employee. Rows report toggle
 * changes through the Add/Remove methods, and GroupCheckin or GroupCheckOut sends the chosen ids
 * before the screen reloads. The mode dropdown and the search bar filter by showing or hiding
 * rows, then Refresh rebuilds the layout and recounts the visible rows.
 */
using AdvancedInputFieldPlugin;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class GroupCheckinController : MonoBehaviour 
{
    [Header("UI")]
    [SerializeField] private UI.Effects.UiShowUpEffectBase groupCheckinUI;
    [SerializeField] private GameObject loadUI;

    [SerializeField] private GameObject checkedInMemberContainer;
    [SerializeField] private TextMeshProUGUI checkedInMemberContainerName;

    [SerializeField] private GameObject availableMemberContainer;
    [SerializeField] private TextMeshProUGUI availableMemberContainerName;
    [SerializeField] private GameObject userPrefab;
    
    [SerializeField] private TMP_Dropdown typeDropdown;
    [SerializeField] private TMP_Dropdown modeDropdown;

    [SerializeField] private TextMeshProUGUI checkInButtonTXT;
    [SerializeField] private TextMeshProUGUI checkOutButtonTXT;
    
    [SerializeField] private AdvancedInputField searchbar;
    [SerializeField] VerticalLayoutGroup contentVerticalLayoutGroup;

    [Header("Details")]
    [SerializeField] Button closeButton;
    [SerializeField] private Notification notification;

    /// <summary>
    /// Holds the work types from the last load. GetTypeByLabel searches this list to turn a
    /// dropdown label into the value sent with check-in and check-out.
    /// </summary>
    List<EmployeeType> _typeList = new List<EmployeeType>();
    List<GroupCheckInUserItem> filteredUsers = new List<GroupCheckInUserItem>();
    
    /// <summary>
    /// Holds the value, not the label, of the chosen work type. It is passed to both the
    /// GroupCheckIn and GroupCheckOut calls.
    /// </summary>
    string currentSelectedTypeOfWork = "";

    List<string> uuidsToCheckInList = new List<string>();
    List<string> uuidsToCheckOutList = new List<string>();

    // The list to keep track of instantiated employe objects
    List<GroupCheckInUserItem> instantiatedEmployesList = new List<GroupCheckInUserItem>();

    string _jobUUID = "";
    // Start is called before the first frame update
    void Start()
    {
    }

    public void OpenGroupCheckin(string jobUUID)
    {
        typeDropdown.onValueChanged.AddListener(OnTypeDropdownValueChanged);
        modeDropdown.onValueChanged.AddListener(OnModeDropdownValueChanged);
        searchbar.OnValueChanged.AddListener(Search);
        Utils.Helper.DestroyChilds(checkedInMemberContainer.transform);
        _jobUUID = jobUUID;
        // The job id is kept so the check-in and check-out sequences can reload the same job
        // afterwards.
        StartCoroutine(LoadGroupCheckin(jobUUID));
    }

    IEnumerator LoadGroupCheckin(string jobUUID) 
    {
        // Clears the selection lists and the row list before new rows arrive, so ids and rows from
        // an earlier load are not carried over.
        ResetGroupCheckin();

        loadUI.SetActive(true);
        // Results arrive through the three callbacks. This coroutine waits for GroupCheckinInit to
        // finish before it shows the screen and resets the dropdowns.
        yield return GroupCheckinAPI.GroupCheckinInit(jobUUID, OnEmployeesListRecieved,OnTypeListRecieved,OnModeRecieved);

        groupCheckinUI.Show();
        closeButton.interactable = true;

        ResetDropdowns();
        // Waiting for the end of the frame lets this frame's changes to the containers take effect
        // before UpdateContainerText counts their active children.
        yield return new WaitForEndOfFrame();
        UpdateContainerText();
        loadUI.SetActive(false);
    }

    private void ResetDropdowns()
    {
        // A TMP_Dropdown raises onValueChanged only when its value changes. Resetting a mode other
        // than All here therefore runs OnModeDropdownValueChanged, which shows every row again.
        typeDropdown.value= 0;
        modeDropdown.value= 0;
        // The value of the first option's type is stored, as a dropdown change stores it.
        currentSelectedTypeOfWork = GetTypeByLabel(typeDropdown.options[0].text)?.value;
        typeDropdown.RefreshShownValue();
        modeDropdown.RefreshShownValue();
    }

    public void Close() 
    {
        groupCheckinUI.Hide();
    }

    void OnEmployeesListRecieved(List<GroupCheckinEmploye> employeeList)
    {
        // Both containers are emptied before the new list is built, so a reload shows no rows from
        // the previous load.
        Utils.Helper.DestroyChilds(checkedInMemberContainer.transform);
        Utils.Helper.DestroyChilds(availableMemberContainer.transform);

        InstantiateEmployees(employeeList);
    }

    // Function to instantiate employe objects based on the values in EmployeType
    void InstantiateEmployees(List<GroupCheckinEmploye> employeeList)
    {
        foreach (GroupCheckinEmploye item in employeeList)
        {
            // isCheckedIn decides both the container and the row kind: checked-in people can be
            // chosen for check-out, and everyone else for check-in.
            if (item.isCheckedIn)
            {
                GameObject employeeObject = Instantiate(userPrefab, checkedInMemberContainer.transform);
                GroupCheckInUserItem groupCheckInUserItem = employeeObject.GetComponent<GroupCheckInUserItem>();

                groupCheckInUserItem.Initialize(item.value, this, item.isTeam, item.isMe, item.label, item.isCheckedIn, item.checkedInText, GroupCheckInUserItem.CheckInType.CHECKED_IN);

                // Add the instantiated employe object to the list
                instantiatedEmployesList.Add(groupCheckInUserItem);
            }
            else
            {
                GameObject employeeObject = Instantiate(userPrefab, availableMemberContainer.transform);
                GroupCheckInUserItem groupCheckInUserItem = employeeObject.GetComponent<GroupCheckInUserItem>();

                groupCheckInUserItem.Initialize(item.value, this, item.isTeam, item.isMe, item.label, item.isCheckedIn, item.checkedInText, GroupCheckInUserItem.CheckInType.AVAILABLE);

                // Add the instantiated employe object to the list
                instantiatedEmployesList.Add(groupCheckInUserItem);
            }
        }
    }

    void OnTypeListRecieved(List<EmployeeType> typeList)
    {
        // _typeList is replaced together with the options, so option labels and GetTypeByLabel
        // lookups come from the same list.
        typeDropdown.ClearOptions();
        _typeList = typeList;

        foreach (EmployeeType item in typeList)
        {
            typeDropdown.options.Add(new TMP_Dropdown.OptionData() { text = item.label });
        }
        // The caption shows the stored type value until ResetDropdowns calls RefreshShownValue,
        // which writes the selected option's label instead.
        typeDropdown.captionText.text = currentSelectedTypeOfWork;
    }

    void OnModeRecieved(List<EmployeeMode> modeList)
    {
        modeDropdown.ClearOptions();
        // All sits at index 0, so mode i from the server lands at index i + 1. The filter switch
        // reads only the index, so which rows indexes 1 to 3 keep depends on position, not on the
        // labels sent.
        modeDropdown.options.Add(new TMP_Dropdown.OptionData() { text= "All" });
        foreach (EmployeeMode item in modeList)
        {
            modeDropdown.options.Add(new TMP_Dropdown.OptionData() { text = item.label });
        }
    }

    private void OnTypeDropdownValueChanged(int index)
    {
        // Get the selected option from the dropdown
        TMP_Dropdown.OptionData selectedOption = typeDropdown.options[index];

        // Find the corresponding CheckInType based on the selected label
        EmployeeType selectedCheckInType = GetTypeByLabel(selectedOption.text);
        
        if(selectedCheckInType !=null)
        {
            // When no type matches, the previous value stays and is still sent with the next
            // check-in or check-out.
            currentSelectedTypeOfWork = selectedCheckInType.value;
        }
        else
        {
            Debug.Log("No CheckInType found for selected label: " + selectedOption.text);
        }
    }

    private EmployeeType GetTypeByLabel(string label)
    {
        // Linear search that returns the first type whose label matches exactly, case-sensitive.
        // It returns null when nothing matches or the list is empty.
        foreach (EmployeeType item in _typeList)
        {
          if  (item.label== label)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Filters rows by the index of the chosen mode: 1 keeps team members, 2 keeps only the current
    /// user, and 3 keeps the people who are neither. Any other index leaves all rows visible. This
    /// replaces any search filter that was active.
    /// </summary>
    private void OnModeDropdownValueChanged(int index)
    {
        foreach (GroupCheckInUserItem user in instantiatedEmployesList)
        {
            // Every row is made visible first, so each choice is applied from scratch rather than
            // on top of the previous filter.
            user.gameObject.SetActive(true);
            switch (index)
            {
                case 0: // All
                    user.gameObject.SetActive(true);
                    break;
                case 1: // Team
                    if (!user.isTeam)
                    {
                        user.gameObject.SetActive(false);
                    }
                    break;
                case 2: // Me
                    if (!user.isMe)
                    {
                        user.gameObject.SetActive(false);
                    }
                    break;
                case 3: // Others
                    if (user.isTeam || user.isMe)
                    {
                        user.gameObject.SetActive(false);
                    }
                    break;
            }
        }

        // Visibility has changed, so the layout and the header counts are rebuilt.
        StartCoroutine(Refresh());
    }

    IEnumerator Refresh() 
    {
        // Turning the layout group and both containers off for one frame and back on makes the
        // vertical layout recompute for the new set of visible rows. The counts are taken in
        // between; a child's activeSelf is unaffected by its container being off.
        contentVerticalLayoutGroup.enabled = false;
        checkedInMemberContainer.SetActive(false);
        availableMemberContainer.SetActive(false);

        yield return new WaitForEndOfFrame();
        UpdateContainerText();
        
        contentVerticalLayoutGroup.enabled = true;
        checkedInMemberContainer.SetActive(true);
        availableMemberContainer.SetActive(true);
    }

    void ResetGroupCheckin()
    {
        // Rows are only forgotten here; they are not removed from the containers.
        instantiatedEmployesList.Clear();
        uuidsToCheckOutList.Clear();
        uuidsToCheckInList.Clear(); 

        searchbar.Clear();
        // With both lists empty, the captions read "Check-In (0)" and "Check-Out (0)".
        UpdateButtonText();
    }

    public void GroupCheckin()
    {
        // An empty selection shows an error instead of calling the API.
        if (uuidsToCheckInList.Count > 0)
        {
            StartCoroutine(StartCheckInSequence(uuidsToCheckInList));
            return;
        }

        notification.ShowError("Users not chosen to checkin.");
    }

    public void GroupCheckOut()
    {
        if (uuidsToCheckOutList.Count > 0)
        {
            StartCoroutine(StartCheckOutSequence(uuidsToCheckOutList));
            return;
        }

        notification.ShowError("Users not chosen to checkout.");
    }

    IEnumerator StartCheckInSequence(List<string> strings) 
    {
        checkedInMemberContainer.SetActive(false);
        availableMemberContainer.SetActive(false);
        loadUI.SetActive(true);
        // The current time in Unix seconds is sent with the check-in; the check-out request
        // carries no time.
        yield return StartCoroutine(GroupCheckinAPI.GroupCheckIn(currentSelectedTypeOfWork, _jobUUID, GetCurrentEpochTime(), strings, OnCheckInIsSuccessValueRecieved));
        // Reloading runs ResetGroupCheckin, which empties both id lists. The selection therefore
        // ends empty whether the call succeeded or failed.
        yield return StartCoroutine(LoadGroupCheckin(_jobUUID));

        checkedInMemberContainer.SetActive(true);
        availableMemberContainer.SetActive(true);
        loadUI.SetActive(false);
    }

    IEnumerator StartCheckOutSequence(List<string> strings)
    {
        checkedInMemberContainer.SetActive(false);
        availableMemberContainer.SetActive(false);
        loadUI.SetActive(true);
        yield return StartCoroutine(GroupCheckinAPI.GroupCheckOut(currentSelectedTypeOfWork, _jobUUID, strings, OnCheckOutIsSuccessValueRecieved));
        yield return StartCoroutine(LoadGroupCheckin(_jobUUID));
        checkedInMemberContainer.SetActive(true);
        availableMemberContainer.SetActive(true);
        loadUI.SetActive(false);
    }

    void OnCheckInIsSuccessValueRecieved(bool isSuccess)
    {
        if (isSuccess)
        {
            // On success both lists are cleared, not only the one that was sent.
            notification.ShowMessageGreen("Success");
            uuidsToCheckInList.Clear();
            uuidsToCheckOutList.Clear();
            return;
        }
        notification.ShowError("Failed");
    }

    void OnCheckOutIsSuccessValueRecieved(bool isSuccess)
    {
        if (isSuccess)
        {
            notification.ShowMessageGreen("Success");
            uuidsToCheckInList.Clear();
            uuidsToCheckOutList.Clear();
            return;
        }
        notification.ShowError("Failed");
    }

    public void AddUUIDToTheCheckInList(string uuid)
    {
        // Duplicates are skipped, so a row toggled on twice is still counted once. The captions
        // are updated either way.
        if (!uuidsToCheckInList.Contains(uuid)) 
        {
            uuidsToCheckInList.Add(uuid);
        }

        UpdateButtonText();
    }

    public void RemoveUUIDFromCheckInList(string uuid)
    {
        // Removing an id that is not in the list changes nothing, but the captions are still
        // refreshed.
        if (uuidsToCheckInList.Contains(uuid))
        {
            uuidsToCheckInList.Remove(uuid);
        }

        UpdateButtonText();
    }

    public void AddUUIDToTheCheckOutList(string uuid)
    {
        if (!uuidsToCheckOutList.Contains(uuid))
        {
            uuidsToCheckOutList.Add(uuid);
        }

        UpdateButtonText();
    }

    public void RemoveUUIDFromCheckOutList(string uuid)
    {
        if (uuidsToCheckOutList.Contains(uuid))
        {
            uuidsToCheckOutList.Remove(uuid);
        }
        UpdateButtonText();
    }

    void UpdateButtonText() 
    {
        // Example: two ids chosen for check-in and none for check-out gives "Check-In (2)" and
        // "Check-Out (0)".
        checkInButtonTXT.text = $"Check-In ({uuidsToCheckInList.Count})";
        checkOutButtonTXT.text = $"Check-Out ({uuidsToCheckOutList.Count})";
    }

    private long GetCurrentEpochTime() 
    {
        // Returns whole seconds since the Unix epoch in UTC, truncated by the cast. For example,
        // 90.9 seconds gives 90.
        return (long)(System.DateTime.UtcNow.Subtract(System.DateTime.UnixEpoch)).TotalSeconds;
    }

    private void Search(string txt)
    {
        Debug.Log(txt);
        filteredUsers.Clear();
        foreach (GroupCheckInUserItem user in instantiatedEmployesList)
        {
            // Case-insensitive substring match on the shown name: "an" keeps "Crane" and "Plant".
            // An empty string matches every name and shows all rows.
            if (user.userName.text.ToLower().Contains(txt.ToLower()))
            {
                filteredUsers.Add(user);
            }
        }

        // After filtering, update the display
        UpdatePrefabDisplay();

        StartCoroutine(Refresh());
    }

    /// <summary>
    /// Hiding every row and then showing only the matches means a search replaces any mode filter
    /// rather than narrowing it.
    /// </summary>
    private void UpdatePrefabDisplay()
    {
        // First, hide all prefabs
        foreach (GroupCheckInUserItem user in instantiatedEmployesList)
        {
            user.gameObject.SetActive(false);
        }

        // Then, show the filtered prefabs
        foreach (GroupCheckInUserItem user in filteredUsers)
        {
            user.gameObject.SetActive(true);
        }
    }

    void UpdateContainerText() 
    {
        int checkedInCount = 0;
        int availableCount = 0;

        // activeSelf counts only a row's own flag, so rows hidden by the mode filter or the search
        // are left out. For example, 5 checked-in rows with 2 hidden gives "Checked-In Members
        // (3)".
        foreach (Transform t in checkedInMemberContainer.transform) 
        {
            if (t.gameObject.activeSelf) 
            {
                checkedInCount++;
            }
        }

        foreach (Transform t in availableMemberContainer.transform)
        {
            if (t.gameObject.activeSelf)
            {
                availableCount++;
            }
        }
        checkedInMemberContainerName.text = $"Checked-In Members ({checkedInCount})";
        availableMemberContainerName.text = $"Available Members ({availableCount})";
    }

    public void AvailableMembersMultipleCheckIn(bool select)
    {
        // Every child row is set, hidden ones included. Each row whose toggle actually changes
        // reports to OnToggleChanged, which fills or empties the check-in list.
        foreach (Transform t in availableMemberContainer.transform)
        {
            t.gameObject.GetComponent<GroupCheckInUserItem>().toggle.isOn = select;
        }
    }

    public void CheckedInMembersMultipleCheckIn(bool select)
    {
        // Same as above, but for checked-in rows, whose toggles edit the check-out list.
        foreach (Transform t in checkedInMemberContainer.transform)
        {
            t.gameObject.GetComponent<GroupCheckInUserItem>().toggle.isOn = select;
        }
    }

    public void CheckAll()
    {
        // Ticks every available row, hidden or not, adding each id to the check-in list.
        foreach (Transform t in availableMemberContainer.transform)
        {
            t.gameObject.GetComponent<GroupCheckInUserItem>().toggle.isOn = true;
        }
    }

    public void UncheckAll()
    {
        // Unticks every checked-in row, removing their ids from the check-out list.
        foreach (Transform t in checkedInMemberContainer.transform)
        {
            t.gameObject.GetComponent<GroupCheckInUserItem>().toggle.isOn = false;
        }
    }
}
