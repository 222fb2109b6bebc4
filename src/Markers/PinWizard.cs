/*
 * Runs a multi-screen form for editing one map marker: Activate is a coroutine that copies the
 * marker into the input fields, opens each screen in turn and waits for buttons wired to Next,
 * Back or Cancel. Those methods only set flags that the coroutine polls, so they act only while
 * Activate is running. After the last screen, Save writes the fields back into the same marker
 * object and IsCreated turns true, while Cancel ends the run without saving. SetAddress,
 * AddCustomField and the Open methods fill in geocoded addresses, add extra fields and open
 * related panels for the marker's uuid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using API;
using Scheduler;
using Sysalin.Attachments;
using Sysalin.Common.Forms;
using Sysalin.SolarDesignRequest;
using Sysalin.UI.Animations;
using UI;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace Markers
{
    public class PinWizard : MonoBehaviour
    {
        [SerializeField] private AttachmentSection _attachmentSection;
        [SerializeField] private NotesController notesController;
        [SerializeField] private FormListController formListController;
        [SerializeField] private UiFadeAlpha bgScreem;
        /// <summary>
        /// Wizard pages, shown one at a time in array order.
        /// </summary>
        [SerializeField] private UIModalTweenerController[] screens;

        [SerializeField] private TMPro.TMP_Text pinType;

        [SerializeField] private AdvancedInputField firstName;
        [SerializeField] private AdvancedInputField lastName;
        [SerializeField] private AdvancedInputField phoneNumber;
        [SerializeField] private AdvancedInputField phoneCountryCode;
        [SerializeField] private AdvancedInputField email;

        [SerializeField] private AdvancedInputField address;
        [SerializeField] private AdvancedInputField county;
        [SerializeField] private AdvancedInputField city;
        [SerializeField] private AdvancedInputField state;
        [SerializeField] private AdvancedInputField zip;

        [SerializeField] private DateInput appointmentDate;
        [SerializeField] private TimeInput appointmentTime;
        [SerializeField] private AdvancedInputField notes;
        [SerializeField] private List<CustomField> customFields = new List<CustomField>();

        [SerializeField] private MainScheduler _scheduler;

        /// <summary>
        /// Set by Next or Back to end the wait on the current screen.
        /// </summary>
        private bool _canContinue;
        /// <summary>
        /// Set by Back together with _canContinue so the loop steps back instead of forward.
        /// </summary>
        private bool _back;
        /// <summary>
        /// Set by Cancel; ends Activate before anything is saved.
        /// </summary>
        private bool _cancel;
        private string _uuid;
        private SysalinMarker markerData;
        /// <summary>
        /// Custom field id that holds the marker's assigned user uuid rather than ordinary custom
        /// data.
        /// </summary>
        private string _assignedCustomField = "custom6";

        /// <summary>
        /// False while a run is in progress and true once Save has run at its end; a cancelled run
        /// leaves it false.
        /// </summary>
        public bool IsCreated
        {
            get;
            set;
        }

        public bool IsActive { get; set; }

        /// <summary>
        /// Placeholders shown when the marker has no appointment date or time.
        /// </summary>
        const string _noDate = "--/--/----";
        const string _noTime = "--:-- AM";

        /// <summary>
        /// The scheduler and country code listeners are attached only while the component is
        /// enabled.
        /// </summary>
        private void OnEnable()
        {
            _scheduler.onSlotSelected += SetDate;
            phoneCountryCode.OnValueChanged.AddListener(SetCountryCode);
        }

        private void OnDisable()
        {
            _scheduler.onSlotSelected -= SetDate;
            phoneCountryCode.OnValueChanged.RemoveListener(SetCountryCode);
        }


        private void SetPhoneView(string phone)
        {
            if (!phoneNumber.Selected) return;

            phoneNumber.SetText(Utils.Helper.FormatPhone(phone), false);
            phoneNumber.SetTextCaretPosition(phoneNumber.Text.Length, false);
        }

        void SetDate(Day date)
        {
            // A chosen scheduler slot fills the date in MM-dd-yyyy form and the time from the
            // slot's hour.
            appointmentDate.SetValue(date.date.ToString("MM-dd-yyyy"));
            appointmentTime.SetValue(date.hour.GetParsedTime());
        }

        void SetCountryCode(string arg0)
        {
            // Reacts only while the user has the field selected.
            if (!phoneCountryCode.Selected) return;

            // Removes every plus sign and puts one in front, so "44" and "++44" both become "+44".
            string countryCode = "+" + arg0.Replace("+", "");

            phoneCountryCode.SetText(countryCode, false);
            phoneCountryCode.SetTextCaretPosition(phoneCountryCode.Text.Length, false);

            // Remembered in PlayerPrefs and restored at the start of the next Activate.
            PlayerPrefs.SetString("phoneCountryCode", countryCode);
        }

        /// -- Wizard
        public void Cancel()
        {
            // Hides the background and closes every screen at once; the running Activate sees
            // _cancel and exits.
            bgScreem.Hide();
            foreach (UIModalTweenerController screen in screens)
            {
                screen.Close();
            }

            _cancel = true;
            IsActive = false;
        }

        public void Next()
        {
            _canContinue = true;
        }

        public void Back()
        {
            _back = true;
            // Back also sets _canContinue because the loop wakes only on _canContinue or _cancel.
            _canContinue = true;
        }

        public IEnumerator Activate(SysalinMarker marker)
        {
            markerData = marker;

            if (PlayerPrefs.HasKey("phoneCountryCode"))
            {
                phoneCountryCode.SetText(PlayerPrefs.GetString("phoneCountryCode"));
            }

            IsActive = true;

            _uuid = this.markerData.uuid;
            pinType.text = this.markerData.label;

            firstName.Text = this.markerData.firstname;
            lastName.Text = this.markerData.lastname;
            // The stored phone is stripped to digits and then formatted for display.
            phoneNumber.Text = Utils.Helper.FormatPhone(Utils.Helper.OnlyNumbers(this.markerData.phone));

            address.Text = this.markerData.address1;
            county.Text = this.markerData.county;
            city.Text = this.markerData.city;

            string state = this.markerData.state;
            // Values of two characters or fewer after trimming are passed to Data.States.GetName,
            // longer ones are shown as they are, and blank values pass through.
            this.state.Text = string.IsNullOrWhiteSpace(state) ? state : state.Trim().Length > 2? state : Data.States.GetName(state);

            zip.Text = this.markerData.zip;
            notes.Text = this.markerData.notes;
            appointmentDate.SetValue(string.IsNullOrWhiteSpace(this.markerData.appointmnetDate) ? _noDate : this.markerData.appointmnetDate);
            appointmentTime.SetValue(string.IsNullOrWhiteSpace(this.markerData.appointmnetTime) ? _noTime : this.markerData.appointmnetTime);
            
            // When AppConfig.ForceCalenderScheduler is set, date and time are locked and only the
            // scheduler fills them.
            appointmentDate.SetLocked(AppConfig.ForceCalenderScheduler);
            appointmentTime.SetLocked(AppConfig.ForceCalenderScheduler);

            yield return null;

            foreach (var field in customFields)
            {
                // The assignment field gets the assigned uuid and is editable only if
                // AppConfig.CanAssign; every other field, and the assignment field when no uuid is
                // set, is reset so no data from an earlier marker remains.
                if (field.FieldId == _assignedCustomField && !string.IsNullOrWhiteSpace(this.markerData.assignedUuid))
                {
                    field.SetData(this.markerData.assignedUuid);
                    field.SetInteractable(AppConfig.CanAssign);
                }
                else
                {
                    field.Reset();
                }
            }

            // Marker custom data is then copied into fields with a matching id, skipping the
            // assignment key and ids that have no field.
            foreach (var field in this.markerData.customData)
            {
                if (_assignedCustomField == field.Key) continue;

                var customField = customFields.FirstOrDefault(f => f.FieldId == field.Key);
                if(customField == null) continue;
                
                customField.SetData(field.Value);
            }

            // Flags are cleared here, so a Cancel from an earlier run does not stop this one.
            _cancel = false;
            IsCreated = false;
            
            this.bgScreem.Show();
            yield return null;
            
            // Each pass clears the flags, opens one screen and blocks until a button sets a flag.
            for (var i = 0; i < screens.Length; i++)
            {
                _back = false;
                _canContinue = false;

                screens[i].Open();
                yield return new WaitUntil(() => _canContinue || _cancel);
                // Cancel ends the coroutine here, leaving Cancel to close the screens, and nothing
                // is saved.
                if (_cancel) yield break;
                
                screens[i].Close();
                // Back sets i back by two so the loop's i++ reopens the previous screen: from
                // screen 2, i goes to 0 and then to 1. Back on the first screen sets i to -1, so
                // screen 0 opens again.
                if(_back) i = Math.Max(i - 2, -1);
            }

            // Reached only after the last screen was passed with Next.
            yield return null;
            bgScreem.Hide();
            foreach (UIModalTweenerController screen in screens)
            {
                screen.Close();
            }

            yield return null;
            // Writes the form into markerData before IsCreated turns true, so a caller waiting on
            // that flag reads the saved values.
            Save();

            IsCreated = true;
            IsActive = false;
            marker = markerData;
        }

        /// <summary>
        /// Copies every field into the marker object given to Activate, changing it in place.
        /// </summary>
        private void Save()
        {
            markerData.firstname = firstName.Text;
            markerData.lastname = lastName.Text;
            markerData.phone = Utils.Helper.OnlyNumbers(phoneNumber.Text);

            foreach (var field in customFields)
            {
                // All custom fields, including the assignment one, are written into customData
                // under their ids, replacing earlier values.
                markerData.customData[field.FieldId] = field.GetValue();
            }
            
            var assignField = customFields.FirstOrDefault(f => f.FieldId == _assignedCustomField);
            if (assignField != null)
            {
                // The assignment field's value also becomes assignedUuid.
                markerData.assignedUuid = assignField.GetValue();
            }
            
            
            markerData.address1 = address.Text;
            markerData.county = county.Text;
            markerData.city = city.Text;
            // Mirrors the display rule in Activate: text longer than two characters such as
            // "Texas" goes through Data.States.GetAbbreviation, while "TX" or blank text is stored
            // as typed.
            markerData.state = string.IsNullOrWhiteSpace(state.Text)? state.Text : state.Text.Length > 2? Data.States.GetAbbreviation(state.Text): state.Text;
            markerData.zip = zip.Text;
            markerData.notes = notes.Text;
            // createTime is set to the local time on every save.
            markerData.createTime = DateTime.Now;
            markerData.SetDate(appointmentDate.GetDate());
            markerData.SetTime(appointmentTime.GetTime());
        }

        public void ShowScheduler()
        {
            // The scheduler gets the assignment field's value when that field exists, otherwise an
            // empty string, plus the current zip.
            CustomField assigned = customFields.FirstOrDefault(f => f.FieldId == _assignedCustomField);
            if (assigned != null)
            {
                _scheduler.Show(assigned.GetValue(), zip.Text);
                return;
            }

            _scheduler.Show(string.Empty, zip.Text);
        }

        public void OpenAttachment()
        {
            _attachmentSection.Open(_uuid);
        }

        public void OpenNotes()
        {
            notesController.Open(_uuid);
        }

        public void OpenForms()
        {
            formListController.ShowAllForms(_uuid);
        }

        public void CreateDesignRequest()
        {
            SolarDesignRequestManager.Instance.Open(_uuid);
        }

        /// <summary>
        /// State, county and zip are locked when the geocode supplies them and unlocked when it
        /// does not; city and street are only overwritten when present and their editability is
        /// left unchanged.
        /// </summary>
        public void SetAddress(Map.GeocodeAddress newAddress)
        {
            if (!string.IsNullOrWhiteSpace(newAddress.State))
            {
                state.Text = newAddress.State;
                state.interactable = false;
            }
            else
            {
                state.interactable = true;
            }

            if (!string.IsNullOrWhiteSpace(newAddress.County))
            {
                county.Text = newAddress.County;
                county.interactable = false;
            }
            else
            {
                county.interactable = true;
            }

            if (!string.IsNullOrWhiteSpace(newAddress.City))
            {
                city.Text = newAddress.City;
            }

            if (!string.IsNullOrWhiteSpace(newAddress.Address))
            {
                address.Text = newAddress.Address;
            }

            if (!string.IsNullOrWhiteSpace(newAddress.Zip))
            {
                zip.Text = newAddress.Zip;
                zip.interactable = false;
            }
            else
            {
                zip.interactable = true;
            }
        }

        public void AddCustomField(CustomField customField)
        {
            Transform parent;

            // custom1 and custom2 are placed with the name fields, and every other id goes to the
            // notes section.
            switch (customField.FieldId)
            {
                case "custom1":
                case "custom2":
                    parent = firstName.transform.parent.parent;
                    break;

                default:
                    parent = notes.transform.parent.parent;
                    break;
            }

            customField.transform.SetParent(parent);
            // SetParent keeps world scale by default, so the local scale is set back to one.
            customField.transform.localScale = Vector3.one;
            customFields.Add(customField);

            if (customField.IsEmail)
            {
                customField.HideButton();
            }

            // Moves the notes row to the end so added fields appear above it.
            notes.transform.parent.SetAsLastSibling();
        }
        
        public SysalinMarker GetSave()
        {
            // Saves on demand without running the wizard and returns the same marker instance it
            // changed.
            Save();
            return markerData;
        }
    }
}
