/*
 * Serializable data shapes for a widget response: an array of items, each carrying actual,
 * expected, perc, direction, completion and title, plus column names.
 */
using UnityEngine;

namespace Sysalin.Common.Dashboard_Widgets
{
    [System.Serializable]
    public class WidgetItem
    {
        public float actual;
        public float expected;
        public float perc;
        public string direction;
        public float completion;
        public string title;
    }

    [System.Serializable]
    public class WidgetResponse
    {
        public WidgetItem[] data;
        public string[] columns;
    }
}
