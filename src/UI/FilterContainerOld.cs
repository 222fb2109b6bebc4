/*
 * Base class for one filter in the popup. It holds the filter's serialized data, a default value
 * and four events. Subclasses call Initialize with their default, then report edits through
 * CallValueChange, resets through CallResetEvent and reload requests through CallResetReloadEvent;
 * each of these also raises OnValueChangeBase. Reset, SetData, GetValue, Activate and Deactivate
 * do nothing here and are overridden where needed.
 */
using System;
using System.Collections.Generic;
using Core;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace UI
{
    public class FilterContainerOld : MonoBehaviour
    {
        [SerializeField] private FilterContainerDataOld filterDataOld;
        [SerializeField] private TMP_Text titlePlacement;
        public bool disabled;
        [SerializeField] private GameObject highlightArea;
        private CanvasGroup _highlightAreaGroup;
        private string _defaultValue;
        public event Action<FilterContainerDataOld> OnValueChange;
        public event Action OnValueChangeInstaReload;
        public event Action<string> OnValueReset;
        public event Action OnValueChangeBase;

        private const float UnselectTime = 2f;

        public FilterContainerDataOld DataOld => filterDataOld;


        public virtual void SetMode(ListMode mode)
        {
            // A disabled container keeps its current state and visibility.
            if (disabled)
                return;
            CallResetEvent();
            // Shown only when every flag in mode is supported. For example, supportedType A|B with
            // mode A gives A == A and is visible, while mode A|C gives A, which differs, so it is
            // hidden.
            gameObject.SetActive((DataOld.supportedType & mode) == mode);
        }
        
        public virtual void Initialize()
        {
            Initialize(filterDataOld.filerValue);
        }

        protected void Initialize(string defaultValue)
        {
            if (titlePlacement)
            {
                titlePlacement.text = DataOld.filterName;
            }

            _defaultValue = defaultValue;
            // The value starts equal to the default, and CallResetEvent restores this same default
            // later.
            filterDataOld.filerValue = defaultValue;

            // Select uses this group, so it needs a highlight area that carries a CanvasGroup.
            if (highlightArea)
                _highlightAreaGroup = highlightArea.GetComponent<CanvasGroup>();
        }

        public void Select()
        {
            highlightArea.SetActive(true);
            _highlightAreaGroup.alpha = 1;
            // The highlight stays fully opaque for 2 seconds, fades to zero over UnselectTime
            // seconds, and then the area is hidden.
            _highlightAreaGroup.DOFade(0f, UnselectTime).SetDelay(2).OnComplete(UnSelect);
        }

        public void UnSelect()
        {
            highlightArea.SetActive(false);
        }


        protected void CallValueChange(string changedValue)
        {
            filterDataOld.filerValue = changedValue;
            OnValueChange?.Invoke(filterDataOld);
            OnValueChangeBase?.Invoke();
        }

        protected void CallResetEvent()
        {
            // Restores the default before notifying, so reset listeners read the default value.
            filterDataOld.filerValue = _defaultValue;
            OnValueReset?.Invoke(filterDataOld.filterId);
            OnValueChangeBase?.Invoke();
        }

        protected void CallResetReloadEvent()
        {
            OnValueChangeInstaReload?.Invoke();
            OnValueChangeBase?.Invoke();
        }
        
        public virtual void Reset()
        {
        }
        

        public virtual void SetData(Dictionary<string, string> data)
        {

        }

        public virtual string GetValue()
        {
            return string.Empty;
        }

        public virtual void Deactivate()
        {
            
        }

        public virtual void Activate()
        {
            
        }
    }
}
