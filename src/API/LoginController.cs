/*
 * Drives the login screen: on start it restores stored login details and the remember-me setting,
 * fills the fields, and goes straight to the map scene when init data exists, no forced sign-out
 * is set and the stored login is not a QA login. Sign-in starts from the button, the Enter key or
 * the keyboard's next/done on the password field, and a flag lets one attempt run at a time. A
 * successful login with a different email wipes local data before the map scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using Offline;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

namespace API
{
	public class LoginController : MonoBehaviour
	{
		[SerializeField] private GameObject loginScreen;
		
		[SerializeField] private AdvancedInputField login;
		[SerializeField] private AdvancedInputField pass;

		[SerializeField] private Toggle remember;

		private string _oldLogin;
		private bool _isRemeberActive;
		private bool _isPreviousUserDetailAvailable;
		private bool _isSigningIn;
		
		public void Exit()
		{
			Confirmation.Instance.CanConfirm("Exit application?",()=>
				{
				Application.Quit();
				}, null);
		}

		private IEnumerator Start()
		{
			LoadingScreenManager.Instance.SetLoadingText("Loading...");
			_isPreviousUserDetailAvailable = LoggedUserData.IsDetailsAvailable();
			if(_isPreviousUserDetailAvailable)
				SysalinAPI.LastLoginDetails = LoggedUserData.RetriveFromMemory();
			else
				SysalinAPI.LastLoginDetails = new LoggedUserData();
			SysalinAPI.lastLogin = SysalinAPI.LastLoginDetails.GetLastUsageTime();
			SysalinAPI.HasInit = SysalinAPI.LastLoginDetails.IsInitDataAvailable();
			
			_isRemeberActive = UserSettings.RememberLoginDetails;
			// Turned off and on so the screen's OnEnable logic runs once, whichever state it was
			// in.
			loginScreen.gameObject.SetActive(false);
			loginScreen.gameObject.SetActive(true);
			remember.onValueChanged.AddListener(x => {UserSettings.RememberLoginDetails = x;});
			remember.GetComponent<ColorToggle>().ColorOther(_isRemeberActive);
			remember.SetIsOnWithoutNotify(_isRemeberActive);
			
			if (_isRemeberActive && _isPreviousUserDetailAvailable)
			{
				_oldLogin = SysalinAPI.LastLoginDetails.Email;
				pass.SetText(SysalinAPI.LastLoginDetails.Password, false);
				// A stored QA login is shown with the /qa suffix, so signing in again keeps it a
				// QA login.
				login.SetText(_oldLogin+(SysalinAPI.LastLoginDetails.IsQALogin? "/qa": ""), false);
			}

			pass.OnEndEdit.AddListener((arg0, reason) =>
			{
				if(reason == EndEditReason.KEYBOARD_NEXT || reason == EndEditReason.KEYBOARD_DONE)
					SignIn();
			});
			
			if (SysalinAPI.HasInit && !SysalinAPI.ForceSessionOut && !SysalinAPI.LastLoginDetails.IsQALogin)
			{
				LoadingScreenManager.Instance.SetLoadingText("Loading...");
				SceneManager.LoadSceneAsync("MapScene");
				yield break;
			}
			else
			{
				LoadingScreenManager.Instance.HideLoadingScreen();
			}

			SysalinAPI.ForceSessionOut = false;
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				SignIn();
			}

		}

		public void SignIn()
		{
			if (_isSigningIn)
				return;
			StartCoroutine(TryLogin());
		}

		private IEnumerator TryLogin()
		{
			// Both fields need at least three characters; the busy flag is set only after these
			// checks.
			if (login.Text.Length < 3)
			{
				Notification.Instance.ShowError(global::Data.ErrorMessages.WrongLogin);
				yield break;
			}

			if (pass.Text.Length < 3)
			{
				Notification.Instance.ShowError(global::Data.ErrorMessages.WrongLogin);
				yield break;
			}

			_isSigningIn = true;
			yield return LoginToSysalin();
			_isSigningIn = false;
		}

		private IEnumerator LoginToSysalin()
		{
			LoadingScreenManager.Instance.SetLoadingText("Signing in...");
			yield return LoadingScreenManager.Instance.ShowLoadingScreen();
			var enteredDetails = login.Text.Split('/');
			var email = enteredDetails.Length == 1 ? enteredDetails[0] : enteredDetails.FirstOrDefault(x => x.Contains("@"));
			// _oldLogin is set only when remember-me was on with stored details, so otherwise
			// every sign-in clears PlayerPrefs.
			if (email != _oldLogin)
			{
				PlayerPrefs.DeleteAll();
				yield return null;
			}
			// Online, the stored details and cached API data are reset; offline, the existing
			// stored details are kept and only email, password and QA flag are overwritten.
			if (NetworkManager.CheckNetworkAvailablity())
			{
				SysalinAPI.LastLoginDetails = new LoggedUserData();
				SysalinAPI.LastLoginDetails.SaveInMemory();
				SysalinAttachmentAPI.CachedAttachmentTypes = "";
				CachedAPIResponses.Reset();
			} 

			SysalinAPI.IsManualLogin = true;
			UserSettings.RememberLoginDetails = remember.isOn;
			PlayerPrefs.DeleteKey("Init");
			SysalinAPI.LastLoginDetails.IsQALogin = enteredDetails.Length >= 2;
			SysalinAPI.LastLoginDetails.Email = email;
			SysalinAPI.LastLoginDetails.Password = pass.Text;
			yield return SysalinAPI.Login(SysalinAPI.LastLoginDetails.Email, SysalinAPI.LastLoginDetails.Password);
			if (SysalinAPI.IsLoggedIn)
			{
				LoadingScreenManager.Instance.SetLoadingText("Loading...");
				login.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
				pass.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
				yield return null;
				if (NativeKeyboardManager.Instance && NativeKeyboardManager.ActiveInputFieldBeforePause && NativeKeyboardManager.ActiveInputFieldBeforePause.Selected)
				{
					NativeKeyboardManager.ActiveInputFieldBeforePause.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
				}
				yield return new WaitForSeconds(.1f);
				// Switching users clears the buffered changes, offline stores, file queue and
				// images, one frame apart.
				if (email != _oldLogin)
				{
					ApiBuffer.ClearAll();
					yield return null;
					DbAreaSaver.ClearAll();
					yield return null;
					DbMarkerSaver.ClearAll();
					yield return null;
					APIFileUploader.ClearAll();
					yield return null;
					DbImageSaver.ClearAll();
					yield return null;
				}
				SceneManager.LoadScene("MapScene");
			}
			else
			{
				LoadingScreenManager.Instance.HideLoadingScreen();
			}
		}

	}
}
