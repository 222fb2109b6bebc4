/*
 * Builds a filter tab whose options come from category groups. After the API reports it is
 * initialised, FillList replaces the FilterAppt groups under filterApptParent and collects every
 * group's buttons into subMenu.arrayOfOptions, and then the base Start runs. GetData is virtual,
 * so subclasses can supply another category map.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using TMPro;
using UI.Filter;
using UnityEngine;

namespace ListScreen
{
    public class CategoryTabFiler : FilterTabBase
    {
        [SerializeField] FilterAppt filterApptPrefab;
        [SerializeField] Transform filterApptParent;

        IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);

            FillList(GetData());
            // The base Start runs only after the options list is filled.
            base.Start();
        }

        public virtual Dictionary<string, List<string>> GetData()
        {
            return SysalinAPI.filterApptTypes;
        }

        protected virtual void FillList(Dictionary<string, List<string>> filterApptTypes)
        {
            foreach (Transform transform in filterApptParent)
            {
                Destroy(transform.gameObject);
            }

            subMenu.arrayOfOptions.Clear();

            foreach (var apptSubCatType in filterApptTypes)
            {
                FilterAppt filterAppt = Instantiate(filterApptPrefab, filterApptParent);
                subMenu.arrayOfOptions.AddRange(filterAppt.SetFilter(apptSubCatType.Key, apptSubCatType.Value.ToArray()));
            }
        }

        public override void OnOptionSelected(FilterOptionBase element)
        {
            base.OnOptionSelected(element);

            // The display element keyed by the option's id shows the trimmed id cut to five
            // characters, e.g. "  Roofing " shows "Roofi"; blank ids and ids of five or fewer
            // trimmed characters are shown as given.
            displayElements[element.FilterID].GetComponentInChildren<TMP_Text>().text =
                !string.IsNullOrWhiteSpace(element.FilterID) && element.FilterID.Trim().Length > 5
                    ? element.FilterID.Trim()[..5]
                    : element.FilterID;
        }
    }
}
