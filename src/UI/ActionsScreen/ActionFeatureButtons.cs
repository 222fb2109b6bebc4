/*
 * Wires the action screen's feature buttons to the views they open. Each time the object is
 * enabled, the design-request and proposal buttons are shown or hidden from
 * AppConfig.FeatureStates. The open methods take no parameters, so buttons can call them directly.
 * Each picks a record id, using the quick menu's uuid and falling back to the action screen's
 * LastId when that uuid is null or whitespace, then passes it to the matching view. The scheduler
 * methods pass the default user's uuid and the screen's last zip instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Sysalin.Documents;
using Scheduler;
using System;
using API;
using Sysalin.Attachments;
using Sysalin.SolarDesignRequest;
namespace UI.ActionsScreen
{
  public class ActionFeatureButtons : MonoBehaviour
  {
    /// <summary>
    /// These keys are looked up by exact string in AppConfig.FeatureStates, so they must match its
    /// entries character for character.
    /// </summary>
    private const string k_DesignRequestString = "Design Request";
    private const string k_ProposalString = "Proposal";
    [SerializeField] private ActionScreen _actionScreen;
    [SerializeField] private ActionScreenQuickMenu _actionScreenQuickMenu;
    [Space(10)]
    [SerializeField] private DocumentsListView _documentsListView;
    [SerializeField] private MainScheduler _mainScheduler;
    [SerializeField] private AttachmentSection _attachmentSection;
    [SerializeField] private TaskListVC _taskListView;
    [SerializeField] private SolarDesignRequestManager _solarDesignRequestManager;
    [SerializeField] private ProposalController _proposalController;
    [Space(10)]
    public GameObject DetailsButton;
    public GameObject CallButton;
    public GameObject SmsButton;
    public GameObject EmailButton;
    public GameObject RouteButton;
    public GameObject InappRouteButton;
    [Space(10)]
    public GameObject DocsButton;
    public GameObject AttachmentButton;
    public GameObject NoteButton;
    public GameObject FormsButton;
    public GameObject DesignRequestButton;
    [Space(10)]
    public GameObject ProposalButton;
    public GameObject HistoryButton;
    public GameObject GroupCheckinButton;
    public GameObject TasksButton;
    public GameObject HomeOwnerButton;

    /// <summary>
    /// This runs on every enable, so a flag changed while the object was disabled takes effect the
    /// next time it is shown.
    /// </summary>
    private void OnEnable()
    {
      SetDesignRequestActiveStatus(AppConfig.FeatureStates[k_DesignRequestString]);
      SetProposalActive(AppConfig.FeatureStates[k_ProposalString]);
    }

    public void SetDesignRequestActiveStatus(bool status)
    {
      DesignRequestButton.SetActive(status);
    }

    public void SetProposalActive(bool status)
    {
      ProposalButton.SetActive(status);
    }

    public void OpenAppointmentSurvey()
    {
      _mainScheduler.Show(SysalinAPI.DefaultUser.uuid, _actionScreen.LastZip, "");
    }

    public void OpenSiteSurvey()
    {
      // This makes the same call as the appointment survey, but passes this query fragment where
      // that method passes an empty string.
      _mainScheduler.Show(SysalinAPI.DefaultUser.uuid, _actionScreen.LastZip, "&type=Site%20Survey");
    }

    public void OpenSolarDesignRequest()
    {
      _solarDesignRequestManager.Open(String.IsNullOrWhiteSpace(_actionScreenQuickMenu.GetUuid()) ? _actionScreen.LastId : _actionScreenQuickMenu.GetUuid());
    }

    public void OpenDocuments()
    {
      _documentsListView.Open(String.IsNullOrWhiteSpace(_actionScreenQuickMenu.GetUuid()) ? _actionScreen.LastId : _actionScreenQuickMenu.GetUuid());
    }

    public void Proposal()
    {
      _proposalController.Open(string.IsNullOrWhiteSpace(_actionScreenQuickMenu.GetUuid()) ? _actionScreen.LastId : _actionScreenQuickMenu.GetUuid(), _actionScreen._coords);
    }

    public void OpenTasks()
    {
      // There is no LastId fallback here. If both the job uuid and the uuid are null or
      // whitespace, the quick menu's uuid is passed as is.
      _taskListView.Open(string.IsNullOrWhiteSpace(_actionScreenQuickMenu.GetJobUuid()) ? _actionScreenQuickMenu.GetUuid() : _actionScreenQuickMenu.GetJobUuid());
    }
  }
}
