using API;
using CustomDropdown;
using Sysalin.UI.Animations;
using AdvancedInputFieldPlugin;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Notifications
{
    /// <summary>
    /// Class that controls the Notification feature's Add Notification Pop-up.
    /// </summary>
    public class AddNotificationController : MonoBehaviour
    {
        /// <summary>
        /// Keeps the Inspector reference that was saved under the old field name "notification";
        /// removing the attribute would drop that reference in existing scenes.
        /// </summary>
        [FormerlySerializedAs("notification")]
        [SerializeField] private NotificationsController notificationController;
        
        /// <summary>
        /// Reference to the UIModalTweenController of the Add Notification Pop-up.
        /// </summary>
        [SerializeField] private UIModalTweenerController _uiModalTweenerController;

        /// <summary>
        /// GameObject with a loading gif that is active if a query is being done.
        /// </summary>
        [SerializeField] private GameObject _loadingObject;

        /// <summary>
        /// A Dropdown list with TMP items for Sales/Setters to filter by.
        /// </summary>
        [Space(10)][SerializeField] private TMP_Dropdown_Modified dropdown;
        
        /// <summary>
        /// The description of the notification.
        /// </summary>
        [SerializeField] private AdvancedInputField description;

        [SerializeField] private Sprite noneSprite;
        [SerializeField] private Color noneColor;
        
        /// <summary>
        /// Maps each dropdown option index to a user uuid. Index 0 is the "None" entry and maps to
        /// an empty string. The order must match the order in which Init creates the options.
        /// </summary>
        private Dictionary<int, string> _users;

        /// <summary>
        /// Init state variable so that the Dropdown isn't reset everytime the Add Pop-up Modal is opened.
        /// </summary>
        private bool _isInit;

        /// <summary>
        /// Creates a Modal on top of the Main Content Panel to Add a new Notification.
        /// </summary>
        public void Open()
        {
            // Init returns without setting _isInit while the user list is empty, so a later Open
            // tries again.
            if (!_isInit)
            {
                Init();
            }

            // Only the selection and text are reset on each open. The options built by Init are
            // kept.
            dropdown.SetValue("none");
            description.Text = string.Empty;
            _loadingObject.SetActive(false);
            _uiModalTweenerController.Open();
        }

        /// <summary>
        /// Initializes the Dropdown list upon opening the modal.
        /// </summary>
        private void Init()
        {
            if (SysalinAPI.users == null || SysalinAPI.users.Count == 0)
            {
                return;
            }
            
            dropdown.ClearOptions();
            _users = new Dictionary<int, string>();

            var index = 0;
            // Index 0 is reserved for "None", so user entries start at 1.
            _users[index] = string.Empty;
            dropdown.CreateItemPrefab("None", "None", noneSprite, noneColor, null, true);
            
            foreach (var user in SysalinAPI.SalesAndSetterUsers)
            {
                dropdown.CreateItemPrefab(user.label, user.uuid, null, user.color, null, false, user.imgLink);
                index++;

                _users[index] = user.uuid;
            }
            
            dropdown.InitializeDropdownOptions();
            
            _isInit = true;
        }

        /// <summary>
        /// Called when clicking the "Send Notification" button in the Add Pop-up. 
        /// </summary>
        public void SendNotification()
        {
            var uuid = string.Empty;
            
            // Value 0 is "None" and is skipped. The uuid is looked up again in SysalinAPI.users,
            // so a user removed since Init leaves uuid empty.
            if (dropdown.value != 0 && SysalinAPI.users.TryGetValue(_users[dropdown.value], out var userResult))
            {
                uuid = userResult.uuid;
            }
            
            // An empty uuid covers both "None" selected and a user who is no longer listed. Both
            // show the error and close the modal.
            if (!string.IsNullOrWhiteSpace(uuid))
            {
                StartCoroutine(CreateNewNotification(uuid, description.Text));
            }
            else
            {
                Notification.Instance.ShowMessage("Error, user not found.");
                Close();
            }
        }
        
        /// <summary>
        /// Requests the API to create a new Notifications entry on the Database for the selected user.
        /// </summary>
        /// <param name="uuid">The uuid of the Sales or Setter that will receive the Notification.</param>
        /// <param name="description">The description of the Notification (message content).</param>
        /// <returns></returns>
        private IEnumerator CreateNewNotification(string uuid, string description)
        {
            _loadingObject.SetActive(true);
            
            // The loading object stays visible until the controller's request coroutine finishes.
            yield return notificationController.SendNewNotification(uuid, description);
            
            _loadingObject.SetActive(false);

            Notification.Instance.ShowMessageGreen("Notification sent successfully.");
            Close();
        }

        public void Close()
        {
            _uiModalTweenerController.Close();
        }
    }
}
