/*
 * Builds a row of selectable chips from a list of ChipData. Each rebuild first clears the tab
 * toggle's buttons and destroys every child of the content transform. It then spawns one chip per
 * entry and registers that chip's tab button. ChipData pairs a chip's label with the action its
 * button runs.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using Utils;

namespace My_Day.Widget.Chips
{
    public class ChipManager : MonoBehaviour
    {
        [SerializeField] private ChipController chipPrefab;
        [SerializeField] private DynamicTabToggle dynamicTabToggle;
      
        [SerializeField] private Transform contentTransform;

        /// <summary>
        /// Spawns all the chips to the content transform.
        /// </summary>
        /// <param name="chips">A list of chip data to spawn.</param>
        public void CreateChips(List<ChipData> chips)
        {
            ClearChips();
            for (int i = 0; i < chips.Count; i++)
            {
                var chip = Instantiate(chipPrefab, contentTransform);
                chip.SetChip(chips[i]);
                dynamicTabToggle.AddButton(chip.chipTabButton);
            }

            // Tabs are initialized once, after every button is registered. With an empty list it
            // still runs, with no buttons.
            dynamicTabToggle.InitializeTabs();
        }

        /// <summary>
        /// Destroys all the chips.
        /// </summary>
        public void ClearChips()
        {
            dynamicTabToggle.ClearButtons();
            Helper.DestroyChilds(contentTransform);
        }

        public void UnselectAllChips()
        {
            dynamicTabToggle.UnselectAllTabs();
        }
        
    }

    public class ChipData
    {
        public string chipText;
        public System.Action onClick;
        public ChipData(string chipText, System.Action onClick)
        {
            this.chipText = chipText;
            this.onClick = onClick;
        }
    }
}
