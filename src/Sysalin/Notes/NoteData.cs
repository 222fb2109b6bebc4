/*
 * Builds a note from a JSON object, reading each field only when its key is present. A missing
 * field stays null, and a missing or unparsable date stays DateTime.MinValue.
 */
using System;
using System.Globalization;
using SimpleJSON;

namespace Sysalin.Notes
{
	public sealed class NoteData
	{
		public readonly string Uuid;

		public readonly string UserId;

		public string Body;

		public readonly DateTime Date = DateTime.MinValue;

		public NoteData(JSONNode node)
		{
			if (node.HasKey("uuid"))
			{
				Uuid = node["uuid"].Value;
			}
			if (node.HasKey("userId"))
			{
				UserId = node["userId"].Value;
			}
			if (node.HasKey("body"))
			{
				// HTML line breaks become newlines for display.
				Body = node["body"].Value.Replace("<br/>", "\n");
			}
			if (node.HasKey("date") && DateTime.TryParseExact(node["date"].Value, "MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
			{
				Date = result;
			}
		}
	}
}
