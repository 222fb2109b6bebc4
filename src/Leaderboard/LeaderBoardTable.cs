/*
 * Rebuilds a leaderboard table under a holder transform. Each call destroys the existing rows,
 * then either shows the parent panel and adds one row per item, or hides the panel when given
 * null.
 */
using System.Collections.Generic;
using UI;
using UI.Effects;
using UnityEngine;

namespace Leaderboard {
    public class LeaderBoardTable : MonoBehaviour {
        [SerializeField] private LeaderBoardTopItem tableItem;
        [SerializeField] private Transform tableHolder;
        [SerializeField] private UiShowUpEffectBase parentTable;

        public void SetLeaderboard(List<SysalinLeaderBoardItem> list) {
            ClearRowsInLeaderboard();
            if (list != null) {
                parentTable.Show();
                PopulateTable(list);
            }
            else {
                parentTable.Hide();
            }
            
        }

        private void ClearRowsInLeaderboard() {
            // Unity's Destroy takes effect at the end of the frame, so old rows still exist while
            // the new ones are being added.
            foreach (Transform child in tableHolder) {
                Destroy(child.gameObject);
            }
        }

        private void PopulateTable(List<SysalinLeaderBoardItem> list) {
            for (int i = 0; i < list.Count; i++) {
                var tableitmeref  = Instantiate(tableItem, tableHolder);
                tableitmeref.name = list[i].username;
                tableitmeref.SetData(list[i]);
                // Indexes 0, 2, 4 and so on are highlighted, which gives alternating row shading.
                if (i % 2 == 0) {
                    tableitmeref.HighLight();
                }
            }
        }

    }
}
