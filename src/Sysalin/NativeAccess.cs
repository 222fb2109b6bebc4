/*
 * Static helpers that bring in images, videos and files through the Crosstales file browser or the
 * camera, and hand maps, calls, email and SMS to URLs opened by the system. Each picker opens its
 * dialog and then adds a listener to OnOpenFilesCompleted that calls RemoveAllListeners when it
 * runs. Results therefore come back through callbacks rather than return values. Picked or
 * captured images pass through RescaleTexture, which keeps each side within MaxImageSize and can
 * replace the source texture with a new one.
 */
using System;
using System.IO;
using Crosstales;
using Crosstales.FB;
using Shapes;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin
{
	public static class NativeAccess {
		public const int MaxImageSize = 2048;
		/// <summary>
		/// Raised by GetImages with the browser's list of opened files; unlike the other pickers,
		/// GetImages reports through this shared event rather than a per-call callback.
		/// </summary>
		public static event Action<string[]> OnActionCompleted;
		public static event Action OnError;

		public static void GetImage(Action<Texture2D> OnActionCompleted, Action OnCancel) {
			// Forwards to the two-argument overload below and drops the file name.
			NativeAccess.GetImage((filename, tex2D) => {
				OnActionCompleted?.Invoke(tex2D);
			}, OnCancel);
		}

		public static void GetImages() {
			string[] extensions = { "png", "jpeg", "jpg" };
			Debug.Log("Open files");
			var path = Crosstales.FB.FileBrowser.Instance.OpenFiles("Open files", "", "", extensions);
			Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.AddListener((selected, singleFile, files) => {
				// RemoveAllListeners clears every listener on this browser event, including any
				// added elsewhere.
				Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.RemoveAllListeners();
				OnActionCompleted?.Invoke(Crosstales.FB.FileBrowser.Instance.CurrentOpenFiles);
			});
		}

		public static void GetImage(Action<string, Texture2D> OnActionCompleted, Action OnCancel) {
			string[] extensions = { "png", "jpeg", "jpg" };
			var path = Crosstales.FB.FileBrowser.Instance.OpenSingleFile("Open file", "", "", extensions);
			
			Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.AddListener((selected, singleFile, files) => {
				Debug.Log("Selected folder: " + path);
				var bytes = Crosstales.FB.FileBrowser.Instance.CurrentOpenSingleFileData;
				// No bytes read is treated as a cancel.
				if(bytes == null || bytes.Length == 0) {
					Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.RemoveAllListeners();
					OnCancel?.Invoke();
					return;
				}

				Texture2D tex2D = bytes.CTToTexture(null);

				tex2D = RescaleTexture(tex2D, MaxImageSize, MaxImageSize);

				// Only the file name part of the path is passed on.
				OnActionCompleted?.Invoke(Path.GetFileName(path), tex2D);
				Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.RemoveAllListeners();
			});
		}
		public static void CaptureImageFromCamera(Action<Texture2D> OnActionCompleted, Action OnCancel) {
			CameraSystem.Instance.OpenCamera((tex2D) => {
				// A null capture is reported as a cancel; OnCancel is also handed to the camera
				// for its own cancel path.
				if(tex2D != null) {
					tex2D = RescaleTexture(tex2D, MaxImageSize, MaxImageSize);
				} else {
					OnCancel?.Invoke();
					return;
				}

				OnActionCompleted?.Invoke(tex2D);
			}, OnCancel);
		}

		public static void GetVideoPath(Action<Sprite, string> OnActionCompleted) {
			string[] extensions = { "mp4", "avi", "flv", "mkv" };
			var path = Crosstales.FB.FileBrowser.Instance.OpenSingleFile("Open file", "", "", extensions);
			
			Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.AddListener((selected, singleFile, files) => {
				// The path is passed on unchanged, blank or not, with a null sprite.
				OnActionCompleted?.Invoke(null, path);
				Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.RemoveAllListeners();
				Debug.Log("Selected file address: " + path);
			});
			
		}

		public static void GetFilePath(Action<string> OnActionCompleted, Action OnCancel){
			string[] extensions = new string[]{};
			var path = Crosstales.FB.FileBrowser.Instance.OpenSingleFile("Open file", "", "", extensions);
			
			Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.AddListener((selected, singleFile, files) => {
				Debug.Log("Selected file address: " + path);
				Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.RemoveAllListeners();

				if(string.IsNullOrWhiteSpace(path)){
					OnCancel?.Invoke();
					return;
				}

				OnActionCompleted?.Invoke(path);
			});
		}

		public static void GetDocumentPath(Action<string> OnActionCompleted, Action OnCancel) {
			string[] extensions = { "pdf", "doc", "docx", ".txt", ".csv", ".xlsx" };
			var path = Crosstales.FB.FileBrowser.Instance.OpenSingleFile("Open file", "", "", extensions);
			
			Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.AddListener((selected, singleFile, files) => {
				Crosstales.FB.FileBrowser.Instance.OnOpenFilesCompleted.RemoveAllListeners();
				if(string.IsNullOrWhiteSpace(path)){
					OnCancel?.Invoke();
					return;
				}

				Debug.Log("Selected file address: " + path);
				OnActionCompleted?.Invoke(path);
			});
		}

		public static void PickTime(Action<string> OnActionCompleted) {
		}

		public static void PickDate(Action<string> OnActionCompleted) {
		}

		public static Sprite GetSpriteFromTex2D(Texture2D tex2D) {
			// The sprite covers the whole texture, and a pivot of Vector2.zero puts its origin at
			// the bottom-left corner.
			Sprite sprite = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), Vector2.zero);

			return sprite;
		}

		public static Texture2D RescaleTexture(Texture2D tex2d, int newWidth = MaxImageSize, int newHeight = MaxImageSize) {
			// Zero-sized and already-fitting textures come back as the same object; any other
			// input is destroyed and a new texture returned, so callers must use the return value.
			if (tex2d.height == 0 || tex2d.width == 0)
				return tex2d;

			if (tex2d.height <= newHeight && tex2d.width <= newWidth) {
				return tex2d;
			}

			int _newWidth = newWidth,
				_newHeight = newHeight;	

			// The longer side takes its bound and the shorter one is scaled by the aspect ratio
			// and floored: 4000x3000 becomes 2048x1536 and 1000x3000 becomes 682x2048. Equal sides
			// take the else branch, so both become the bound.
			if(tex2d.height > tex2d.width) {
				_newWidth = Mathf.FloorToInt((float)tex2d.width / tex2d.height * newWidth);
			} else {
				_newHeight = Mathf.FloorToInt((float)tex2d.height / tex2d.width * newHeight);
			}

			tex2d = Resize(tex2d, _newWidth, _newHeight);

			return tex2d;
		}

		private static Texture2D Resize (Texture2D source, int newWidth, int newHeight)
		{
			// Point filtering samples the nearest pixel, so the downscale is not smoothed.
			source.filterMode = FilterMode.Point;
			RenderTexture rt = RenderTexture.GetTemporary (newWidth, newHeight);
			rt.filterMode = FilterMode.Point;
			// ReadPixels copies from the active render texture, so rt must be active for the read;
			// it is cleared and released right after.
			RenderTexture.active = rt;
			Graphics.Blit (source, rt);

			Texture2D nTex = new Texture2D (newWidth, newHeight, TextureFormat.ARGB32, false);
			nTex.ReadPixels (new Rect (0, 0, newWidth, newHeight), 0, 0);
			nTex.Apply ();

			RenderTexture.active = null;
			RenderTexture.ReleaseTemporary (rt);

			// The source is destroyed here, which is why RescaleTexture's input cannot be used
			// after a resize.
			GameObject.Destroy (source);

			return nTex;
		}

		public static void SetDirection(string zip , string city, string address)
		{
			// Parts are joined in the order address, city, zip, separated by single spaces.
			var url = address + " " + city + " " + zip;
			Debug.Log(url);
			Application.OpenURL("http://maps.google.com/maps?q=" + url);
		}
        public static void SetDirectionCoords(Vector2 coords)
        {
			Debug.Log(coords);
			// y is written before x, each formatted with Utils.Helper.UsCulture rather than the
			// current culture.
			Application.OpenURL("http://maps.google.com/maps?q=" + coords.y.ToString(Utils.Helper.UsCulture) + "," + coords.x.ToString(Utils.Helper.UsCulture));
		}

		public static bool CanSelectMultipleFilesFromGallery() {
			return FileBrowser.Instance.canOpenMultipleFiles;
		}

		/// <summary>
		/// Calls, mails and texts go to the system's handler of tel:, mailto: and sms: links.
		/// </summary>
		public static void StartCall(string phoneNumber) {
			// Uri.EscapeDataString throws on null and escapes characters such as +, which becomes
			// %2B.
			Application.OpenURL("tel:" + Uri.EscapeDataString(phoneNumber));
		}

		/// <summary>
		/// Null parts are left out of the mailto: link.
		/// </summary>
		public static void ShareEmail(string[] to, string subject, string body, string[] cc) {
			// Recipients are joined with commas: {a, b} with subject "Hi there" gives
			// mailto:a,b?subject=Hi%20there. An empty subject or body and an empty cc array are
			// left out too, and cc entries are joined unescaped.
			var url = "mailto:" + string.Join(",", to ?? Array.Empty<string>());
			var query = new System.Collections.Generic.List<string>();
			if (!string.IsNullOrEmpty(subject)) query.Add("subject=" + Uri.EscapeDataString(subject));
			if (!string.IsNullOrEmpty(body)) query.Add("body=" + Uri.EscapeDataString(body));
			if (cc is { Length: > 0 }) query.Add("cc=" + string.Join(",", cc));
			Application.OpenURL(query.Count == 0 ? url : url + "?" + string.Join("&", query));
		}

		public static void SendSms(string phoneNumber) {
			// Same escaping as StartCall, with no body added.
			Application.OpenURL("sms:" + Uri.EscapeDataString(phoneNumber));
		}
    }
}
