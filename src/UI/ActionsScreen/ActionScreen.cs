/*
 * Drives a modal panel that shows one record, taken from an appointment pin, a scroll-list marker,
 * a map marker, or a customer or job, and offers actions on it. Each Show overload copies the
 * record's fields into private state and opens the modal through the tween controller. SetView or
 * SetViewJob then fills the labels, toggles the buttons and asks the quick menu to fetch more
 * data. The button handlers (call, SMS, email, directions, CRM, attachments, forms, notes,
 * history, go to pin) all read that shared state, so they only make sense after a Show. Close
 * clears the state but keeps the last id and zip for LastId and LastZip, and RefreshView reloads
 * the record when the web view closes.
 */
using System;
using API;
using ListScreen;
using My_Day.Widget.Dashboard;
using Scheduler;
using Sysalin;
using Sysalin.Attachments;
using Sysalin.Common.Forms;
using Map;
using TMPro;
using UnityEngine;
using Utils;
using Sysalin.NavigationMenu;
using Sysalin.UI.Animations;

using UnityEngine.UI;

namespace UI.ActionsScreen
{
    public class ActionScreen: MonoBehaviour
    {
        [SerializeField]
        private UIModalTweenerController _uiModalAnimationController;
        public ActionScreenLoader ActionLoader;
        public ActionFeatureButtons ActionFeatureButtons;
        public ActionScreenQuickMenu ActionQuickMenu;

        [Space(10)]
        [SerializeField] private MainScheduler _mainScheduler;
        [SerializeField] private NeedsUpdateEditor needsUpdate;
        [SerializeField] private WebViewController webViewController;
        [SerializeField] private NotesController notesController;
        [SerializeField] private AttachmentSection attachmentSection;
        [SerializeField] private FormListController formListController;
        [SerializeField] private MapMover mapMover;
        [SerializeField] private MarkerSpawner animate;
        [SerializeField] private PinHistoryController pinHistoryController;
        [SerializeField] private OwnerInfoDisplayController ownerInfoDisplayController;

        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text subtitle;

        [SerializeField] private Button forms;
        [SerializeField] private GameObject directions;
        [SerializeField] private GameObject directionsCoords;
        [SerializeField] private GameObject call;
        [SerializeField] private GameObject email;
        [SerializeField] private GameObject text;

        [SerializeField] private Button attachments;
        
        [SerializeField] private Button notes;
        [SerializeField] private Button docs;
        [SerializeField] private Button webView;

        /// <summary>
        /// Uuid of the record on screen. It is empty after Close, which is when LastId falls back
        /// to _lastId.
        /// </summary>
        private string _id;
        private string _phone;
        private string _email;
        private bool _isJob;
        private bool _isLead;
        public string _address;
        public string _city;
        private string _click;
        public string _zip;

        private string _title;
        private string _subtitle;

        private bool _showCrm;
        
        /// <summary>
        /// Holds longitude in x and latitude in y. SetDirectionCoords and GoToPin read a zero x as
        /// no location yet.
        /// </summary>
        [HideInInspector] public Vector2 _coords;

        /// <summary>
        /// These record which source was shown. RefreshView checks them in this field order, and
        /// only Close clears them, so a value from an earlier Show can still be set.
        /// </summary>
        private SysalinApptPin _marker;
        private MarkerDynamicScroll _marker1;
        private SysalinMarker _marker2;
        private SysalinCustomer _marker3;
        
        private string _lastId;
        /// <summary>
        /// While a record is shown this gives its id. After Close, _id is empty and this gives the
        /// id saved there.
        /// </summary>
        public string LastId => String.IsNullOrWhiteSpace(_id) ? _lastId : _id;
        
        private string _lastZip;
        public string LastZip => String.IsNullOrWhiteSpace(_zip) ? _lastZip : _zip;

        private void Awake()
        {
            // The event is static, so every web view close runs RefreshView, which does nothing
            // unless this modal is open.
            WebViewController.OnWebViewClose += RefreshView;
            
            ActionQuickMenu.InitiateJobCard();
        }

        /// <summary>
        /// Picks a loader by which source field is set, and returns at once when the modal is
        /// closed.
        /// </summary>
        private void RefreshView()
        {
            if (!_uiModalAnimationController.IsActive())
            {
                return;
            }
            
            // The appointment pin is checked first. When a scroll marker forwards to
            // Show(SysalinApptPin), both fields are set and the pin's uuid wins.
            if (_marker != null)
            {
                ActionLoader.LoadCustomer(_marker.uuid);

                return;
            }

            if (_marker1 != null)
            {
                ActionLoader.LoadCustomer(_id);
                
                return;
            }
            
            if (_marker2 != null)
            {
                // Map markers reload through LoadCardPin rather than LoadCustomer.
                ActionLoader.LoadCardPin(_id);
                
                return;
            }
            
            if (_marker3 != null)
            {
                ActionLoader.LoadCustomer(_id);
                
                return;
            }
        }

        public void Show(SysalinApptPin marker)
        {
            Debug.Log("Marker_01");
            
            _marker = marker;
            _coords = new Vector2((float)marker.longitude, (float)marker.latitude);
            _id = marker.uuid;
            _phone = marker.phone;
            // TryGetValue leaves email null when there is no custom1 entry, so _email may be null;
            // SetView treats that as no email.
            marker.customData.TryGetValue("custom1", out string email);
            _email = email;

            _isJob = false;
            _isLead = false;
            _address = marker.address;
            _city = marker.region;
            _click = marker.click;
            _zip = marker.zipcode;
            
            // The list row's title is the customer's name and its subtitle the address.
            _title = marker.title;
            _subtitle = marker.subtitle;
            
            _showCrm = true;

            _uiModalAnimationController.Open();
            SetView();
        }
        
        public void Show(MarkerDynamicScroll marker)
        {
            Debug.Log("Marker_02");
            
            _marker1 = marker;
            
            // A blocked marker stops here with the modal unchanged, though _marker1 already points
            // at it.
            if(marker.block) return;
            
            // When the row wraps an appointment pin, that overload does all the work and the
            // scroll fields below are skipped.
            if (_marker1.data.marker != null)
            {
                Show(_marker1.data.marker);
                
                return;
            }
            
            _coords = marker.coords;
            _id = marker.uuid;
            _phone = String.Empty;
            _email = String.Empty;

            _isJob = false;
            _isLead = false;
            _address = marker.data.address;
            _city = String.Empty;
            _click = marker.data.click;
            _zip = String.Empty;
            
            _title = $"{marker.data.firstName} {marker.data.lastName}";
            _subtitle = String.Empty;

            SysalinAPI.TryGetPinTypeOrUnknown(marker.data.pincode);

            _showCrm = true;

            _uiModalAnimationController.Open();

            SetView();
            
            // _phone and _email were just emptied, so this condition holds every time and the full
            // customer is always loaded after the placeholder view.
            if (string.IsNullOrWhiteSpace(_phone) || string.IsNullOrWhiteSpace(_email) || string.IsNullOrWhiteSpace(_address))
            {
                ActionLoader.LoadCustomer(_id);
            }
        }
        
        public void Show(SysalinMarker marker)
        {
            Debug.Log("Marker_03");
            Debug.Log(marker.uuid);

            _marker2 = marker;
            
            if(marker.block) return;
            
            _coords = new Vector2((float)marker.longitude, (float)marker.latitude);
            _id = marker.uuid;
            _phone = marker.phone;
            marker.customData.TryGetValue("custom1", out string email);
            _email = email;

            // True only for the pin type code "set", compared case-insensitively. OpenCrm uses it
            // to pick the opportunity page when _click is empty.
            _isJob = marker.pinType.code.Equals("set", StringComparison.OrdinalIgnoreCase);
            _isLead = false;
            _address = marker.address1;
            _city = marker.city;
            _zip = marker.zip;
            
            _title = $"{marker.firstname} {marker.lastname}";
            _subtitle = String.Empty;
            _click = marker.click;
            
            _showCrm = true;

            // The parts join with commas and no spaces. For example, address "12 Main St", city
            // "Springfield", no county, state "IL" and zip "62701" give "12 Main
            // St,Springfield,IL,62701". With no address, the text starts with a comma.
            if (!string.IsNullOrWhiteSpace(marker.address1))
            {
                _subtitle += marker.address1;
            }
            
            if (!string.IsNullOrWhiteSpace(marker.city))
            {
                _subtitle += "," + marker.city;
            }

            if (!string.IsNullOrWhiteSpace(marker.county))
            {
                _subtitle += "," + marker.county;
            }

            if (!string.IsNullOrWhiteSpace(marker.state))
            {
                _subtitle += "," + marker.state;
            }
            
            if (!string.IsNullOrWhiteSpace(marker.zip))
            {
                _subtitle += "," + marker.zip;
            }

            _uiModalAnimationController.Open();
            SetView();
        }

        public void ShowJob(SysalinCustomer job)
        {
            Debug.Log("Marker_04");

            _marker3 = job;
            
            // Only a fresh open clears the coordinates, so GoToPin and coordinate directions stay
            // disabled until geocoding fills them. An update to an open modal keeps the old
            // coordinates.
            if(!_uiModalAnimationController.IsActive()) _coords = Vector2.zero;
            
            _id = job.uuid;
            _phone = job.phone;
            _email = job.email;

            _isJob = false;
            _isLead = false;
            _isLead = false;
            _address = job.address;
            _city = job.city;
            _zip = job.zip;
            
            _title = job.name;
            _subtitle = String.Empty;

            // When the modal is already open, _click and _showCrm keep the values from the record
            // shown before.
            if (!_uiModalAnimationController.IsActive())
            {
                _click = job.open_cmd;
                _showCrm = true;
            }

            if (!string.IsNullOrWhiteSpace(_address))
            {
                _subtitle += _address;
            }
            
            if (!string.IsNullOrWhiteSpace(_city))
            {
                _subtitle += "," + _city;
            }
            
            if (!string.IsNullOrWhiteSpace(job.state))
            {
                _subtitle += "," + job.state;
            }
            
            if (!string.IsNullOrWhiteSpace(_zip))
            {
                _subtitle += "," + _zip;
            }
            
            if (!_uiModalAnimationController.IsActive()) // if screen not active
            {
                // The query runs zip, state, city, address, for example "62701 IL Springfield 12
                // Main St". The reply arrives later through OnGeocodingComplete.
                TryGetCoords(_zip + " " + job.state + " " + _city + " " + _address);
            }
            
            if (!_uiModalAnimationController.IsActive()) _uiModalAnimationController.Open();
            // Unlike Show(SysalinCustomer), the quick menu gets the job object itself through
            // SetViewJob instead of a fetch by id.
            SetViewJob(job);
        }
        
        public void Show(SysalinCustomer customer)
        {
            Debug.Log("Marker_04");

            _marker3 = customer;

            if (!_uiModalAnimationController.IsActive())
            {
                _coords = Vector2.zero;
            }

            _id = customer.uuid;
            _phone = customer.phone;
            _email = customer.email;


            _isJob = false;
            _isLead = false;
            _isLead = false;
            _address = customer.address;
            _city = customer.city;
            _zip = customer.zip;

            _title = customer.name;
            _subtitle = string.Empty;

            if (!_uiModalAnimationController.IsActive())
            {
                _click = customer.open_cmd;
                _showCrm = true;
            }

            if (!string.IsNullOrWhiteSpace(_address))
            {
                _subtitle += _address;
            }

            if (!string.IsNullOrWhiteSpace(_city))
            {
                _subtitle += "," + _city;
            }

            if (!string.IsNullOrWhiteSpace(customer.state))
            {
                _subtitle += "," + customer.state;
            }

            if (!string.IsNullOrWhiteSpace(_zip))
            {
                _subtitle += "," + _zip;
            }

            if (!_uiModalAnimationController.IsActive()) // if screen not active
            {
                TryGetCoords(_zip + " " + customer.state + " " + _city + " " + _address);
            }

            if (!_uiModalAnimationController.IsActive()) _uiModalAnimationController.Open();

            // These are the same steps as ShowJob, except that the view ends with a customer fetch
            // by id.
            SetView();
        }

        /// <summary>
        /// Opens the modal if needed and hands loading to the quick menu. This method leaves the
        /// stored fields and labels untouched.
        /// </summary>
        public void Show(string uuid)
        {
            if (!_uiModalAnimationController.IsActive())
            {
                _uiModalAnimationController.Open();
            }

            ActionQuickMenu.FetchCustomer(uuid);
        }
        
        public void ShowJob(string uuid)
        {
            if(!_uiModalAnimationController.IsActive()) _uiModalAnimationController.Open();

            // Like Show(string), this sets no local fields; the job is loaded through
            // ActionLoader.
            ActionLoader.LoadJob(uuid);
        }
        
        private void TryGetCoords(string locationName)
        {
            // A reply that comes after another record is shown belongs to the old one and is dropped.
            string id = LastId;
            GeocodeAPI.Geocode(locationName, (longitude, latitude) =>
            {
                // After Close, LastId falls back to the id saved there. So a reply for the record
                // just closed still passes this check and sets _coords.
                if (id == LastId) OnGeocodingComplete(longitude, latitude);
            });
        }
		
        private void OnGeocodingComplete(double longitude, double latitude)
        {
            // A (0, 0) reply counts as a failed lookup, and nothing is stored while OnlineMaps has
            // no instance.
            if (longitude == 0 && latitude == 0 || OnlineMaps.instance == null)
            {
                return;
            }

            _coords = new Vector2((float)longitude, (float)latitude);
        }

        private void SetView()
        {
            title.text = string.IsNullOrWhiteSpace(_title) ? "Customer" : _title;
            subtitle.text = string.IsNullOrWhiteSpace(_subtitle) ? "-" : _subtitle;
            
            // A phone counts only if Helper.OnlyNumbers leaves something non-blank. The call and
            // text buttons both follow it.
            bool hasPhone = !string.IsNullOrWhiteSpace(Helper.OnlyNumbers(_phone));

            call.SetActive(hasPhone);
            text.SetActive(hasPhone);
            // The CRM button needs _showCrm to be set and no create key for this id in ApiBuffer.
            webView.gameObject.SetActive(_showCrm && !ApiBuffer.HasCreateKey(_id));
            email.SetActive(!string.IsNullOrWhiteSpace(_email));

            ActionFeatureButtons.SetDesignRequestActiveStatus(!string.IsNullOrWhiteSpace(_title));

            directions.SetActive(!string.IsNullOrWhiteSpace(_address));
            // This reads directions after it was set above, so exactly one of address directions
            // and coordinate directions is visible.
            directionsCoords.SetActive(!directions.activeSelf);
            
            ActionQuickMenu.FetchCustomer(_id);
        }
        
        /// <summary>
        /// Repeats SetView's label and button rules; only the final quick menu call differs.
        /// </summary>
        private void SetViewJob(SysalinCustomer job)
        {
            title.text = string.IsNullOrWhiteSpace(_title) ? "Customer" : _title;
            subtitle.text = string.IsNullOrWhiteSpace(_subtitle) ? "-" : _subtitle;
            
            bool hasPhone = !string.IsNullOrWhiteSpace(Helper.OnlyNumbers(_phone));

            call.SetActive(hasPhone);
            text.SetActive(hasPhone);
            webView.gameObject.SetActive(_showCrm && !ApiBuffer.HasCreateKey(_id));
            email.SetActive(!string.IsNullOrWhiteSpace(_email));

            ActionFeatureButtons.SetDesignRequestActiveStatus(!string.IsNullOrWhiteSpace(_title));
            
            directions.SetActive(!string.IsNullOrWhiteSpace(_address));
            directionsCoords.SetActive(!directions.activeSelf);
            
            ActionQuickMenu.FetchJob(job);
        }

        public void SetDirection()
        {
            NativeAccess.SetDirection(_zip, _city, _address);
        }

        public void SetDirectionCoords()
        {
            // A zero longitude means no coordinates, as set by a fresh customer or job show before
            // geocoding answers.
            if (_coords.x == 0) return;
            
            NativeAccess.SetDirectionCoords(_coords);
        }

        public void OpenCrm(string uuid)
        {
            webViewController.LoadLeadCrm(uuid);
        }
        
        public void OpenCrm()
        {
            // The order of choice is: a usable _click (not blank and not the literal "null") opens
            // that link, otherwise a job opens the opportunity page, otherwise the lead page
            // opens.
            if (!string.IsNullOrWhiteSpace(_click) && !_click.Equals("null"))
            {
                webViewController.LoadSysalinCrm(_click);
            }
            else if (_isJob)
            {
                webViewController.LoadOpportunityCrm(_id);
            }
            else
            {
                webViewController.LoadLeadCrm(_id);
            }
        }

        public void Close()
        {
            _uiModalAnimationController.Close();
            
            // Clearing the markers resets RefreshView's choice for the next Show.
            _marker = null;
            _marker1 = null;
            _marker2 = null;
            _marker3 = null;

            // These are saved before the fields are emptied, so LastId and LastZip still answer
            // after the modal closes.
            _lastId = _id;
            _lastZip = _zip;
            
            _id = String.Empty;
            _phone = String.Empty;
            _email = String.Empty;
            
            _isJob = false;
            _isLead = false;
            _address = String.Empty;
            _city = String.Empty;
            _zip = String.Empty;
            
            _title = String.Empty;
            _title = String.Empty;
            _subtitle = String.Empty;
            
            // _coords and _showCrm survive Close. The next customer or job show on a closed modal
            // resets _coords to zero.
            _click = String.Empty;
        }

        public void Attachments()
        {
            attachmentSection.Open(_id, false);
        }

        public void Forms()
        {
            formListController.ShowAllForms(_id);
        }

        public void Notes()
        {
            notesController.Open(_id);
        }
        
        public void Call()
        {
            NativeSocial.Call(_phone);
        }
        
        public void SendEmail()
        {
            // Subject and body are empty; only the address is filled in.
            NativeSocial.SendEmail(_email, "", "");
        }


        public void SendSms()
        {
            NativeSocial.SendSms(_phone, "");
        }
        
        public void PinHistory()
        {
            pinHistoryController.Open(_id);
        }

        public void GoToPin()
        {
            // Does nothing without coordinates. Otherwise it switches to the Canvassing page and
            // passes the coordinates and 20 to ZoomToCluster.
            if (_coords.x == 0) return;
            
            needsUpdate.Cancel();
            animate.SetAnimate(_id);
            NavigationMenu.Instance.OpenPage("Canvassing");
            mapMover.ZoomToCluster(_coords, 20);
            
            // Close comes last because it empties _id, which SetAnimate above needs.
            Close();
        }
        
        public void ShowHomeowerDetails()
        {
            Debug.Log(_coords);
            
            // Sends the stored coordinates, which can still be zero if geocoding has not answered.
            ownerInfoDisplayController.OpenPopup(_coords, _address);
        }
    }
}
