/*
 * Relays SysalinAPI.OnOffline to an inspector UnityEvent, subscribing in Start and unsubscribing
 * in OnDestroy so the static event keeps no handler of a destroyed object.
 */
using API;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    public class OfflineModeTrigger : MonoBehaviour
    {
        [SerializeField] private UnityEvent onOfflineMode;

        private void Start()
        {
            SysalinAPI.OnOffline += InvokeEvent;
        }

        private void OnDestroy()
        {
            SysalinAPI.OnOffline -= InvokeEvent;
        }

        void InvokeEvent()
        {
            onOfflineMode?.Invoke();
        }
    }
}
