/*
 * A filter option for one user. SetUser binds the user to the toggle and uses the user's uuid as
 * the FilterID. The toggle mirrors the selection state, and deselecting returns the item to the
 * sibling position it had at Start.
 */
using API;
using UnityEngine;
using TMPro;

namespace UI.Filter
{
    public class RepFilter : FilterOptionBase
    {
        [Space(10)]
        public UserSelectToggle toggle;

        public SysalinUser User { get; private set; }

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
            // Unity's destroyed-object check, so a deselect that reaches an already destroyed
            // option does nothing.
            if (!this) return;

            base.Deselect();

            if (toggle)
            {
                toggle.SetSelected(isSelected);
            }

            transform.SetSiblingIndex(defaultChildIndex);
        }

        public void SetUser(SysalinUser user)
        {
            toggle.SetData(user);
            filterID = user.uuid;
            User = user;
        }
    }
}
