/*
 * Binds one ProposalData to a list row and exposes its delete and open buttons for
 * ProposalController to wire up; Uuid lets the controller find the row when deleting.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class ProposalViewList : MonoBehaviour
    {
        [SerializeField] private TMP_Text label;
        [SerializeField] private TMP_Text descr;
        [SerializeField] private TMP_Text price;
        [SerializeField] private TMP_Text date;
        [SerializeField] private TMP_Text status;
        [SerializeField] private GameObject statusGameObject;
        [SerializeField] private TMP_Text type;

        public Button delete;
        public Button click;

        public string Uuid { get; private set; }

        public void SetData(ProposalData proposalData)
        {
            Uuid = proposalData.uuid;


            label.text = proposalData.title.ToUpperFirst();
            descr.text = proposalData.custom1;
            price.text = proposalData.custom3;
            // Month before day, 12-hour clock with an AM/PM marker.
            date.text = proposalData.date.ToString("MM/dd/yyyy hh:mm tt");
            type.text = "Proposal Type: " + proposalData.subtitle2;
            // An empty status hides the status element and returns early, leaving the status text
            // unset.
            if (string.IsNullOrEmpty(proposalData.status))
            {
                statusGameObject.SetActive(false);
                return;
            }

            status.text = proposalData.status;
        }
    }
}
