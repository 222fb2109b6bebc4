/*
 * Fills a content area with one row per dashboard item, or shows an empty placeholder instead.
 * Load first calls IsEmpty, which calls Clear, so rows from an earlier load are removed even when
 * the new data is empty. For each item it instantiates the row prefab and picks a setup method by
 * the item's runtime type. The click action also depends on that type: appointments and follow-ups
 * open the customer, needs-update items open the customer update screen, and tasks open the task
 * detail view.
 */
using My_Day.Widget.Dashboard;
using Sysalin;
using UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace My_Day.Widget.Dashboard
{
    public class AppointmentsHandler : MonoBehaviour
    {
        [FormerlySerializedAs("appointmentContentWindow")][SerializeField]private Transform contentParent;
        [FormerlySerializedAs("appointmentItemPrefab")][SerializeField]private DashboardAppointmentsController elementItemPrefab;
        [FormerlySerializedAs("NothingView")] [SerializeField] private GameObject emptyView;

        [SerializeField] private ListScreen.WebViewController webViewController;
        [SerializeField] private ActionScreenLoader actionScreen;

        /// <summary>
        /// Returns true when the placeholder is shown, which happens for a null container or for
        /// one whose Data is null or has no items. Because Clear runs first, callers never have to
        /// clear the list themselves.
        /// </summary>
        private bool IsEmpty<T>(IsEmptyData<T> appointment) where T : ItemDataBase
        {
            Clear();
            emptyView.SetActive(appointment == null || appointment.IsEmpty);
            if(emptyView.activeSelf)
                return true;
            return false;
        }

        public void Clear()
        {
            Utils.Helper.DestroyChilds(contentParent);
            emptyView.SetActive(false);
        }

        public void Load<T>(IsEmptyData<T> myDayData) where T : ItemDataBase
        {
            // The early return leaves the list with no rows and only the placeholder visible.
            if(IsEmpty(myDayData))
                return;
            foreach (var data in myDayData.Data)
            {
                var obj = Instantiate(elementItemPrefab, contentParent);
                if (data is AppointmentItemData appt)
                {
                    // Each pattern variable is scoped to a single loop iteration, so each row's
                    // lambda captures its own item's Uuid.
                    obj.SetAppointments(appt, () =>
                    {
                        actionScreen.LoadCustomer(appt.Uuid);
                    });
                }
                else if (data is NeedsUpdateItemData needsUpdate)
                {
                    obj.SetNeedsUpdate(needsUpdate, () =>
                    {
                        actionScreen.LoadCustomerUpdate(needsUpdate.Uuid);
                    });
                }
                else if (data is FollowUpItemData followUp)
                {
                    obj.SetFollowUp(followUp, () =>
                    {
                        actionScreen.LoadCustomer(followUp.Uuid);
                    });
                }
                else if (data is TasksItemData tasks)
                {
                    obj.SetTasks(tasks, () =>
                    {
                        AppManager.Instance.TasksDetailVC.open(tasks.Uuid);
                    });
                }
            }
        }
    }
}
