/*
 * Keeps an attached Animator off for a random 1 to 3.5 seconds after Start, staggering animations
 * across objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomEnableAnimator : MonoBehaviour
{
    Animator am;
    void Start()
    {
        am = GetComponent<Animator>();
        if (am)
        {
            am.enabled = false;
            float time = Random.Range(1f, 3.5f);
            // Started by name, so the string must match the Show method.
            StartCoroutine("Show", time);
        }
    }
    IEnumerator Show(float f)
    {
        yield return new WaitForSeconds(f);
        am.enabled=true;
    }
}
