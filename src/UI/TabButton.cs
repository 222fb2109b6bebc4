/*
 * One tab that shows its fade effects and extra elements on select and then raises an event. On
 * deselect it hides the effects, but keeps the extra elements visible when the newly selected id
 * is in its skip list.
 */
using System.Collections.Generic;
using UI.Effects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    public class TabButton : MonoBehaviour 
    {
        public string label;

        public bool IsSelected;
        [SerializeField]
        private List<int> skipDeselectIds;
        [SerializeField]
        private List<UiFadeAlpha> effects;

        [SerializeField]
        private List<UiFadeAlpha> toEnable;

        [SerializeField]
        private UnityEvent onSelect;

        public Button button;

        public void Select()
        {
            foreach(var e in effects)
            {
                e.Show();
            }

            foreach(var e2 in toEnable)
            {
                e2.Show();
            }
            IsSelected = true;

            onSelect?.Invoke();
        }

        public void Deselect()
        {
            // -1 as the selected id hides the extra elements unless -1 itself is listed.
            Deselect(-1);
        }

        public void Deselect(int selectedId)
        {
            IsSelected = false;
            foreach(var e in effects)
            {
                e.Hide();
            }

            // Returning here still leaves IsSelected cleared and the effects hidden.
            if (skipDeselectIds.Contains(selectedId))
            {
                return;
            }
            foreach(var e2 in toEnable)
            {
                e2.Hide();
            }
        }
    }
}
