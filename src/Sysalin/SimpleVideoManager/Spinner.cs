/*
 * Spins its own transform 25 degrees about the Z axis each frame, so the spin speed depends on
 * frame rate.
 */
using UnityEngine;

namespace Sysalin.SimpleVideoManager
{
    public class Spinner : MonoBehaviour
    {
        Transform _transform;

        void Start()
        {
            _transform = gameObject.transform;
        }

        void Update()
        {
            _transform.Rotate(new Vector3(0, 0, 25f));
        }
    }
}
