/*
 * Lists the proposals of one pin and lets the user open, delete or add them. Open stores the pin
 * id and coordinates, clears the rows and restarts GetProposalsFromServer, which fills the shared
 * SysalinAPI.listOfProposals and creates one ProposalViewList row per entry. AddNewProposal
 * inserts a proposal built from the stored pin id and coordinates, then calls Open again to
 * reload. Delete asks for confirmation, removes the row at once and then calls the server.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ProposalController : MonoBehaviour
    {
        [SerializeField] private ProposalViewList proposalViewPrefab;

        [SerializeField] private ListScreen.WebViewController webViewController;

        [SerializeField] private GameObject loadingDisplay;
        [SerializeField] private RectTransform proposalListContent;
        [SerializeField] private UiShowUpEffectBase emptyText;

        [SerializeField] private UiShowUpEffectBase proposalsWindow;

        private List<ProposalViewList> listOfProposalsDisplay = new List<ProposalViewList>();

        /// <summary>
        /// Pin id and position from the last Open, reused by AddNewProposal and by the reload after
        /// an insert.
        /// </summary>
        private string _pinId;
        private Vector2 _coords;

        /// <summary>
        /// Open and Close stop the running load, so a previous pin's response adds no rows.
        /// </summary>
        private Coroutine _loadRoutine;


        public void Open(string pinId, Vector2 coords)
        {
            _pinId = pinId;
            _coords = coords;
            ClearList();
            loadingDisplay.SetActive(true);
            if (_loadRoutine != null)
            {
                StopCoroutine(_loadRoutine);
            }
            _loadRoutine = StartCoroutine(GetProposalsFromServer(pinId));
            proposalsWindow.Show();
        }

        public void Close()
        {
            if (_loadRoutine != null)
            {
                StopCoroutine(_loadRoutine);
                _loadRoutine = null;
            }
            ClearList();
            proposalsWindow.Hide();
        }

        private IEnumerator GetProposalsFromServer(string uuid)
        {
            emptyText.Hide();
            // Cleared before the request, so a blank uuid, which skips the request, ends with an
            // empty list and the empty text.
            API.SysalinAPI.listOfProposals.Clear();

            if (!string.IsNullOrWhiteSpace(uuid))
            {
                yield return API.SysalinAPI.GetProposalsForPin(uuid);
            }

            foreach (var proposal in API.SysalinAPI.listOfProposals)
            {
                AddProposalUI(proposal);
            }

            yield return null;

            proposalListContent.gameObject.SetActive(false);

            yield return null;
            yield return null;

            proposalListContent.gameObject.SetActive(true);

            loadingDisplay.SetActive(false);

            if (API.SysalinAPI.listOfProposals.Count == 0)
            {
                emptyText.Show();
            }
            else
            {
                emptyText.Hide();
            }
        }

        private void AddProposalUI(ProposalData proposalData)
        {
            var newProposalItemView = Instantiate(proposalViewPrefab, proposalListContent);
            newProposalItemView.SetData(proposalData);

            // Each lambda captures its own proposalData, so every row opens its own link.
            newProposalItemView.click.onClick.AddListener(() =>
            {
                // Every "sysalin/" in the path is removed, e.g. "sysalin/x" becomes "x".
                webViewController.LoadSysalinCrm(proposalData.click.Replace("sysalin/", ""));
            });

            newProposalItemView.delete.onClick.AddListener(() => { Delete(proposalData); });

            listOfProposalsDisplay.Add(newProposalItemView);

            if (emptyText.IsShowed)
            {
                emptyText.Hide();
            }
        }

        private void Delete(ProposalData proposalData)
        {
            // The delete coroutine starts only after the user confirms.
            Confirmation.Instance.CanConfirm("Delete proposal?", () => { StartCoroutine(DeleteRoutine(proposalData)); }, null);
        }

        /// <summary>
        /// Called by AddProposalPopup.Save with the chosen type key and zero-based roof index; it
        /// reads _pinId and _coords, so Open must have run first.
        /// </summary>
        public void AddNewProposal(string proposalType, int roofType)
        {
            // The pin id travels in uuid. Coords hold x = longitude, y = latitude.
            StartCoroutine(AddProposal(new ProposalData()
            {
                uuid = _pinId,
                lat = _coords.y,
                lng = _coords.x,
                roofType = roofType,
                type = proposalType
            }));
        }

        /// <summary>
        /// Waits for InsertProposal to finish before reopening, so the reload includes the new
        /// proposal; reopening destroys and rebuilds every row.
        /// </summary>
        private IEnumerator AddProposal(ProposalData data)
        {
            yield return null;

            proposalListContent.gameObject.SetActive(false);

            yield return null;
            yield return null;

            proposalListContent.gameObject.SetActive(true);
            yield return API.SysalinAPI.InsertProposal(data);
            Open(_pinId, _coords);
        }

        /// <summary>
        /// The row is matched by uuid; with no match nothing happens and the server is not called.
        /// Otherwise the row is removed, and the empty text shown if none remain, before the server
        /// call is made.
        /// </summary>
        private IEnumerator DeleteRoutine(ProposalData proposal)
        {
            var findProposal = listOfProposalsDisplay.FirstOrDefault(n => n.Uuid == proposal.uuid);

            if (!findProposal)
            {
                yield break;
            }

            listOfProposalsDisplay.Remove(findProposal);

            Destroy(findProposal.gameObject);

            if (listOfProposalsDisplay.Count == 0)
            {
                emptyText.Show();
            }

            yield return API.SysalinAPI.DeleteProposal(proposal.uuid);
        }

        /// <summary>
        /// Destroys every child of the content, not only tracked rows; Destroy takes effect at the
        /// end of the frame, so the children remain until then.
        /// </summary>
        private void ClearList()
        {
            foreach (Transform child in proposalListContent)
            {
                Destroy(child.gameObject);
            }

            listOfProposalsDisplay.Clear();
        }
    }
}
