/*
 * Displays one customer from ListViewCmdData in a list row and decides what a tap does. With no
 * add URL the tap does nothing. In task mode it opens the task list for the customer's uuid;
 * otherwise it opens a "Create" web view at the add URL with the uuid appended.
 */
using TMPro;
using UnityEngine;


namespace Sysalin.NavigationMenu
{
    public class CustomerRecord : MonoBehaviour
    {
        [SerializeField, Space(10)] private TMP_Text _titleLabel;
        [SerializeField] private TMP_Text _infoLabel;
        [SerializeField] private TMP_Text _descriptionLabel;
        private ListViewCmdData.Item _data;
        private string _addWebURL;
        private bool _isTask;

        public void SetData(ListViewCmdData.Item data, string addURL, bool isTask = false)
        {
            _data = data;
            _addWebURL = addURL;
            _isTask = isTask;
            _titleLabel.text = _data.title;
            // An empty phone or email still leaves the " | " separator in place.
            _infoLabel.text = $"{_data.phone} | {_data.email}";
            _descriptionLabel.text = _data.GetDescription();
        }

        public void OnClick()
        {
            if (string.IsNullOrWhiteSpace(_addWebURL))
            {
                return;
            }

            if (_isTask)
            {
                AppManager.Instance.TaskListVC.Open(_data.uuid);
                return;
            }

            NavigationMenu.Instance.OpenWebView("Create", _addWebURL + _data.uuid);
        }
    }
}
