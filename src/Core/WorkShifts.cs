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
        /// Uses the Minutes part of the span, which runs from 0 to 59.
        /// </summary>
        public int WorkingMinutes => (endTime - startTime).Minutes;
    }
    
    [System.Serializable]
    public sealed class WorkDay
    {
        public DayOfWeek day;
        public List<WorkShift> workingShifts;

        /// <summary>
        /// Sum of all shift lengths for the day. Overlapping shifts are counted twice, and an empty
        /// list gives zero.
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
