/*
 * Opens the stored URL with Application.OpenURL once the shared Confirmation dialog is accepted;
 * calling Open directly skips the dialog.
 */
using Data;
using UnityEngine;

namespace UI
{
    public class OpenLink : MonoBehaviour
    {
        [SerializeField] private string url;

        public void SetLink(string link)
        {
            url = link;
        }

        public void OpenUrl()
        {
            Confirmation.Instance.CanConfirm(ConfirmationMessages.OpenUrl, Open, null);
        }

        public void Open()
        {
            Application.OpenURL(url);
        }
    }
}
