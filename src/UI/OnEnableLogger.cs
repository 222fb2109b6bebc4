/*
 * Logs chosen Unity lifecycle callbacks, each gated by its own inspector flag. Every message names
 * the callback and the GameObject and passes that object as log context.
 */
using UnityEngine;

namespace UI
{
    public class OnEnableLogger : MonoBehaviour
    {
        [SerializeField] private bool logOnEnable = false;
        [SerializeField] private bool logOnStart = false;
        [SerializeField] private bool logOnDisable = false;
        [SerializeField] private bool logOnUpdate = false;
        [SerializeField] private bool logOnDestroy = false;
        [SerializeField] private bool logOnAwake = false;

        private void LogMessage(string message)
        {
            // Produces "OnEnableLogger: <callback> - <object name>".
            Debug.Log("OnEnableLogger: " + message + " - " + this.gameObject.name, this.gameObject);
        }

        private void Awake()
        {
            if (logOnAwake) LogMessage("OnAwake");
        }

        private void OnEnable()
        {
            if (logOnEnable) LogMessage("OnEnable");
        }

        private void Start()
        {
            if (logOnStart) LogMessage("OnStart");
        }

        private void OnDisable()
        {
            if (logOnDisable) LogMessage("OnDisable");
        }

        private void OnUpdate()
        {
            if (logOnUpdate) LogMessage("OnUpdate");
        }

        private void OnDestroy()
        {
            if (logOnDestroy) LogMessage("OnDestroy");
        }
    }
}
