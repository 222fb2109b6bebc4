/*
 * A filter option for one team. SetTeam binds the team to the toggle and uses the team's uuid as
 * the FilterID. The toggle mirrors selection, and deselecting restores the sibling position
 * recorded at Start.
 */
using API;
using UnityEngine;
using TMPro;

namespace UI.Filter
{
    public class TeamFilter : FilterOptionBase
    {
        [Space(10)]
        [SerializeField] private UserSelectToggle toggle;

        public SysalinTeam Team { get; private set; }

        private int defaultChildIndex;

        protected override void Start()
        {
            base.Start();
            defaultChildIndex = transform.GetSiblingIndex();
        }

        public override void Select()
        {
            base.Select();
            if (toggle)
            {
                toggle.SetSelected(isSelected);
            }
        }

        public override void Deselect()
        {
            // Unity's destroyed-object check; a deselect on an already destroyed option returns
            // early.
            if (!this) return;

            base.Deselect();

            if (toggle)
            {
                toggle.SetSelected(isSelected);
            }

            transform.SetSiblingIndex(defaultChildIndex);
        }

        public void SetTeam(SysalinTeam team)
        {
            toggle.SetData(team);
            filterID = team.uuid;
            Team = team;
        }
    }
}
