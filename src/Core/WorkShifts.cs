/*
 * Serializable shift and weekday records whose lengths are derived from their start and end times.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    [System.Serializable]
    public sealed class WorkShift
    {
        public DateTime startTime;
        public DateTime endTime;

        /// <summary>
        /// Length of the shift in whole minutes, e.g. 480 for 9:00 to 17:00.
        /// </summary>
        public int WorkingMinutes => (int)(endTime - startTime).TotalMinutes;
    }
    
    [System.Serializable]
    public sealed class WorkDay
    {
        public DayOfWeek day;
        public List<WorkShift> workingShifts;

        /// <summary>
        /// Adds end minus start for each shift. For example, 9:00–12:00 and 13:00–17:00 give 7
        /// hours. A null workingShifts throws.
        /// </summary>
        public TimeSpan GetWorkingHours()
        {
            var total = new TimeSpan();
            foreach (var shift in workingShifts)
            {
                total += shift.endTime - shift.startTime;
            }

            return total;
        }
    }
}
