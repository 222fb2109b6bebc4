/*
 * Switches a widget between normal and collapsed with a vertical-scale effect, and isNormal makes
 * repeated calls do nothing. Initialize expects the collapse size as its first extra argument.
 */
using UnityEngine;

namespace UI.Widget
{
    public class WidgetCollapseView : IWidgetView
    {
        private float collapseSize;
        private Effect.IUIEffect collapseEffect = new Effect.UIEffectScaleY();
        private bool isNormal = true;
        
        public void Initialize(RectTransform rectTransform, params object[] list)
        {
            isNormal = true;
            // Unboxing needs a boxed float; an int or double in the list throws
            // InvalidCastException.
            collapseSize = (float)list[0];
            collapseEffect.Initalize(rectTransform, null, collapseSize);
            
        }

        public void DefaultView()
        {
            if (isNormal)
            {
        
                return;
            }
            isNormal = true;
            // Returning to normal calls the effect's OnStart, and collapsing calls OnEnd.
            collapseEffect.OnStart(null);
            
        }

        public void AlterView()
        {
            if (!isNormal)
            {
                return;
            }
            isNormal = false;
            collapseEffect.OnEnd(null);
            
        }

        public bool IsDefaultView()
        {
            return isNormal;
        }
    }

}
