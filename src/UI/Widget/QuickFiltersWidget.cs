/*
 * A WidgetBase with no members of its own, requiring a WidgetViewManager.
 */
using UnityEngine;

namespace UI.Widget
{
    [RequireComponent(typeof(WidgetViewManager))]
    public class QuickFiltersWidget :  WidgetBase
    {
       
    }
}
