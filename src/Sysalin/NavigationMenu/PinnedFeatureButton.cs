using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Sysalin.NavigationMenu
{
    /// <summary>
    /// Class define logic for custom menu button used in pinned features.
    /// </summary>
    public class PinnedFeatureButton : MonoBehaviour
    {
        public event Action<PinnedFeatureButton> OnUnpin;

        [SerializeField] private TMP_Text _name;
        [SerializeField] private GameObject _closeButton;
        [NonSerialized] private UnityEvent OnClick;
        public bool IsEditabled = true;
        private CanvasGroup _canvasGroup;

        private MenuElementData _data;

        /// <summary>
        /// Stop listening to pin status changes.
        /// </summary>
        private void OnDestroy()
        {
            if (_data != null)
            {
                _data.OnPinStatusChange -= OnPinStatusChange;
            }
        }

        /// <summary>
        /// Logic of button when button is unpinned.
        /// </summary>
        private void OnPinStatusChange(bool status)
        {
            // When the entry is unpinned elsewhere, this button stops listening and fades out. The
            // object is deactivated, not destroyed.
            if (!status)
            {
                _data.OnPinStatusChange -= OnPinStatusChange;
                _canvasGroup.DOFade(0f, 0.3f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            }
        }
        public string GetLabel()
        {
            return _name.text;
        }

        public MenuElementData GetData()
        {
            return _data;
        }

        /// <summary>
        /// Set data to display on the button and logic for click action.
        /// </summary>
        /// <param name="data"></param>
        public void SetData(MenuElementData data)
        {
            _data = data;
            _data.OnPinStatusChange += OnPinStatusChange;
            _name.text = _data.Label;
            OnClick = data.OnSelected;
            transform.localScale = Vector3.zero;
            // The prefab must carry a CanvasGroup. Starting at scale zero makes the button grow in
            // over 0.3 seconds.
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvasGroup.DOFade(1f, 0.3f);
            transform.DOScale(1f, 0.3f);
        }

        /// <summary>
        /// Button is editable when status is true.
        /// </summary>
        /// <param name="editStatus"></param>
        public void Editable(bool editStatus)
        {
            // Buttons with IsEditabled set to false never show the close button.
            if (!IsEditabled)
            {
                return;
            }
            _closeButton.SetActive(editStatus);
            if (editStatus)
            {
                _closeButton.transform.localScale = Vector3.zero;
                _closeButton.transform.DOScale(1f, 0.3f);
            }
        }

        /// <summary>
        /// On button clicked.
        /// </summary>
        public void Click()
        {
            if (_data != null)
            {
                // Developed features close the menu before running their page action. Entries with
                // neither model nor command open as a web page, and the rest open in the list
                // view.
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
        /// On unpin action handler.
        /// </summary>
        public void Unpin()
        {
            // Raised first so that the section drops this button from its list before the pin
            // change reaches other listeners. The object is destroyed after the 0.3-second fade.
            OnUnpin?.Invoke(this);
            _data.ChangePinStatus(false);
            var cg = GetComponent<CanvasGroup>();
            cg.DOFade(0f, 0.3f).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }
    }
}
