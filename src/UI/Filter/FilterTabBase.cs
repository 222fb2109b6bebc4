using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

namespace UI.Filter
{
    /// <summary>
    /// NOTE: handledFilter value change
    /// To create new filer that is not in predefined list write class that inherits FilterTabBase;
    /// And handle all value changes events;
    /// </summary>
    public abstract class FilterTabBase: MonoBehaviour
    {
        public string id;
        [SerializeField] protected string sectionName;
        [SerializeField] protected bool isSecondary;
        
        /// <summary>
        /// Sub menu to show all further options
        /// </summary>            
        [SerializeField] protected FilterSubMenu subMenu;
        
        /// <summary>
        /// Display-able element 
        /// </summary>
        [SerializeField] private GameObject selectedOptionPrefab;
        
        /// <summary>
        /// Rect where the Display-able 'Prefab elements' will be placed
        /// </summary>
        [SerializeField] private RectTransform selectedOptionContainer;

        [SerializeField] private IsMouseInsideRect mouseInsideRect;
        [SerializeField] private IsMouseInsideRect mouseInsideBaseRect;
        
        private bool isSubMenuActive = false;

        public event System.Action OnValueChangeInstaReload;
        public event System.Action OnClose;

        protected bool skipCreation;

        /// <summary>
        /// assign value changed callback
        /// </summary>
        protected virtual void Start()
        {
            if (isSecondary)
            {
                return;
            }
            if (!mouseInsideRect && !isSecondary)
            {
                mouseInsideRect = subMenu.GetComponent<IsMouseInsideRect>();
            }  
            
            if (!mouseInsideBaseRect && !isSecondary)
            {
                mouseInsideBaseRect = GetComponent<IsMouseInsideRect>();
            }  

            if (subMenu.arrayOfOptions is null)
            {
                return;
            }
            foreach (var tabOption in subMenu.arrayOfOptions)
            {
                if (tabOption)
                {
                    tabOption.OnValueSelected += OnOptionSelected;
                    tabOption.OnValueDeselected += OnOptionRemove;
                }
            }
        }

        /// <summary>
        /// Remove value changed callback
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (isSecondary)
            {
                return;
            }
            if (subMenu.arrayOfOptions is null)
            {
                return;
            }
            foreach (var tabOption in subMenu.arrayOfOptions)
            {
                if (tabOption)
                {
                    tabOption.OnValueSelected -= OnOptionSelected;
                    tabOption.OnValueDeselected -= OnOptionRemove;
                }
            }
        }

        /// <summary>
        /// Callback for getting value from Option which has been clicked
        /// </summary>
        /// <param name="element">Filter Option that has been clicked</param>
        public virtual void OnOptionSelected(FilterOptionBase element)
        {
            if (isSecondary)
            {
                return;
            }

            // A repeat selection adds no second display element; it reloads only when skipCreation
            // is set.
            if (displayElements.ContainsKey(element.FilterID))//To check if element is already present
            {
                if (skipCreation)
                {
                    OnValueChangeInstaReload?.Invoke();
                }
                return;
            }
            // A tab-level prefab takes precedence over the option's own preview.
            var element2show = selectedOptionPrefab ? selectedOptionPrefab : element.GetPreview();//To check if user has already asigned any value 
            if (element2show)
            {
                var displayElement = Instantiate(element2show, selectedOptionContainer);//instantiate prefab with option
                displayElements[element.FilterID] = displayElement;//add to List
                Canvas.ForceUpdateCanvases();
            }
            else
            {
                // With nothing to show, the key is still stored so GetValue reports the selection.
                displayElements[element.FilterID] = null;//add to List
            }
            OnValueChangeInstaReload?.Invoke();
        }
       
        /// <summary>
        /// Remove element from Selected option list
        /// </summary>
        /// <param name="element"></param>
        public virtual void OnOptionRemove(FilterOptionBase element)
        {
            if (isSecondary)
            {
                return;
            }
            if (!displayElements.ContainsKey(element.FilterID))//To check if element is not present
            {
                return;
            }
            if (displayElements[element.FilterID])
            {
                Destroy(displayElements[element.FilterID]);
            }
            displayElements.Remove(element.FilterID);
            Canvas.ForceUpdateCanvases();
            OnValueChangeInstaReload?.Invoke();
        }

        /// <summary>
        /// Open sub-menu
        /// </summary>
        public void OnClicked()
        {
            if (isSecondary)
            {
                return;
            }
            if (isSubMenuActive)
            {
                return;
            }
            Open();
        }
        public void Open()
        {
            if (isSecondary)
            {
                return;
            }
            isSubMenuActive = true;
            subMenu.Open();
        }

        /// <summary>
        /// Close the sub-menu if isActive
        /// and user click outside the filter options
        /// </summary>
        protected virtual void Update()
        {
            if (isSecondary)
            {
                return;
            }
            if (!isSubMenuActive)
            {
                return;
            }
            // Closes on a touch outside the sub-menu, unless the touch lands on the tab itself.
            if(Controls.StartTouch() && !mouseInsideRect.IsMouseOver())//close isActive is sub-menu is active and user clicked outside a filter option
            {
                if(!mouseInsideBaseRect|| !mouseInsideBaseRect.IsMouseOver())
                {
                    Close();
                }
            }
        }
        /// <summary>
        /// Close the sub-menu
        /// </summary>
        public virtual void Close()
        {
            if (isSecondary)
            {
                return;
            }
            isSubMenuActive = false;
            subMenu.Close();
            OnClose?.Invoke();
        }

        /// <summary>
        /// Deselect and remove all options from Selected Option list
        /// Not included Date filter selector
        /// </summary>
        public virtual void ResetOptions()
        {
            if (isSecondary)
            {
                return;
            }
            foreach (var optionsValue in displayElements.Values)
            {
                Destroy(optionsValue);
            }   
            displayElements.Clear();
            subMenu.ResetFilters();
            OnValueChangeInstaReload?.Invoke();
        }
        
        protected Dictionary<string, GameObject> displayElements = new Dictionary<string, GameObject>();
        
        /// <summary>
        /// Gets the values of all the selected options in the filter tab
        /// </summary>
        /// <returns>The values of the selected options</returns>
        public virtual List<string> GetValue()
        {
            // Values are the selected option IDs, in dictionary order.
            return displayElements.Keys.ToList();
        }

        /// <summary>
        /// Gets the value of the first option in the selected options
        /// </summary>
        /// <returns>First option in the selected options</returns>
        public virtual string GetFirstValue()
        {
            foreach (var item in displayElements.Keys)
            {
                // Skips blank IDs, returning the empty string when none remain.
                if (!string.IsNullOrWhiteSpace(item))
                {
                    return item;
                }
            }

            return string.Empty;
        }
    }
}
