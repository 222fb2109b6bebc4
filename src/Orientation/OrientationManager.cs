using System;
using UnityEngine;

namespace Orientation
{
    public enum OrientationType
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// The settings' rotation lock; the order matches the options of its dropdown.
    /// </summary>
    public enum RotationLock
    {
        None,
        Portrait,
        Landscape
    }

    /// <summary>
    /// Tells listeners when the screen turns between portrait and landscape. Each scene that needs
    /// the events holds one of these components: its Update compares Screen.width and
    /// Screen.height every frame, raises OnOrientationChange on a change and
    /// OnOrientationChangeDealyed one frame later, after layouts have taken the new size. A
    /// square screen counts as portrait.
    /// </summary>
    public class OrientationManager : MonoBehaviour
    {
        public static event Action<OrientationType> OnOrientationChange;
        public static event Action<OrientationType> OnOrientationChangeDealyed;

        public static OrientationType CurrentOrientation { get; private set; } = FromScreen();

        public static bool IsLandscape => CurrentOrientation == OrientationType.Landscape;

        private bool _delayedPending;

        private static OrientationType FromScreen()
        {
            return Screen.width > Screen.height ? OrientationType.Landscape : OrientationType.Portrait;
        }

        private void Update()
        {
            if (_delayedPending)
            {
                _delayedPending = false;
                OnOrientationChangeDealyed?.Invoke(CurrentOrientation);
            }

            var orientation = FromScreen();
            if (orientation == CurrentOrientation)
            {
                return;
            }

            CurrentOrientation = orientation;
            OnOrientationChange?.Invoke(orientation);
            _delayedPending = true;
        }
    }
}
