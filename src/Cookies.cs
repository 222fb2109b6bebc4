/*
 * An empty MonoBehaviour that gives a GameObject no behaviour of its own.
 */
using UnityEngine;

public class Cookies : MonoBehaviour
{
}
