/*
 * One person's row in the group check-in list. Initialize fills in its labels and stores its id,
 * flags and row kind. After that, every change of its toggle is reported to the owning
 * GroupCheckinController, which keeps the id lists that are later sent for check-in or check-out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GroupCheckInUserItem : MonoBehaviour
{
    public Toggle toggle;
    public Image userImage;
    public TextMeshProUGUI userName;
    public TextMeshProUGUI userStatusText;
    public TMP_Dropdown userCheckInStatusDropdown;

    public string userUUID;
    public GroupCheckinController controller;
    public bool isTeam;
    public bool isMe;

    /// <summary>
    /// The kind decides which of the controller's lists the toggle edits. AVAILABLE rows edit the
    /// check-in list and CHECKED_IN rows edit the check-out list. The controller picks the kind
    /// from each employee's isCheckedIn flag.
    /// </summary>
    public enum CheckInType { CHECKED_IN, AVAILABLE }

    public CheckInType checkInType;

    public Button manualButton;

    private void Awake()
    {
        // The listener is registered once per instance and removed in OnDestroy. Every toggle
        // change reaches OnToggleChanged, including changes made from code such as
        // ManualButtonTrigger or the controller's select-all methods.
        toggle.onValueChanged.AddListener(OnToggleChanged);
    }

    public void ManualButtonTrigger() 
    {
        // Flipping isOn raises onValueChanged, so this goes through OnToggleChanged just as a
        // click would.
        toggle.isOn = !toggle.isOn;
        Debug.Log("ManualButtonTrigger is called");
    }

    public void Initialize(string _uuid, GroupCheckinController _controller,bool _isTeam, bool _isMe, string _label, bool _isCheckedIn,string _checkedInText, CheckInType checkIn)
    {
        userUUID = _uuid;
        controller = _controller;
        isTeam = _isTeam;
        isMe= _isMe;
        userName.text = _label;
        checkInType = checkIn;
        
        userStatusText.text = _checkedInText;
    }

    private void OnToggleChanged(bool isOn)
    {
        Debug.Log("OnToggleChanged is called with: " + isOn);
        if (checkInType == CheckInType.AVAILABLE)
        {
            if (isOn)
            {
                controller.AddUUIDToTheCheckInList(userUUID);
            }
            else
            {
                controller.RemoveUUIDFromCheckInList(userUUID);
            }
        }
        else
        {
            if (isOn)
            {
                controller.AddUUIDToTheCheckOutList(userUUID);
            }
            else
            {
                controller.RemoveUUIDFromCheckOutList(userUUID);
            }
        }
    }

    private void OnDestroy()
    {
        toggle.onValueChanged.RemoveListener(OnToggleChanged);
    }
}
