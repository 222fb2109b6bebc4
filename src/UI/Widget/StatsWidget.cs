/*
 * Defines four integer stats and the SimpleSliders that show them; StatRatioWidget pushes each
 * value into its slider with SetValue when refreshed, and does nothing while Data is null.
 */
using System;
using UI.Widget;
using UnityEngine;

namespace UI.Widget {
    [Serializable]
    public class StatData {
        public int doors2Canvas;
        public int canvas2Appt;
        public int apptSites;
        public int sites2Sales;
    }

    [Serializable]
    public class StatWidgetView {
        public SimpleSlider doors2Canvas;
        public SimpleSlider canvas2Appt;
        public SimpleSlider apptSites;
        public SimpleSlider sites2Sale;
    }
    public class StatRatioWidget : WidgetBase<StatData, StatWidgetView> {

        protected override void RefreshView() {
            if (Data == null) return;

            CurrentView.doors2Canvas.SetValue(Data.doors2Canvas);
            CurrentView.canvas2Appt.SetValue(Data.canvas2Appt);
            CurrentView.apptSites.SetValue(Data.apptSites);
            // The data field sites2Sales feeds the view field sites2Sale.
            CurrentView.sites2Sale.SetValue(Data.sites2Sales);
        }
    }
}
