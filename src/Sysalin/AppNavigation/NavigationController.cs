/*
 * Keeps a static reference to the last awakened instance and passes global events to UI parts.
 * Orientation changes go to the navigation menu, and internet state changes open or close the
 * no-internet bar. Handlers are attached in OnEnable and removed in OnDisable, so a disabled
 * controller ignores both events.
 */
using Orientation;
using Sysalin.NavigationMenu;
using Sysalin.UI.Animations;
using TMPro;
using UnityEngine;

namespace Sysalin.AppNavigation
{
    public class NavigationController : MonoBehaviour
    {
        public static NavigationController Instance;
        [SerializeField] private NavigationMenu.NavigationMenu _navigationMenu;
        public NavigationBar _bottomNavigation;

        [Header("Effects")] [SerializeField] private UIModalTweenerController _menuTweenerController;
        [SerializeField] private UIModalTweenerController _notificationTweenerController;

        [Header("Notification Indicator")] [SerializeField]
        private GameObject _notificationIndicator;

        [SerializeField] private TMP_Text _notificationCounter;

        [Header("No Internet Indicator")] [SerializeField]
        private UIModalTweenerController _noInternetBar;

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            OrientationManager.OnOrientationChange += OnOrientationChange;
            NetworkManager.OnInternetStateChange += OnInternetStateChange;
        }

        private void OnDisable()
        {
            OrientationManager.OnOrientationChange -= OnOrientationChange;
            NetworkManager.OnInternetStateChange -= OnInternetStateChange;
        }

        private void Start()
        {
        }

        private void OnOrientationChange(OrientationType type)
        {
            _navigationMenu.OnOrientationchange(type);
        }

        public void SetNotificationCount(int count)
        {
            // A count of zero or less hides the badge, but the text is still updated.
            _notificationIndicator.SetActive(count > 0);
            _notificationCounter.text = count.ToString();
        }

        private void OnInternetStateChange(bool internetState)
        {
            // false means offline and opens the bar; true closes it.
            if (!internetState)
            {
                _noInternetBar.Open();
                return;
            }

            _noInternetBar.Close();
        }
    }
}
