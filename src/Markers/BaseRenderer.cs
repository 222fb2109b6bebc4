/*
 * A generic MonoBehaviour base for marker renderers that holds a serialized ClusterSystem
 * reference.
 */
using API;
using UnityEngine;

namespace Markers
{
    public class BaseRenderer<TMarker> : MonoBehaviour where TMarker : Marker3dBase
    {
        [SerializeField] private ClusterSystem clusterSystem;
    }
}
