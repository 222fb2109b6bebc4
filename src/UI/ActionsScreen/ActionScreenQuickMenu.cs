/*
 * Drives the quick-menu card on the action screen. It loads a customer or job by uuid and shows
 * either a CRM card (pin type, deal stage, follow-ups, appointment) or a job card (check-in
 * status, site survey, paged notes with @-mentions). Loading is event driven: FetchCustomer and
 * FetchJob start coroutines that wait while ApiBuffer still holds a marker for the uuid. One-shot
 * handlers for the customer, job and pin events then unsubscribe themselves and chain into SetUI.
 * _cardData is the shared snapshot that DoPinNeedUpdateCall and DoSettingsNeedUpdateCall compare
 * against the inputs when Save runs. Initialize runs from both Awake and SetUI, and _isInit keeps
 * it to one run, so dropdown options exist before any card is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using API;
using CustomDropdown;
using Scheduler;
using SimpleJSON;
using Sysalin;
using SuperScrollView;
using TMPro;
using UnityEngine;
using Utils;

using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace UI.ActionsScreen
{
    public class ActionScreenQuickMenu : MonoBehaviour
    {
        /// <summary>
        /// Source of ActionLoader (used by Save), ActionFeatureButtons (the design request button)
        /// and LastZip (passed to the schedulers).
        /// </summary>
        [SerializeField] private ActionScreen _actionScreen;
        /// <summary>
        /// Receives the edited pin through InvokeSave when Save detects a pin type or appointment
        /// change on the CRM card.
        /// </summary>
        [SerializeField] private MarkerData _markerData;

        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _addressText;

        /// <summary>
        /// Shown while waiting on the buffer, fetching, or loading notes; _loadingObjectText
        /// switches between "waiting for network..." and "loading...".
        /// </summary>
        [Space(10.0f)]
        [SerializeField] private GameObject _loadingObject;
        [SerializeField] private GameObject _customerNotFoundObject;
        [SerializeField] private GameObject _saveButton;
        [SerializeField] private TMP_Text _loadingObjectText;
        
        [Space(10.0f)]
        [SerializeField] private TMP_Dropdown_Modified _pinTypeDropdown;
        [SerializeField] private TMP_Dropdown _dealStageDropdown;
        [SerializeField] private TMP_Dropdown _followUpStatusDropdown;
        [SerializeField] private TMP_InputField _jobStatusInputField;

        [Space(10.0f)]
        [SerializeField] private MainScheduler _scheduler; 
        [SerializeField] private DateInput _appointmentDateInput;
        [SerializeField] private TimeInput _appointmentTimeInput;
        [SerializeField] private DateInput _appointmentFollowUpDateInput;
        [SerializeField] private TimeInput _appointmentFollowUpTimeInput;
        [SerializeField] private DateInput _callFollowUpDateInput;
        [SerializeField] private TimeInput _callFollowUpTimeInput;
        /// <summary>
        /// Check-in type last shown by SetCurrentStatus or picked by the user; Save sends its value
        /// when _isDropDownValueChanged is set.
        /// </summary>
        private SysalinJobCheckInType _currentSelectedJobCheckInType = null;
        /// <summary>
        /// Set only by a user pick in OnCheckinDropdownValueChanged, and cleared after programmatic
        /// selection and after Save sends the status.
        /// </summary>
        private bool _isDropDownValueChanged = false;
        private List<SysalinJobCheckInType> _checkInTypes = new List<SysalinJobCheckInType>();
        private List<SysalinNotes> _notesList = new List<SysalinNotes>();
        private List<SysalinPinType> _listOfPinType = new List<SysalinPinType>();
        /// <summary>
        /// DateTime.MinValue means no site survey slot was picked since the card was enabled; Save
        /// then skips the site survey update.
        /// </summary>
        DateTime _selectedSiteSurveyDateTime = DateTime.MinValue;
        
        [Space(10.0f)]
        [Header("Job Card")]
        [SerializeField] private GameObject _siteSurveyObject;
        [SerializeField] private DateInput _siteSurveyDateInput;
        [SerializeField] private TimeInput _siteSurveyTimeInput;
        [SerializeField] private LoopListView2 _loopListView2;
        [SerializeField] private TMP_Dropdown checkinDropdown;
        [SerializeField] private TMP_InputField jobCardjobStatus;
        [SerializeField] private AdvancedInputField notesInputField;
        [SerializeField] private UnityEngine.UI.Button saveNoteButton;
        [SerializeField] private Notification notificationUI;
        [SerializeField] private GameObject jobcardUI;
        [SerializeField] private GameObject crmCardUI;
        [SerializeField] private GroupCheckinController groupCheckinController;
        [SerializeField] private GameObject groupCheckinButton;
        [SerializeField] private UserMultiPicker users;
        [SerializeField] private UndoCardController undoCardController;

        
        /// <summary>
        /// Keeps OnGetItemByIndex to one next-page request at a time.
        /// </summary>
        private bool _isNewDataLoading = false;
        /// <summary>
        /// Card snapshot kept by Save and DiscardChanges; the fetch coroutines pass it to SetUI
        /// when the same uuid is reopened while ApiBuffer holds its marker.
        /// </summary>
        PreviewCardData _lastPreviewCardData = null;
        PreviewCardData _cardData = null;
        string _uuid;
        string _jobUuid;
        bool _isInit = false;
        /// <summary>
        /// False after a failed fetch; Save and DiscardChanges then drop the cached card and the
        /// remembered uuid instead of saving.
        /// </summary>
        bool _doHaveCustomerData = false;
        /// <summary>
        /// Pin type implied by the deal stage the user picked; Save uses it so that "sold"
        /// overrides the pin dropdown.
        /// </summary>
        SysalinPinType _currentSelectedPinType = null;
        /// <summary>
        /// Ids of users or teams mentioned in the note being typed; sent with AddNote and pruned as
        /// mentions are removed from the text.
        /// </summary>
        List<string> userMentioned = new List<string>();
        /// <summary>
        /// Previous note text, compared in TrackUserSelection to tell typing from deleting.
        /// </summary>
        string _oldText;
        /// <summary>
        /// Chooses which branch Save takes: job check-in and site survey, or CRM pin and settings.
        /// </summary>
        public bool jobCardEnabled = false;
        private ActionScreenLoader _loader;

        private void Awake()
        {
            Initialize();
        }

        private void OnEnable()
        {
            // Clears picks from the previous opening so Save doesn't resend a stale site survey
            // slot or check-in type.
            _selectedSiteSurveyDateTime = DateTime.MinValue;
            _currentSelectedJobCheckInType = null;
        }

        private void OnDisable()
        {
        }

        
        private void OnDestroy()
        {
            // Matches the subscription made in InitiateJobCard.
            users.OnSelectionClose -= Selected;
        }

        public string GetUuid()
        {
            return _uuid;
        }
        
        public string GetJobUuid()
        {
            return _jobUuid;
        }

        private void Initialize()
        {
            if (_isInit) return;
            _isInit = true;
            _loader = _actionScreen.ActionLoader;
            CreatePinTypeOptions();
            // Follow-up status options arrive through a callback, so until it runs the follow-up
            // dropdown keeps whatever options it had.
            StartCoroutine(SysalinPreviewCardAPI.GetJobStatusOptions(CreateFollowUpDropdownOptions));
            CreateDealStageDropdownOptions();
            // Removing listeners first stops repeated hookups from stacking handlers.
            checkinDropdown.onValueChanged.RemoveAllListeners();
            checkinDropdown.onValueChanged.AddListener(OnCheckinDropdownValueChanged);
            
        }

        /// <summary>
        /// Puts every input back to its default: index 0 on the dropdowns, "None" for job status,
        /// and blank dates and times. Appointment and site survey inputs are locked when
        /// AppConfig.ForceCalenderScheduler is set, so their values can only come from the
        /// scheduler callbacks.
        /// </summary>
        private void ResetUI()
        {
            _currentSelectedPinType = null;
            
            _saveButton.SetActive(false);

            _pinTypeDropdown.value = 0;
            _followUpStatusDropdown.value = 0;
            _dealStageDropdown.value = 0;
            _jobStatusInputField.text = "None";
            jobCardjobStatus.text = "None";
            
            _appointmentDateInput.SetValue("");
            _appointmentTimeInput.SetValue("");
            _appointmentFollowUpDateInput.SetValue("");
            _appointmentFollowUpTimeInput.SetValue("");
            _callFollowUpDateInput.SetValue("");
            _callFollowUpTimeInput.SetValue("");
            _siteSurveyDateInput.SetValue("");
            _siteSurveyTimeInput.SetValue("");

            _appointmentDateInput.SetLocked(AppConfig.ForceCalenderScheduler);
            _appointmentTimeInput.SetLocked(AppConfig.ForceCalenderScheduler);
            _siteSurveyDateInput.SetLocked(AppConfig.ForceCalenderScheduler);
            _siteSurveyTimeInput.SetLocked(AppConfig.ForceCalenderScheduler);
        }
        
        public void FetchCustomer(string uuid)
        {
            _uuid = uuid;

            // The object is activated first because Unity can't start a coroutine on an inactive
            // GameObject.
            gameObject.SetActive(true);
            StartCoroutine(FetchCustomerCoroutine(_uuid));
        }

        private IEnumerator FetchCustomerCoroutine(string uuid)
        {
            _loadingObject.SetActive(false);
            _customerNotFoundObject.SetActive(false);

            // The design request button stays hidden until OnCustomerFetched knows whether a
            // customer exists.
            _actionScreen.ActionFeatureButtons.SetDesignRequestActiveStatus(false);
            
            // While ApiBuffer still holds a marker for this uuid, shows the waiting message and
            // polls once a second before fetching.
            while (ApiBuffer.TryGetMarker(uuid, out _))
            {
                _loadingObjectText.text = "waiting for network...";
                _loadingObject.SetActive(true);
                yield return new WaitForSeconds(1.0f);
            }
            
            // Subscribed before the request starts so the callback can't be missed;
            // OnCustomerFetched removes itself.
            SysalinAPI.onCustomerFetch += OnCustomerFetched;
            _loadingObjectText.text = "loading...";
            _loadingObject.SetActive(true);
            if (SysalinPreviewCardAPI.PreviousPreviewCardUUID == uuid && ApiBuffer.TryGetMarker(uuid, out SysalinMarker _))
            {
                if ((_lastPreviewCardData == null) || (_lastPreviewCardData.Pin == null)) yield return null;
                SetUI(_lastPreviewCardData);
                yield return null;
            }
            // Remembers the uuid so that reopening the same card can be recognised above.
            SysalinPreviewCardAPI.PreviousPreviewCardUUID = uuid;
            yield return SysalinAPI.FetchCustomerDetails(_uuid);
        }

        /// <summary>
        /// Handles the customer fetch. A null customer hides both cards, shows the not-found
        /// message and resets the inputs. Otherwise it builds a fresh _cardData and fills the
        /// header, then branches: a customer with a job uuid goes to the job card, and any other
        /// customer goes to the CRM card and requests the pin.
        /// </summary>
        private void OnCustomerFetched(SysalinCustomer customer)
        {
            SysalinAPI.onCustomerFetch -= OnCustomerFetched;
            // Enabled only when a customer came back and the "Design Request" feature flag is on.
            _actionScreen.ActionFeatureButtons.SetDesignRequestActiveStatus(customer != null && AppConfig.FeatureStates["Design Request"]);

            if (customer == null)
            {
                _loadingObject.SetActive(false);
                _customerNotFoundObject.SetActive(true);
                _doHaveCustomerData = false;

                crmCardUI.SetActive(false);
                jobcardUI.SetActive(false);

                ResetUI();
                return;
            }
            _doHaveCustomerData = true;


            _cardData = new PreviewCardData();
            _cardData.Uuid = _uuid;
            _cardData.Customer = customer;

            SysalinPreviewCardAPI.SelectedCustomerUuid = customer.uuid;

            _nameText.text = _cardData.Customer.name;
            string subStr = GetSubTitle();

            // The address line is replaced only when it is blank, shorter than the new subtitle,
            // or doesn't contain the customer address ignoring case. For example, an existing "12
            // Main St,Springfield" with subtitle "12 Main St" is 22 characters long, not shorter,
            // and contains the address, so it is kept.
            if (string.IsNullOrWhiteSpace(_addressText.text) || _addressText.text.Length < subStr.Length ||
                _addressText.text.Contains(_cardData.Customer.address, StringComparison.InvariantCultureIgnoreCase) ==
                false)
                _addressText.text = subStr;

            _jobUuid = customer.job_uuid;

            _cardData.JobUuid = customer.job_uuid;
            _cardData.JobStatus = customer.job_status;
            _cardData.DealStage = customer.appt_status;
            _cardData.FollowUpStatus = customer.followup_stage;

            // Job path: clears the site survey inputs, requests job details, shows the job card
            // and loads check-in status and notes. It returns before the pin fetch, so SetUI isn't
            // reached from this path.
            if (!string.IsNullOrEmpty(_cardData.JobUuid))
            {
                _siteSurveyDateInput.SetValue("");
                _siteSurveyTimeInput.SetValue("");
                SysalinAPI.onJobFetch += OnSiteSurveyFetched;
                SysalinPreviewCardAPI.SelectedJobUuid = _cardData.JobUuid;
#pragma warning disable CS0618
                StartCoroutine(SysalinAPI.FetchJobDetails(_cardData.JobUuid));
#pragma warning restore CS0618
                EnableJobCardCardUI();
                StartCoroutine(LoadPunchClockAndNotes());
                groupCheckinButton.SetActive(true);
                jobCardEnabled = true;
                jobCardjobStatus.text = string.IsNullOrWhiteSpace(_cardData.JobStatus) ? "None" : _cardData.JobStatus;
                return;
            }

            EnableCRMCardUI();
            groupCheckinButton.SetActive(false);
            jobCardEnabled = false;

            // Follow-up strings are parsed only when non-blank; otherwise the card keeps its
            // default values, and SetUI leaves those inputs empty.
            if (!string.IsNullOrWhiteSpace(customer.apptFollowUp.Trim()))
                _cardData.FollowUpDateTime = GetDateTime(customer.apptFollowUp);

            if (!string.IsNullOrWhiteSpace(customer.callFollowUp.Trim()))
                _cardData.CallFollowUpDateTime = GetDateTime(customer.callFollowUp);

            // Chains to OnPinFetch, which finishes the appointment time and calls SetUI.
            SysalinAPI.onPinFetch += OnPinFetch;
            StartCoroutine(SysalinAPI.FetchPinDetails(_uuid));
        }

        /// <summary>
        /// Runs from the job fetch event and also directly from OnJobFetched. Removing a handler
        /// that isn't subscribed is a no-op for C# events, so the direct call is harmless. A
        /// DateTime.MinValue site survey means none is set, and the inputs are left as they are.
        /// </summary>
        private void OnSiteSurveyFetched(SysalinCustomer job)
        {
            SysalinAPI.onJobFetch -= OnSiteSurveyFetched;

            if (job.SiteSurveyDateTime != DateTime.MinValue)
            {
                if (_cardData != null)
                {
                    _cardData.SiteSurveyDateTime = job.SiteSurveyDateTime;
                }

                _siteSurveyDateInput.SetValue(job.SiteSurveyDateTime.Date);
                _siteSurveyTimeInput.SetValue(job.SiteSurveyDateTime);
            }
        }

        #region Job Card

        /// <summary>
        /// The job object is already available, so no customer request is made. _uuid starts as the
        /// job uuid and is switched to the customer uuid in OnJobFetched, while _jobUuid keeps the
        /// job uuid.
        /// </summary>
        public void FetchJob(SysalinCustomer job)
        {
            _uuid = job.uuid;
            _jobUuid = job.uuid;

            gameObject.SetActive(true);
            StartCoroutine(FetchJobCoroutine(job));
        }

        /// <summary>
        /// Same wait-then-load sequence as FetchCustomerCoroutine, but it ends by handing the given
        /// job straight to OnJobFetched instead of fetching.
        /// </summary>
        private IEnumerator FetchJobCoroutine(SysalinCustomer job)
        {
            _loadingObject.SetActive(false);
            _customerNotFoundObject.SetActive(false);

            _actionScreen.ActionFeatureButtons.SetDesignRequestActiveStatus(false);

            while (ApiBuffer.TryGetMarker(job.uuid, out _))
            {
                _loadingObjectText.text = "waiting for network...";
                _loadingObject.SetActive(true);
                yield return new WaitForSeconds(1.0f);
            }

            _loadingObjectText.text = "loading...";
            _loadingObject.SetActive(true);
            if (SysalinPreviewCardAPI.PreviousPreviewCardUUID == job.uuid && ApiBuffer.TryGetMarker(job.uuid, out SysalinMarker _))
            {
                if ((_lastPreviewCardData == null) || (_lastPreviewCardData.Pin == null)) yield return null;
                SetUI(_lastPreviewCardData);
                yield return null;
            }
            SysalinPreviewCardAPI.PreviousPreviewCardUUID = job.uuid;

            OnJobFetched(job);
        }

        /// <summary>
        /// Fills the card from a job object. Unlike the customer job path, it also parses
        /// follow-ups and requests the pin, so SetUI runs for these cards too. The design request
        /// button depends only on a non-null customer, not on the feature flag.
        /// </summary>
        private void OnJobFetched(SysalinCustomer customer)
        {
            _actionScreen.ActionFeatureButtons.SetDesignRequestActiveStatus(customer != null);

            if (customer == null)
            {
                _loadingObject.SetActive(false);
                _customerNotFoundObject.SetActive(true);
                _doHaveCustomerData = false;

                crmCardUI.SetActive(false);
                jobcardUI.SetActive(false);
                
                ResetUI();
                return;
            }

            _doHaveCustomerData = true;

            _cardData = new PreviewCardData();
            // Notes and the pin fetch below use _uuid, so it must hold the customer uuid from here
            // on.
            _uuid = customer.customerUuid;
            _cardData.Uuid = _uuid;
            _cardData.JobUuid = _jobUuid;
            _cardData.Customer = customer;

            SysalinPreviewCardAPI.SelectedCustomerUuid = _uuid;

            
            _nameText.text = _cardData.Customer.name;
            string subStr = GetSubTitle();

            if (string.IsNullOrWhiteSpace(_addressText.text) || _addressText.text.Length < subStr.Length ||
                _addressText.text.Contains(_cardData.Customer.address, StringComparison.InvariantCultureIgnoreCase) ==
                false)
                _addressText.text = subStr;

            // Replaces the JobUuid assigned above with the job's own job_uuid field.
            _cardData.JobUuid = customer.job_uuid;
            _cardData.JobStatus = customer.job_status;
            _cardData.DealStage = customer.appt_status;
            _cardData.FollowUpStatus = customer.followup_stage;

            SysalinPreviewCardAPI.SelectedJobUuid = _cardData.JobUuid;
            // The site survey is taken straight from the job object rather than from a fetch
            // event.
            OnSiteSurveyFetched(customer);

            Debug.Log("UUID" + _cardData.JobUuid);
            jobCardEnabled = true;

            EnableJobCardCardUI();
            
            StartCoroutine(LoadPunchClockAndNotes());
            
            groupCheckinButton.SetActive(true);

            if (!string.IsNullOrWhiteSpace(customer.apptFollowUp.Trim()))
                _cardData.FollowUpDateTime = GetDateTime(customer.apptFollowUp);

            if (!string.IsNullOrWhiteSpace(customer.callFollowUp.Trim()))
                _cardData.CallFollowUpDateTime = GetDateTime(customer.callFollowUp);

            SysalinAPI.onPinFetch += OnPinFetch;
            StartCoroutine(SysalinAPI.FetchPinDetails(_uuid));
        }

        /// <summary>
        /// Runs the job summary request and then the notes load one after the other, and hides the
        /// loader when both have finished. The summary callbacks fill the check-in options, the
        /// current status through a lookup in _checkInTypes, and the undo card's next status.
        /// </summary>
        private IEnumerator LoadPunchClockAndNotes()
        {
            _loadingObject.SetActive(true);
            yield return StartCoroutine(SysalinPreviewCardAPI.SendGetJobSummaryAPI(_cardData.JobUuid,
                OnCurrentStatusReceived, OnNextStatusRecieved, OnOptionsReceived));
            
            yield return StartCoroutine(InitializeNotes());

            _loadingObject.SetActive(false);
        }
        
        /// <summary>
        /// Needs _cardData from a completed fetch.
        /// </summary>
        public void OpenGroupCheckin()
        {
            groupCheckinController.OpenGroupCheckin(_cardData.JobUuid);
        }

        
        #endregion

        
        /// <summary>
        /// Stores the fetched pin and builds AppointmentDateTime from the customer's date string
        /// plus an optional time string. If the time doesn't parse, TryParse yields TimeSpan.Zero
        /// and the date stays at midnight. A time of "14:30" adds 14 hours 30 minutes to the date.
        /// </summary>
        private void OnPinFetch(SysalinMarker marker)
        {
            SysalinAPI.onPinFetch -= OnPinFetch;
            _cardData.Pin = marker;

            if (!string.IsNullOrWhiteSpace(_cardData.Customer.AppointmentDate.Trim()))
            {
                _cardData.AppointmentDateTime = GetDateTime(_cardData.Customer.AppointmentDate).Date;

                if (!string.IsNullOrWhiteSpace(_cardData.Customer.AppointmentTime))
                {
                    TimeSpan.TryParse(_cardData.Customer.AppointmentTime, out var parseTime);
                    _cardData.AppointmentDateTime = _cardData.AppointmentDateTime.Add(parseTime);
                }
            }

            SetUI(_cardData);
        }
        
        /// <summary>
        /// Shows a card: it ensures the options exist, clears the inputs, then copies each stored
        /// value in. Dates and times equal to PreviewCardData.DefaultDateTime stay blank. It also
        /// adopts the given data as _cardData, which is how the cached _lastPreviewCardData becomes
        /// current again.
        /// </summary>
        private void SetUI(PreviewCardData data)
        {
            Initialize();
            ResetUI();

            _cardData = data;

            _dealStageDropdown.value = GetIndexByName(_dealStageDropdown, data.DealStage);
            // An unknown pin label falls back to index 0.
            int pinTypeIndex = GetIndexOfPin(data.Pin.pinType.label);
            _pinTypeDropdown.SetValue(pinTypeIndex != -1 ? pinTypeIndex : 0);
            _followUpStatusDropdown.value = GetIndexByName(_followUpStatusDropdown, data.FollowUpStatus);

            _jobStatusInputField.text = String.IsNullOrWhiteSpace(data.JobStatus) ? "None" : data.JobStatus;
            jobCardjobStatus.text = String.IsNullOrWhiteSpace(data.JobStatus) ? "None" : data.JobStatus;

            // Cleared so that Save reads the pin dropdown unless the user changes the deal stage
            // after loading.
            _currentSelectedPinType = null;
            if (_cardData.AppointmentDateTime != PreviewCardData.DefaultDateTime)
            {
                _appointmentDateInput.SetValue(_cardData.AppointmentDateTime);
                _appointmentTimeInput.SetValue(_cardData.AppointmentDateTime);
            }

            if (_cardData.FollowUpDateTime != PreviewCardData.DefaultDateTime)
            {
                _appointmentFollowUpDateInput.SetValue(_cardData.FollowUpDateTime);
                _appointmentFollowUpTimeInput.SetValue(_cardData.FollowUpDateTime);

            }

            if (_cardData.CallFollowUpDateTime != PreviewCardData.DefaultDateTime)
            {
                _callFollowUpDateInput.SetValue(_cardData.CallFollowUpDateTime);
                _callFollowUpTimeInput.SetValue(_cardData.CallFollowUpDateTime);
            }

            // The site survey is treated as unset at either DateTime.MinValue or DefaultDateTime.
            if (_cardData.SiteSurveyDateTime != DateTime.MinValue && _cardData.SiteSurveyDateTime != PreviewCardData.DefaultDateTime)
            {
                _siteSurveyDateInput.SetValue(_cardData.SiteSurveyDateTime.Date);
                _siteSurveyTimeInput.SetValue(_cardData.SiteSurveyDateTime);
            }

            _loadingObject.SetActive(false);
            _saveButton.SetActive(true);
        }

        /// <summary>
        /// Without customer data, it forgets the cached card and uuid. On a job card it sends a
        /// changed check-in status, then a newly picked site survey time if it differs from the
        /// stored one; both of these returns skip the rest. On a CRM card it saves the pin first
        /// when needed, then copies the settings into _cardData when needed, caches the card and
        /// always calls SaveChanges.
        /// </summary>
        public void Save()
        {
            if (!_doHaveCustomerData)
            {
                _lastPreviewCardData = null;
                SysalinPreviewCardAPI.PreviousPreviewCardUUID = "";
                return;
            }

            if (jobCardEnabled)
            {
                if (_isDropDownValueChanged)
                {
                    Debug.Log("Inside _isDropDownValueChanged in Save");
                    _isDropDownValueChanged = false;
                    _loader.SaveJobStatus(_currentSelectedJobCheckInType.value, _cardData.JobUuid);
                }

                if (!string.IsNullOrWhiteSpace(SysalinPreviewCardAPI.SelectedJobUuid) && _cardData != null)
                {
                    
                    // No site survey slot was picked since enabling, so there is nothing more to
                    // send.
                    if (_selectedSiteSurveyDateTime == DateTime.MinValue)
                        return;

                    if (_selectedSiteSurveyDateTime != _cardData.SiteSurveyDateTime)
                    {
                        _loader.UpdateSiteSurveyDateTime(_selectedSiteSurveyDateTime);
                        return;
                    }
                }
            }

            else
            {
                if (DoPinNeedUpdateCall())
                {
                    // The date comes from the date input and the time of day from the time input,
                    // so date D with time 09:15 gives D at 09:15.
                    _cardData.AppointmentDateTime = _appointmentDateInput.GetDate().Date.Add(_appointmentTimeInput.GetTime().TimeOfDay);
                    _cardData.IsRequirePinUpdate = true;
                    string pinTypeLabel = "";
                    if (_currentSelectedPinType != null)
                    {
                        // A "sold" pin type coming from the deal stage wins over the pin dropdown;
                        // any other deal-stage pin type defers to the dropdown.
                        pinTypeLabel = _currentSelectedPinType.label.ToLower() == "sold" ? _currentSelectedPinType.label : _pinTypeDropdown.GetValue();
                    }
                    else
                    {
                        pinTypeLabel = _pinTypeDropdown.GetValue();
                    }

                    SysalinPinType pinType = SysalinAPI.TryGetPinTypeOrUnknown(pinTypeLabel);

                    // Pin fields are copied only when the resolved type has a code; otherwise the
                    // pin keeps its old type and only its date and time change.
                    if (!string.IsNullOrWhiteSpace(pinType.code))
                    {
                        _cardData.Pin.label = pinType.label;
                        _cardData.Pin.code = pinType.code;
                        _cardData.Pin.pinType = pinType;
                    }

                    _cardData.Pin.SetDate(_cardData.AppointmentDateTime.Date);
                    _cardData.Pin.SetTime(_cardData.AppointmentDateTime);

                    _markerData.InvokeSave(_cardData.Pin);
                }

                if (DoSettingsNeedUpdateCall())
                {
                    _cardData.IsRequireSettingsUpdate = true;
                    _cardData.JobStatus = _jobStatusInputField.text;
                    _cardData.JobStatus = jobCardjobStatus.text;
                    _cardData.FollowUpStatus = _followUpStatusDropdown.options[_followUpStatusDropdown.value].text;
                    _cardData.DealStage = _dealStageDropdown.options[_dealStageDropdown.value].text;
                    _cardData.AppointmentDateTime = _appointmentDateInput.GetDate().Date.Add(_appointmentTimeInput.GetTime().TimeOfDay);
                    _cardData.FollowUpDateTime = _appointmentFollowUpDateInput.GetDate().Date.Add(_appointmentFollowUpTimeInput.GetTime().TimeOfDay);
                    _cardData.CallFollowUpDateTime = _callFollowUpDateInput.GetDate().Date.Add(_callFollowUpTimeInput.GetTime().TimeOfDay);
                }

                // Cached so that reopening the same uuid can show this state again.
                _lastPreviewCardData = _cardData;

                _loader.SaveChanges(_cardData);
            }
            
        }

        /// <summary>
        /// Drops the unsaved note text and keeps the current card as the cached snapshot; other
        /// inputs are rebuilt from it by the next SetUI.
        /// </summary>
        public void DiscardChanges()
        {
            if (!_doHaveCustomerData)
            {
                _lastPreviewCardData = null;
                SysalinPreviewCardAPI.PreviousPreviewCardUUID = "";
                return;
            }

            notesInputField.SetText(string.Empty, false);

            _lastPreviewCardData = _cardData;
        }

        /// <summary>
        /// Maps the picked deal stage text to a pin type. For "sold", "set" and "not interested"
        /// (compared ignoring case) it also moves the pin dropdown to that type, or to index 0 when
        /// the type isn't in the list.
        /// </summary>
        public void OnDealStageChange(int index)
        {
            SysalinPinType pinType = SysalinAPI.TryGetPinTypeOrUnknown(_dealStageDropdown.options[index].text);

            if (pinType == null)
            {
                _currentSelectedPinType = null;
                return;
            }

            _currentSelectedPinType = pinType;

            if (_currentSelectedPinType.label.ToLower() == "sold" ||
                _currentSelectedPinType.label.ToLower() == "set" ||
                _currentSelectedPinType.label.ToLower() == "not interested")
            {
                int pinTypeIndex = GetIndexOfPin(_currentSelectedPinType.label);
                _pinTypeDropdown.SetValue(pinTypeIndex != -1 ? pinTypeIndex : 0);
            }


        }

        /// <summary>
        /// Only pin types that aren't hidden and have a label become options, and the dropdown
        /// items are created in the same order as _listOfPinType.
        /// </summary>
        private void CreatePinTypeOptions()
        {
            foreach (var pinType in SysalinAPI.pinTypes
                         .Where(p => !p.hide && !string.IsNullOrWhiteSpace(p.label)).ToArray())
            {
                _listOfPinType.Add(pinType);
            }

            foreach (SysalinPinType pinType in _listOfPinType)
                _pinTypeDropdown.CreateItemPrefab(pinType.label, pinType.code, pinType.img, pinType.color);
            _pinTypeDropdown.InitializeDropdownOptions();
        }

        /// <summary>
        /// Index 0 is always "None". Stages follow in the order of SysalinAPI.filterApptTypes, with
        /// double quotes removed from each label.
        /// </summary>
        private void CreateDealStageDropdownOptions()
        {
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

            TMP_Dropdown.OptionData tmpDropdownOption = new TMP_Dropdown.OptionData();
            tmpDropdownOption.text = "None";

            options.Add(tmpDropdownOption);

            foreach (var types in SysalinAPI.filterApptTypes)
            {
                List<string> values = types.Value;
                if (values.Count == 0) continue;
                foreach (string dropDown in values)
                {
                    TMP_Dropdown.OptionData tmpOption = new TMP_Dropdown.OptionData();
                    tmpOption.text = dropDown.Replace("\"", "");
                    options.Add(tmpOption);
                }
            }

            _dealStageDropdown.ClearOptions();
            _dealStageDropdown.AddOptions(options);
        }

        /// <summary>
        /// Builds "None" followed by every string in every array-valued child of the response;
        /// non-array children are skipped. For {"a":["x","y"],"b":"z"} the options are None, x, y.
        /// SetValueWithoutNotify selects "None" without firing listeners.
        /// </summary>
        private void CreateFollowUpDropdownOptions(JSONNode node)
        {
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

            TMP_Dropdown.OptionData tmpDropdownOption = new TMP_Dropdown.OptionData();
            tmpDropdownOption.text = "None";

            options.Add(tmpDropdownOption);


            foreach (var child in node.Values)
            {
                if (child.IsArray == true)
                {
                    foreach (var status in child.AsArray)
                    {
                        TMP_Dropdown.OptionData tmpOption = new TMP_Dropdown.OptionData();
                        tmpOption.text = status.Value;
                        options.Add(tmpOption);
                    }
                }
            }

            _followUpStatusDropdown.ClearOptions();
            _followUpStatusDropdown.AddOptions(options);
            _followUpStatusDropdown.SetValueWithoutNotify(0);

        }

        /// <summary>
        /// Exact, case-sensitive match on option text; returns -1 for a null dropdown, an empty
        /// name or no match.
        /// </summary>
        private int GetIndexByName(TMP_Dropdown dropDown, string name)
        {
            if (dropDown == null) return -1;
            if (string.IsNullOrEmpty(name)) return -1;

            List<TMP_Dropdown.OptionData> options = dropDown.options;
            for (int i = 0; i < options.Count; i++)
            {
                if (options[i].text.Equals(name)) return i;
            }

            return -1;
        }
        
        /// <summary>
        /// Case-insensitive label match over _listOfPinType, so the index is also the pin dropdown
        /// index; returns -1 when not found.
        /// </summary>
        private int GetIndexOfPin(string label)
        {
            for (int i = 0; i < _listOfPinType.Count; i++)
            {
                if (_listOfPinType[i].label.ToLower() == label.ToLower())
                    return i;
            }

            return -1;
        }
        
        /// <summary>
        /// True when the pin type the dropdown resolves to differs from the card's pin type, or
        /// when the combined appointment date and time differs from the stored one. Returns false
        /// before any pin has loaded.
        /// </summary>
        private bool DoPinNeedUpdateCall()
        {
            if ((_cardData == null) || (_cardData.Pin == null))
                return false;

            bool pinNeedUpdateCall = false;
            
            SysalinPinType pinType = SysalinAPI.TryGetPinTypeOrUnknown(_pinTypeDropdown.GetValue());
            if (_cardData.Pin.pinType != pinType)
                pinNeedUpdateCall = true;
            
            DateTime appointmentDateTime = _appointmentDateInput.GetDate().Date.Add(_appointmentTimeInput.GetTime().TimeOfDay);
            if (_cardData.AppointmentDateTime != appointmentDateTime)
                pinNeedUpdateCall = true;

            return pinNeedUpdateCall;
        }
        
        /// <summary>
        /// True when any CRM setting differs from _cardData. The follow-up status counts only if
        /// the card had a non-blank one. The deal stage "None" is compared as "" to match a blank
        /// stored stage. Follow-up and call follow-up times count only when their inputs aren't at
        /// DefaultDateTime. Returns false before any pin has loaded.
        /// </summary>
        private bool DoSettingsNeedUpdateCall()
        {
            if ((_cardData == null) || (_cardData.Pin == null))
                return false;

            bool settingNeedUpdateCall = false;
            
            string dealStage = _dealStageDropdown.options[_dealStageDropdown.value].text;
            dealStage = dealStage == "None" ? "" : dealStage;

            if (!string.IsNullOrWhiteSpace(_cardData.FollowUpStatus.Trim()) &&
                _cardData.FollowUpStatus != _followUpStatusDropdown.options[_followUpStatusDropdown.value].text)
                settingNeedUpdateCall = true;
            
            if (_cardData.DealStage != dealStage)
                settingNeedUpdateCall = true;

            DateTime appointmentDateTime = _appointmentDateInput.GetDate().Date.Add(_appointmentTimeInput.GetTime().TimeOfDay);
            if (_cardData.AppointmentDateTime != appointmentDateTime)
                settingNeedUpdateCall = true;
            
            DateTime followUpDateTime = _appointmentFollowUpDateInput.GetDate().Date.Add(_appointmentFollowUpTimeInput.GetTime().TimeOfDay);
            if (followUpDateTime != PreviewCardData.DefaultDateTime)
            {
                if (_cardData.FollowUpDateTime != followUpDateTime)
                    settingNeedUpdateCall = true;
            }
            
            DateTime callFollowUpDateTime = _callFollowUpDateInput.GetDate().Date.Add(_callFollowUpTimeInput.GetTime().TimeOfDay);
            if (callFollowUpDateTime != PreviewCardData.DefaultDateTime)
            {
                if (_cardData.CallFollowUpDateTime != callFollowUpDateTime)
                    settingNeedUpdateCall = true;
            }

            return settingNeedUpdateCall;
        }
        
        /// <summary>
        /// Parses with Helper.UsCulture; when parsing fails, TryParse leaves DateTime.MinValue,
        /// which is returned.
        /// </summary>
        private DateTime GetDateTime(string dateTimeString)
        {
            DateTime.TryParse(dateTimeString.Trim(), Helper.UsCulture, System.Globalization.DateTimeStyles.None, out DateTime dateTime);
            return dateTime;
        }
        
        /// <summary>
        /// Joins the non-blank address, city, state and zip with commas and no spaces. A blank
        /// address leaves a leading comma: city "X" and state "Y" alone give ",X,Y".
        /// </summary>
        private string GetSubTitle()
        {
            string subStr = string.Empty;
            if (!string.IsNullOrWhiteSpace(_cardData.Customer.address))
                subStr += _cardData.Customer.address;

            if (!string.IsNullOrWhiteSpace(_cardData.Customer.city))
                subStr += "," + _cardData.Customer.city;

            if (!string.IsNullOrWhiteSpace(_cardData.Customer.state))
                subStr += "," + _cardData.Customer.state;

            if (!string.IsNullOrWhiteSpace(_cardData.Customer.zip))
                subStr += "," + _cardData.Customer.zip;

            return subStr;
        }
        
        /// <summary>
        /// Option 0 is blank; labels follow, skipping blank ones, while _checkInTypes keeps every
        /// entry. Options are added to the list directly, so no value-changed event fires.
        /// </summary>
        public void OnOptionsReceived(List<SysalinJobCheckInType> options)
        {
            _checkInTypes = options;
            checkinDropdown.ClearOptions();
            checkinDropdown.options.Add(new TMP_Dropdown.OptionData(""));
            
            foreach (var op in _checkInTypes)
            {
                if (!String.IsNullOrWhiteSpace(op.label))
                    checkinDropdown.options.Add(new TMP_Dropdown.OptionData(op.label));
            }
        }

        // Method to handle the current status label
        public void OnCurrentStatusReceived(string status)
        {
            // Find the corresponding CheckInType by value
            if (_checkInTypes != null)
            {
                // The current status is matched by value; the next status in OnNextStatusRecieved
                // is matched by label.
                var foundOption = _checkInTypes.Find(option => option.value == status);

                if (foundOption != null)
                {
                    // Set the dropdown value and caption text based on the label
                    StartCoroutine(SetCurrentStatus(foundOption));
                }
                else
                {
                    Debug.Log($"Label not found for value: {status}");
                }
            }
            else
            {
                Debug.Log("Check-in types list is null.");
            }
        }
        
        /// <summary>
        /// Finds the option by label, or by value when the label is blank, and selects it. Setting
        /// value fires onValueChanged, which runs OnCheckinDropdownValueChanged and marks a user
        /// change, so the flag is cleared afterwards. If no option matches, the blank option is
        /// selected.
        /// </summary>
        private IEnumerator SetCurrentStatus(SysalinJobCheckInType foundOption)
        {
            int index = 0;
            
            if (String.IsNullOrWhiteSpace(foundOption.label))
            {
                index = checkinDropdown.options.FindIndex(option => option.text == foundOption.value);
            }
            else
            {
                index = checkinDropdown.options.FindIndex(option => option.text == foundOption.label);

            }
            _currentSelectedJobCheckInType = foundOption;
            if (index != -1)
            {
                checkinDropdown.captionText.text = checkinDropdown.options[index].text;
                checkinDropdown.value = index;
                _isDropDownValueChanged = false;
            }
            else
            {
                Debug.Log($"Dropdown index not found for label: {foundOption.label}");
                SelectEmptyDropdown();
            }

            yield return null;
        }

        /// <summary>
        /// Selects the blank option; the loop continues past matches, so the last blank option
        /// wins.
        /// </summary>
        private void SelectEmptyDropdown()
        {
            for (int i = 0; i < checkinDropdown.options.Count; i++)
            {
                // Check if the option text is empty
                if (
                    string.IsNullOrWhiteSpace(checkinDropdown.options[i].text))
                {
                    checkinDropdown.captionText.text =
                        checkinDropdown.options[i].text;
                    checkinDropdown.value = i;
                    _isDropDownValueChanged = false;
                }
            }
        }

        public void OnNextStatusRecieved(string status)
        {
            // Passes null to the undo card when no check-in type has that label.
            undoCardController.SetNextStatus(GetCheckInTypeByLabel(status), _cardData.JobUuid);
        }
        
        /// <summary>
        /// Rejects the blank option with an error and restores the previous status. A real pick is
        /// recorded and flagged so that Save sends it.
        /// </summary>
        private void OnCheckinDropdownValueChanged(int selectedIndex)
        {
            TMP_Dropdown.OptionData selectedOption = checkinDropdown.options[selectedIndex];
            SysalinJobCheckInType selectedCheckInType = GetCheckInTypeByLabel(selectedOption.text);
            if (String.IsNullOrWhiteSpace(selectedOption.text))
            {
                Notification.Instance.ShowError("Can't select no CheckInType");
                StartCoroutine(SetCurrentStatus(_currentSelectedJobCheckInType));
                return;
            }

            if (selectedCheckInType != null && !String.IsNullOrWhiteSpace(selectedOption.text))
            {
                 _currentSelectedJobCheckInType = selectedCheckInType;
                 _isDropDownValueChanged = true;
            }
            else
            {
                Debug.Log($"No CheckInType found for selected label: {selectedOption.text}");
            }
        }

        /// <summary>
        /// Returns the first check-in type whose label matches exactly, or null.
        /// </summary>
        private SysalinJobCheckInType GetCheckInTypeByLabel(string label)
        {
            foreach (var op in
                     _checkInTypes)
            {
                if (op.label == label)
                    return op;
            }

            return null;
        }

        public void EnableCRMCardUI()
        {
            jobcardUI.SetActive(false);
            crmCardUI.SetActive(true);
        }

        /// <summary>
        /// Also clears the note text and mentions so each job card starts with an empty note.
        /// </summary>
        public void EnableJobCardCardUI()
        {
            jobcardUI.SetActive(true);
            crmCardUI.SetActive(false);
            SetNoteInputField();
        }

        
        
        /// <summary>
        /// Hooks mention tracking and the notes list. The list view starts with a count of 10000,
        /// and LoadNotes resets it to the real count.
        /// </summary>
        public void InitiateJobCard()
        {
            users.OnSelectionClose += Selected;
            notesInputField.OnValueChanged.AddListener(TrackUserSelection);
            _loopListView2.InitListView(10000,OnGetItemByIndex);
        }
        
        private IEnumerator InitializeNotes()
        {
            yield return StartCoroutine(GetListOfNotes());
        }

        
        private void SetNoteInputField()
        {
            notesInputField.SetText(string.Empty, false);
            _oldText = string.Empty;
            userMentioned.Clear();
            users.Reset();
        }
        
        /// <summary>
        /// Loads the first page of notes for the customer uuid, then reads the result from
        /// SysalinNotesAPI.CurrentNotesJson once the request ends.
        /// </summary>
        private IEnumerator GetListOfNotes()
        {
            yield return StartCoroutine(SysalinNotesAPI.GetNotesList(_cardData.Uuid));
            yield return StartCoroutine(LoadNotes(SysalinNotesAPI.CurrentNotesJson));
        }

        /// <summary>
        /// With reset, it replaces the list instead of appending. Every entry under "list" is
        /// parsed, and the list view is set to the new count with its position reset. It then
        /// re-enables the save button and hides the loader.
        /// </summary>
        private IEnumerator LoadNotes(JSONNode jsonNode, bool reset = true)
        {
            if (reset)
            {
                ResetNotes();
            }
           
            foreach (var note in jsonNode["list"].AsArray.Values)
            {
                
                var data = SysalinNotes.Parse(note);
                _notesList.Add(data);
            }

            _loopListView2.SetListItemCount(_notesList.Count, true);
            _loopListView2.ResetListView();
            _loopListView2.RefreshAllShownItem();
            saveNoteButton.interactable = true;
            _loadingObject.SetActive(false);
            yield return null;
        }

        public void ResetNotes()
        {
            _notesList.Clear();
        }
        
        /// <summary>
        /// An empty note shows an error instead of calling the API; otherwise the save button is
        /// disabled until the request ends.
        /// </summary>
        public void SaveNote()
        {
            if (!string.IsNullOrEmpty(notesInputField.Text))
            {
                Debug.Log("Text:" + notesInputField.Text);
                _loadingObject.SetActive(true);
                saveNoteButton.interactable = false;
                StartCoroutine(AddNoteCoroutine());
            }
            else
            {
                notificationUI.ShowError("Can't Save Empty Notes.");
            }
        }

        private IEnumerator AddNoteCoroutine()
        {
            // The result is read from the IsNoteAdded flag after the request, and mentions in
            // userMentioned are sent with the note.
            yield return SysalinNotesAPI.AddNote(_cardData.Uuid, notesInputField.Text, "", userMentioned);
            if (SysalinNotesAPI.IsNoteAdded)
            {
                notificationUI.ShowMessageGreen("Successfully saved note.");
                notesInputField.Clear();
                _oldText = "";
                // Reloads the whole first page so the new note shows up.
                StartCoroutine(InitializeNotes());
                saveNoteButton.interactable = true;
            }
            else
            {
                notificationUI.ShowError("Network error.");
                _loadingObject.SetActive(false);
                saveNoteButton.interactable = true;
            }
        }
        
        /// <summary>
        /// Builds a note row. When the row is among the last five loaded and fewer than
        /// MaxNotesCount notes are loaded, it requests the next page. The page is count / 10 + 1
        /// using integer division: with 20 notes loaded, showing index 15 or later requests page 3.
        /// Indices outside the list return null.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listItem, int index)
        {
            if (index < 0 || index >= _notesList.Count)
            {
                return null;
            }

            bool hasDataToLoad = index >= _notesList.Count - 5 && 
                                 _notesList.Count < SysalinNotesAPI.MaxNotesCount;
            if (hasDataToLoad && !_isNewDataLoading)
            {
                _isNewDataLoading = true;
                StartCoroutine(GetNextData(Mathf.FloorToInt(_notesList.Count / 10) + 1));
            }

            LoopListViewItem2 item = listItem.NewListViewItem("SavedNotes");
            SysalinNotes data = _notesList[index];
            NoteItem script = item.GetComponent<NoteItem>();
            script.SetData(data.date, data.body);
           
            StartCoroutine(DelayedSizeUpdate(index));
            return item;
        }
        
        /// <summary>
        /// Waits until the end of the frame so the list view measures the row after its text has
        /// been laid out.
        /// </summary>
        private IEnumerator DelayedSizeUpdate(int index)
        {
            yield return new WaitForEndOfFrame();
            _loopListView2.OnItemSizeChanged(index);
        }
        
        /// <summary>
        /// The flag is cleared only after appending, so the next page can be requested once this
        /// one is in.
        /// </summary>
        private IEnumerator GetNextData(int page)
        {  
            yield return SysalinNotesAPI.GetNotesList(_cardData.Uuid, page);
            AppendData(SysalinNotesAPI.CurrentNotesJson);
            _isNewDataLoading = false;
        }
        
        /// <summary>
        /// Appends without resetting the scroll position, unlike LoadNotes. A null response is
        /// ignored.
        /// </summary>
        public void AppendData(JSONNode jsonNode)
        {
            if (jsonNode == null) return;

            foreach (var note in jsonNode["list"].AsArray.Values)
            {
                _notesList.Add(SysalinNotes.Parse(note));
            }

            _loopListView2.SetListItemCount(_notesList.Count, false);
            _loopListView2.ResetListView(false);
            _loopListView2.RefreshAllShownItem();
        }

        private void Selected(List<string> obj)
        {
            string finalValue = notesInputField.Text.Length > 0
                ? notesInputField.Text.Substring(0, notesInputField.Text.Length - 1)
                : string.Empty;
            List<string> temp = new List<string>();
            temp.AddRange(userMentioned);

            foreach (var user in obj)
            {
                if (TryGetSysalinItem(user, out var item) && userMentioned.Contains(user) == false)
                {
                    finalValue += "@" + item.label.Trim() + " ";
                    userMentioned.Add(user);
                }
            }

            foreach (var user in temp)
            {
                if (obj.Contains(user) == false && TryGetSysalinItem(user, out var item))
                {
                    Debug.Log("@" + item.label.Trim());
                    finalValue = finalValue.Replace("@" + item.label.Trim(), "", StringComparison.OrdinalIgnoreCase);
                    if (userMentioned.Contains(user))
                    {
                        userMentioned.Remove(user);
                    }
                }
            }

            _oldText = finalValue;
            notesInputField.SetText(_oldText, false);
            notesInputField.Select();
        }

        /// <summary>
        /// Deleting text only updates _oldText; text that grows and ends in '@' opens the picker.
        /// Typing "Hi " then "Hi @" opens it.
        /// </summary>
        private void TrackUserSelection(string text)
        {
            if (text.Length == 0) return;
            if (_oldText.Length > text.Length)
            {
                _oldText = text;
                return;
            }

            _oldText = text;
            if (text[text.Length - 1] == '@')
            {
                ShowUserSelection();
            }
        }

        private void ShowUserSelection()
        {
            notesInputField.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
            List<string> listToRemote = new List<string>();

            foreach (var mentioned in userMentioned)
            {
                if (TryGetSysalinItem(mentioned, out var item) == false)
                {
                    if (listToRemote.Contains(mentioned) == false)
                        listToRemote.Add(mentioned);
                    continue;
                }

                if (notesInputField.Text.Contains("@" + item.label.Trim(), StringComparison.OrdinalIgnoreCase) ==
                    false && listToRemote.Contains(mentioned) == false)
                    listToRemote.Add(mentioned);
            }

            foreach (var toRemote in listToRemote)
            {
                if (userMentioned.Contains(toRemote))
                {
                    userMentioned.Remove(toRemote);
                }
            }

            users.Open(userMentioned, UserMultiPicker.DisplayType.UsersAndTeams);
        }

        /// <summary>
        /// Looks up users by id first, then teams by uuid; item is null when neither matches.
        /// </summary>
        private bool TryGetSysalinItem(string itemId, out SysalinItem item)
        {
            if (SysalinAPI.users.TryGetValue(itemId, out SysalinUser user))
            {
                item = user;
                return true;
            }

            SysalinTeam team = SysalinAPI.teams.FirstOrDefault(t => t.uuid == itemId);
            if (team != null)
            {
                item = team;
                return true;
            }

            item = null;
            return false;
        }

        public void OpenAppointmentScheduler()
        {
            if (_cardData == null) return;
            // One-shot subscription; OnAppointmentSlotSelected removes itself when a slot is
            // picked.
            _scheduler.onSlotSelected += OnAppointmentSlotSelected;
            _scheduler.Show(SysalinAPI.defaultAssigneeUuid, _actionScreen.LastZip, "");
        }

        private void OnAppointmentSlotSelected(Day day)
        {
            _scheduler.onSlotSelected -= OnAppointmentSlotSelected;
            // The slot's date plus its hour and minute: hour 14 and minute 30 give that date at
            // 14:30.
            DateTime selectedTime = day.date.AddHours(day.hour.hour).AddMinutes(day.hour.minute);
            _appointmentDateInput.SetValue(day.date);
            _appointmentTimeInput.SetValue(selectedTime);
        }

        public void OpenSiteSurveyScheduler()
        {
            if (string.IsNullOrWhiteSpace(_cardData.JobUuid)) return;

            AppManager.Instance.MainScheduler.onSlotSelected += OnSiteSurveySlotSelected;
            // The type filter is URL-encoded, with %20 for the space, and is appended to the
            // scheduler request.
            _scheduler.Show(SysalinAPI.DefaultUser.uuid, _actionScreen.LastZip, "&type=Site%20Survey");
        }

        private void OnSiteSurveySlotSelected(Day day)
        {
            _scheduler.onSlotSelected -= OnSiteSurveySlotSelected;
            // Stored so that Save sends it when it differs from the card's site survey time.
            _selectedSiteSurveyDateTime = day.date.AddHours(day.hour.hour).AddMinutes(day.hour.minute);
            _siteSurveyDateInput.SetValue(day.date);
            _siteSurveyTimeInput.SetValue(_selectedSiteSurveyDateTime);
        }
    }
}
