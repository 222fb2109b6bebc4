/*
 * Drives a modal form for creating or editing a solar design request made of details, usage,
 * designer and notes sections. Open prepares a blank form for a client. Edit loads an existing
 * record, shows the extra tabs, and lets SetUI choose from the record's status which action
 * buttons appear and which sections are blocked. Each action button merges the sections' data
 * through CreateDesignRequestFromUI, stores it on the API class and runs an API coroutine. On
 * success it uploads selected images under the returned uuid, refreshes the manager and closes.
 * The client uuid and the loaded record are kept between these calls.
 */
using System;
using System.Linq;
using Sysalin.UI.Animations;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.SolarDesignRequest
{
    public class CreateDesignRequestPopup : MonoBehaviour
    {
        [SerializeField]
        private UIModalTweenerController _uiModalTweenerController;

        [SerializeField]
        private TMP_Text _popupHeading;

        [SerializeField]
        private GameObject _designerTab, _notesTab;

        [SerializeField] 
        private GameObject _submitButton, _redesignButton, _completedButton,  _updateButton;
        
        [Space(10)] [SerializeField] 
        private UISectionController _uiSectionController;

        [Header("Sections")]
        [SerializeField]
        private DesignRequestDetailsSection _detailsSection;
        [SerializeField]
        private DesignRequestUsageSection _usageSection;
        [SerializeField]
        private DesignRequestDesignerSection _designerSection;
        [SerializeField]
        private DesignRequestNoteSection _notesSection;

        /// <summary>
        /// Set on the first ResetUI so the three sections fill their dropdowns only once per popup
        /// instance, however often the popup is opened.
        /// </summary>
        private bool _isDropdownReceived;
        /// <summary>
        /// Record passed to Edit; the update actions copy its uuid and compare the merged form
        /// against it to skip unchanged saves.
        /// </summary>
        private DesignRequestData _loadedData;
        /// <summary>
        /// Parent client uuid, taken from Open's argument or from the edited record's parentUuid,
        /// and written into every outgoing request.
        /// </summary>
        private string _clientUUID;

        private void UpdateDropdownOptions()
        {
            if (_isDropdownReceived)
                return;
            _isDropdownReceived = true;

            // The notes section is not asked to fill a dropdown here.
            _detailsSection.SetDropdown();
            _usageSection.SetDropdown();
            _designerSection.SetDropdown();
        }

        /// <summary>
        /// Sets up create mode: only the submit button is shown, the designer and notes tabs are
        /// hidden, and the form is reset before the modal animates in.
        /// </summary>
        public void Open(string clientUUID)
        {
            _clientUUID = clientUUID;

            _designerTab.SetActive(false);
            _notesTab.SetActive(false);
            _submitButton.SetActive(true);
            _updateButton.SetActive(false);
            _redesignButton.SetActive(false);
            _completedButton.SetActive(false);
            
            _popupHeading.text = "Create Design Request";

            ResetUI();

            gameObject.SetActive(true);
            _uiModalTweenerController.Open();
        }

        /// <summary>
        /// Edit mode resets the form first and fills it through SetUI last, so loaded values
        /// overwrite the reset defaults. SetUI starts an image-loading coroutine, and Unity only
        /// starts coroutines on an active GameObject, which is why the object is activated before
        /// SetUI runs.
        /// </summary>
        public void Edit(DesignRequestData designReq)
        {
            _loadedData = designReq;
            _clientUUID = designReq.parentUuid;

            _designerTab.SetActive(true);
            _notesTab.SetActive(true);
            _submitButton.SetActive(false);
            
            _popupHeading.text = "Edit Design Request";
            // Tells the notes section which request its notes belong to.
            _notesSection.DesignRequestUuid = designReq.uuid;

            ResetUI();

            gameObject.SetActive(true);
            _uiModalTweenerController.Open();
            SetUI(designReq);
        }

        #region [SOME_NORMAL_METHODS]
        
        /// <summary>
        /// Use to reset all controls
        /// </summary>
        public void ResetUI()
        {
            UpdateDropdownOptions();
            // Always returns to the first section tab.
            _uiSectionController.SelectSectionAt(0);

            _detailsSection.ResetUI();
            _usageSection.ResetUI();
            _designerSection.ResetUI();
        }
        
        /// <summary>
        /// To collect the data of different sections and merge it into one DesignRequestData
        /// </summary>
        /// <returns>returns the merged data</returns>
        private DesignRequestData CreateDesignRequestFromUI()
        {
            // Each section writes its own fields into the same object by reference. Fields that no
            // section sets keep their defaults, for example uuid stays empty and isMobile stays
            // true.
            var designReq = new DesignRequestData();
            _detailsSection.GetData(ref designReq);           
            _usageSection.GetData(ref designReq);           
            _designerSection.GetData(ref designReq);
            
            return designReq;
        }

        /// <summary>
        /// Set all UI data
        /// </summary>
        /// <param name="designReq">Loaded design request data</param>
        private void SetUI(DesignRequestData designReq)
        {
            // Statuses are lower-cased before comparing, so 'Completed' and 'COMPLETED' match
            // alike.
            var isCompleted = designReq.status.ToLower() == "completed";
            var isMissingInfo =  designReq.status.ToLower() == "missing info";
            var isRosReviewAndRedesignStatus =
                designReq.status.ToLower() == "ready for review" ||
                designReq.designStatus.ToLower()== "ready for review";
            
            // Branch order sets precedence: completed wins, then ready for review (in status or
            // designStatus), then missing info. For example, status 'Missing Info' with
            // designStatus 'Ready for Review' shows redesign and complete but no update button.
            // The sections below still get their blocking layer lifted, because isMissingInfo is
            // true.
            if (isCompleted)
            {
                _updateButton.SetActive(false);
                _redesignButton.SetActive(false);
                _completedButton.SetActive(false);
                
                // Only the completed case sets the notes section's blocking layer here.
                _notesSection.SetBlockingLayerStatus(true);
            }
            else if (isRosReviewAndRedesignStatus)
            {
                _updateButton.SetActive(false);
                _redesignButton.SetActive(true);
                _completedButton.SetActive(true);
            }
            else if (isMissingInfo)
            {
                _updateButton.SetActive(true);
                _redesignButton.SetActive(false);
                _completedButton.SetActive(false);
            }
            else
            {
                _updateButton.SetActive(false);
                _redesignButton.SetActive(false);
                _completedButton.SetActive(false);
            }

            // The three sections get false, which lifts their blocking layer, only when the status
            // is missing info.
            _detailsSection.SetBlockingLayerStatus(!isMissingInfo);
            _usageSection.SetBlockingLayerStatus(!isMissingInfo);
            _designerSection.SetBlockingLayerStatus(!isMissingInfo);
            
            _notesSection.SetRequestStatus(isCompleted);
            _detailsSection.SetUI(designReq);
            _usageSection.SetUI(designReq);
            _designerSection.SetUI(designReq);

            // The coroutine runs on this component, so the image load stops if the popup's
            // GameObject is deactivated.
            StartCoroutine(_usageSection.LoadImages(designReq.uuid));
        }
        
        #endregion
        
        #region [API_BUTTON_METHODS]

        /// <summary>
        /// Create path. Only this flow passes an error callback; on a network failure it still
        /// refreshes the manager and closes the form.
        /// </summary>
        public void Submit()
        {
            DesignRequestData _data = CreateDesignRequestFromUI();
            _data.parentUuid = _clientUUID;
            
            // The merged request is kept on the API class before the call starts.
            API.SysalinSolarDesignRequestAPI.PreviousDesignRequest = _data;
            
            SolarDesignRequestManager.Instance.LoadingLayer.SetActive(true);
            StartCoroutine(API.SysalinSolarDesignRequestAPI.CreateDesignRequest(_data,
                node =>
                {
                    Notification.Instance.ShowMessage("Design Request is submitted. We will notify you on progress.");
                    // Images are uploaded only after the server returns the new record's uuid,
                    // since a new request has none before this point.
                    _usageSection.UploadSelectedImages(node["uuid"].Value);
                    SolarDesignRequestManager.Instance.RefreshUI();
                    Close();
                },
                () =>
                {
                    Notification.Instance.ShowMessage("Network error. Please Try later");
                    SolarDesignRequestManager.Instance.RefreshUI();
                    Close();
                }));
        }

        /// <summary>
        /// Saves edits with the status set to the key whose label is 'In Design', URL-escaped. When
        /// no status map is loaded, the status is sent empty. If the merged data equals the loaded
        /// record, the popup just closes and sends no request.
        /// </summary>
        public void UpdateRecord()
        {
            DesignRequestData _data = CreateDesignRequestFromUI();
            _data.uuid = _loadedData.uuid;
            _data.parentUuid = _clientUUID;
            
            if (API.SysalinSolarDesignRequestAPI.DictOfStatusData.Count == 0)
                _data.status = "";
            else
                _data.status = Uri.EscapeDataString(API.SysalinSolarDesignRequestAPI
                    .DictOfStatusData.FirstOrDefault(x => x.Value == "In Design").Key);

            if (_loadedData.IsEqual(_data))
            {
                Close();
                return;
            }
            
            API.SysalinSolarDesignRequestAPI.PreviousDesignRequest = _data;
            
            SolarDesignRequestManager.Instance.LoadingLayer.SetActive(true);
            StartCoroutine(API.SysalinSolarDesignRequestAPI.UpdateDesignRequest(_data,
                node =>
                {
                    Notification.Instance.ShowMessage("Design Request data is updated.");
                    _usageSection.UploadSelectedImages(node["uuid"].Value);
                    SolarDesignRequestManager.Instance.RefreshUI();
                    Close();
                }));
        }

        /// <summary>
        /// Same flow as UpdateRecord, but the status key sent is the one labelled 'Redesign'.
        /// </summary>
        public void RequestRedesign()
        {
            DesignRequestData _data = CreateDesignRequestFromUI();
            _data.uuid = _loadedData.uuid;
            _data.parentUuid = _clientUUID;
            
            if (API.SysalinSolarDesignRequestAPI.DictOfStatusData.Count == 0)
                _data.status = "";
            else
                _data.status = Uri.EscapeDataString(API.SysalinSolarDesignRequestAPI
                    .DictOfStatusData.FirstOrDefault(x => x.Value == "Redesign").Key);
            
            if (_loadedData.IsEqual(_data))
            {
                Close();
                return;
            }
            
            API.SysalinSolarDesignRequestAPI.PreviousDesignRequest = _data;
            
            SolarDesignRequestManager.Instance.LoadingLayer.SetActive(true);
            StartCoroutine(API.SysalinSolarDesignRequestAPI.UpdateDesignRequest(_data,
                node =>
                {
                    Notification.Instance.ShowMessage("Design Request data is updated.");
                    _usageSection.UploadSelectedImages(node["uuid"].Value);
                    SolarDesignRequestManager.Instance.RefreshUI();
                    Close();
                }));
        }
        
        /// <summary>
        /// Same flow as UpdateRecord, with the status key labelled 'Completed'.
        /// </summary>
        public void MarkAsComplete()
        {
            DesignRequestData _data =CreateDesignRequestFromUI();
            _data.uuid = _loadedData.uuid;
            _data.parentUuid = _clientUUID;

            if (API.SysalinSolarDesignRequestAPI.DictOfStatusData.Count == 0)
                _data.status = "";
            else
                _data.status = Uri.EscapeDataString(API.SysalinSolarDesignRequestAPI
                    .DictOfStatusData.FirstOrDefault(x => x.Value == "Completed").Key);
            
            if (_loadedData.IsEqual(_data))
            {
                Close();
                return;
            }
            
            API.SysalinSolarDesignRequestAPI.PreviousDesignRequest = _data;
            
            SolarDesignRequestManager.Instance.LoadingLayer.SetActive(true);
            StartCoroutine(API.SysalinSolarDesignRequestAPI.UpdateDesignRequest(_data,
                node =>
                {
                    Notification.Instance.ShowMessage("Design Request data is updated.");
                    _usageSection.UploadSelectedImages(node["uuid"].Value);
                    SolarDesignRequestManager.Instance.RefreshUI();
                    Close();
                }));
        }

        public void Close()
        {
            // Clears the notes section's remembered uuid before the modal animates out.
            _notesSection.LastOpenUuid = "";
            _uiModalTweenerController.Close();
        }

        #endregion
    }
}
