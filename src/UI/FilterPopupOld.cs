/*
 * Owns the array of filter containers, initializes them in Start and turns their values into a
 * search for the list controller. Each container's value change is forwarded as the popup's own
 * OnValueChange event, and a container's reload request runs a search at once. Lookups by filter
 * id return the first matching container, or null when none matches. GetAllSearches joins every
 * container's GetValue in array order, so unset filters, which return empty, add nothing.
 */
using System;
using System.Linq;
using Core;
using UI.Filter;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class FilterPopupOld : MonoBehaviour
    {
        [SerializeField] private ListController _listController;

        public FilterContainerOld[] arrayOfAvailableFilters;
        
        [SerializeField] private ScrollRect filterScrollView;

        [SerializeField] private FilterTabBase[] arrayOfFilterSections = Array.Empty<FilterTabBase>();

        public event Action OnValueChange;


        private void Start()
        {
            foreach (var container in arrayOfAvailableFilters)
            {
                container.OnValueChange += FiltersUpdated;
                container.OnValueChangeInstaReload += OnSearchButtonClicked;
                // Initialize sets each filter's default value and title after its handlers are
                // attached.
                container.Initialize();
            }
        }

        private void OnDestroy()
        {
            foreach (var container in arrayOfAvailableFilters)
            {
                container.OnValueChange -= FiltersUpdated;
            }
        }

        private void FiltersUpdated(FilterContainerDataOld dataOld)
        {
            OnValueChange?.Invoke();
        }


        public FilterContainerOld GetFilterContainer(string filterId)
        {
            foreach (var container in arrayOfAvailableFilters)
            {
                if (container.DataOld.filterId == filterId)
                    return container;
            }

            return null;
        }

        public void Show()
        {
        }

        public void SelectContainer(string containerId)
        {
            Show();

            var length = arrayOfAvailableFilters.Length;
            for (var index = 0; index < length; index++)
            {
                var container = arrayOfAvailableFilters[index];
                if (container.DataOld.filterId == containerId)
                {
                    container.Select();
                    // The selected filter scrolls into view by its place in the array. With 4
                    // containers and a match at index 1, realY is 2/4 = 0.5 and the position
                    // becomes 0.5. A match at index 3 gives 1 - 1 = 0, the bottom, because 1 is
                    // the top.
                    var realY = (index + 1) / (float)length;
                    filterScrollView.verticalNormalizedPosition = 1 - realY;
                    
                }
                else
                {
                    container.UnSelect();
                }
            }
        }

        public void OnSearchButtonClicked()
        {
            _listController.Search();

            // OnCloseButtonClicked also calls Search, so this path searches twice.
            OnCloseButtonClicked();
        }

        public void OnResetButtonClicked()
        {
            foreach (var container in arrayOfAvailableFilters)
            {
                container.Reset();
            }
        }

        public void OnCloseButtonClicked()
        {
            _listController.Search();
        }

        public FilterContainerOld GetFilter(string filterId)
        {
            return arrayOfAvailableFilters.FirstOrDefault(f => f.DataOld.filterId == filterId);
        }

        public string GetFilterValue(string filterId)
        {
            var filter = arrayOfAvailableFilters.FirstOrDefault(f => f.DataOld.filterId == filterId);

            // An unknown id gives an empty string rather than null.
            return filter == null ? string.Empty : filter.GetValue();
        }

        public string GetAllSearches()
        {
            var totalSearchStr = string.Empty;
            foreach (var container in arrayOfAvailableFilters)
            {
                // For example, values "a", "" and "b" give "ab"; nothing is put between them.
                totalSearchStr += container.GetValue();
            }

            return totalSearchStr;
        }

        public void SetMode(ListMode listMode)
        {
            foreach (var container in arrayOfAvailableFilters)
            {
                container.SetMode(listMode);
            }
        }
        
        public void ResetFilters()
        {
            // Resets every container, then searches with the restored defaults.
            OnResetButtonClicked();
            OnCloseButtonClicked();
        }
    }
}
