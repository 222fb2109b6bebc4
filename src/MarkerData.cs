/*
 * Shows and edits the details of one map pin in a panel. Start waits for the API to initialize,
 * then fills the status dropdown and builds one sub-option dropdown per pin type that has child
 * pins. ShowMarkerData (edit mode) and InsertMarkerData (create mode) both pass the marker to
 * UpdatePinData, which fills every input. Save later writes non-blank inputs back into that same
 * marker instance. Edit mode uploads it and raises OnMarkerSave, while create mode and GetSave
 * only update the instance in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using Core;
using CustomDropdown;
using DG.Tweening;
using Map;
using Scheduler;
using Sysalin;
using Sysalin.Attachments;
using Sysalin.Common.Forms;
using Sysalin.SolarDesignRequest;
using TMPro;
using UI;
using UI.Effects;
using UnityEngine;
using Utils;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;

/// <summary>
/// Lead details panel for one map pin. It fills the inputs from a SysalinMarker, writes edits back
/// into that same instance, and either sends an update or only closes the panel when creating.
/// </summary>
public class MarkerData : MonoBehaviour
{
    /// <summary>
    /// Supplies the user's last position, which Save copies into the marker before an upload;
    /// LastPosition.y is latitude and .x is longitude.
    /// </summary>
    [SerializeField] private LocationController locaton;
    [SerializeField] private Image markerColor;
    [SerializeField] private Image markerIcon;

    /// <summary>
    /// Panel root: Show and Hide on it open and close the whole details view.
    /// </summary>
    [SerializeField] private UiFadeAlpha dataObject;

    [SerializeField] private TMP_Text dataName;
    [SerializeField] private TMP_Text lastVisit;
    [SerializeField] private TMP_Text owner;
    [SerializeField] private TMP_Text latitude;
    [SerializeField] private TMP_Text longitude;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField firstName;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField lastName;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField city;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField county;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField state;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField zip;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField phone;
    
    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField phoneCountryCode;
    
    [SerializeField]
    private TMP_Text apptStatus;
    
    [SerializeField]
    private TMP_Text jobStatus;
    
    [SerializeField]
    private DateInput appointmentDate;

    [SerializeField]
    private TimeInput appointmentTime;
    
    
    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField pinType;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField address;

    [SerializeField]
    private TMP_Dropdown_Modified status;

    [SerializeField]
    private TMP_Dropdown_Modified notInterested;

    [SerializeField]
    private TMP_Dropdown assigned;

    [SerializeField]
    private AdvancedInputFieldPlugin.AdvancedInputField notes;

    [SerializeField]
    private TMP_Text time;

    /// <summary>
    /// Replaced by a new list in Start, so entries come only from AddCustomField at runtime.
    /// </summary>
    [SerializeField]
    private List<CustomField> customFields;

    [SerializeField]
    private MainScheduler _scheduler;
    
    [SerializeField]
    private Sprite defaultSprite;
    
    [Header("Attachments")]
    [SerializeField]
    private AttachmentSection attachmentSection;

    [SerializeField]
    private NotesController notesSection;

    [SerializeField]
    private FormListController formsList;
    
    [SerializeField]
    private PinHistoryController _pinHistoryController;

    [SerializeField]
    private Button _attachmentsButton;

    [SerializeField]
    private Button _notessButton;

    [SerializeField]
    private Button _formsButton;
    
    [SerializeField]
    private Button _pinHistoryButton;    
    
    [SerializeField]
    private GameObject saveButton;
    
    [SerializeField]
    private GameObject createButton;

    [SerializeField] private MarkerSpawner spawner;
    
    /// <summary>
    /// The marker instance being edited; Save mutates it directly, so any holder of the same
    /// reference sees the edits.
    /// </summary>
    SysalinMarker _currentMarker = null;

    /// <summary>
    /// True from ShowMarkerData or InsertMarkerData until Back.
    /// </summary>
    public bool IsActive { get; private set; }
    /// <summary>
    /// When true, Save skips the upload and the OnMarkerSave event and only closes the panel;
    /// Create sets it, and both Show methods clear it.
    /// </summary>
    public bool IsCreated { get; set; }
    public bool IsEdit { get; set; }

    /// <summary>
    /// Raised by Save only in edit mode, after the upload coroutine has been started.
    /// </summary>
    public static event Action<SysalinMarker> OnMarkerSave;

    /// <summary>
    /// Placeholders shown when the marker has no appointment date or time.
    /// </summary>
    private const string _noDate = "--/--/----";
    private const string _noTime = "--:-- AM";
    
    /// <summary>
    /// Maps a top-level pin type code to the dropdown holding its sub-options; built in Start and
    /// used by SetType, SetPinType and Save.
    /// </summary>
    Dictionary<string, TMP_Dropdown_Modified> pinSubdispositionDropdown;

    /// <summary>
    /// Field id of the custom field that holds the assigned user's uuid; it is handled apart from
    /// the other custom data.
    /// </summary>
    private string _assignedCustomField;

    /// <summary>
    /// Set only during GetSave, so Save applies the inputs but stops before uploading or closing.
    /// </summary>
    private bool _isPause = false;
    
    /// <summary>
    /// Runs as a coroutine because the pin type lists exist only after SysalinAPI finishes
    /// initializing. Until then the dropdowns stay empty.
    /// </summary>
    IEnumerator Start()
    {
        // Set before the wait so the scheduler and Save can find the assigned field as soon as
        // fields are added.
        _assignedCustomField = "custom6";
        
        customFields = new List<CustomField>();

        // Pin type lists come from SysalinAPI and are not usable before initialization.
        yield return new WaitUntil(() => SysalinAPI.IsInitialized);

        pinSubdispositionDropdown = new Dictionary<string, TMP_Dropdown_Modified>();
        // Hidden types and types with a blank label get no entry in the status dropdown.
        foreach (SysalinPinType type in
                 SysalinAPI.pinTypes.Where(p => p.hide == false && string.IsNullOrWhiteSpace(p.label) == false))
        {
            status.CreateItemPrefab(type.label, type.code, type.img, type.color, null);

            if (type.pins != null && type.pins.Count > 0)
            {
                // Clones the whole row holding the template dropdown (its parent), so each clone
                // brings its own label and layout.
                GameObject newDropdown = Instantiate(notInterested.transform.parent.gameObject,
                    notInterested.transform.parent.parent);
                // Puts the clone at the template's sibling index, so the generated rows sit just
                // before the template row.
                newDropdown.transform.SetSiblingIndex(notInterested.transform.parent.GetSiblingIndex());
                newDropdown.GetComponent<LabelSetter>().SetLabel(type.label + " Options");
                TMP_Dropdown_Modified newNotInterestedDropdown =
                    newDropdown.GetComponentInChildren<TMP_Dropdown_Modified>();
                // The "None" entry with an empty code always comes first, so index 0 means no
                // sub-option; SetType and SetPinType rely on this.
                newNotInterestedDropdown.CreateItemPrefab("None", string.Empty, null, type.color);
                foreach (SysalinPinType pinType in type.pins)
                {
                    newNotInterestedDropdown.CreateItemPrefab(pinType.label, pinType.code, pinType.img,
                        pinType.color);
                }

                pinSubdispositionDropdown[type.code] = newNotInterestedDropdown;

                newNotInterestedDropdown.InitializeDropdownOptions(false);
            }
        }

        // Pattern requires niPin and its pins list to be non-null and the list empty. Only then is
        // the template dropdown filled from the settings options instead of child pins.
        var niPin = SysalinAPI.TryGetPinType("Not Interested");
        if (niPin is { pins: { Count: <= 0 } })
        {
            notInterested.CreateItemPrefab("None", string.Empty, niPin.img, niPin.color, null);

            foreach (string niRate in SettingsController.Instance.notInterestedOptions)
            {
                notInterested.CreateItemPrefab(niRate, niRate, niPin.img, niPin.color);
            }

            notInterested.InitializeDropdownOptions(false);

            // Without a code the settings-based dropdown stays filled but is never shown or read
            // by code.
            if (string.IsNullOrWhiteSpace(niPin.code) == false)
            {
                pinSubdispositionDropdown[niPin.code] = notInterested;
            }
        }

        status.InitializeDropdownOptions(false);
        
        // Registered after the options exist, so building the list does not trigger SetType.
        status.onValueChanged.AddListener(SetType);

        firstName.OnValueChanged.AddListener(SkipFetch);
        lastName.OnValueChanged.AddListener(SkipFetch);
        city.OnValueChanged.AddListener(SkipFetch);
        county.OnValueChanged.AddListener(SkipFetch);
        state.OnValueChanged.AddListener(SkipFetch);
        zip.OnValueChanged.AddListener(SkipFetch);
        phone.OnValueChanged.AddListener(SkipFetch);
        address.OnValueChanged.AddListener(SkipFetch);
        notes.OnValueChanged.AddListener(SkipFetch);
        notInterested.onValueChanged.AddListener(SkipFetch);
        // The country code field gets its own handler, which normalizes and stores the value.
        phoneCountryCode.OnValueChanged.AddListener(SetCountryCode);

        // Both subscriptions are removed in OnDestroy.
        SysalinAPI.onPinFetch += SetFromFetch;
        _scheduler.onSlotSelected += SetDate;
    
        // With calendar scheduling forced, date and time can only be set through the scheduler's
        // slot selection (SetDate).
        appointmentDate.SetLocked(AppConfig.ForceCalenderScheduler);
        appointmentTime.SetLocked(AppConfig.ForceCalenderScheduler);

        // Waits one frame, so custom fields added by AddCustomField before this point get the
        // listener below; fields added later do not get it here.
        yield return null;
     
        foreach (CustomField customField in customFields)
        {
            customField.OnValueChange.AddListener(SkipFetch);
        }
    }

    void Reset()
    {
        pinType.Text = String.Empty;
    }

    /// <summary>
    /// Works only while the user has the field selected, so text set from code is not rewritten or
    /// persisted. Every '+' is stripped and one is prefixed: "44" and "++44" both become "+44". The
    /// result is kept in PlayerPrefs and restored when the panel opens.
    /// </summary>
    void SetCountryCode(string arg0)
    {
        if (phoneCountryCode.Selected == false)
        {
            return;
        }
        
        string countryCode = "+" + arg0.Replace("+", "");
        phoneCountryCode.SetText(countryCode, false);
        phoneCountryCode.SetTextCaretPosition(phoneCountryCode.Text.Length, false);

        PlayerPrefs.SetString("phoneCountryCode", countryCode);
    }

    void SetPhoneView(string phoneNumber)
    {
        if (phone.Selected == false)
        {
            return;
        }
        
        phone.SetText(phoneNumber.FormatPhone(), false);
        phone.SetTextCaretPosition(phone.Text.Length, false);
    }

    void SkipFetch(int arg0)
    {
        SkipFetch(string.Empty);
    }

    void SkipFetch(string arg0)
    {
    }

    public bool SkipFetching { get; set; }

    void OnDestroy()
    {
        SysalinAPI.onPinFetch -= SetFromFetch;
        _scheduler.onSlotSelected -= SetDate;
    }

    /// <summary>
    /// Fetch results arrive for any pin; only the one shown is applied. SkipFetching is a one-shot
    /// flag: it drops a single result and then clears itself.
    /// </summary>
    void SetFromFetch(SysalinMarker obj)
    {
        if (obj.uuid != _currentMarker?.uuid)
        {
            return;
        }

        if (SkipFetching)
        {
            SkipFetching = false;
            return;
        }

        Set(obj);
    }

    /// <summary>
    /// lastVisit gets the creator id from the incoming object before the buffered local copy, if
    /// any, replaces it for display. Buffered edits win over server data for the inputs.
    /// </summary>
    public void Set(SysalinMarker marker)
    {
        lastVisit.text = marker.createUserId;

        if (ApiBuffer.TryGetMarker(marker.uuid, out SysalinMarker localMarker))
        {
            marker = localMarker;
        }

        UpdatePinData(marker);

        // Address lookup for markers without one; its result is not applied to the panel here.
        if (marker.GotAddress == false)
        {
            GeocodeAPI.UpdateAddressForMarker(marker);
        }
    }

    /// <summary>
    /// Called by the scheduler when a slot is picked; the date is written with the "MM-dd-yyyy"
    /// pattern and the hour through GetParsedTime.
    /// </summary>
    void SetDate(Day date)
    {
        appointmentDate.SetValue(date.date.ToString("MM-dd-yyyy"));
        appointmentTime.SetValue(date.hour.GetParsedTime());
    }

    /// <summary>
    /// Handles status dropdown changes. It resolves the selected code to a pin type. A blank code
    /// shows the default look and hides every sub-option row. Otherwise it shows only the matching
    /// row (compared case-insensitively), resets that row to "None" and shows the type's label,
    /// colour and icon.
    /// </summary>
    void SetType(int option)
    {
        if (_currentMarker == null)
        {
            return;
        }
        
        SkipFetch(string.Empty);

        // Option 0 first applies the default look; the type lookup below can still overwrite it.
        if (option == 0)
        {
            dataName.text = String.IsNullOrWhiteSpace(_currentMarker.label) ? "Unidentified" : _currentMarker.label;
            markerColor.color = Color.white;

            markerIcon.color = Color.gray;
            markerIcon.sprite = defaultSprite;
        }

        var type = SysalinAPI.TryGetPinTypeOrUnknown(status.GetValue());

        if (string.IsNullOrWhiteSpace(type.code))
        {
            dataName.text = string.IsNullOrWhiteSpace(_currentMarker.label) ? type.label : _currentMarker.label;
            markerColor.color = Color.white;

            markerIcon.color = Color.gray;
            markerIcon.sprite = defaultSprite;

            foreach (KeyValuePair<string, TMP_Dropdown_Modified> subdispositionDropdown in
                     pinSubdispositionDropdown)
            {
                subdispositionDropdown.Value.transform.parent.gameObject.SetActive(false);
            }

            return;
        }

        foreach (KeyValuePair<string, TMP_Dropdown_Modified> subdispositionDropdown in pinSubdispositionDropdown)
        {
            if (subdispositionDropdown.Key.Equals(type.code, StringComparison.OrdinalIgnoreCase))
            {
                subdispositionDropdown.Value.SetValue(0);
                subdispositionDropdown.Value.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                subdispositionDropdown.Value.transform.parent.gameObject.SetActive(false);
            }
        }

        dataName.text = type.label;
        markerColor.color = type.color;

        // A type without an image gets the default sprite tinted clear, which hides the icon.
        markerIcon.color = type.img ? Color.white : Color.clear;
        markerIcon.sprite = type.img ? type.img : defaultSprite;
    }

    /// <summary>
    /// Uses the zip passed in, not the zip input, and asks the scheduler for site survey slots; the
    /// assigned user's uuid is sent when that custom field exists, else an empty string.
    /// </summary>
    public void ShowSchedulerForSiteSurvey(string zip)
    {
        CustomField customField =
            customFields.FirstOrDefault(f => f.FieldId == _assignedCustomField);

        if (customField != null)
        {
            _scheduler.Show(customField.GetValue(), zip, "&type=Site%20Survey");
            return;
        }
        
        _scheduler.Show(string.Empty, zip, "&type=Site%20Survey");
    }

    /// <summary>
    /// Same as the site survey variant but takes the zip from the input and sends no type filter.
    /// </summary>
    public void ShowScheduler()
    {
        CustomField customField = customFields.FirstOrDefault(f => f.FieldId == _assignedCustomField);

        if (customField != null)
        {
            _scheduler.Show(customField.GetValue(), zip.Text);
            return;
        }
        
        _scheduler.Show(string.Empty, zip.Text);
    }

    /// <summary>
    /// Opens the panel in edit mode: the save button is shown and create is hidden. Blocked markers
    /// do not open at all.
    /// </summary>
    public void ShowMarkerData(SysalinMarker marker, bool skipFetch = false)
    {
        if (marker.block)
        {
            return;
        }

        IsActive = true;
        IsCreated = false;
        _currentMarker = marker;
        saveButton.SetActive(true);
        createButton.SetActive(false);
        
        // UpdatePinData keeps the current text when the marker value is blank, so these fields are
        // cleared first to stop values carrying over from the previously shown pin.
        address.Text = String.Empty;
        city.Text = String.Empty;
        county.Text = String.Empty;
        zip.Text = String.Empty;

        if (PlayerPrefs.HasKey("phoneCountryCode"))
        {
            phoneCountryCode.SetText(PlayerPrefs.GetString("phoneCountryCode"), false);
        }
        
        UpdatePinData(marker);

        lastVisit.text = string.Empty;

        // A fetch is started only when skipFetch is false and ApiBuffer holds no pending create or
        // update for this pin. Its result comes back through SetFromFetch.
        if (skipFetch == false &&
            ApiBuffer.HasCreateKey(marker.uuid) == false &&
            ApiBuffer.HasUpdateKey(marker.uuid) == false)
        {
            SkipFetching = false;
            StartCoroutine(SysalinAPI.FetchPinDetails(marker.uuid));
        }

        dataObject.Show();
    }

    public void OpenSolarDesignRequest()
    {
        SolarDesignRequestManager.Instance.Open(_currentMarker.uuid);
    }
    
    /// <summary>
    /// Fills every input from the marker; a null marker leaves the panel unchanged. It also rebinds
    /// the attachments, notes, forms and history buttons to this marker's uuid.
    /// </summary>
    void UpdatePinData(SysalinMarker marker)
    {
        if (marker == null)
        {
            return;
        }
        
        Reset();
        latitude.text = "LAT: " + marker.latitude.ToString(Helper.UsCulture);
        longitude.text = "LNG: " + marker.longitude.ToString(Helper.UsCulture);

        if (string.IsNullOrWhiteSpace(marker.createUserUuid) == false &&
            SysalinAPI.users.TryGetValue(marker.createUserUuid, out SysalinUser user))
        {
            owner.text = "Created by: " + user.label;
        }
        else
        {
            owner.text = "Created by: unknown";
        }
        
        firstName.Text = marker.firstname;
        lastName.Text = marker.lastname;
        address.Text = !string.IsNullOrWhiteSpace(marker.address1) ? marker.address1 : address.Text;
        city.Text = !string.IsNullOrWhiteSpace(marker.city) ? marker.city : city.Text;
        county.Text = !string.IsNullOrWhiteSpace(marker.county) ? marker.county : county.Text;
        zip.Text = !string.IsNullOrWhiteSpace(marker.zip) ? marker.zip : zip.Text;

        string markerState = marker.state;
        // A non-blank state of at most two characters is replaced by the full name from
        // Data.States.GetName when that name is non-blank. Longer text, or an abbreviation with no
        // known name, is shown as stored.
        state.Text = string.IsNullOrWhiteSpace(markerState) ? markerState : markerState.Trim().Length > 2 ? markerState : string.IsNullOrWhiteSpace(Data.States.GetName(markerState)) ? markerState : Data.States.GetName(markerState);

        // The stored phone is reduced to digits and reformatted, so punctuation saved in any style
        // displays the same way.
        phone.Text = Helper.OnlyNumbers(marker.phone).FormatPhone();

        appointmentDate.SetValue(string.IsNullOrWhiteSpace(marker.appointmnetDate)
            ? _noDate
            : marker.appointmnetDate);

        appointmentTime.SetValue(string.IsNullOrWhiteSpace(marker.appointmnetTime)
            ? _noTime
            : marker.appointmnetTime);

        // Also shows the matching sub-option row and selects the stored sub-option.
        SetPinType(marker.code, marker.status2);
        
        notes.Text = marker.notes;
        
        time.text = marker.createTime.ToLongDateString();

        // The assigned field is filled only when the marker has an assigned uuid, and is editable
        // only with AppConfig.CanAssign. All other fields are reset before customData fills them.
        foreach (CustomField customField in customFields)
        {
            if (customField.FieldId == _assignedCustomField &&
                string.IsNullOrWhiteSpace(marker.assignedUuid) == false)
            {
                customField.SetData(marker.assignedUuid);
                customField.SetInteractable(AppConfig.CanAssign);
            }
            else
            {
                customField.Reset();
            }
        }

        // The assigned key is skipped because the loop above already handled it; keys with no
        // matching field are ignored.
        foreach (KeyValuePair<string, string> field in marker.customData)
        {
            if (_assignedCustomField == field.Key)
            {
                continue;
            }
            
            CustomField customField =
                customFields.FirstOrDefault(f => f.FieldId == field.Key);

            if (customField == null)
            {
                continue;
            }
            
            customField.SetData(field.Value);
        }

        // Listeners are removed first so each button opens only the current pin. The uuid is
        // copied to a local so the lambdas keep this marker's id.
        _attachmentsButton.onClick.RemoveAllListeners();
        string uuid = marker.uuid;
        _attachmentsButton.onClick.AddListener(() =>
        {
            attachmentSection.Open(uuid);
        });
        
        _notessButton.onClick.RemoveAllListeners();
        _notessButton.onClick.AddListener(() =>
        {
            notesSection.Open(uuid);
        });
        
        _formsButton.onClick.RemoveAllListeners();
        _formsButton.onClick.AddListener(() =>
        {
            formsList.ShowAllForms(uuid);
        });
        
        _pinHistoryButton.onClick.RemoveAllListeners();
        _pinHistoryButton.onClick.AddListener(() =>
        {
            _pinHistoryController.Open(uuid);
        });
    }

    /// <summary>
    /// Copies inputs into the current marker. Most text inputs overwrite only when non-blank, so
    /// clearing a field in the panel keeps the old value. Custom fields, date and time are always
    /// written. The upload and close depend on _isPause and IsCreated.
    /// </summary>
    public void Save()
    {
        if (string.IsNullOrWhiteSpace(firstName.Text) == false)
        {
            _currentMarker.firstname = firstName.Text;
        }

        if (string.IsNullOrWhiteSpace(lastName.Text) == false)
        {
            _currentMarker.lastname = lastName.Text;
        }

        if (string.IsNullOrWhiteSpace(address.Text) == false)
        {
            _currentMarker.address1 = address.Text;
        }

        if (string.IsNullOrWhiteSpace(city.Text) == false)
        {
            _currentMarker.city = city.Text;
        }

        // The status choice is applied only while the status row is visible and the pin type text
        // is not "sold", ignoring case. SetPinType hides the row for codes missing from the
        // dropdown, so those codes survive a save.
        var pinType = SysalinAPI.TryGetPinTypeOrUnknown(status.GetValue());
        if (pinType != null && this.pinType.Text.ToLower() != "sold" &&
            status.transform.parent.gameObject.activeSelf)
        {
            _currentMarker.label = pinType.label;
            _currentMarker.code = pinType.code;
            _currentMarker.pinType = pinType;
        }

        // The sub-option is read from the dropdown registered for the marker's code; codes without
        // one store an empty string.
        _currentMarker.status2 = pinSubdispositionDropdown.ContainsKey(_currentMarker.code)
            ? pinSubdispositionDropdown[_currentMarker.code].GetValue()
            : string.Empty;

        if (string.IsNullOrWhiteSpace(state.Text) == false)
        {
            // Full state names longer than two characters are converted through
            // Data.States.GetAbbreviation before storing.
            _currentMarker.state = string.IsNullOrWhiteSpace(state.Text)
                ? state.Text
                : state.Text.Length > 2
                    ? Data.States.GetAbbreviation(state.Text)
                    : state.Text;
        }

        if (string.IsNullOrWhiteSpace(zip.Text) == false)
        {
            _currentMarker.zip = zip.Text;
        }

        if (string.IsNullOrWhiteSpace(county.Text) == false)
        {
            _currentMarker.county = county.Text;
        }

        if (string.IsNullOrWhiteSpace(notes.Text) == false)
        {
            _currentMarker.notes = notes.Text;
        }

        // Only digits are stored; input without any digit leaves the previous phone.
        string phoneNumber = Helper.OnlyNumbers(phone.Text);
        if (string.IsNullOrWhiteSpace(phoneNumber) == false)
        {
            _currentMarker.phone = phoneNumber;
        }

        // Every field's value is written, blank ones included, under its field id.
        foreach (CustomField customField in customFields)
        {
            _currentMarker.customData[customField.FieldId] = customField.GetValue();
        }

        _currentMarker.SetDate(appointmentDate.GetDate());
        _currentMarker.SetTime(appointmentTime.GetTime());

        CustomField assignedCustomField = customFields.FirstOrDefault(f => f.FieldId == _assignedCustomField);

        // Unity object truth test: false when no field with the assigned id exists.
        if (assignedCustomField)
        {
            _currentMarker.assignedUuid = assignedCustomField.GetValue();
        }

        if (_isPause)
        {
            return;
        }

        if (IsCreated == false)
        {
            _currentMarker.userLatitude = locaton.LastPosition.y;
            _currentMarker.userLongitude = locaton.LastPosition.x;

            // The upload runs as a coroutine and the event fires right after it starts, not after
            // it finishes.
            StartCoroutine(SysalinAPI.UpdatePin(_currentMarker));
            
            InvokeSave(_currentMarker);
        }

        Back();
    }

    public void InvokeSave(SysalinMarker marker)
    {
        OnMarkerSave?.Invoke(marker);
    }

    /// <summary>
    /// Closes the panel and clears the active and edit flags; _currentMarker is kept.
    /// </summary>
    public void Back()
    {
        dataObject.Hide();
        IsActive = false;
        IsEdit = false;
    }

    /// <summary>
    /// Directions use coordinates when the marker has no street address, passed as (longitude,
    /// latitude) in x and y; otherwise they use zip, city and street.
    /// </summary>
    public void Route()
    {
        if (string.IsNullOrWhiteSpace(_currentMarker.address1))
        {
            NativeAccess.SetDirectionCoords(new Vector2((float) _currentMarker.longitude,
                (float) _currentMarker.latitude));
        }
        else
        {
            NativeAccess.SetDirection(_currentMarker.zip, _currentMarker.city, _currentMarker.address1);
        }
    }

    /// <summary>
    /// Places a custom field in the same container as the notes row and resets the scale changed by
    /// reparenting. The notes row is then moved last so it stays below every custom field.
    /// </summary>
    public void AddCustomField(CustomField customField)
    {
        customField.transform.SetParent(notes.transform.parent.parent);
        customField.transform.localScale = Vector3.one;
        customFields.Add(customField);
        
        if (customField.IsEmail)
        {
            customField.OnActionClick += SendEmail;
        }

        notes.transform.parent.SetAsLastSibling();
    }

    /// <summary>
    /// Opens the panel in create mode with the create button shown; unlike ShowMarkerData it never
    /// fetches details and ignores the block flag.
    /// </summary>
    public void InsertMarkerData(SysalinMarker marker)
    {
        IsCreated = false;
        IsActive = true;
        saveButton.SetActive(false);
        createButton.SetActive(true);

        address.Text = string.Empty;
        city.Text = string.Empty;
        county.Text = string.Empty;
        zip.Text = string.Empty;

        _currentMarker = marker;
        
        if (PlayerPrefs.HasKey("phoneCountryCode"))
        {
            phoneCountryCode.SetText(PlayerPrefs.GetString("phoneCountryCode"), false);
        }
        
        UpdatePinData(marker);

        lastVisit.text = string.Empty;

        dataObject.Show();
    }

    /// <summary>
    /// With IsCreated set, Save updates the marker and closes the panel without uploading or
    /// raising OnMarkerSave.
    /// </summary>
    public void Create()
    {
        IsCreated = true;
        Save();
    }

    /// <summary>
    /// Dials the digits of the phone input; input without digits does nothing.
    /// </summary>
    public void Call()
    {
        string phoneNumber = Helper.OnlyNumbers(phone.Text);

        if (string.IsNullOrWhiteSpace(phoneNumber))
        {
            return;
        }

        NativeAccess.StartCall(phoneNumber);
    }

    /// <summary>
    /// Uses the first custom field flagged as email as the only recipient; with no such field
    /// nothing happens.
    /// </summary>
    public void SendEmail()
    {
        var sendEmailTo = customFields.FirstOrDefault(d => d.IsEmail);

        if (sendEmailTo == false)
        {
            return;
        }

        var to = new[] {sendEmailTo.GetValue()};

        NativeAccess.ShareEmail(to, null, null, null);
    }

    public void SendSms()
    {
        string phoneNumber = Helper.OnlyNumbers(phone.Text);

        if (String.IsNullOrWhiteSpace(phoneNumber))
        {
            return;
        }

        NativeAccess.SendSms(phoneNumber);
    }

    /// <summary>
    /// Puts the stored pin type on screen. A blank code selects the first status entry. A code
    /// found in the status dropdown selects it. Any other code hides the dropdown and shows the
    /// type's label as read-only text, replaced by the sub-disposition when one matches. Then only
    /// the matching sub-option row is shown.
    /// </summary>
    public void SetPinType(string code, string subPinCode)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            status.SetValue(0);
            status.transform.parent.gameObject.SetActive(true);
            pinType.transform.parent.gameObject.SetActive(false);
            SetType(0);
        }
        else if (status.ContainsValue(code))
        {
            status.SetValue(code);
            status.transform.parent.gameObject.SetActive(true);
            pinType.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            //pin code doesn't exists, so display text
            var type = SysalinAPI.TryGetPinTypeOrUnknown(code);
            if (type != null)
            {
                if (string.IsNullOrWhiteSpace(subPinCode) == false)
                {
                    var subPin = type.GetSubDisposition(subPinCode);
                    if (subPin != null)
                    {
                        type = subPin;
                    }
                }
                dataName.text = type.label;
                markerColor.color = type.color;

                markerIcon.color = type.img ? Color.white : Color.clear;
                markerIcon.sprite = type.img ? type.img : defaultSprite;
                status.transform.parent.gameObject.SetActive(false);
                pinType.SetText(type.label);
                pinType.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                Debug.Log(code);
                status.SetValue(0);
                status.transform.parent.gameObject.SetActive(true);
                pinType.transform.parent.gameObject.SetActive(false);
            }
        }

        // Row matching uses Helper.AreEqualStrings on the code. The matching row gets the stored
        // sub-option, or index 0 ("None") when none is stored.
        TMP_Dropdown_Modified activeTmpDropdown = null;
        foreach (KeyValuePair<string, TMP_Dropdown_Modified> subdispositionDropdown in
                 pinSubdispositionDropdown)
        {
            if (Helper.AreEqualStrings(code, subdispositionDropdown.Key))
            {
                activeTmpDropdown = subdispositionDropdown.Value;
                subdispositionDropdown.Value.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                subdispositionDropdown.Value.transform.parent.gameObject.SetActive(false);
            }
        }

        if (activeTmpDropdown != null)
        {
            if (!string.IsNullOrWhiteSpace(subPinCode))
            {
                activeTmpDropdown.SetValue(subPinCode);
            }
            else
            {
                activeTmpDropdown.SetValue(0);
            }
        }
    }

    /// <summary>
    /// Return with pin saved state
    /// </summary>
    /// <returns></returns>
    public SysalinMarker GetSave()
    {
        // The flag makes Save stop after applying the inputs, so the returned marker holds the
        // panel's current values without an upload, event or close.
        _isPause = true;
        Save();
        _isPause = false;

        return _currentMarker;
    }
}
