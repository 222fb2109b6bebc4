/*
 * Once the API is initialized, builds the list of users as RepFilter options and filters them
 * through a search field. Each option moves between a container of all users and a container of
 * selected users as it is selected or removed. The tab also tracks the signed-in user as
 * currentUser: SetFilterToMe toggles that user's selection together with a MyAppointmentsFilter on
 * the AppointmentFilterTab, and a checkmark follows the current user's toggle. Each container
 * keeps its first child and is shown only while it holds more than that child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using API;
using Leaderboard;
using UnityEngine;

#nullable enable

namespace UI.Filter
{
    public class SalesFilterTab : FilterTabBase
    {
        [SerializeField] private bool isCanvasser;
        [SerializeField] private AdvancedInputField search = default!;
        [SerializeField] private RepFilter contactPrefab = default!;
        [SerializeField] private RectTransform allRepContainer = default!;
        [SerializeField] private RectTransform selectedRepContainer = default!;
        [SerializeField] private List<RepFilter> listOfRepresentatives = new();
        [SerializeField] private GameObject? _checkmark;
        [SerializeField] private RepFilter currentUser;
        public MyAppointmentsFilter myAppointmentFilter;
        public AppointmentFilterTab filterTab;

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);

            // Clears options left from an earlier build but keeps the first child of each
            // container, which UpdateParents does not count.
            foreach (Transform t in allRepContainer)
            {
                if (t.GetSiblingIndex() != 0)
                {
                    Destroy(t.gameObject);
                }
            }

            foreach (Transform t in selectedRepContainer)
            {
                if (t.GetSiblingIndex() != 0)
                {
                    Destroy(t.gameObject);
                }
            }

            subMenu.arrayOfOptions.Clear();
            search.Text = string.Empty;

          
            Debug.Log("isCanvasser APPT: " + isCanvasser);

            // One option per entry in SysalinAPI.users, each tracked in listOfRepresentatives for
            // search and select-all and in subMenu.arrayOfOptions.
            var users = SysalinAPI.users.Values.ToArray();
            listOfRepresentatives.Clear();
            foreach (var user in users)
            {
                var rep = Instantiate(contactPrefab, allRepContainer);
                rep.SetUser(user);
                listOfRepresentatives.Add(rep);
                subMenu.arrayOfOptions.Add(rep);
            }

            UpdateParents();

            // base.Start runs only after the options are registered.
            base.Start();

            search.OnValueChanged.AddListener(UpdateView);

            OnClicked();
            Close();
        }

        private void UpdateView(string text)
        {
            foreach (var user in listOfRepresentatives)
            {
                // Case-insensitive substring match on the label; an empty search matches every
                // user, so clearing the field shows them all.
                user.gameObject.SetActive(user.User.label.Contains(text, StringComparison.OrdinalIgnoreCase));
            }

            UpdateParents();
        }

        public void SelectAllContacts()
        {
            foreach (var user in listOfRepresentatives)
            {
                user.Select();
            }
        }

        public override void OnOptionSelected(FilterOptionBase element)
        {
            base.OnOptionSelected(element);

            var item = displayElements[element.FilterID];
            var user = (RepFilter)element;

            item.GetComponent<ImageLoader>().SetImageURL(user.User.imgLink);

            item.GetComponentInChildren<TMPro.TMP_Text>().text =
                string.IsNullOrWhiteSpace(user.User.label) ? string.Empty : user.User.label.Trim().Substring(0, 1).ToUpper();

            // Reparenting moves the option into the selected container; OnOptionRemove moves it
            // back.
            element.transform.SetParent(selectedRepContainer);

            UpdateParents();
            search.SetText(string.Empty);
        
            if (currentUser)
            {
                // This only updates once SetFilterToMe has found currentUser; the checkmark is
                // active while that user's toggle is off.
                this._checkmark.SetActive(!currentUser.toggle.IsSelected);
            }
        }

        public override void OnOptionRemove(FilterOptionBase element)
        {
            base.OnOptionRemove(element);

            element.transform.SetParent(allRepContainer);

            UpdateParents();

            if (currentUser)
            {
                this._checkmark.SetActive(!currentUser.toggle.IsSelected);
            }
        }

        /// <summary>
        /// Along with the base reset, clears the search and hides the checkmark.
        /// </summary>
        public override void ResetOptions()
        {
            base.ResetOptions();
            search.SetText(string.Empty);
            if (currentUser)
            {
                this._checkmark.SetActive(false);
            }
        }

        private void UpdateParents()
        {   
            Debug.Log("SetFilterToMe UpdateParents is called APPT");
            // More than one child means at least one option besides the kept first child.
            allRepContainer.gameObject.SetActive(allRepContainer.childCount > 1 );
            selectedRepContainer.gameObject.SetActive(selectedRepContainer.childCount > 1 );
        }
        
        public void SetFilterToMe()
        {
            Debug.Log($"SetFilterToMe is called APPT");
            var user = SysalinAPI.DefaultUser;
            Debug.Log($"SetFilterToMe user is called APPT");
            foreach (var rep in listOfRepresentatives)
            {
                Debug.Log($"listOfRepresentatives rep APPT: {rep.User.uuid}");
            }
            Debug.Log($"SetFilterToMe user.uuid APPT: {user.uuid}");
            // Matches the default user by uuid; if none matches, currentUser becomes null and only
            // UpdateParents runs.
            currentUser = listOfRepresentatives.FirstOrDefault(rep => rep.User.uuid == user.uuid);
            Debug.Log($"SetFilterToMe currentUser is called APPT");
            if (currentUser != null)
            {
                
                Debug.Log($"SetFilterToMe currentUser not null APPT");
                // Acts as a toggle. If the current user is already selected, every option and the
                // appointment filter are cleared; otherwise the user is selected and the
                // appointment filter is applied.
                if (currentUser.toggle.IsSelected)
                {
                    Debug.Log($"SetFilterToMe currentUser.toggle.IsSelected is true APPT");
                    ResetOptions();
                    myAppointmentFilter.Deselect();
                    filterTab.ResetAppointmentFilter(myAppointmentFilter);
                    if (_checkmark != null)
                    {
                        _checkmark.SetActive(false);
                    }
                }
                else
                {
                    Debug.Log($"SetFilterToMe currentUser.toggle.IsSelected is false APPT");
                    currentUser.Select();
                    filterTab.SetFilterToSetAppointments(myAppointmentFilter);
                    if (_checkmark != null)
                    {
                        _checkmark.SetActive(true);
                    }    
                }
            }
            
            UpdateParents();
        }
    }
}
