using Orientation;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine;

namespace UI.Scroll
{
    public class NestedScrollView : DragEventForward
    {
        [SerializeField] private ScrollRect landscapeScrollRect;
        [SerializeField] private ScrollRect portraitScrollRect;
   

        private OrientationType _baseOrientation;

        protected override void Start()
        {
            base.Start();
            // Applied once at start so a parent is chosen before any orientation change. This
            // replaces whatever parent Init found, and stores the chosen parent's axis settings.
            OnOrientationChange(OrientationManager.CurrentOrientation);
            OrientationManager.OnOrientationChange += OnOrientationChange;
        }
        
        private void OnDestroy()
        {
            OrientationManager.OnOrientationChange -= OnOrientationChange;
        }

        private void OnOrientationChange(OrientationType newOrientation)
        {
           // landscapeScrollRect is used only when the new orientation equals _baseOrientation.
           parentScrollRect =  _baseOrientation == newOrientation? landscapeScrollRect : portraitScrollRect;
           // The axis settings that drags restore are read again from the new parent; with no
           // parent for this orientation Init is skipped, so it does not search for another.
           if (parentScrollRect != null) Init();
        }
    }
}
