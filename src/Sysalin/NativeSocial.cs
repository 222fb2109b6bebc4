using UnityEngine;

namespace Sysalin
{
	/// <summary>
	/// Sharing, calling, email and SMS entry points. Their bodies are empty here, so they have no
	/// effect.
	/// </summary>
	public static class NativeSocial
	{
		public static void Share (string message, string subject = "Knockbase", string link = "", Texture2D tex2D = null)
		{
		}

		public static void Call(string phoneNumber) {
		}

		public static void SendEmail (string emailAddress, string title = "", string message = "")
		{
		}

		public static void SendSms(string phoneNumber, string message = "") {

		}
	}
}
