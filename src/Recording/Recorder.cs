/*
 * Empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;

namespace Recording
{
    public class Recorder : MonoBehaviour
    {
    }
}
