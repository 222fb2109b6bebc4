using System.Collections.Generic;
using UI.Effect;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Filter
{
    public class CommonFiltersPopup : MonoBehaviour
    {
        [SerializeField] private Image transparentLayer;
        [SerializeField] private RectTransform popupTransform;
        public FilterBase[] arrayOfAvailableFilters;
        
        [SerializeField] private ScrollRect filterScrollView;
        [Space(10f)]
        [SerializeField]private FilterView displayPrefab;
        
        [SerializeField] private Transform placementContainer;
        
        private readonly Dictionary<string, FilterView> _appliedFilters = new Dictionary<string, FilterView>();

        /// <summary>
        /// Subscribes only while enabled, so a hidden popup does not create applied-filter chips.
        /// </summary>
        private void OnEnable()
        {
            int lenOfArr = arrayOfAvailableFilters.Length;
            for (int i = 0; i < lenOfArr; i++)
            {
                arrayOfAvailableFilters[i].OnValueChange += OnFilterValueChange;
                arrayOfAvailableFilters[i].OnValueReset += OnFilterReset;
            }
        }
        
        private void OnDisable()
        {
            int lenOfArr = arrayOfAvailableFilters.Length;
            for (int i = 0; i < lenOfArr; i++)
            {
                arrayOfAvailableFilters[i].OnValueChange -= OnFilterValueChange;
                arrayOfAvailableFilters[i].OnValueReset -= OnFilterReset;
            }
        }
        
        private IUIEffect effect = new UIEffectScaleY();
        private bool isInit;
        
        /// <summary>
        /// Enable Popup
        /// </summary>
        public void Open()
        {
            if (!isInit)
            {
                isInit = true;
                // The effect is set up once on first open and reused afterwards.
                effect.Initalize(popupTransform, transparentLayer);
            }

            gameObject.SetActive(true);
            effect.OnStart();
        }

        /// <summary>
        /// On Filter value change callback
        /// </summary>
        /// <param name="filterName">name of filter which have value changed</param>
        /// <param name="changedValue">new value of the filter</param>
        private void OnFilterValueChange(string filterName, string changedValue)
        {
            // One chip per filter name; later changes to the same filter update the existing chip
            // through its own subscription.
            if (!_appliedFilters.ContainsKey(filterName))//if filter is not present in Dictionary
            {
                FilterBase filterContainer = GetFilterContainer(filterName);
                if (filterContainer != null)//if filter is exist
                {
                    FilterView displayContainer = Instantiate(displayPrefab, placementContainer);
                    displayContainer.Initialize(filterContainer,this);
                    _appliedFilters[filterName] = displayContainer;
                }
            }
        }
        
        /// <summary>
        /// On Filter Reset Callback
        /// </summary>
        /// <param name="filterName">Name of Filter which need to be reset</param>
        private void OnFilterReset(string filterName)
        {
            // Destroys the chip and drops it from the lookup so a later change can create a new
            // one.
            if (_appliedFilters.ContainsKey(filterName)) 
            {
                Destroy(_appliedFilters[filterName].gameObject);
                _appliedFilters.Remove(filterName);
            }
        }
        
        private FilterBase GetFilterContainer(string filterName)
        {
            foreach (var filterBase in arrayOfAvailableFilters)
            {
                if (filterBase.FilterName == filterName)
                {
                    return filterBase;
                }
            }

            return null;
        }
        
        public void SelectContainer(string containerName)//for setting individual filter
        {
            Open(); 
            int len = arrayOfAvailableFilters.Length;
            for (int i = 0; i < len; i++)
            {
                if (arrayOfAvailableFilters[i].FilterName == containerName) // if filter name matches the requested container
                {
                    arrayOfAvailableFilters[i].Select();
                    // Scrolls to the matching filter by its position; with 4 filters the second
                    // sits at 1 - 2/4 = 0.5.
                    float containerPos = (i + 1f) / len;
                    filterScrollView.verticalNormalizedPosition = 1 - containerPos;
                }
                else
                {
                    arrayOfAvailableFilters[i].UnSelect();
                }
            }
        }

        /// <summary>
        /// Reset option from Apply filter view and from subscribed filters
        /// </summary>
        public void ResetFilters()
        {
            // Chips are destroyed before each filter is reset, so reset events find nothing left
            // to remove.
            foreach (var appliedFilterTab in _appliedFilters.Values)
            {
                Destroy(appliedFilterTab.gameObject);
            }
            _appliedFilters.Clear();
            
            foreach (FilterBase appliedFilterTab in arrayOfAvailableFilters)
            {
                appliedFilterTab.Reset();
            }
        }
        
        /// <summary>
        /// Close Popup
        /// </summary>
        public void ResetAllFilters()
        {
            Close();
        }

        /// <summary>
        /// Remove Filter View from lookup table
        /// </summary>
        /// <param name="filterName">Name of Filter to request for removing from List</param>
        public void RemoveAppliedFilter(string filterName)
        {
            //if element is present in the applied container
            if (_appliedFilters.ContainsKey(filterName) )
            {
                // Only drops the entry; the chip destroys itself.
                _appliedFilters.Remove(filterName);
            }
        }

        /// <summary>
        /// Close filter popup
        /// </summary>
        public void Close()
        {
            // Deactivation waits for the closing animation to finish.
            effect.OnEnd(() => gameObject.SetActive(false));// set active false in exit action
        }
    }
}
