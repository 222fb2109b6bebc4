/*
 * Shows a user row whose marker reflects one of four statuses, NONE, SELECTED, ADD or REMOVE. It
 * switches the GameObjects of three effect groups on and off rather than calling their Show or
 * Hide.
 */
using API;
using Leaderboard;
using TMPro;
using UI.Effects;
using UnityEngine;

namespace UI
{
    public class UserSelectToggleModified : MonoBehaviour
    {
        public SysalinUser User { get; private set; }
        public bool IsSelected { get; private set; }

        [SerializeField] private ImageLoader userPhoto;
        [SerializeField] private TMP_Text userLabel;
        [SerializeField] private UiShowUpEffectBase[] selection;
        [SerializeField] private UiShowUpEffectBase[] add, remove;

        private UserSelectStatus _status;

        public void SetSelected(UserSelectStatus status)
        {
            // Every group is turned off first, so only the group for the new status ends up
            // visible, and NONE leaves all three off.
            _status = status;

            foreach (UiShowUpEffectBase s in selection)
            {
                s.gameObject.SetActive(false);
            }
            foreach (UiShowUpEffectBase s in add)
            {
                s.gameObject.SetActive(false);
            }
            foreach (UiShowUpEffectBase s in remove)
            {
                s.gameObject.SetActive(false);
            }

            switch (_status)
            {
                case UserSelectStatus.NONE:
                    break;
                case UserSelectStatus.SELECTED:
                    foreach (UiShowUpEffectBase s in selection)
                    {
                        s.gameObject.SetActive(true);
                    }
                    break;

                case UserSelectStatus.ADD:
                    foreach (UiShowUpEffectBase s in add)
                    {
                        s.gameObject.SetActive(true);
                    }
                    break;
                case UserSelectStatus.REMOVE:
                    foreach (UiShowUpEffectBase s in remove)
                    {
                        s.gameObject.SetActive(true);
                    }
                    break;
            }
        }

        public void User404()
        {
            // Only the label changes; User and the photo keep their previous values.
            userLabel.text = "UNKNOWN User";
        }

        public void SetUser(SysalinUser newUser)
        {
            // The label and the photo both come from the user, with 256 passed as the photo size.
            User = newUser;
            userLabel.text = User.label;
            userPhoto.SetImageURL(User.imgLink, 256);
        }
    }
}
