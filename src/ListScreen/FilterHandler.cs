/*
 * Fills the old filter popup's sort and location filters and chains them, so choosing a state
 * requests its counties and choosing a county requests its cities. Start waits for API
 * initialisation, sets the sort options and the state list, then subscribes to the state and
 * county filters' change events and to the API's county and city events. SetCounty and SetCity
 * rebuild their list with a leading "All" entry followed by the returned names. Picking "All"
 * deactivates the next level instead of requesting data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using API;
using UI;
using UnityEngine;

namespace ListScreen
{
    public class FilterHandler : MonoBehaviour
    {
        [SerializeField] FilterPopupOld popupOld;

        IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);
            Dictionary<string, string> sortByFilter = new Dictionary<string, string>();
            // Each display name maps to the sort field sent; TryAdd ignores a repeated key.
            sortByFilter.TryAdd("Date", "create_ts");
            sortByFilter.TryAdd("Name ", "label");
            popupOld.GetFilter("sortname").SetData(sortByFilter);
            // The state filter sends the chosen state's code; "All" sends none.
            var stateFilter = new Dictionary<string, string> { { "All", string.Empty } };
            foreach (var state in Data.States.Codes)
            {
                stateFilter.TryAdd(state, state);
            }
            popupOld.GetFilter("state").SetData(stateFilter);
            // The state's choice loads its counties and the county's its cities.
            popupOld.GetFilter("state").OnValueChange += LoadCounties;
            popupOld.GetFilter("county").OnValueChange += LoadCities;
            // These subscriptions to the API class's events are removed in OnDestroy, so a
            // destroyed handler is not called.
            SysalinAPI.onCountyRecieved += SetCounty;
            SysalinAPI.onCityRecieved += SetCity;
        }

        void OnDestroy()
        {
            SysalinAPI.onCountyRecieved -= SetCounty;
            SysalinAPI.onCityRecieved -= SetCity;
        }

        void SetCity(List<string> newCities)
        {
            var cityFilter = popupOld.GetFilter("city");
            cityFilter.Activate();
            var localState = new Dictionary<string, string>();
            localState.TryAdd("All", string.Empty);

            foreach (var state in newCities)
            {
                // Blank names are dropped, and TryAdd collapses duplicates into one entry.
                if (!string.IsNullOrWhiteSpace(state))
                {
                    localState.TryAdd(state, state);
                }
            }

            cityFilter.SetData(localState);
        }

        void LoadCities(FilterContainerDataOld dataOld)
        {
            // ToLower makes the check case-insensitive, so "All" and "ALL" both deactivate the
            // city filter.
            if (dataOld.filterName.ToLower() == "all")
            {
                popupOld.GetFilter("city").Deactivate();
                return;
            }

            // Cities are requested for the current state and county values; the result arrives
            // through onCityRecieved in SetCity.
            StartCoroutine(SysalinAPI.LoadCities(popupOld.GetFilter("state").GetValue(),
                popupOld.GetFilter("county").GetValue()));
        }

        void SetCounty(List<string> newCounties)
        {
            var cityFilter = popupOld.GetFilter("county");
            cityFilter.Activate();
            var localState = new Dictionary<string, string>();
            localState.TryAdd("All", string.Empty);

            foreach (var state in newCounties)
            {
                if (!string.IsNullOrWhiteSpace(state))
                {
                    localState.TryAdd(state, state);
                }
            }

            cityFilter.SetData(localState);
        }

        void LoadCounties(FilterContainerDataOld dataOld)
        {
            if (dataOld.filterName.ToLower() == "all")
            {
                popupOld.GetFilter("county").Deactivate();
                return;
            }

            // The coroutine runs on this component, so it stops if its GameObject is deactivated
            // or destroyed.
            StartCoroutine(SysalinAPI.LoadCounties(popupOld.GetFilter("state").GetValue()));
        }
    }
}
