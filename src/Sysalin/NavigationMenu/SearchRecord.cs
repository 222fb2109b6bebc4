/*
 * Fills one row of the search results with a record's title and description, and handles its edit
 * and delete buttons. SetData must run first, because it stores the record and the feature's
 * title, edit endpoint and delete endpoint that the two actions read. EditCard routes by words in
 * the feature title to a native screen or a web view. DeleteCard sends a confirmed delete by uuid
 * and then refreshes the search menu.
 */
using System;
using API;
using SimpleJSON;
using TMPro;
using UI;
using UnityEngine;

namespace Sysalin.NavigationMenu
{
    public class SearchRecord : MonoBehaviour
    {
        [SerializeField] private GameObject _editButton;
        [SerializeField] private GameObject _deleteButton;

        [Space(10)] [SerializeField] private TMP_Text _titleLabel;
        [SerializeField] private TMP_Text _infoLabel;

        private ListViewCmdData.Item _data;
        private string _featureName;
        private string _editURL;
        private string _deleteURL;

        public void SetData(ListViewCmdData.Item data, ListViewModelData listViewModelData, bool isAdmin)
        {
            _data = data;
            _featureName = listViewModelData.title;
            _editURL = listViewModelData.edit;
            _deleteURL = listViewModelData.delete;

            _titleLabel.text = _data.title;
            string description = _data.GetDescription();
            // An empty or whitespace description becomes two newlines instead of an empty label.
            _infoLabel.text = string.IsNullOrWhiteSpace(description) ? "\n\n" : description;

            // The delete button appears only for admins, and only when a delete endpoint is set.
            _deleteButton.SetActive(isAdmin && !string.IsNullOrWhiteSpace(_deleteURL));
        }

        public void EditCard()
        {
            if (string.IsNullOrWhiteSpace(_editURL))
            {
                return;
            }

            // The first matching word wins and the match is case-sensitive, so a title like "Lead
            // Tasks" goes to the customer screen.
            if (_featureName.Contains("Appointment") || _featureName.Contains("Customer") || _featureName.Contains("Lead") ||
                _featureName.Contains("Opportuni") || _featureName.Contains("Manage All"))
            {
                AppManager.Instance.ActionScreenLoader.LoadCustomer(_data.uuid);
            }
            else if (_featureName.Contains("Work Order") || _featureName.Contains("Jobs") || _featureName.Contains("Installs"))
            {
                AppManager.Instance.ActionScreenLoader.LoadJob(_data.uuid);
            }
            else if (_featureName.Contains("Employees"))
            {
                AppManager.Instance.EmployeePreviewCardController.ShowEmployeeCard(_data.uuid);
            }
            else if (_featureName.Contains("Task"))
            {
                AppManager.Instance.TasksDetailVC.open(_data.uuid);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_data.click))
                {
                    // Without a click link, the record key follows %3F, the percent-encoded
                    // question mark, in the edit URL.
                    NavigationMenu.Instance.OpenWebView("Edit", _editURL + "%3Fkey=" + _data.uuid);
                }
                else
                {
                    NavigationMenu.Instance.OpenWebView(_featureName + " View", _data.click);
                }
            }
        }

        public void DeleteCard()
        {
            Confirmation.Instance.CanConfirm("Do you want to delete this record?", (() =>
            {
                // The delete runs only after the user confirms. On success the search list reloads
                // from page 1 with the current search text and sort.
                NetworkManager.GetRequest(SysalinAPI.BaseUrl + "/" + _deleteURL + "?format=json&cmd=delete&key=" + _data.uuid,
                    (node) =>
                    {
                        NavigationMenu.Instance.SearchItemMenu.Refresh();
                        Notification.Instance.ShowMessageGreen("Record deleted successfully.");
                    },
                    () => { Notification.Instance.ShowError("Network error. Please try again."); });
            }), null);
        }
    }
}
