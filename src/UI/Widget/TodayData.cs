/*
 * Declares serializable data of six integers and a view holding the text fields that show them,
 * plus a set of option buttons; no behaviour is defined here.
 */
using System;
using TMPro;
using UnityEngine;

namespace UI.Widget
{
    [Serializable]
    public class TodayData
    {
        public int stepsTodayCount;
        public int doorsCount;
        public int appointmentTime;
        public int fieldTime;
        public int timeLeft;
        public int overtimeLeft;
    }

    [Serializable]
    public class TodayWidgetView 
    {
        public TMP_Text stepToday;
        public TMP_Text doorsToday;
        public TMP_Text appointmentTime;
        public TMP_Text fieldTime;
        public TMP_Text leftTime;
        public TMP_Text overtimeLeft;

        public UIOptionButton[] optionButtons;
    }
}
