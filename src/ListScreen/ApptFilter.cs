/*
 * Decides whether an appointment is hidden from the list. Everything is hidden while the list
 * controller reports appointments hidden. Otherwise an empty apptFilters shows everything. When
 * apptFilters has entries, jobs need a service status in jobFilters and other appointments need an
 * appointment status in apptFilters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ListScreen
{
    public class ApptFilter : MonoBehaviour
    {
        [SerializeField] Core.ListController _listController;

        public bool AllData { get; set; }

        public List<string> apptFilters = new();
        public List<string> jobFilters = new();
        public List<string> myDayFilters = new();

        public bool Filtered(Appt3d appt3d)
        {
            if (_listController.ApptIsHidden())
            {
                return true;
            }

            if (apptFilters.Count == 0)
            {
                return false;
            }

            if (appt3d.data.IsJob)
            {
                return !jobFilters.Contains(appt3d.data.service_status);
            }

            return !apptFilters.Contains(appt3d.data.appt_status);
        }

        public bool SkipLoad()
        {
            return _listController.ApptIsHidden();
        }
    }
}
