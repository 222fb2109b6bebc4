/*
 * Lets the user pick a new status for one job card and, when the detail panel is shown, enter
 * appointment, sales rep, follow-up and comment fields. setData stores the card id and the
 * callback, fills the sales-rep dropdown from the cached board model, and builds one chip per
 * status with the first one preselected. OnSave reports the chosen status and optional details
 * through IStatusChanged. OnSave and ClosePopup both set a flag that ends the WaitForPopupResult
 * coroutine, so a caller can pause until the popup is dismissed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sysalin;
using Sysalin.JobBoard;
using UI;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Sysalin.UI.Animations;
using TMPro;
using My_Day.Widget.Chips;

public class ChangeJobStatusPopup : MonoBehaviour
{
    [SerializeField] private UIModalTweenerController _uiModalAnimationController;
    [SerializeField] private RectTransform showDetailsGameObject;
    [SerializeField] private ChipManager chipManager;
    /// <summary>
    /// Label-to-code lookup for sales reps; setupSalesRep fills it and nothing clears it, so
    /// entries accumulate across setData calls.
    /// </summary>
    Dictionary<string, string> userUuidMap = new Dictionary<string, string>();
    private string _selectedStatus;
    private bool isSaveClicked = false;
    private bool isCancelClicked = false;
    private IStatusChanged _statusChanged;
    
    private string _cardUuid;
    [SerializeField] private GameObject salesRepDropdown;
    [Space(10)]
    [Header("Input Fields")]
    [SerializeField] private DateInput AppointmentDate;
    [SerializeField] private TimeInput AppointmentStartTime;
    [SerializeField] private TimeInput AppointmentEndTime;
    private UserDropdownInput SalesRep;
    [SerializeField] private DateInput FollowUpDate;
    [SerializeField] private TimeInput FollowUpTime;
    [SerializeField] private TMP_Text Comments;
    
    public void Open()
    {
        _uiModalAnimationController.Open();
    }

    public void Close()
    {
        _uiModalAnimationController.Close();
    }

    public bool IsSaveClicked()
    {
        return isSaveClicked;
    }

    /// <summary>
    /// Cancels: clears the chips and sets the cancel flag that WaitForPopupResult waits on.
    /// </summary>
    public void ClosePopup()
    {
        chipManager.ClearChips();
        isCancelClicked = true;
        gameObject.SetActive(false);
    }

    public void OnSave()
    {
        // Details are collected only while the detail panel is active; a hidden panel sends null
        // rather than an empty dictionary.
        if (showDetailsGameObject.gameObject.active)
        { 
            _statusChanged.OnCardStatusChanged(_cardUuid,_selectedStatus,GetDetails());
        }
        else
        {
            _statusChanged.OnCardStatusChanged(_cardUuid,_selectedStatus,null);
        }
        
        chipManager.ClearChips();
        isSaveClicked = true;
        gameObject.SetActive(false);
     }

    public void showHideViews(bool showDetail)
    {
        showDetailsGameObject.gameObject.SetActive(showDetail);
    }
    
    /// <summary>
    /// Must run before OnSave, which uses the stored callback and card id.
    /// </summary>
    public void setData(string dataUuid,List<string> chipsData,IStatusChanged statusChanged)
    {
        _statusChanged = statusChanged;
        _cardUuid = dataUuid;
        setupSalesRep();
        setChipData(chipsData);
    }

    private  void setChipData(List<string> chipsData)
    {
        chipManager.ClearChips();
        List<ChipData> chipList = new List<ChipData>();
        // The first chip is the default status; an empty list leaves the previous selection
        // unchanged.
        if (chipsData.Count > 0)
        {
            _selectedStatus =  chipsData[0];
        }
        foreach (string chipTitle in chipsData)
        {
            // Each chip's callback captures its own title, so tapping a chip replaces the selected
            // status.
            chipList.Add(new ChipData(chipTitle, () => {
                _selectedStatus = chipTitle;
            }));
        }
        chipManager.CreateChips(chipList);
        
        

    }

    private void setupSalesRep()
    {
        var data = API.SysalinAPI.boardModelData;
        if (data != null)
        {
            // Only the search item named "uuid_user" supplies the reps; without it the dropdown is
            // still set up from whatever the map already holds.
            var advSearchItem =
                data["advsearchitems"].AsArray.Children.FirstOrDefault(node => node["name"] == "uuid_user");

            if (advSearchItem != null)
            {
                foreach (var item in advSearchItem["lookup"].AsArray)
                {
                    var lookUpItem = item.Value;
                    userUuidMap[lookUpItem["label"]] = (string)lookUpItem["code"];
                }
            }
            SalesRep = salesRepDropdown.GetOrAddComponent<UserDropdownInput>();
            SalesRep._title =  salesRepDropdown.transform.Find("Lable").GetComponent<TMPro.TMP_Text>();
            SalesRep._userDropdown =  salesRepDropdown.transform.Find("Dropdown").GetComponent<TMPro.TMP_Dropdown>();
            SalesRep.SetDropdown(userUuidMap);
        }
        else
        {
            Debug.Log("Error");
        }
    }


    /// <summary>
    /// Both flags are cleared before waiting, so the coroutine must start before the user saves or
    /// cancels; a click made earlier is erased and the wait does not end.
    /// </summary>
    public IEnumerator WaitForPopupResult() 
    {
        isSaveClicked = false;
        isCancelClicked = false;

        yield return new WaitUntil(() => isSaveClicked || isCancelClicked);
    }

    private Dictionary<string, string> GetDetails()
    {
        var userInput = new Dictionary<string, string>();

        // "01-01-0001" and "00:00" count as unset pickers and are left out of the payload.
        if (!string.IsNullOrEmpty(AppointmentDate.GetValue()) && AppointmentDate.GetValue() != "01-01-0001")
        {
            userInput["apptTime"] = AppointmentDate.GetValue();
        }

        if (!string.IsNullOrEmpty(AppointmentStartTime.GetValue()) && AppointmentStartTime.GetValue() != "00:00")
        {
            userInput["apptTimeTime"] = AppointmentStartTime.GetValue();
        }
        if (!string.IsNullOrEmpty(AppointmentEndTime.GetValue()) && AppointmentEndTime.GetValue() != "00:00")
        {
            userInput["apptEndTime"] = AppointmentEndTime.GetValue();
        }
       
        // SalesRep stays null when setupSalesRep found no board model, hence the extra check;
        // "None" counts as no selection.
        if (SalesRep != null && !string.IsNullOrEmpty(SalesRep.GetValue()) && SalesRep.GetValue() != "None" )
        {
            userInput["assigned"] = SalesRep.GetValue();
        }
        if (!string.IsNullOrEmpty(FollowUpDate.GetValue()) && FollowUpDate.GetValue() != "01-01-0001" )
        {
            userInput["followTime"] = FollowUpDate.GetValue();
        }
        if (!string.IsNullOrEmpty(FollowUpTime.GetValue()) && FollowUpTime.GetValue() != "00:00" )
        {
            userInput["followTimeTime"] = FollowUpTime.GetValue();
        }

        // The text is checked trimmed and against a lone zero-width space, but it is sent
        // untrimmed.
        if (!string.IsNullOrEmpty(Comments.text.Trim()) && Comments.text.Trim() != "\u200B")
        {
            userInput["apptComm"] = Comments.text;
        }

        return userInput;
    }
}
