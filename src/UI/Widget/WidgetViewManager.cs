/*
 * Owns a widget's expandable and collapsible views and switches between them on double-tap,
 * empty-area clicks, orientation changes and direct calls. Start builds at most one zoom view and
 * one collapse view from the chosen enum values, stores them by enum name, and wires the input
 * events. Zoom and Collapse act only from the default state, DefaultView restores it, and each
 * switch raises OnViewChange for WidgetBase. A widget counts as default only while every stored
 * view says so.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI.Widget
{
    [RequireComponent(typeof(UnityEngine.UI.Image))]
    [RequireComponent(typeof(CanvasGroup))]
    public class WidgetViewManager : MonoBehaviour
    {
        [SerializeField] private GameObject normalView;
        [SerializeField] private GameObject zoomView;

        /// <summary>
        /// These objects are shown again by DefaultView and hidden by Collapse; Zoom leaves them as
        /// they are.
        /// </summary>
        [SerializeField] private GameObject[] toHide;
        private Vector2 _screenCenter;
        [SerializeField] private bool startActivated;

        [SerializeField] private EffectCollapseType collapseEffect = EffectCollapseType.WidgetCollapseView;
        [SerializeField] private float collapseSize;
        [SerializeField] private EffectZoomType zoomEffect= EffectZoomType.WidgetZoomView;
        [SerializeField] private Vector2 zoomSize= new Vector2(1480, 1024);
        [SerializeField] private Vector2 zoomScale= new Vector2(1.5f, 1.5f);
        
        /// <summary>
        /// Views are keyed by the enum value's name, so running Start again replaces entries
        /// instead of adding more.
        /// </summary>
        private readonly Dictionary<string, IWidgetView> _widgetViews = new Dictionary<string, IWidgetView>();
        private DoubleTapActivationScript _tapActivation;
        private IWidgetView _currentView;


        public event Action<bool> OnViewChange;

        private void Awake()
        {
            Orientation.OrientationManager.OnOrientationChange += ResetView;
        }

        /// <summary>
        /// Only a change into a non-landscape orientation forces the default view; in landscape the
        /// current state is kept.
        /// </summary>
        private void ResetView(Orientation.OrientationType obj)
        {
            if (Orientation.OrientationManager.IsLandscape)
            {
                return;
            }
            DefaultView();
            
        }

        private void OnDestroy()
        {
            Orientation.OrientationManager.OnOrientationChange -= ResetView;
            if (zoomEffect != EffectZoomType.None)
            {
                if (_tapActivation)
                {
                    _tapActivation.OnDoubleTap -= Zoom;
                    
                }
                EmptyAreaScript.OnAreaClicked -= DefaultView;
            }
        }

        private void Start()
        {
            // The larger screen side comes first and is halved with integer division, so 1080 by
            // 1921 gives (960, 540) in either orientation.
            _screenCenter = Screen.width > Screen.height? new Vector2(Screen.width / 2, Screen.height / 2) : new Vector2(Screen.height / 2, Screen.width / 2);
            if (zoomEffect != EffectZoomType.None)
            {
                if (!TryGetComponent<DoubleTapActivationScript>(out _tapActivation))
                {
                    _tapActivation = gameObject.AddComponent<DoubleTapActivationScript>();
                }
                // Removing the handler before adding it keeps one subscription when UpdateSize
                // runs Start again.
                _tapActivation.OnDoubleTap -= Zoom;
                _tapActivation.OnDoubleTap += Zoom;
                
                EmptyAreaScript.OnAreaClicked -= DefaultView;
                EmptyAreaScript.OnAreaClicked += DefaultView;
                
                IWidgetView zoomWidgetView = null;
                switch (zoomEffect)
                {
                    case EffectZoomType.WidgetZoomView:
                        zoomWidgetView = new WidgetZoomView();
                        // WidgetBg must have run Awake first, since its static image becomes the
                        // transparent layer of the views.
                        zoomWidgetView.Initialize(GetComponent<RectTransform>(),
                            WidgetBg.WidgetBgImage, _screenCenter, zoomSize, normalView, zoomView);
                        break;
                    case EffectZoomType.WidgetScaleView:
                        zoomWidgetView = new WidgetScaleView();
                        // The third item here is zoomScale rather than zoomSize.
                        zoomWidgetView.Initialize(GetComponent<RectTransform>(),
                            WidgetBg.WidgetBgImage, _screenCenter, zoomScale, normalView, zoomView);
                        break;
                    case EffectZoomType.WidgetZoomAndScaleView:
                        zoomWidgetView = new WidgetZoomAndScaleView();
                        zoomWidgetView.Initialize(GetComponent<RectTransform>(),
                            WidgetBg.WidgetBgImage, _screenCenter, zoomSize, normalView, zoomView, zoomScale);
                        break;
                }

                if (zoomWidgetView != null)
                {
                    _widgetViews[zoomEffect.ToString()] = zoomWidgetView;
                }
            }

            if (collapseEffect != EffectCollapseType.None)
            {
                IWidgetView collapseView = null;
                if (collapseEffect == EffectCollapseType.WidgetCollapseView)
                {
                    collapseView = new WidgetCollapseView();
                    // collapseSize goes in as a boxed float, which WidgetCollapseView unboxes.
                    collapseView.Initialize(GetComponent<RectTransform>(), collapseSize);
                }

                if (collapseView != null)
                {
                    _widgetViews[collapseEffect.ToString()] = collapseView;
                }
            }

            if (startActivated)
            {
                // Every view is default at this point, so the toggle collapses the widget.
                ToggleWithCollapse();
            }
        }

        public void UpdateSize()
        {
            // DefaultView runs first so the old views are closed before Start replaces them; Start
            // then applies startActivated again.
            DefaultView();
            Start();
        }
        public void ToggleWithCollapse()
        {
            // Does nothing unless Start created a collapse view.
            if (!_widgetViews.ContainsKey(collapseEffect.ToString())) return;
            if (IsDefaultView())
            {
                Collapse();
            }
            else
            {
                DefaultView();
            }
        }

        
        
        public void DefaultView()
        {
            foreach (var view in toHide)
            {
                if (view)
                {
                    view.SetActive(true);
                }
            }
            // Only the last zoomed or collapsed view is reverted, and OnViewChange(false) is
            // raised even if nothing was expanded.
            _currentView?.DefaultView();
            OnViewChange?.Invoke(false);
        }

        public void Collapse()
        {
            if (IsDefaultView() && _widgetViews.ContainsKey(collapseEffect.ToString()))
            {
                _currentView = _widgetViews[collapseEffect.ToString()];
                _currentView.AlterView();
                foreach (var view in toHide)
                {
                    if (view) view.SetActive(false);
                }
                // The event is raised with false, so WidgetBase treats a collapsed widget as
                // normal and keeps its normal view.
                OnViewChange?.Invoke(false);
            }
        }

        public void Zoom()
        {
            if (IsDefaultView() && _widgetViews.ContainsKey(zoomEffect.ToString()))
            {
                _currentView = _widgetViews[zoomEffect.ToString()];
                _currentView.AlterView();
                OnViewChange?.Invoke(true);
            }
        }

        /// <summary>
        /// Returns true when every stored view is default, and also when none are stored.
        /// </summary>
        private bool IsDefaultView()
        {
            foreach (var widgetView in _widgetViews)
            {
                if (!widgetView.Value.IsDefaultView())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
