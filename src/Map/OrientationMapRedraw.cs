/*
 * Redraws the map whenever the delayed orientation-change event fires, and once at Start for the
 * current orientation.
 */
using Orientation;
using Sysalin.Maps;
using UnityEngine;

namespace Map
{
    public class OrientationMapRedraw : MonoBehaviour
    {
        private bool isInit;

        private void Start()
        {
            Initialize();
            OnOrientationChange(OrientationManager.CurrentOrientation);
        }

        private void OnDestroy()
        {
            OrientationManager.OnOrientationChangeDealyed -= OnOrientationChange;
        }

        /// <summary>
        /// The isInit guard keeps Start and any external call from subscribing twice.
        /// </summary>
        public void Initialize()
        {
            if (isInit)
                return;

            isInit = true;

            OrientationManager.OnOrientationChangeDealyed += OnOrientationChange;
        }

        public void OnOrientationChange(OrientationType newOrientation)
        {
            // The event can fire after the map has been destroyed, so OnlineMaps.instance is
            // checked first.
            if (OnlineMaps.instance)
                MapGesturesController.Instance.Redraw();
        }
    }
}
