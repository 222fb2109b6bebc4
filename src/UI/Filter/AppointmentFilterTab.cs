/*
 * Selects or clears an appointment filter option, running the tab's selection or removal handler
 * before setting the option's own selected state.
 */
using ListScreen;

namespace UI.Filter
{
    /// <summary>
    /// Category filter tab for appointments
    /// </summary>
    public class AppointmentFilterTab : CategoryTabFiler
    {
        public void SetFilterToSetAppointments(FilterOptionBase element)
        {
            OnOptionSelected(element);
            element.Select();
        }
        
        public void ResetAppointmentFilter(FilterOptionBase element)
        {
            OnOptionRemove(element);
            element.Deselect();
        }
    }
}
