/*
 * Fills the menu's user panel and runs sign-out and app exit. SetData writes the user's name,
 * email and role to the text fields and loads the avatar image. Logout and Exit each ask for
 * confirmation first and then run a coroutine that shows the loading screen and waits for stats to
 * be saved. Logout then ends the session and reloads scene 0, while Exit clears the "Init"
 * preference and quits.
 */
using System.Collections;
using AdvancedInputFieldPlugin;
using Leaderboard;
using API;
using Core;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sysalin.NavigationMenu
{
    /// <summary>
    ///  Class to handle User Section on Menu
    /// </summary>
    public class UserInfoSection : MonoBehaviour
    {
        [SerializeField] private ImageLoader _userIcon;
        [SerializeField] private TMP_Text _userNameText;
        [SerializeField] private TMP_Text _emailText;
        [SerializeField] private TMP_Text _roleText;

        /// <summary>
        /// Set user information on UI
        /// </summary>
        /// <param name="user"></param>
        public void SetData(SysalinUser user)
        {
            // A null user leaves whatever the panel showed before.
            if (user == null)
            {
                return;
            }

            // With a blank image link the current icon is kept.
            if (!string.IsNullOrWhiteSpace(user.imgLink))
            {
                _userIcon.SetImageURL(user.imgLink, 128);
            }
            _userNameText.text = user.label;
            _emailText.text = user.email;
            _roleText.text = "Role: " + user.GetRole();
        }

        /// <summary>
        /// Clear Cache and reload logic to get new data after re-login
        /// </summary>
        public void Logout()
        {
            Confirmation.Instance.CanConfirm("Do you want to sign out?",
                            () =>
                            {
                                StartCoroutine(LogoutCoroutine());
                            });
        }

        private IEnumerator LogoutCoroutine()
        {
            // Each yield waits for its step to finish, so stats are saved before the session is
            // closed.
            yield return LoadingScreenManager.Instance.ShowLoadingScreen();
            LoadingScreenManager.Instance.SetLoadingText("Saving data");
            yield return StatManager.Instance.SaveStatsData();
            LoadingScreenManager.Instance.SetLoadingText("Closing session");
            yield return SysalinAPI.Logout();
            // An input field still selected through the native keyboard is deselected and given
            // 0.1 s before the scene is reloaded.
            if (NativeKeyboardManager.Instance && NativeKeyboardManager.ActiveInputFieldBeforePause && NativeKeyboardManager.ActiveInputFieldBeforePause.Selected)
            {
                NativeKeyboardManager.ActiveInputFieldBeforePause.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
                yield return new WaitForSeconds(0.1f);
            }
            // Loads the first scene in the build list, which restarts the app flow from there.
            SceneManager.LoadScene(0);
        }

        #region Exit

        /// <summary>
        /// Exit of app
        /// </summary>
        public void Exit()
        {
            Confirmation.Instance.CanConfirm("Close application?",
                            () =>
                            {
                                StartCoroutine(ExitCoroutine());
                            });
        }

        private IEnumerator ExitCoroutine()
        {
            yield return LoadingScreenManager.Instance.ShowLoadingScreen();
            LoadingScreenManager.Instance.SetLoadingText("Saving data");
            yield return StatManager.Instance.SaveStatsData();
            yield return new WaitForSeconds(.1f);
            // Only Exit clears this preference; Logout leaves it as it is.
            PlayerPrefs.SetString("Init", string.Empty);
            // Application.Quit has no effect when running inside the Unity editor.
            Application.Quit();
        }

        #endregion

    }
}
