/*
 * Adds typed data and two views to WidgetBase: JSON from SetData becomes Data, OnZoom and OnNormal
 * choose CurrentView, and RefreshView redraws the chosen view after each change.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace UI.Widget
{
    public abstract class WidgetBase<TData, TWidgetView> : WidgetBase
    {
        [FormerlySerializedAs("NormalView")] [SerializeField] protected TWidgetView normalView;
        [FormerlySerializedAs("ZoomView")] [SerializeField] protected TWidgetView zoomView;
        protected TWidgetView CurrentView;
        protected TData Data;

        protected virtual void Start()
        {
            CurrentView = normalView;
            RefreshView();
        }

        protected override void OnViewChange(bool isExpanded)
        {
            // The base call switches CurrentView first, so the refresh fills the newly chosen
            // view.
            base.OnViewChange(isExpanded);
            RefreshView();
        }

        protected override void OnZoom()
        {
            CurrentView = zoomView;
        }

        protected override void OnNormal()
        {
            CurrentView = normalView;
        }

        protected virtual void RefreshView()
        {
            
        }

        public string GetDataJson()
        {
            return JsonUtility.ToJson(Data);
        }

        public void SetData(string json)
        {
            // JsonUtility fills the public or serialized fields of TData, and RefreshView runs
            // right away so the current view shows the new values.
            Data = JsonUtility.FromJson<TData>(json);
            RefreshView();
        }
        
    }
}
