using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.NavigationMenu
{
    /// <summary>
    /// Generates UI for all the custom menu button.
    /// </summary>
    public class OtherFeaturesSection : MonoBehaviour
    {
        [SerializeField] private MenuFeatureButton _featureButtonPrefab;
        [SerializeField] private ScrollRect _scrollRect;

        [SerializeField] private RectTransform _container;
        [SerializeField] private RectTransform _buttonsContainer;
        private bool _isActive;

        private void Start()
        {
            // Starts collapsed, because _isActive is false until toggled.
            _container.gameObject.SetActive(_isActive);
        }

        /// <summary>
        /// Generate Custom buttons based on server response.
        /// </summary>
        /// <param name="data"></param>
        public void GenerateUI(MenuElementData[] data)
        {
            // One button is created per entry, in array order. Buttons already in the container
            // are left in place.
            foreach (var item in data)
            {
                var btn = GameObject.Instantiate(_featureButtonPrefab, _buttonsContainer);
                btn.SetData(item);
            }
        }

        /// <summary>
        /// Toggle to show/hide the other custom buttons.
        /// </summary>
        public void Toggle()
        {
            _isActive = !_isActive;
            _container.gameObject.SetActive(_isActive);
        }

        public void Close()
        {
            _isActive = false;
            _container.gameObject.SetActive(_isActive);
            // A value of 1 scrolls back to the top, so the next open starts there.
            _scrollRect.verticalNormalizedPosition = 1;
        }
    }
}
