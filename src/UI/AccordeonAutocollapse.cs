/*
 * Collapses the accordion element on any input action outside this rect. Start links the element's
 * expand and collapse events to enabling and disabling this component, so Update only polls while
 * expanded. An active modal window stops the check.
 */
using UnityEngine;

namespace UI
{
    public class AccordeonAutocollapse : IsMouseInsideRect
    {
        [SerializeField] private AccordeonElement accordeonElement;
        [SerializeField] private GameObject[] modalWindows;

        private void Start()
        {
            accordeonElement.onCollapse.AddListener(OnCollapse);
            accordeonElement.onExpand.AddListener(OnExpand);

            // Matches the enabled state to the element's starting state, because no event fires
            // for that state.
            if (accordeonElement.IsExpanded)
                OnExpand();
            else
                OnCollapse();
        }

        private void OnExpand() => enabled = true;

        private void OnCollapse() => enabled = false;

        private void Update()
        {
            foreach (var window in modalWindows) {
                if (window.activeSelf) return;
            }
            
            if(!Core.Controls.AnyAction())
                return;

            if (IsMouseOver()) return;
            
            accordeonElement.Collapse(true);
        }
    }
}
