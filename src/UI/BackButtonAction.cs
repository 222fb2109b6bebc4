/*
 * Runs onBack when back is pressed. With useStack set, enabled instances push themselves onto one
 * shared static stack and only the top one responds.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    //to handle multiple windows being opened
    public class BackButtonAction : MonoBehaviour
    {
        public static Stack<GameObject> stack = new();
        [SerializeField] private bool useStack = true;
        [SerializeField] private UnityEvent onBack;
        
        private void OnEnable()
        {
            if(useStack)
                stack.Push(gameObject);
        }

        private void OnDisable()
        {
            // Pops the top entry no matter which object is disabled, so the stack matches only if
            // windows close in reverse order.
            if (useStack)
                stack.Pop();
        }

        private void Update()
        {
            if (!Controls.BackPressed()) return;

            if (!useStack)
            {
                onBack?.Invoke();
                return;
            }

            if (stack.Peek() == gameObject)
            {
                onBack?.Invoke();
            }
        }
    }
}
