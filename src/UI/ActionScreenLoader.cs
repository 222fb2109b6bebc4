/*
 * Loads customer, job and pin records for the action screen and saves edits to them. SysalinAPI
 * events write fetched records into private fields. Each Load coroutine clears its field, shows
 * the loading effect, waits on the matching fetch and then reads the field, so a record counts as
 * found only if the event filled it in during that wait. Found records go to the action screen or
 * the needs-update editor, and a missing one shows a notification. Save methods run API coroutines
 * and report through Notification.
 */
using System;
using System.Collections;
using API;
using Sysalin.NavigationMenu;
using UI.ActionsScreen;
using UI.CompetitionSection;
using UI.Effects;
using UnityEngine;

namespace UI
{
    public class ActionScreenLoader : MonoBehaviour
    {
        [SerializeField] private My_Day.Widget.Dashboard.NeedsUpdateEditor needsUpdate;
        [SerializeField] private ActionScreen actionScreen;
        [SerializeField] private UiShowUpEffectBase loading;
        [SerializeField] private CompetitionSection.CompetitionSection competitionSection;

        private SysalinMarker _pin;
        private SysalinCustomer _customer;
        private SysalinCustomer _job;

        /// <summary>
        /// Subscribes to static API events. OnDestroy removes the same handlers so later fetches
        /// don't call a destroyed loader or keep it referenced.
        /// </summary>
        void Start()
        {
            SysalinAPI.onPinFetch += LoadActionScreen;
            SysalinAPI.onCustomerFetch += LoadActionScreen;
            SysalinAPI.onJobFetch += LoadJobScreen;
        }

        private void OnDestroy()
        {
            SysalinAPI.onPinFetch -= LoadActionScreen;
            SysalinAPI.onCustomerFetch -= LoadActionScreen;
            SysalinAPI.onJobFetch -= LoadJobScreen;
        }

        /// <summary>
        /// Returns the pin from the latest pin fetch event. It is null after LoadCardPin clears it
        /// if no pin arrives.
        /// </summary>
        public SysalinMarker GetLoadedPin() => _pin;

        private void LoadJobScreen(SysalinCustomer job)
        {
            _job = job;
        }

        void LoadActionScreen(SysalinCustomer customer)
        {
            _customer = customer;
        }

        void LoadActionScreen(SysalinMarker pin)
        {
            _pin = pin;
        }


        public void ShowCompetition(string uuid)
        {
            NavigationMenu.Instance.OpenPage("Competition");
            competitionSection.SetIdToLoad(uuid);
        }

        public void LoadCustomer(string uuid)
        {
            StartCoroutine(LoadCustomerInternal(uuid));
        }

        private IEnumerator LoadCustomerInternal(string uuid)
        {
            // Clearing first means a customer left from an earlier fetch can't pass as this
            // result.
            _customer = null;
            loading.Show();
            yield return SysalinAPI.FetchCustomerDetails(uuid);
            loading.Hide();

            // A null record and a null or whitespace-only uuid both count as not found.
            if (_customer != null && !string.IsNullOrWhiteSpace(_customer.uuid))
                actionScreen.Show(_customer);
            else
                Notification.Instance.ShowMessage("No card found");
        }

        public void LoadJob(string uuid)
        {
            StartCoroutine(LoadJobInternal(uuid));
        }

        private IEnumerator LoadJobInternal(string uuid)
        {
            _job = null;
            loading.Show();
            yield return SysalinAPI.FetchJobDetails(uuid);
            loading.Hide();

            if (_job != null && !string.IsNullOrWhiteSpace(_job.uuid))
            {
                // Copies uuid into job_uuid, so the job id is also in that field when the screen
                // receives it.
                _job.job_uuid = _job.uuid;
                actionScreen.ShowJob(_job);
            }
            else
                Notification.Instance.ShowMessage("No card found");
        }

        public void LoadCardPin(string uuid)
        {
            StartCoroutine(LoadCardInternal(uuid));
        }

        private IEnumerator LoadCardInternal(string uuid)
        {
            _pin = null;
            loading.Show();
            yield return SysalinAPI.FetchPinDetails(uuid);
            loading.Hide();
            Debug.Log("_pin in LoadCardInternal ::: "+_pin);
            if (_pin != null && !string.IsNullOrWhiteSpace(_pin.uuid))
                actionScreen.Show(_pin);
            else
                Notification.Instance.ShowMessage("No card found");
        }

        public void LoadCustomerUpdate(string uuid)
        {
            StartCoroutine(LoadCustomerUpdateInternal(uuid));
        }

        private IEnumerator LoadCustomerUpdateInternal(string uuid)
        {
            // Same fetch as LoadCustomerInternal, but a found customer goes to the needs-update
            // editor.
            _customer = null;
            loading.Show();
            yield return SysalinAPI.FetchCustomerDetails(uuid);
            loading.Hide();
            Debug.Log("customer in LoadCustomerUpdateInternal ::: "+_customer);
            if (_customer != null && !string.IsNullOrWhiteSpace(_customer.uuid))
                needsUpdate.LoadCustomer(_customer);
            else
                Notification.Instance.ShowMessage("No card found");
        }

        public void SaveChanges(PreviewCardData data)
        {
            StartCoroutine(SaveChangesCoroutine(data));
        }

        IEnumerator SaveChangesCoroutine(PreviewCardData data)
        {
            // A null payload ends the coroutine with no call and no message.
            if (data == null)
                yield break;

            // The pin update runs first and is waited on. Its success message shows only when no
            // settings update follows, so saving both gives one message, from the settings
            // callback.
            if (data.IsRequirePinUpdate)
            {
                yield return SysalinAPI.UpdatePin(data.Pin);
                if (!data.IsRequireSettingsUpdate)
                    Notification.Instance.ShowMessageGreen("Changes Saved.");
            }

            if (data.IsRequireSettingsUpdate)
            {
                // Text values are escaped with Uri.EscapeDataString. The follow-up is sent as a
                // dashed month-day-year date plus 24-hour HH:mm, and the call follow-up as a date
                // only. The first callback reports success and the second a network error.
                yield return SysalinPreviewCardAPI.ChangeAllDetails(data.Uuid, data.JobUuid,
                    Uri.EscapeDataString(data.JobStatus),
                    Uri.EscapeDataString(data.FollowUpStatus), Uri.EscapeDataString(data.DealStage),
                    data.FollowUpDateTime.ToString("MM-dd-yyyy"), data.FollowUpDateTime.ToString("HH:mm"), data.CallFollowUpDateTime.ToString("MM-dd-yyyy"),
                    "",
                    node =>
                    {
                        Notification.Instance.ShowMessageGreen("Changes Saved.");
                    }, () =>
                    {
                        Notification.Instance.ShowError("Network Error. Changes not Saved.");
                    });
            }
        }

        public void SaveJobStatus(string _currentSelectedJobCheckInType, string jobUUID)
        {
            StartCoroutine(SaveStatus(_currentSelectedJobCheckInType, jobUUID));
        }
        IEnumerator SaveStatus(string _currentSelectedJobCheckInType, string jobUUID)
        {
                // The success message appears once the check-in coroutine ends. No result from it
                // is checked here.
                yield return StartCoroutine(SysalinPreviewCardAPI.SetCheckInType(_currentSelectedJobCheckInType, jobUUID));
                Notification.Instance.ShowMessageGreen("Changes Saved.");
        }

        public void UpdateSiteSurveyDateTime(DateTime selectedTime)
        {
            StartCoroutine(UpdateSiteSurveyCoroutine(selectedTime));
        }

        IEnumerator UpdateSiteSurveyCoroutine(DateTime selectedTime)
        {
            // Customer and job ids come from the static selection in SysalinPreviewCardAPI, not
            // from this loader's fields.
            yield return StartCoroutine(SysalinAPI.SelectSiteSurveySlot(SysalinPreviewCardAPI.SelectedCustomerUuid,
                SysalinPreviewCardAPI.SelectedJobUuid, selectedTime.ToString("MM-dd-yyyy HH:mm:ss")));
        }
    }
}
