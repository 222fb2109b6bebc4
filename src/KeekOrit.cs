/*
 * Forces world rotation to zero every frame, overriding any parent rotation.
 */
using UnityEngine;

public class KeekOrit : MonoBehaviour
{
    void Start()
    {
    }
    void Update()
    {
        transform.eulerAngles=Vector3.zero;
    }
}
