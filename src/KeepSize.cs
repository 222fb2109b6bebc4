/*
 * Copies the target's world position onto this object every frame.
 */
using UnityEngine;

public class KeepSize : MonoBehaviour
{
    public Transform targetPosition;
    void Update()
    {
        transform.position = targetPosition.position;
    }
}
