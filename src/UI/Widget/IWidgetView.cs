using UnityEngine;

namespace UI.Widget
{
    /// <summary>
    /// A widget's alternate view (zoomed or collapsed) next to its default one.
    /// </summary>
    public interface IWidgetView
    {
        void Initialize(RectTransform rectTransform, params object[] list);
        void DefaultView();
        void AlterView();
        bool IsDefaultView();
    }

    /// <summary>
    /// The zoom view a WidgetViewManager builds; the names are the IWidgetView classes.
    /// </summary>
    public enum EffectZoomType
    {
        None,
        WidgetZoomView,
        WidgetScaleView,
        WidgetZoomAndScaleView
    }

    public enum EffectCollapseType
    {
        None,
        WidgetCollapseView
    }
}
