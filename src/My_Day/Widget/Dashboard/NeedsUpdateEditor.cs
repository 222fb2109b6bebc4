/*
 * Edits a customer's status in a popup. LoadCustomer fills the dropdown from the customer's status
 * list, preselects the current status, and shows the panel. Save sends the chosen dropdown index
 * and the description through SysalinMyDayAPI.UpdateStatus, then closes the panel.
 */
using System.Collections;
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using API;
using TMPro;
using UI.ActionsScreen;
using UI.Effects;
using UnityEngine;

namespace My_Day.Widget.Dashboard
{
    public class NeedsUpdateEditor : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private AdvancedInputField description;
        [SerializeField] private UiShowUpEffectBase updateScreen;
        [SerializeField] private ActionScreen actionScreen;
        private SysalinCustomer _customer;
        private List<string> statuses = new List<string>();

        public void LoadCustomer(SysalinCustomer customer)
        {
            // A null customer or one without a uuid leaves the panel and dropdown unchanged.
            if (customer == null || string.IsNullOrWhiteSpace(customer.uuid))
                return;
            _customer = customer;
            dropdown.ClearOptions();
            statuses.Clear();
            var list = new List<string>();
            var selection = 0;
            var index = 0;
            foreach (var status in _customer.status_list)
            {
                list.Add(status.label);
                // Matches the current status against either the label or the code. If several
                // entries match, the last one wins. With no match, the first entry is selected.
                if (status.label == _customer.status || status.code == _customer.status)
                    selection = index;
                index++;
            }
            dropdown.AddOptions(list);
            // Sets the selection without firing the dropdown's change callbacks.
            dropdown.SetValueWithoutNotify(selection);
            updateScreen.Show();
        }

        public void ShowActionScreen()
        {
            actionScreen.Show(_customer);
        }
        
        public void Cancel()
        {
            _customer = null;
            updateScreen.Hide();
        }

        public void Save()
        {
            // StartCoroutine runs SaveStatus up to its first yield at once, so _customer, the
            // dropdown index and the text are read before Cancel clears _customer.
            StartCoroutine(SaveStatus());
            Cancel();
        }
        IEnumerator SaveStatus()
        {
            yield return SysalinMyDayAPI.UpdateStatus(_customer, dropdown.value, description.Text);
        }
    }
}
