using UnityEngine;

namespace Orientation
{
    /// <summary>
    /// Moves its object under the parent set for the current orientation, so one object serves
    /// the portrait and the landscape layout. A parent left empty keeps the object where it is.
    /// </summary>
    public class OrientationObjectTransferor : MonoBehaviour
    {
        [SerializeField] private Transform portraitParent;
        [SerializeField] private Transform landscapeParent;

        private void OnEnable()
        {
            OrientationManager.OnOrientationChange += Transfer;
            Transfer(OrientationManager.CurrentOrientation);
        }

        private void OnDisable()
        {
            OrientationManager.OnOrientationChange -= Transfer;
        }

        private void Transfer(OrientationType orientation)
        {
            var parent = orientation == OrientationType.Landscape ? landscapeParent : portraitParent;
            if (parent && transform.parent != parent)
            {
                transform.SetParent(parent, false);
            }
        }
    }
}
