/*
 * Keeps a bar of chips, one for each applied filter, in step with the popup's filter containers.
 * Start subscribes to each container's change and reset events. A change on a filter that has no
 * chip yet creates a FilterViewOld under the placement container, stored by filter id. A reset
 * destroys that chip. After each event the clear button is shown while any chip exists and hidden
 * when none remain.
 */
using System.Collections.Generic;
using Core;
using UI.Effects;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI
{
    /// <summary>
    /// This script manages functionality of FilterBarOld & it is responsible for creating & managing Filters currently applied.
    /// </summary>
    public class FilterBarOld : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs keeps the reference that was saved under the field name
        /// filterPopup.
        /// </summary>
        [FormerlySerializedAs("filterPopup")] public FilterPopupOld filterPopupOld;
        [Space(10f)]
        [SerializeField] private FilterViewOld displayPrefab;
        [SerializeField] private Transform placementContainer;
        [SerializeField] private UiShowUpEffectBase clearFilterButton;
        private readonly Dictionary<string, FilterViewOld> _appliedFilters = new();


        /// <summary>
        /// OnDestroy removes the same two handlers from the same array.
        /// </summary>
        private void Start()
        {
            var containers = filterPopupOld.arrayOfAvailableFilters;
            foreach (var container in containers)
            {
                container.OnValueChange += OnFilterValueChange;
                container.OnValueReset += OnFilterReset;
            }
        }

        private void OnFilterValueChange(FilterContainerDataOld dataOld)
        {
            
            // Filters marked skipBar, such as dropdowns with a mirror, never get a chip.
            if (dataOld.skipBar)
                return;
            // A later change on a filter that already has a chip adds nothing here; the chip
            // updates its own text through its own subscription.
            if (!_appliedFilters.ContainsKey(dataOld.filterId))
            {
                // No chip is made when no container in the popup has this id.
                var filterContainer = filterPopupOld.GetFilterContainer(dataOld.filterId);
                if (filterContainer != null)
                {
                    var instance = Instantiate(displayPrefab, placementContainer);
                    instance.SetContainer(filterContainer, filterPopupOld);
                    _appliedFilters[dataOld.filterId] = instance;
                }
            }

            RefreshFilterBarView();
        }

        private void OnEnable()
        {
            RefreshFilterBarView();
        }

        private void OnDestroy()
        {
            var containers = filterPopupOld.arrayOfAvailableFilters;
            foreach (var container in containers)
            {
                container.OnValueChange -= OnFilterValueChange;
                container.OnValueReset -= OnFilterReset;
            }
        }

        private void OnFilterReset(string filterName)
        {
            if (_appliedFilters.ContainsKey(filterName))
            {
                Destroy(_appliedFilters[filterName].gameObject);
                _appliedFilters.Remove(filterName);
            }

            RefreshFilterBarView();
        }

        private void RefreshFilterBarView()
        {
            if (_appliedFilters.Count > 0)
            {
                // The activeSelf checks avoid replaying the show or hide effect when the button is
                // already in the wanted state.
                if (clearFilterButton.gameObject.activeSelf)
                    return;
                clearFilterButton.Show();
            }
            else
            {
                if (!clearFilterButton.gameObject.activeSelf)
                    return;
                clearFilterButton.Hide();
            }
        }

        public void OpenFilterPanel()
        {
            filterPopupOld.Show();
        }

        public void ClearFilters()
        {
            // Destroy takes effect at the end of the frame, so the loop still visits every child.
            foreach (Transform child in placementContainer)
            {
                Destroy(child.gameObject);
            }

            // Resetting the containers may raise their reset events, which reach OnFilterReset for
            // each applied filter before the final Clear empties the map.
            filterPopupOld.OnResetButtonClicked();

            _appliedFilters.Clear();
        }
    }
}
