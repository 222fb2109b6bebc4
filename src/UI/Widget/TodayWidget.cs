/*
 * Shows today's step, door and time figures from TodayData in whichever view WidgetBase has
 * currently selected.
 */
using System.Collections.Generic;

namespace UI.Widget
{
    public class TodayWidget : WidgetBase<TodayData, TodayWidgetView>
    {
        private void OnOvertimeSelected(Dictionary<string, int> selectedOptions)
        {
            // Each entry's value is logged; the keys are not used.
            foreach (var kvp in selectedOptions.Values)
            {
                UnityEngine.Debug.Log(kvp);
            }
        }

        protected override void RefreshView()
        {
            // Data stays null until SetData parses JSON, so refreshes from Start or view changes
            // before then leave the texts unchanged.
            if (Data == null)
            {
                return;
            }
            CurrentView.stepToday.text = Data.stepsTodayCount.ToString();
            CurrentView.doorsToday.text = Data.doorsCount.ToString();
            CurrentView.appointmentTime.text = Data.appointmentTime.ToString();
            CurrentView.fieldTime.text = Data.fieldTime.ToString();
            CurrentView.leftTime.text = Data.timeLeft.ToString();
            CurrentView.overtimeLeft.text = Data.overtimeLeft.ToString();
        }
    }
}
