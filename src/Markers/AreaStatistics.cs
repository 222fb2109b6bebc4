using System.Collections.Generic;
using System.Linq;
using API;
using TMPro;
using UnityEngine;

namespace Markers
{
    /// <summary>
    /// Panel of the selected area: who it is assigned to and how many pins of each type lie in
    /// it. The pin counts follow the area while the panel is shown, since the spawner adds the
    /// area's pins after it is selected.
    /// </summary>
    public class AreaStatistics : MonoBehaviour
    {
        [SerializeField] private GameObject panel;
        [SerializeField] private TMP_Text assignedText;
        [SerializeField] private TMP_Text pinsText;

        private Area3d _area;
        private int _shownCount = -1;

        public void SetTeam(string teamUuid)
        {
            var team = SysalinAPI.teams?.FirstOrDefault(t => t.uuid == teamUuid);
            assignedText.text = team != null ? team.label : teamUuid;
        }

        public void SetAssignedUsers(List<SysalinUser> users)
        {
            assignedText.text = string.Join(", ", users.Select(u => u.label));
        }

        public void SetNone()
        {
            assignedText.text = "None";
        }

        public void ShowAreaDetails(Area3d area)
        {
            _area = area;
            _shownCount = -1;
            panel.SetActive(true);
            UpdatePins();
        }

        /// <summary>
        /// Hides the panel; clear also forgets the area and empties the texts.
        /// </summary>
        public void Hide(bool clear)
        {
            panel.SetActive(false);
            if (!clear)
            {
                return;
            }
            _area = null;
            assignedText.text = string.Empty;
            pinsText.text = string.Empty;
        }

        private void Update()
        {
            if (_area && panel.activeSelf && _area.markers.Count != _shownCount)
            {
                UpdatePins();
            }
        }

        /// <summary>
        /// One line per pin type, most pins first, e.g. "Sold: 3", after the total.
        /// </summary>
        private void UpdatePins()
        {
            if (!_area)
            {
                return;
            }
            var markers = _area.markers.Values;
            _shownCount = markers.Count;
            var lines = markers
                .GroupBy(m => m.pinType != null ? m.pinType.label : m.label)
                .OrderByDescending(g => g.Count())
                .Select(g => $"{g.Key}: {g.Count()}");
            pinsText.text = string.Join("\n", new[] { $"Pins: {_shownCount}" }.Concat(lines));
        }
    }
}
