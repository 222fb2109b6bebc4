using UnityEngine;

namespace Sysalin
{
	/// <summary>
	/// Sharing, calling, email and SMS entry points. Calls, mails and texts go to the system's
	/// handler of tel:, mailto: and sms: links; sharing has no effect here.
	/// </summary>
	public static class NativeSocial
	{
		public static void Share (string message, string subject = "Knockbase", string link = "", Texture2D tex2D = null)
		{
		}

		public static void Call(string phoneNumber) {
			Application.OpenURL("tel:" + System.Uri.EscapeDataString(phoneNumber ?? ""));
		}

		public static void SendEmail (string emailAddress, string title = "", string message = "")
		{
			Application.OpenURL("mailto:" + emailAddress + "?subject=" + System.Uri.EscapeDataString(title ?? "") + "&body=" + System.Uri.EscapeDataString(message ?? ""));
		}

		public static void SendSms(string phoneNumber, string message = "") {
			Application.OpenURL("sms:" + System.Uri.EscapeDataString(phoneNumber ?? "") + (string.IsNullOrEmpty(message) ? "" : "?body=" + System.Uri.EscapeDataString(message)));
		}
	}
}
