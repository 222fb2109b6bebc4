using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sysalin.NavigationMenu
{
    /// <summary>
    /// Class for pinned features. Handles creation and alphabetical placement of pinned buttons.
    /// </summary>
    public class PinFeaturesSection : MonoBehaviour
    {
        /// <summary>
        /// Holds only buttons created here. OnPinRemoved removes them when they are unpinned
        /// through their own button.
        /// </summary>
        public List<PinnedFeatureButton> _listOfPinSlots = new List<PinnedFeatureButton>();
        public GameObject EditButton;
        [SerializeField, Space(10f)] private RectTransform _container;
        [SerializeField] private PinnedFeatureButton _slotPrefab;
        [SerializeField] private RectTransform _slotContainer;
        private bool _isActive = true;
        private bool _isEditMoveActive;

        private void Start()
        {
            _slotContainer.gameObject.SetActive(_isActive);
        }

        /// <summary>
        /// Create button when added from other custom menu
        /// </summary>
        /// <param name="data"></param>
        public void CreatePinnedFeature(MenuElementData data)
        {
            var button = GameObject.Instantiate(_slotPrefab, _slotContainer);
            button.SetData(data);
            button.OnUnpin += OnPinRemoved;
            _listOfPinSlots.Add(button);
            // Every new pin re-sorts all pinned buttons by label and rewrites their sibling
            // indices from 0 to n-1, so the order of pinning does not affect display order.
            var sortedPinned = _listOfPinSlots.OrderBy(x => x.GetLabel());
            int index = 0;
            foreach (var item in sortedPinned)
            {
                item.transform.SetSiblingIndex(index);
                index++;
            }
        }

        /// <summary>
        /// When removed from dynamic created button and list called. Will remove delegates listening to remove button from pinned features.
        /// </summary>
        /// <param name="obj"></param>
        private void OnPinRemoved(PinnedFeatureButton obj)
        {
            obj.OnUnpin -= OnPinRemoved;
            _listOfPinSlots.Remove(obj);
        }

        /// <summary>
        /// Side Button action for pinned features
        /// </summary>
        public void ToggleEditMode()
        {
            _isEditMoveActive = !_isEditMoveActive;
            foreach (var item in _listOfPinSlots)
            {
                item.Editable(_isEditMoveActive);
            }
        }

        /// <summary>
        /// Sets edit mode directly. NavigationMenu uses this on reload so that pinned buttons leave
        /// edit mode.
        /// </summary>
        public void ChangeEditModeTo(bool isOn)
        {
            _isEditMoveActive = isOn;
            foreach (var item in _listOfPinSlots)
            {
                item.Editable(_isEditMoveActive);
            }
        }

        /// <summary>
        /// Show/hide this section
        /// </summary>
        public void Toggle()
        {
            _isActive = !_isActive;
            EditButton.SetActive(_isActive);
            _container.gameObject.SetActive(_isActive);
        }

        /// <summary>
        /// Here the edit button follows the section's visibility. NavigationMenu may set it again
        /// after the menu loads.
        /// </summary>
        public void ToggleTo(bool status)
        {
            _isActive = status;
            EditButton.SetActive(_isActive);
            _container.gameObject.SetActive(_isActive);
        }
    }
}
