/*
 * Manages a group of tab buttons in which clicking a tab toggles it and deselects the others.
 * Buttons are registered with AddButton, then InitializeTabs wires their click listeners and
 * selects defaultTabId. onSelect fires after every selection.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    public class DynamicTabToggle : MonoBehaviour
    {
        [SerializeField] int defaultTabId;
        [SerializeField] TextMeshProUGUI label;
        [SerializeField] UnityEvent onSelect;

        List<TabButton> _buttons;

        public void AddButton(TabButton thisButton)
        {
            _buttons ??= new List<TabButton>();
            _buttons.Add(thisButton);
        }

        public void ClearButtons()
        {
            _buttons ??= new List<TabButton>();
            _buttons.Clear();
        }

        public void InitializeTabs()
        {
            if (_buttons != null)
                for (var i = 0; i < _buttons.Count; i++)
                {
                    // Each lambda captures its own copy of the index; capturing the shared loop
                    // variable i would give every listener the final count.
                    var index = i;
                    _buttons[i].button.onClick.AddListener(() => { Select(index); });
                }

            Select(defaultTabId);
        }
        
        void Select(int id)
        {
            for (int i = 0; i < (_buttons?.Count ?? 0); i++)
            {
                if (i == id)
                {
                    // Clicking the selected tab again deselects it, though the label still shows
                    // that tab's text.
                    if (_buttons[i].IsSelected)
                        _buttons[i].Deselect();
                    else
                        _buttons[i].Select();

                    if (label)
                        label.text = _buttons[i].label;
                }
                else
                    _buttons[i].Deselect();
            }

            onSelect?.Invoke();
        }

        public void UnselectAllTabs()
        {
            // -1 matches no index, so every tab is deselected.
            Select(-1);
        }
    }
}
