/*
 * Shows one submenu entry with a pin marker and keeps that marker in step with the entry's pin
 * status. SetData subscribes to the data's pin-change event, and OnDestroy removes the
 * subscription. A true status shows the marker and asks NavigationMenu to create a pinned button,
 * while false only hides the marker. A click closes the menu and runs the selection event for
 * developed features, opens a web view for entries with neither model nor command, and opens the
 * list view for the rest.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Sysalin.NavigationMenu
{
    /// <summary>
    /// Class handle logic for sub features and their pin/unpin action.
    /// </summary>
    public class SubMenuFeatureButton : MonoBehaviour
    {
        [NonSerialized] private UnityEvent OnClick;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private GameObject _pinCloseSign;
        private MenuElementData _data;
        private bool _isPinned;

        private void OnDestroy()
        {
            if (_data != null)
            {
                _data.OnPinStatusChange -= OnPinStatusChange;
            }
        }
        public void SetData(MenuElementData data)
        {
            _data = data;
            _data.OnPinStatusChange += OnPinStatusChange;
            _label.text = data.Label;
            OnClick = data.OnSelected;
            // Data that is already pinned goes through OnPinStatusChange(true), so the marker
            // shows and a pinned button is created during setup.
            if (_data.IsFeaturePinned())
            {
                OnPinStatusChange(true);
            }
        }

        /// <summary>
        /// If pin status changed outside this instance. It will get updated.
        /// </summary>
        /// <param name="status"></param>
        private void OnPinStatusChange(bool status)
        {
            if (status)
            {
                this.Pin();
                return;
            }
            this.Unpin();
        }

        public void Pin()
        {
            _isPinned = true;
            _pinCloseSign.SetActive(_isPinned);
            // Every call asks NavigationMenu for a new pinned button; Unpin does not remove one
            // from here.
            NavigationMenu.Instance.OnFeaturePin(_data);
        }

        public void Unpin()
        {
            _isPinned = false;
            _pinCloseSign.SetActive(_isPinned);
        }

        /// <summary>
        /// Nothing happens before SetData has supplied data.
        /// </summary>
        public void Click()
        {
            if (_data != null)
            {
                if (_data.IsFeatureDeveloped)
                {
                    NavigationMenu.Instance.Close();
                    OnClick?.Invoke();
                    return;
                }
                if (string.IsNullOrWhiteSpace(_data.Model) && string.IsNullOrWhiteSpace(_data.Cmd))
                {
                    NavigationMenu.Instance.OpenWebView(_data.Label, _data.Href);
                    return;
                }
                NavigationMenu.Instance.OpenListView(_data);
            }
        }

        /// <summary>
        /// Private button action connected action.
        /// </summary>
        public void TogglePinStatus()
        {
            // The local flag flips and the data is told the new status. This method does not
            // update the marker itself; that happens through OnPinStatusChange or a direct Pin or
            // Unpin call.
            _isPinned = !_isPinned;
            _data.ChangePinStatus(_isPinned);
        }
    }
}
