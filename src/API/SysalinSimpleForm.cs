/*
 * Describes one form field parsed from JSON, with its label, value, visibility, options and
 * display conditions.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using Widgets;
using UnityEngine;

namespace API
{
	public class SysalinSimpleForm
	{
		public string id;
		public string parentId;
		public string label;
		public FormType type;
		public string placehoder;
		public string value;
		public string databind;
		public bool required;
		public bool hidden;
		public List<DropDownOption> options;
		public string[] conditional;
		public string formUuid;

		/// <summary>
		/// Parse leaves parentId and formUuid unset.
		/// </summary>
		public static SysalinSimpleForm Parse(JSONNode data)
		{
			var temp = new SysalinSimpleForm()
			{
				id = data["id"].Value,
				label = data["label"].Value,
				placehoder = data["placeholder"].Value,
				value = data["value"].Value,
				hidden = data["hidden"].AsBool,
				required = data["required"].AsBool,
				databind = data["databind"].Value,
			};
			// Options are created only when the key exists, each using the same text as label and
			// value.
			if(data.HasKey("options"))
			{
				temp.options = new List<DropDownOption>();
				foreach (JSONNode d in data["options"].AsArray.Values)
				{
					temp.options.Add(new DropDownOption()
					{
						label = d.Value,
						value = d.Value,
					});
				}
			}
			
			if(data.HasKey("conditional"))
			{
				// Comma list with empty entries dropped: "a,,b" gives [a, b].
				temp.conditional = data["conditional"].Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			}
			// The type is matched case-insensitively; an unknown name logs a warning and leaves
			// type at the enum's default value.
			if (!Enum.TryParse(data["type"].Value, true, out FormType type))
			{
				Debug.LogWarning("No enum type for: " + data["type"].Value);
				return temp;
			}
			
			temp.type = type;

			return temp;
		}

	}
}
