/*
 * Base for dropdown-style filters: it holds the filter's name and current value, shows the name in
 * a title label, and raises OnValueChange or OnValueReset when a subclass reports a change.
 * Initialize must run first, since it stores the default value and caches the CanvasGroup on the
 * highlight area that Select fades.
 */
using System;
using UnityEngine;
using DG.Tweening;
using TMPro;


namespace UI.Filter
{
    public class FilterBase : MonoBehaviour
    {
        private const float UnselectTime = 2f;

        [SerializeField] private string filterName = null!;
        [SerializeField] private TMP_Text titlePlacement = null!;
        [SerializeField] private GameObject highlightArea = null!;

        private CanvasGroup _highlightAreaGroup = null!;
        private string _defaultValue = null!;

        [HideInInspector] public string filerValue = default!;

        public string FilterName => filterName;

        public event Action<string,string>? OnValueChange;
        public event Action<string>? OnValueReset;

        protected void Initialize(string defaultValue)
        {
            titlePlacement.text = filterName;
            _defaultValue = defaultValue;
            filerValue = defaultValue;
            _highlightAreaGroup = highlightArea.GetComponent<CanvasGroup>();
        }

        public void Select()
        {
            highlightArea.SetActive(true);
            _highlightAreaGroup.alpha = 1.0f;
            // The highlight stays fully visible through a 2 second delay, then fades over
            // UnselectTime (2 s), and UnSelect deactivates it, about 4 seconds in all.
            _highlightAreaGroup.DOFade(0, UnselectTime).SetDelay(2).OnComplete(UnSelect);
        }

        public void UnSelect()
        {
            highlightArea.SetActive(false);
        }

        protected void CallValueChange(string changedValue)
        {
            filerValue = changedValue;
            OnValueChange?.Invoke(filterName, changedValue);
        }

        protected void CallResetEvent()
        {
            // A reset restores filerValue to the default captured by Initialize.
            filerValue = _defaultValue;
            OnValueReset?.Invoke(filterName);
        }

        public virtual void Reset()
        {
        }
    }
}
