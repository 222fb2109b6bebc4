/*
 * Checks once at startup whether the server lists a newer build than Application.version, and if
 * so shows an update popup or just an update badge. After initialRequestDelay it fetches the
 * versions list. It takes the first entry whose category is unity and whose name contains both win
 * and the product name, then compares that entry's value with the running version. The LaterUpdate
 * preference decides between popup and badge. The popup buttons go through Close, which hides the
 * popup and shows the badge.
 */
using API;
using SimpleJSON;
using System;
using System.Collections;
using UI.Effects;
using UnityEngine;
using UnityEngine.Networking;

namespace Sysalin.VersionControl {
	public class VersionUpdateController : MonoBehaviour {
		private const string VersionCheckAPI = "portal/api/versions.jsp";

		[SerializeField] private bool isTesting = true;
		[SerializeField] private string testJson;

		[Space(10)]
		[Tooltip("The inital delay before requesting server for version check, at the start of the app.")]
		[SerializeField] private float initialRequestDelay;

		[Space(10)]
		[SerializeField] private string windowsUpdateURL;

		[SerializeField] private UiShowUpEffectBase updateAvailable;
		[SerializeField] private UiShowUpEffectBase updatePopup;

		private string productName;

		private IEnumerator Start() {
			updatePopup.Hide();
			productName = Application.productName.ToLower().Trim();

			yield return new WaitForSeconds(initialRequestDelay);

			string url = SysalinAPI.BaseUrl + $"/{VersionCheckAPI}";

			using (UnityWebRequest www = UnityWebRequest.Get(url)) {
				yield return www.SendWebRequest();

				if (www.responseCode != 200) {
					Debug.Log(www.error);
				} else {
					if (string.IsNullOrWhiteSpace(www.downloadHandler.text))
						yield break;

					JSONNode jsonNode = JSON.Parse(www.downloadHandler.text);
					Debug.Log(www.downloadHandler.text);

					// With isTesting set, the server reply must still be non-empty, but its
					// content is replaced by testJson.
					if (isTesting)
						jsonNode = JSON.Parse(testJson);

					foreach (var node in jsonNode.AsArray.Values) {
						if (node["category"].Value.Trim().Equals("unity", StringComparison.InvariantCultureIgnoreCase)) {
							if (DetectPlatformObject(node) && DetectCompanyName(node) && !string.IsNullOrWhiteSpace(node["value"].Value)) {
								Debug.Log(Application.version + " --- " + node["value"].Value);

								// LaterUpdate equal to 1 turns a newer version into the badge
								// alone; a version that is not newer resets the flag to 0, so the
								// next newer release opens the popup again.
								if (IsHigherVersion(node["value"].Value)) {
									if (!PlayerPrefs.HasKey("LaterUpdate") || PlayerPrefs.GetInt("LaterUpdate") != 1) {
										ShowUpdateDialog();
									}
									else {
										ShowUpdateNotification();
									}
								}
								else {
									PlayerPrefs.SetInt("LaterUpdate", 0);
								}

								break;
							}
						}
					}
				}
			}
		}

		private static bool IsHigherVersion(string value) {
			int[] newValues = ParseVersion(value.Split(".", StringSplitOptions.None));
			int[] currentValues = ParseVersion(Application.version.Split(".", StringSplitOptions.None));

			// Parts are compared from the left: server 1.10 beats current 1.9, and 1.2.1 beats 1.2
			// because the current version runs out of parts. Server 1.2 against current 1.2.0 is
			// not newer.
			for (int i = 0; i < newValues.Length; i++) {
				if (currentValues.Length <= i)
					return true;

				if (currentValues[i] < newValues[i])
					return true;

				if (currentValues[i] > newValues[i])
					return false;
			}
			return false;
		}

		private static int[] ParseVersion(string[] newValues) {
			int[] ints = new int[newValues.Length];
			for (int i = 0; i < newValues.Length; i++) {
				if (int.TryParse(newValues[i], out int num)) {
					ints[i] = num;
				} else {
					// A non-numeric part becomes -1 and ranks below every number, so a server
					// value of 1.2b is not newer than 1.2.0.
					ints[i] = -1;
				}
			}

			return ints;
		}

		void ShowUpdateNotification() {
			updateAvailable.Show();
		}

		static bool DetectPlatformObject(JSONNode node) {
			if (node["name"].Value.Trim().Contains("win", StringComparison.InvariantCultureIgnoreCase) ||
				node["name"].Value.Trim().Contains("windows", StringComparison.InvariantCultureIgnoreCase)) {
				return true;
			}

			return false;
		}

		bool DetectCompanyName(JSONNode node) {
			return node["name"].Value.Trim().Contains(productName, StringComparison.InvariantCultureIgnoreCase);
		}

		public void ShowUpdateDialog() {
			updatePopup.Show();

			Debug.Log("ShowUpdateDialog");
		}

		public void UpdateApp() {
			Close();

			// With no URL set, the user gets a message and no URL is opened.
			if (string.IsNullOrWhiteSpace(windowsUpdateURL)) {
				Notification.Instance.ShowMessage("Please, request new version from SysalinData");
				return;
			}

			Application.OpenURL(windowsUpdateURL);
		}

		public void Later() {
			// Kept across launches, so later checks that find a newer version show the badge
			// alone.
			PlayerPrefs.SetInt("LaterUpdate", 1);
			Close();
		}

		public void Close() {
			updatePopup.Hide();
			ShowUpdateNotification();
		}
	}
}
