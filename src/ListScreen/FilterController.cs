/*
 * Looks up filter tabs by id and gathers their selections. GetFilter returns the first tab whose
 * id matches, or null, and GetFilterSelection turns a missing tab into an empty list. ClearAll
 * resets every tab. GetAllSearches concatenates every value of every tab in list order with no
 * separator, e.g. "a", "b" then "c" give "abc".
 */
using System.Collections.Generic;
using UI.Filter;
using UnityEngine;

namespace ListScreen
{
    public class FilterController : MonoBehaviour
    {
        [SerializeField] List<FilterTabBase> filters;

        public List<string> GetFilterSelection(string filterId)
        {
            var filterTab = GetFilter(filterId);
            if (!filterTab)
            {
                return new List<string>();
            }

            return filterTab.GetValue();
        }

        public FilterTabBase GetFilter(string filterId)
        {
            for (int i = 0; i < filters.Count; i++)
            {
                if (filters[i].id == filterId)
                {
                    return filters[i];
                }
            }

            return null;
        }

        public void ClearAll()
        {
            foreach (var filterTabBase in filters)
            {
                filterTabBase.ResetOptions();
            }
        }

        public string GetAllSearches()
        {
            string values = string.Empty;

            foreach (var filterTabBase in filters)
            {
                foreach (var VARIABLE in filterTabBase.GetValue())
                {
                    values += VARIABLE;
                }
            }


            return values;
        }
    }
}
