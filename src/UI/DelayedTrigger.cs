/*
 * Invokes triggerEvent once on Start, or on every OnEnable when onEnable is set. A negative
 * startDelay fires within the same call, zero waits one frame, and a positive value waits that
 * many seconds of scaled time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    public class DelayedTrigger : MonoBehaviour
    {
        [SerializeField] float startDelay;
        [SerializeField] bool onEnable;
        [SerializeField] UnityEvent triggerEvent;

        private void Start()
        {
            if (!onEnable)
                StartCoroutine(Trigger());
        }

        private void OnEnable()
        {
            if (onEnable)
                StartCoroutine(Trigger());
        }

        IEnumerator Trigger()
        {
            if (startDelay < 0)
            {
                triggerEvent?.Invoke();
                yield break;
            }

            if (startDelay == 0)
                yield return null;
            else
                yield return new WaitForSeconds(startDelay);

            triggerEvent?.Invoke();
        }
    }
}
