/*
 * Keeps one tab selected among a list of buttons and an optional parallel second list, wiring
 * clicks in Start and raising an event after each selection. Buttons at the same index in both
 * lists act as one tab; the second list may be shorter.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    public class TabToggle : MonoBehaviour
    {
        public int SelectedId { get; set; }

        [SerializeField]
        private TextMeshProUGUI label;

        [SerializeField]
        private List<TabButton> buttons;
        [SerializeField]
        private List<TabButton> buttons2;

        [SerializeField] private int defaultTabId = -1;

        public UnityEvent onSelect;
        
        private void Start()
        {
            for(int i =0; i < buttons.Count; i++)
            {
                // Copying the index gives each listener its own value instead of the shared loop
                // variable.
                int index = i;
                buttons[i].button.onClick.AddListener( () => {Select(index);});

                if (i < buttons2.Count)
                {
                    buttons2[i].button.onClick.AddListener( () => {Select(index);});
                }
            }

            // A negative default leaves every tab in its initial state.
            if(defaultTabId >= 0)
                Select(defaultTabId);
        }

        /// <summary>
        /// An id outside the list deselects every button; each is told the id so its skip list
        /// applies. The label changes only for a matched id, and onSelect fires either way.
        /// </summary>
        public void Select(int id)
        {
            SelectedId = id;
            for(int i = 0; i < buttons.Count; i++)
            {
                if (i == id)
                {
                    buttons[i].Select();

                    if (i < buttons2.Count)
                    {
                        buttons2[i].Select();
                    }
                    
                    if (label)
                    {
                        label.text = buttons[i].label;
                    }
                }
                else
                {
                    buttons[i].Deselect(id);
                    
                    if (i < buttons2.Count)
                    {
                        buttons2[i].Deselect(id);
                    }
                }
            }

            onSelect?.Invoke();
        }
    }
}
