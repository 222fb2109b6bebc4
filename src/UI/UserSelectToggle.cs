/*
 * Shows one user or team as a selectable row with a photo, a label and selection effects that
 * follow IsSelected.
 */
using API;
using Leaderboard;
using TMPro;
using UI.Effects;
using UnityEngine;

namespace UI
{
    public class UserSelectToggle : MonoBehaviour
    {
        public SysalinItem Item { get; private set; }
        /// <summary>
        /// Setting this directly changes only the flag; SetSelected also shows or hides the
        /// selection effects.
        /// </summary>
        public bool IsSelected { get; set; }

        [SerializeField] private ImageLoader userPhoto;
        [SerializeField] private TMP_Text userLabel;
        [SerializeField] private UiShowUpEffectBase[] selection;

        public bool isInitOnly = false;
        private bool _isInited = false;

        public void SetSelected(bool isSelected)
        {
            IsSelected = isSelected;

            foreach (UiShowUpEffectBase s in selection)
            {
                if (isSelected) s.Show();
                else s.Hide();
            }
        }

        public void SetActive(bool activeStatus)
        {
            this.gameObject.SetActive(activeStatus);
        }

        private void OnEnable()
        {
            // Reapplies the effects on enable; with isInitOnly set this happens only on the first
            // enable.
            if (isInitOnly && _isInited) return;
            _isInited = true;

            SetSelected(IsSelected);
        }

        public void SetData(SysalinItem newItem)
        {
            Item = newItem;
            userLabel.text = Item.label;

            // Users load their photo from imgLink with 256 passed as the size; teams get the
            // default image.
            if (Item is SysalinUser userItem)
            {
                userPhoto.SetImageURL(userItem.imgLink, 256);
            }
            else
            {
                // It's a team..
                userPhoto.SetDefaultImage();
            }
        }

        public void Toggle()
        {
            SetSelected(!IsSelected);
        }
    }
}
