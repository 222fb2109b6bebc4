/*
 * Defines four goal counts and the four sliders that display them; GoalWidget copies each count
 * into its slider's current value when its view is refreshed.
 */
using System;
using UnityEngine;

namespace UI.Widget
{
    [Serializable]
    public class GoalData
    {
        public int doorsKnockedCount;
        public int appointmentsCount;
        public int sitesCount;
        public int salesCount;
    }

    [Serializable]
    public class GoalWidgetView
    {
        public GoalSlider doorKnocked;
        public GoalSlider appointments;
        public GoalSlider sites;
        public GoalSlider sales;
    }

    public class GoalWidget : WidgetBase<GoalData, GoalWidgetView>
    {

        protected override void RefreshView()
        {
            // Nothing is drawn until Data is set, so the sliders keep whatever values they already
            // had.
            if (Data == null) return;

            CurrentView.doorKnocked.SetCurrentValue(Data.doorsKnockedCount);
            CurrentView.appointments.SetCurrentValue(Data.appointmentsCount);
            CurrentView.sites.SetCurrentValue(Data.sitesCount);
            CurrentView.sales.SetCurrentValue(Data.salesCount);
        }
    }
}
