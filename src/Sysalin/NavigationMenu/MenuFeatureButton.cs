/*
 * A navigation menu row that acts either as a leaf feature with a click action and a pin toggle,
 * or as a parent that builds and expands a list of child buttons. SetData must run first: it
 * stores the element, subscribes to its pin-change event (removed again in OnDestroy) and picks
 * the mode from whether the element has sub-elements. Pin state goes in a loop: TogglePinStatus
 * hands the new state to the data, and the data's event drives Pin or Unpin to update the sign.
 * Pin also reports the feature to NavigationMenu.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sysalin.NavigationMenu
{
    public class MenuFeatureButton : MonoBehaviour
    {
        /// <summary>
        /// Set to the element's OnSelected only for leaf entries; for parents it stays null, so the
        /// ?.Invoke in Click does nothing.
        /// </summary>
        private UnityEvent OnClick;

        [SerializeField] private Button _button;
        
        [Space(10)]
        [SerializeField] private TMP_Text _label;
        [SerializeField] private RectTransform _arrowSignTrasfrom;

        [Space(10)]
        [SerializeField] private GameObject _pinButton;
        [SerializeField] private GameObject _pinCloseSign;
        
        [Space(10)]
        [SerializeField] private SubMenuFeatureButton _subMenuButton;
        [SerializeField] private RectTransform _subMenuContainer;
        
        private List<GameObject> _subMenuButtons = new List<GameObject>();
        private MenuElementData _data;
        private bool _isSubMenuActive;
        private bool _isPinned;

        private void OnDestroy()
        {
            // Only unsubscribes when SetData ran and attached the handler.
            if(_data != null)
                _data.OnPinStatusChange -= OnPinStatusChange;
        }

        public void SetData(MenuElementData data)
        {
            _data = data;
            _data.OnPinStatusChange += OnPinStatusChange;
            _label.text = data.Label;

            // Submenu
            if (_data.SubMenuElements.Count == 0)
            {
                OnClick = data.OnSelected;
                _pinButton.SetActive(true);
                _arrowSignTrasfrom.gameObject.SetActive(false);
                _button.onClick.AddListener(Click);

                // A feature that is already pinned replays the pin so the close sign shows and
                // NavigationMenu is told about it during setup.
                if(_data.IsFeaturePinned())
                    OnPinStatusChange(true);
            }
            else
            {
                // Destroys any child buttons from an earlier call and collapses the container with
                // the arrow at -90, so the rebuilt submenu starts closed.
                ResetUI();
                _pinButton.SetActive(false);
                _arrowSignTrasfrom.gameObject.SetActive(true);

                // Child buttons are created in ascending key order, not insertion order.
                foreach (var subElementData in _data.SubMenuElements.OrderBy(x => x.Key))
                {
                    var obj = Instantiate(_subMenuButton, _subMenuContainer);
                    obj.SetData(subElementData.Value);
                    _subMenuButtons.Add(obj.gameObject);
                }
            }
        }

        private void ResetUI()
        {
            foreach (var obj in _subMenuButtons)
            {
                Destroy(obj);
            }
            _subMenuButtons.Clear();

            _isSubMenuActive = false;
            _subMenuContainer.gameObject.SetActive(_isSubMenuActive);
            _arrowSignTrasfrom.localRotation = Quaternion.Euler(0, 0, -90);
        }

        private void OnPinStatusChange(bool status)
        {
            if (status)
                Pin();
            else
                Unpin();
        }

        /// <summary>
        /// Runs from the data's pin event and reports to NavigationMenu every time, including the
        /// replay done in SetData.
        /// </summary>
        public void Pin()
        {
            _isPinned = true;
            _pinCloseSign.SetActive(_isPinned);
            NavigationMenu.Instance.OnFeaturePin(_data);
        }

        public void Unpin()
        {
            _isPinned = false;
            _pinCloseSign.SetActive(_isPinned);
        }

        /// <summary>
        /// A developed feature closes the menu and invokes its action. Otherwise an element with
        /// both Model and Cmd blank opens a web view of its Href, and any other element opens the
        /// list view.
        /// </summary>
        public void Click()
        {
            if (_data != null)
            {
                if(_data.IsFeatureDeveloped)
                {
                    NavigationMenu.Instance.Close(false);
                    OnClick?.Invoke();
                    return;    
                }

                // Hack to go straight to webview
                if(string.IsNullOrWhiteSpace(_data.Model) && string.IsNullOrWhiteSpace(_data.Cmd))
                {
                    NavigationMenu.Instance.OpenWebView(_data.Label, _data.Href);
                }
                else    // List View to query
                    NavigationMenu.Instance.OpenListView(_data);
            }
        }
        
        public void ToggleSubmenu()
        {
            _isSubMenuActive = !_isSubMenuActive;

            _subMenuContainer.gameObject.SetActive(_isSubMenuActive);
            // Open gives +90 and closed gives -90, the same angle ResetUI uses for the collapsed
            // state.
            _arrowSignTrasfrom.localRotation = Quaternion.Euler(0, 0, 90 * (_isSubMenuActive ? 1 : -1));
        }

        public void TogglePinStatus()
        {
            _isPinned = !_isPinned;
            // Only the data is told here; the sign changes when the data raises OnPinStatusChange
            // back to this row.
            _data.ChangePinStatus(_isPinned);
        }
    }
}
