/*
 * Singleton confirmation dialog with one pending question. CanConfirm stores the callbacks and
 * opens the modal. Confirm or Cancel runs its callback, then clears both so a later press can't
 * run them again.
 */
using System;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;

namespace UI
{
    public class Confirmation : MonoBehaviour
    {
        [SerializeField] private UIModalTweenerController _uIModalTweenerController;

        [Space(10)]
        [SerializeField] private TextMeshProUGUI conformationQuestion;

        public static Confirmation Instance;

        private Action _result;
        private Action _cancel;

        private void Awake()
        {
            // The first instance becomes Instance. Any later one destroys its GameObject.
            if (!Instance)
            {
                Instance = this;
                return;
            }

            Destroy(gameObject);
        }

        public void Confirm()
        {
            _result?.Invoke();
            Close();
        }

        public void Cancel()
        {
            _cancel?.Invoke();
            Close();
        }

        private void Close()
        {
            _uIModalTweenerController.Close();
            _result = null;
            _cancel = null;
        }

        public void CanConfirm(string questionText, Action result, Action cancel = null)
        {
            conformationQuestion.text = questionText;
            _result = result;
            // Calling again before an answer replaces the earlier callbacks.
            _cancel = cancel;
            _uIModalTweenerController.Open();
        }
    }
}
