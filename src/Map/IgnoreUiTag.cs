/*
 * Declares an empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Map
{
    public class IgnoreUiTag : MonoBehaviour
    {
        
    }
}
