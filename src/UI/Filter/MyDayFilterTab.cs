/*
 * A tab that shows today's date in long form and, once SysalinListAPI has fetched the My Day
 * counts, writes each count into the matching TaskFilter option. Options are found by FilterID and
 * paired with a count key: Appointments with appointment, Tasks with task, Follow Up with
 * follow_up and Needs Status with needs_status. When an option is selected, its display element
 * shows the option's short name or, lacking one, the first character of its ID.
 */
using System.Collections;
using System.Linq;
using API;
using TMPro;
using UnityEngine;

#nullable enable

namespace UI.Filter
{
    public class MyDayFilterTab : FilterTabBase
    {
        [SerializeField] private TMP_Text dateText = default!;

        protected override void Start()
        {
            base.Start();

            // Formatted with the current culture, so day and month names follow the device
            // language.
            dateText.text = System.DateTime.Now.ToString("dddd, dd MMMM yyyy");
            StartCoroutine(UpdateCounts());
        }

        private IEnumerator UpdateCounts()
        {
            // Waits for the counts request to finish before reading myDayCount.
            yield return SysalinListAPI.UpateMyDayCounts();

            var tGameObject = subMenu.arrayOfOptions.FirstOrDefault(f => f.FilterID == "Appointments");
            // An option that is missing from the list, is not a TaskFilter, or has no count in the
            // dictionary is left unchanged.
            if (tGameObject)
            {
                var appointments = tGameObject as TaskFilter;
                if (appointments != null)
                {
                    if (SysalinListAPI.myDayCount.TryGetValue("appointment", out var count))
                    {
                        appointments.SetCount(count);
                    }
                }
            }

            tGameObject = subMenu.arrayOfOptions.FirstOrDefault(f => f.FilterID == "Tasks");
            if (tGameObject)
            {
                var tasks = tGameObject as TaskFilter;
                if (tasks != null)
                {
                    if (SysalinListAPI.myDayCount.TryGetValue("task", out var count))
                    {
                        tasks.SetCount(count);
                    }
                }
            }

            tGameObject = subMenu.arrayOfOptions.FirstOrDefault(f => f.FilterID == "Follow Up");
            if (tGameObject)
            {
                var followUp = tGameObject as TaskFilter;
                if (followUp != null)
                {
                    if (SysalinListAPI.myDayCount.TryGetValue("follow_up", out var count))
                    {
                        followUp.SetCount(count);
                    }
                }
            }

            tGameObject = subMenu.arrayOfOptions.FirstOrDefault(f => f.FilterID == "Needs Status");
            if (tGameObject)
            {
                var needsStatus = tGameObject as TaskFilter;
                if (needsStatus != null)
                {
                    if (SysalinListAPI.myDayCount.TryGetValue("needs_status", out var count))
                    {
                        needsStatus.SetCount(count);
                    }
                }
            }
        }

        public override void OnOptionSelected(FilterOptionBase element)
        {
            base.OnOptionSelected(element);

            var text = displayElements[element.FilterID].GetComponentInChildren<TMP_Text>();
            if (text)
            {
                // For example, an ID of " Tasks" without a short name shows "T"; the trimmed ID
                // must not be empty for Substring to succeed.
                text.text = string.IsNullOrWhiteSpace(element.shortName) ? element.FilterID.Trim().Substring(0, 1) : element.shortName;
            }
        }
    }
}
