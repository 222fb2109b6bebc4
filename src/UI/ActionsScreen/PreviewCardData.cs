/*
 * Data holder for a preview card: customer, pin, job and status strings, update flags and several
 * dates.
 */
using System;
using API;
using UnityEngine;

namespace UI.ActionsScreen
{
    public class PreviewCardData
    {
        #region Public Fields

        public static DateTime DefaultDateTime = new DateTime(1980, 1, 1);

        /// <summary>
        /// These three start at DefaultDateTime while SiteSurveyDateTime starts at
        /// DateTime.MinValue, so a check for an unset date must compare against the matching
        /// default.
        /// </summary>
        public DateTime AppointmentDateTime = DefaultDateTime;
        public DateTime FollowUpDateTime = DefaultDateTime;
        public DateTime CallFollowUpDateTime = DefaultDateTime;
        public DateTime SiteSurveyDateTime = DateTime.MinValue;

        public string Uuid;
        public string JobUuid;
        public string JobStatus;
        public string DealStage;
        public string FollowUpStatus;
        public bool IsRequirePinUpdate;
        public bool IsRequireSettingsUpdate;

        public SysalinCustomer Customer;
        public SysalinMarker Pin;

        #endregion
    }
}
