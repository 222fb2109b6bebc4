/*
 * Hooks each widget to its WidgetViewManager: the manager's view-change event is routed to OnZoom
 * when expanded and to OnNormal otherwise, and subclasses override these two. The subscription is
 * made in Awake and removed in OnDestroy.
 */
using UnityEngine;

namespace UI.Widget
{
    [RequireComponent(typeof(WidgetViewManager))]
    public abstract class WidgetBase : MonoBehaviour
    {
        private WidgetViewManager _transitionManager;

        protected virtual void Awake()
        {
            _transitionManager = GetComponent<WidgetViewManager>();
            _transitionManager.OnViewChange += OnViewChange;
        }

        protected virtual void OnDestroy()
        {
            // Unity's null check skips removal if the manager has already been destroyed.
            if (_transitionManager)
            {
                _transitionManager.OnViewChange -= OnViewChange;
            }
        }

        
        protected virtual void OnViewChange(bool isExpanded)
        {
            if (isExpanded)
            {
                OnZoom();
            }
            else
            {
                OnNormal();
            }
        }

        protected virtual void OnZoom()
        {
            
        }

        protected virtual void OnNormal()
        {
            
        }
        
        
    }
}
