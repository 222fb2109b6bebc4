/*
 * Popup that collects a proposal type and a roof type and hands them to ProposalController. Start
 * fills the type dropdown with a "Please select" placeholder followed by each entry of
 * SysalinAPI.proposalType, so dropdown index i maps to list index i - 1. Open resets both
 * dropdowns to the placeholder before showing the window. Save rejects either placeholder with an
 * error notification; otherwise it passes the selected key and a zero-based roof index to the
 * controller and hides the window.
 */
using System.Collections.Generic;
using API;
using UI.Effects;
using UnityEngine;

namespace UI
{
    public class AddProposalPopup : MonoBehaviour
    {
        [SerializeField] private UiShowUpEffectBase window;
        [SerializeField] private ProposalController controller;
        [SerializeField] private TMPro.TMP_Dropdown proposalTypeDropDown;
        [SerializeField] private TMPro.TMP_Dropdown roofTypeDropDown;

        private void Start()
        {
            proposalTypeDropDown.ClearOptions();
            var dropOptions = new List<string>() {"Please select"};
            Debug.Log(SysalinAPI.proposalType.Count);
            foreach (var v in SysalinAPI.proposalType)
            {
                dropOptions.Add(v.value);
            }

            proposalTypeDropDown.AddOptions(dropOptions);
        }

        private void OnDestroy()
        {
        }


        public void Open()
        {
            proposalTypeDropDown.value = 0;
            roofTypeDropDown.value = 0;
            window.Show();
        }

        public void Cancel()
        {
            window.Hide();
        }

        public void Save()
        {
            if (proposalTypeDropDown.value == 0)
            {
                Notification.Instance.ShowError("Please select proposal type");
                return;
            }

            if (roofTypeDropDown.value == 0)
            {
                Notification.Instance.ShowError("Please select Roof type");
                return;
            }

            // Index 0 was rejected above, so value 3 reads proposalType[2]; the entry's key is
            // sent, not the value shown in the dropdown.
            string selectedProposalType = SysalinAPI.proposalType[proposalTypeDropDown.value - 1]
                .key;
            // Shifted the same way, so roof dropdown value 1 becomes roof type 0.
            int selectedRoofType = roofTypeDropDown.value - 1;
            controller.AddNewProposal(selectedProposalType, selectedRoofType);

            window.Hide();
        }
    }
}
