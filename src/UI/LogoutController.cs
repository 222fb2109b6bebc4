/*
 * Asks for confirmation, then either ends the session and reloads scene 0, or saves and quits the
 * application. Both paths first show the persistent loading screen and wait for the stats to save.
 * Only logout also calls the server and releases an open native keyboard field.
 */
using System.Collections.Generic;
using System.Collections;
using UI.ActionsScreen;
using API;
using UnityEngine;
using UnityEngine.SceneManagement;
using AdvancedInputFieldPlugin;
using Core;

namespace UI
{
    public class LogoutController : MonoBehaviour
    {

        public void Exit()
        {
            Confirmation.Instance.CanConfirm("Close application?", ExitInternal);
        }

        public void Logout()
        {
            Confirmation.Instance.CanConfirm("Close current session?", LogoutInternal);
        }

        private void LogoutInternal()
        {
            StartCoroutine(LogingOut());
        }

        private void ExitInternal()
        {
            StartCoroutine(ExitRoutine());
        }

        /// <summary>
        /// Each step waits for the previous one: show the overlay, save the stats, log out, then
        /// clear the Init preference. The overlay stays up after LoadScene because its manager is
        /// kept across scene loads.
        /// </summary>
        private IEnumerator LogingOut()
        {
            yield return LoadingScreenManager.Instance.ShowLoadingScreen();
            LoadingScreenManager.Instance.SetLoadingText("Saving data");
            yield return StatManager.Instance.SaveStatsData();
            LoadingScreenManager.Instance.SetLoadingText("Closing session");
            yield return SysalinAPI.Logout();

            PlayerPrefs.SetString("Init", string.Empty);

            // Deselects only when a field that was selected before pause is still selected. The
            // 0.1 s wait lets the deselection run before the scene is replaced.
            if((NativeKeyboardManager.Instance != null) && (NativeKeyboardManager.ActiveInputFieldBeforePause != null) && NativeKeyboardManager.ActiveInputFieldBeforePause.Selected)
            {
                NativeKeyboardManager.ActiveInputFieldBeforePause.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
                yield return new WaitForSeconds(0.1f);
            }

            SceneManager.LoadScene(0);
        }


        /// <summary>
        /// There is no server logout here: stats are saved and Init is cleared before quitting.
        /// </summary>
        private IEnumerator ExitRoutine()
        {
            yield return LoadingScreenManager.Instance.ShowLoadingScreen();
            LoadingScreenManager.Instance.SetLoadingText("Saving data");
            yield return StatManager.Instance.SaveStatsData();

            yield return new WaitForSeconds(0.1f);
            PlayerPrefs.SetString("Init", string.Empty);

            Application.Quit();
        }
    }
}
