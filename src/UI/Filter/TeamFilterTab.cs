/*
 * Once the API is initialized, builds one TeamFilter option per team and filters them by team
 * label through a search field. Options move between a container of all teams and a container of
 * selected ones as they are selected or removed. Each container keeps its first child and is shown
 * only while it has more children than that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AdvancedInputFieldPlugin;
using API;
using Leaderboard;
using UnityEngine;

namespace UI.Filter
{
    public class TeamFilterTab : FilterTabBase
    {
        [SerializeField] private bool isCanvasser;
        [SerializeField] private AdvancedInputField search = default!;
        [SerializeField] private TeamFilter contactPrefab = default!;
        [SerializeField] private RectTransform allRepContainer = default!;
        [SerializeField] private RectTransform selectedRepContainer = default!;
        [SerializeField] private List<TeamFilter> listOfRepresentatives = new();

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);

            // Removes options from an earlier build, keeping each container's first child.
            foreach (Transform t in allRepContainer)
            {
                if (t.GetSiblingIndex() != 0)
                {
                    Destroy(t.gameObject);
                }
            }

            foreach (Transform t in selectedRepContainer)
            {
                if (t.GetSiblingIndex() != 0)
                {
                    Destroy(t.gameObject);
                }
            }

            subMenu.arrayOfOptions.Clear();
            search.Text = string.Empty;

            var teams = SysalinAPI.teams;
            listOfRepresentatives.Clear();
            // Each team is tracked in listOfRepresentatives for search and select-all, and in
            // subMenu.arrayOfOptions.
            foreach (var team in teams)
            {
                var rep = Instantiate(contactPrefab, allRepContainer);
                rep.SetTeam(team);
                listOfRepresentatives.Add(rep);
                subMenu.arrayOfOptions.Add(rep);
            }

            UpdateParents();

            // base.Start runs only once the options are registered, and the search listener is
            // attached after that.
            base.Start();

            search.OnValueChanged.AddListener(UpdateView);
        }

        private void UpdateView(string text)
        {
            foreach (var user in listOfRepresentatives)
            {
                // Case-insensitive substring match; an empty search text matches every team.
                user.gameObject.SetActive(user.Team.label.Contains(text, StringComparison.OrdinalIgnoreCase));
            }

            UpdateParents();
        }

        public void SelectAllContacts()
        {
            foreach (var user in listOfRepresentatives)
            {
                user.Select();
            }
        }

        public override void OnOptionSelected(FilterOptionBase element)
        {
            base.OnOptionSelected(element);

            var item = displayElements[element.FilterID];
            var user = (TeamFilter)element;

            // No image link is passed for a team; the element's text shows the upper-cased first
            // letter of the trimmed label, so " north" gives "N".
            item.GetComponent<ImageLoader>().SetImageURL(null);

            item.GetComponentInChildren<TMPro.TMP_Text>().text =
                string.IsNullOrWhiteSpace(user.Team.label) ? string.Empty : user.Team.label.Trim().Substring(0, 1).ToUpper();

            // Moved to the selected container; OnOptionRemove moves it back to the full list.
            element.transform.SetParent(selectedRepContainer);

            UpdateParents();
            search.SetText(string.Empty);
        }

        public override void OnOptionRemove(FilterOptionBase element)
        {
            base.OnOptionRemove(element);

            element.transform.SetParent(allRepContainer);

            UpdateParents();
        }

        public override void ResetOptions()
        {
            base.ResetOptions();
            search.SetText(string.Empty);
        }

        private void UpdateParents()
        {
            // A childCount above 1 means at least one option besides the kept first child.
            allRepContainer.gameObject.SetActive(allRepContainer.childCount > 1);
            selectedRepContainer.gameObject.SetActive(selectedRepContainer.childCount > 1);
        }
    }
}
