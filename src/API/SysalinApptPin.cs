/*
 * Holds one appointment, job or daily pin read from server JSON and turns it into the row data the
 * marker list shows. ParsePinData copies string fields, parses dates and coordinates, looks up
 * user ids for the setter and sales rep, sets the job, appointment and my-day flags, and splits
 * the title into names. GetScrollData later resolves the pin type and builds the display record
 * from these fields.
 */
using System;
using Core;
using System.Collections.Generic;
using Data;
using DeadMosquito.AndroidGoodies.Internal;
using SimpleJSON;
using UI;
using Utils;
using UnityEngine;

namespace API
{
	public class SysalinApptPin : SysalinMapObject
	{
		/// <summary>
		/// Holds custom0 through custom10 keys, filled by ParsePinData.
		/// </summary>
		public Dictionary<string, string> customData = new Dictionary<string, string>();

		public string title;
		public string subtitle;
		public string email;
		public string custom4;
		public string firstname;
		public string lastname;
		public string click;
		public DateTime create_ts;
		public string status;
		public string appt_status;
		public string pin_type;
		public string phone;
		public string address;
		public DateTime lead_recieved;
		public DateTime appt_time;
		public string state;
		public string city;
		public string region;
		public string custom8;
		public DateTime last_contact_date;
		public string zipcode;
		public string myday_status;
		public string type;
		public string service_status;

		public string appt_setter;
		public string sales_rep;
		public string salesId;
		public string canvasserId;

		public bool IsJob { get; private set; }
		public bool IsAppt { get; private set; }
		public bool IsMyDay { get; private set; }
		public bool IsViewPin => IsMyDay || IsJob || IsAppt;

		private SysalinPinType _pinType;
		
		/// <summary>
		/// Case-insensitive match on the type field; false when type is empty or whitespace.
		/// </summary>
		private bool TryGetType(string typeName)
		{
			return !string.IsNullOrWhiteSpace(type)
			       && type.Equals(typeName, StringComparison.InvariantCultureIgnoreCase);
		}

		public static SysalinApptPin ParsePinData(JSONNode pinData, bool adjustCreateDate = false)
		{
			// String fields map the literal text "null" to an empty string.
			var result = new SysalinApptPin
			{
				title = pinData["title"].Value == "null" ? string.Empty : pinData["title"].Value,
				subtitle = pinData["subtitle"].Value == "null" ? string.Empty : pinData["subtitle"].Value,
				email = pinData["email"].Value == "null" ? string.Empty : pinData["email"].Value,
				click = pinData["click"].Value == "null" ? string.Empty : pinData["click"].Value,
				status = pinData["status"].Value == "null" ? string.Empty : pinData["status"].Value,
				uuid = pinData["uuid"].Value == "null" ? string.Empty : pinData["uuid"].Value,
				appt_status = pinData["appt_status"].Value == "null" ? string.Empty : pinData["appt_status"].Value,
				phone = pinData["phone"].Value == "null" ? string.Empty : pinData["phone"].Value,
				address = pinData["address"].Value == "null" ? string.Empty : pinData["address"].Value,
				state = pinData["state"].Value == "null" ? string.Empty : pinData["state"].Value,
				region = pinData["region"].Value == "null" ? string.Empty : pinData["region"].Value,
				zipcode = pinData["zipcode"].Value == "null" ? string.Empty : pinData["zipcode"].Value,
				service_status = pinData["service_status"].Value == "null" ? string.Empty : pinData["service_status"].Value,
				appt_setter = pinData["appt_setter"].Value == "null" ? string.Empty : pinData["appt_setter"].Value,
				sales_rep = pinData["sales_rep"].Value == "null" ? string.Empty : pinData["sales_rep"].Value,
				myday_status = pinData["myday_status"].Value == "null" ? string.Empty : pinData["myday_status"].Value,
				pin_type = pinData["pin_type"].Value == "null" ? string.Empty : pinData["pin_type"].Value,
				city = pinData["city"].Value == "null" ? string.Empty : pinData["city"].Value,
				type = pinData["type"].Value == "null" ? string.Empty : pinData["type"].Value,
			};
			// Dates are parsed with US culture as local time; a missing key or failed parse leaves
			// DateTime.MinValue.
			if (pinData.HasKey("create_ts"))
				DateTime.TryParse(pinData["create_ts"].Value, Helper.UsCulture,
					System.Globalization.DateTimeStyles.AssumeLocal, out result.create_ts);
			// The server adjustment is applied after parsing, whether or not create_ts was
			// present.
			if (adjustCreateDate)
				result.create_ts = result.create_ts.ToServerAdjusted();
			if (pinData.HasKey("lead_recieved"))
				DateTime.TryParse(pinData["lead_recieved"].Value, Helper.UsCulture,
					System.Globalization.DateTimeStyles.AssumeLocal, out result.lead_recieved);
			// appt_time falls back to the date key when appt_time is absent.
			if (pinData.HasKey("appt_time"))
				DateTime.TryParse(pinData["appt_time"].Value, Helper.UsCulture,
					System.Globalization.DateTimeStyles.AssumeLocal, out result.appt_time);
			else if(pinData.HasKey("date"))
				DateTime.TryParse(pinData["date"].Value, Helper.UsCulture,
					System.Globalization.DateTimeStyles.AssumeLocal, out result.appt_time);
			if (pinData.HasKey("last_contact_date"))
				DateTime.TryParse(pinData["last_contact_date"].Value, Helper.UsCulture,
					System.Globalization.DateTimeStyles.AssumeLocal, out result.last_contact_date);
			// Coordinates accept any number style; a missing key or failed parse leaves 0.
			if (pinData.HasKey("latitude"))
				double.TryParse(pinData["latitude"].Value,
					System.Globalization.NumberStyles.Any, Helper.UsCulture, out result.latitude);
			if (pinData.HasKey("longitude"))
				double.TryParse(pinData["longitude"].Value,
					System.Globalization.NumberStyles.Any, Helper.UsCulture, out result.longitude);
			SysalinAPI.TryGetUserByName(result.appt_setter, out result.canvasserId);
			SysalinAPI.TryGetUserByName(result.sales_rep, out result.salesId);

			// Each flag is set by a non-empty status field or a matching type, so one pin can
			// carry several: service_status "done" with type "appt" makes IsJob and IsAppt both
			// true.
			result.IsJob = !string.IsNullOrWhiteSpace(result.service_status) || result.TryGetType("job");
			result.IsAppt = !string.IsNullOrWhiteSpace(result.appt_status) || result.TryGetType("appt");
			result.IsMyDay = !string.IsNullOrWhiteSpace(result.myday_status) || result.TryGetType("MyDay");


			// Title is read as lastname,firstname: "Smith,John" gives lastname Smith and firstname
			// John, "Smith" gives an empty firstname, and a "null" part becomes empty.
			if (!string.IsNullOrWhiteSpace(result.title))
			{
				var strings = result.title.Split(',');
				result.lastname = strings[0];
				if (result.lastname.Equals("null", StringComparison.InvariantCultureIgnoreCase))
					result.lastname = string.Empty;
				result.firstname = string.Empty;

				if (strings.Length > 1)
				{
					result.firstname = strings[1];
					if (result.firstname.Equals("null", StringComparison.InvariantCultureIgnoreCase))
						result.firstname = string.Empty;
				}
			}

			// Only keys present with non-blank values are copied, and "null" is stored as empty.
			for (int i = 0; i < 11; i++)
				if (pinData.HasKey($"custom{i}") && !string.IsNullOrWhiteSpace(pinData[$"custom{i}"].Value))
					result.customData[$"custom{i}"] = pinData[$"custom{i}"].Value == "null"
						? string.Empty
						: pinData[$"custom{i}"].Value;

			return result;
		}

		public MarkerScroll GetScrollData()
		{
			// The pin type is looked up on every call and kept in _pinType.
			_pinType = SysalinAPI.TryGetPinTypeOrUnknown(pin_type);
			// Pin code and colour come from the pin type, falling back to the raw pin_type and
			// white. Status prefers appt_status; otherwise a non-empty pin_type whose type has no
			// code shows as pin_type(label), e.g. "X1(Lead)"; otherwise the type label or
			// "Unknown". coords put longitude in x and latitude in y.
			var result = new MarkerScroll
			{
				coords = new Vector2((float) longitude, (float) latitude),
				apptDate = appt_time,
				createDate = create_ts,
				firstName = firstname,
				lastName = lastname,
				pincode = _pinType != null ? _pinType.code : pin_type,
				typeColor = _pinType?.color ?? Color.white,
				img = _pinType?.img ? _pinType?.img : null,
				canvasser = appt_setter,
				uuid = uuid,
				status = !string.IsNullOrWhiteSpace(appt_status)
					? appt_status
					: !string.IsNullOrWhiteSpace(pin_type) && string.IsNullOrWhiteSpace(_pinType.code)
						? pin_type + "(" + _pinType.label + ")"
						: _pinType?.label ?? "Unknown",
				address = address,
				city = city,
				state = state,
				zoom = 19,
				appt = this,
				canvasserId = canvasserId,
				salesId = salesId,
				sales = sales_rep,
				click = click,
			};
			return result;
		}
	}
}
