/*
 * Passes its serialized notification text to the shared Notification instance on ShowMessage.
 */
using UnityEngine;

namespace UI.Profile
{
    public class NotificationButton : MonoBehaviour
    {
        [SerializeField] private string notification;
        
        public void ShowMessage()
        {
            Notification.Instance.ShowMessage(notification);
        }
    }
}
