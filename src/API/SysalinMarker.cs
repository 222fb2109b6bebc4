/*
 * Holds one map pin's record and turns it into row data for a scroll list. ParsePinData reads a
 * JSON pin, maps the text "null" to empty strings, parses dates and coordinates with the US
 * culture, and resolves the status code to a SysalinPinType through SysalinAPI, which may rewrite
 * code, label and status2. GetScrollData reads those fields, plus user names looked up in
 * SysalinAPI.users, to fill a MarkerScroll. The appointment lives in apptTime alone: SetDate and
 * SetTime each change one half of it, and a seconds value of 1 marks that no time has been chosen.
 */
using System;
using System.Collections.Generic;
using DeadMosquito.AndroidGoodies.Internal;
using SimpleJSON;
using UnityEngine;
using Utils;

namespace API
{
    public class SysalinMarker : SysalinMapObject
    {
        /// <summary>
        /// Extra fields custom0 to custom10 by key; only keys present with a nonblank value are
        /// added.
        /// </summary>
        public Dictionary<string, string> customData = new Dictionary<string, string>();

        public double userLatitude;

        public double userLongitude;

        public string lastname;

        public string firstname;

        public string phone;

        public string notes;

        public string city;

        public string cid;

        public string county;

        public string click;

        public string state;

        public string zip;

        public string address1;

        public string label;

        public string code;

        public string interest;

        public string status2;

        public string createUserUuid;

        /// <summary>
        /// Formatted as MM-dd-yyyy only when the year is after 1980; an unset value or failed parse
        /// (year 1) and the year 1980 itself give an empty string.
        /// </summary>
        public string appointmnetDate =>
            this.apptTime.Year > 1980 ? this.apptTime.ToString("MM-dd-yyyy", Utils.Helper.UsCulture) : string.Empty;

        /// <summary>
        /// Empty when seconds is 1, the no-time marker from SetTime, or when the year is 1 or 1980
        /// and the time is exactly midnight. Otherwise HH:mm: 14:05:00 in any year gives 14:05, and
        /// 00:00:00 in year 2000 gives 00:00.
        /// </summary>
        public string appointmnetTime
        {
            get
            {
                if (this.apptTime.Second != 1)
                {
                    int year = this.apptTime.Year;
                    if ((year != 1980 && year != 1) || this.apptTime.Hour != 0 || this.apptTime.Minute != 0)
                    {
                        return this.apptTime.ToString("HH:mm", Utils.Helper.UsCulture);
                    }
                }
                return string.Empty;
            }
        }

        public bool ShowOnSpawn { get; set; }

        /// <summary>
        /// True when the flag is set or any of address1, city, zip, state or county is nonblank, so
        /// a pin read with address text counts even if gotAddress was false in the JSON.
        /// </summary>
        public bool GotAddress
        {
            get
            {
                return gotAddress || !string.IsNullOrWhiteSpace(address1) || !string.IsNullOrWhiteSpace(city) || !string.IsNullOrWhiteSpace(zip) || !string.IsNullOrWhiteSpace(state) || !string.IsNullOrWhiteSpace(county);
            }
        }

        public DateTime createTime;

        public DateTime apptTime;

        public bool gotAddress;

        public string createUserId;

        public string assignedUuid;

        /// <summary>
        /// Compares the pin type's code with "block" ignoring case, so it needs pinType to be set.
        /// </summary>
        public bool block
        {
            get { return pinType.code.Equals("block", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Missing keys and the text "null" both end as empty strings; dates and numbers that are
        /// missing or fail to parse keep DateTime.MinValue and 0.
        /// </summary>
        public static SysalinMarker ParsePinData(JSONNode pinData, bool adjustCreateDate = false)
        {
            var marker = new SysalinMarker
            {
                uuid = pinData["uuid"].Value == "null" ? string.Empty : pinData["uuid"].Value,
                lastname = pinData["lastname"].Value == "null" ? string.Empty : pinData["lastname"].Value,
                firstname = pinData["firstname"].Value == "null" ? string.Empty : pinData["firstname"].Value,
                city = pinData["city"].Value == "null" ? string.Empty : pinData["city"].Value,
                county = pinData["county"].Value == "null" ? string.Empty : pinData["county"].Value,
                state = pinData["state"].Value == "null" ? string.Empty : pinData["state"].Value,
                zip = pinData["zip"].Value == "null" ? string.Empty : pinData["zip"].Value,
                address1 = pinData["address1"].Value == "null" ? string.Empty : pinData["address1"].Value,
                code = pinData["status"].Value == "null" ? string.Empty : pinData["status"].Value,
                interest = pinData["interest"].Value == "null" ? string.Empty : pinData["interest"].Value,
                createUserUuid = pinData["createUserUuid"].Value == "null" ? string.Empty : pinData["createUserUuid"].Value,
                createUserId = pinData["createUserId"].Value == "null" ? string.Empty : pinData["createUserId"].Value,
                assignedUuid = pinData["assignedUuid"].Value == "null" ? string.Empty : pinData["assignedUuid"].Value,
                status2 = pinData["status2"].Value == "null" ? string.Empty : pinData["status2"].Value,
                cid = pinData["cid"].Value == "null" ? string.Empty : pinData["cid"].Value,
                phone = pinData["phone"].Value == "null" ? string.Empty : pinData["phone"].Value,
                notes = pinData["notes"].Value == "null" ? string.Empty : pinData["notes"].Value,
                label = pinData["label"].Value == "null" ? string.Empty : pinData["label"].Value,
                click = pinData["click"].Value == "null" ? string.Empty : pinData["click"].Value,
                gotAddress = pinData["gotAddress"].AsBool
            };
            if (pinData.HasKey("createTime"))
            {
                // TryParse writes straight into the field, so a value that fails to parse leaves
                // DateTime.MinValue.
                DateTime.TryParse(pinData["createTime"].Value, Utils.Helper.UsCulture, System.Globalization.DateTimeStyles.None, out marker.createTime);
            }
            if (pinData.HasKey("apptTime"))
            {
                DateTime.TryParse(pinData["apptTime"].Value, Utils.Helper.UsCulture, System.Globalization.DateTimeStyles.None, out marker.apptTime);
            }

            // Runs after parsing, so with a missing or bad createTime the adjustment is applied to
            // DateTime.MinValue.
            if (adjustCreateDate)
            {
                marker.createTime = marker.createTime.ToServerAdjusted();
            }

            if (pinData.HasKey("latitude"))
            {
                // NumberStyles.Any accepts forms such as a leading sign or thousands separators; a
                // failed parse leaves 0.
                double.TryParse(pinData["latitude"].Value, System.Globalization.NumberStyles.Any, Utils.Helper.UsCulture, out marker.latitude);
            }
            if (pinData.HasKey("longitude"))
            {
                double.TryParse(pinData["longitude"].Value, System.Globalization.NumberStyles.Any, Utils.Helper.UsCulture, out marker.longitude);
            }

            if (pinData.HasKey("userLatitude"))
            {
                double.TryParse(pinData["userLatitude"].Value, System.Globalization.NumberStyles.Any, Utils.Helper.UsCulture, out marker.userLatitude);
            }
            if (pinData.HasKey("userLongitude"))
            {
                double.TryParse(pinData["userLongitude"].Value, System.Globalization.NumberStyles.Any, Utils.Helper.UsCulture, out marker.userLongitude);
            }
            // Covers custom0 through custom10; a value of "null" passes the nonblank check and is
            // then stored as an empty string.
            for (int i = 0; i < 11; i++)
            {
                if (pinData.HasKey($"custom{i}") && !string.IsNullOrWhiteSpace(pinData[$"custom{i}"].Value))
                {
                    marker.customData[$"custom{i}"] = pinData[$"custom{i}"].Value == "null" ? string.Empty : pinData[$"custom{i}"].Value;
                }
            }
            // Resolution order: the status code as a pin type first; if that gives nothing or a
            // type with a blank code, the code is looked up as a sub type, whose sub disposition,
            // when nonblank, replaces status2.
            var pinType = SysalinAPI.TryGetPinTypeOrUnknown(marker.code);

            if (pinType == null || string.IsNullOrWhiteSpace(pinType.code))
            {
                pinType = SysalinAPI.TryGetSubPinType(marker.code, out string subDisposition);
                if (!string.IsNullOrWhiteSpace(subDisposition))
                {
                    marker.status2 = subDisposition;
                }
            }
            if (pinType != null)
            {
                marker.pinType = pinType;
                // A resolved type with a blank code keeps the raw code visible in the label.
                // Example: raw code "X" and type label "L" give the label "X", a line break and
                // "(L)", and code then becomes the blank type code.
                if (string.IsNullOrWhiteSpace(pinType.code))
                {
                    if (!string.IsNullOrWhiteSpace(marker.code))
                    {
                        marker.label = marker.code + "\n(" + pinType.label + ")";
                    }
                    else
                    {
                        marker.label = pinType.label;
                    }
                }
                marker.code = pinType.code;
            }
            else if (string.IsNullOrWhiteSpace(marker.label))
            {
                marker.label = marker.code;
            }
            return marker;
        }

        /// <summary>
        /// Set by ParsePinData when a type resolves; GetScrollData and block read its code, color,
        /// image and openFlag.
        /// </summary>
        public SysalinPinType pinType;

        /// <summary>
        /// _canvasser and _sales cache display names for GetScrollData.
        /// </summary>
        private string _canvasser;

        private string _createDate;

        private string _sales;

        public SysalinApptPin apptData;

        /// <summary>
        /// The canvasser and sales names are looked up once and cached. The fallbacks "Unknown" and
        /// "Not set" are nonblank, so they are cached too and later calls do not look the users up
        /// again.
        /// </summary>
        public MarkerScroll GetScrollData()
        {
            if (string.IsNullOrWhiteSpace(_canvasser))
            {
                if (!string.IsNullOrWhiteSpace(createUserUuid) && SysalinAPI.users.TryGetValue(createUserUuid, out var user))
                {
                    _canvasser = user.label;
                }
                else
                {
                    _canvasser = "Unknown";
                }
            }
            if (string.IsNullOrWhiteSpace(_sales))
            {
                if (!string.IsNullOrWhiteSpace(assignedUuid) && SysalinAPI.users.TryGetValue(assignedUuid, out var user2))
                {
                    _sales = user2.label;
                }
                else
                {
                    _sales = "Not set";
                }
            }
            // The status text is the label with line breaks removed, so "X\n(L)" shows as "X(L)";
            // coords hold longitude as x and latitude as y.
            return new MarkerScroll
            {
                uuid = uuid,
                firstName = firstname,
                lastName = lastname,
                address = address1,
                city = city,
                state = state,
                canvasser = _canvasser,
                createDate = createTime,
                apptDate = apptTime,
                status = label.Replace("\n", ""),
                typeColor = pinType.color,
                coords = new Vector2((float)longitude, (float)latitude),
                zoom = 19f,
                img = pinType.img,
                pincode = code,
                openFlag = pinType.openFlag,
                canvasserId = createUserUuid,
                salesId = assignedUuid,
                sales = _sales,
                click = click,
                block = block
            };
        }

        /// <summary>
        /// Replaces only the date part and keeps hour, minute and second, so a seconds value of 1
        /// survives a date change.
        /// </summary>
        public void SetDate(DateTime newDate)
        {
            apptTime = new DateTime(newDate.Year, newDate.Month, newDate.Day, apptTime.Hour, apptTime.Minute, apptTime.Second);
        }

        /// <summary>
        /// A year of 1000 in newTime means the picker has no time: hour and minute are copied and
        /// seconds set to 1, which appointmnetTime reads as empty. Any other value sets seconds to
        /// 0.
        /// </summary>
        public void SetTime(DateTime newTime)
        {
            if (newTime.Year == 1000)
            {
                // 1000 is a flag to mark empty time for time picker
                apptTime = new DateTime(apptTime.Year, apptTime.Month, apptTime.Day, newTime.Hour, newTime.Minute, 1);
                return;
            }
            apptTime = new DateTime(apptTime.Year, apptTime.Month, apptTime.Day, newTime.Hour, newTime.Minute, 0);
        }

        /// <summary>
        /// Copies only the nonblank parts of a geocoded address, so blank parts never erase stored
        /// ones. State, city, address or zip set gotAddress; county alone does not, though
        /// GotAddress still counts county.
        /// </summary>
        public void SetAddress(Map.GeocodeAddress address)
        {
            if (!string.IsNullOrWhiteSpace(address.State))
            {
                state = address.State;
                if (!gotAddress)
                {
                    gotAddress = true;
                }
            }
            if (!string.IsNullOrWhiteSpace(address.County))
            {
                county = address.County;
            }
            if (!string.IsNullOrWhiteSpace(address.City))
            {
                city = address.City;
                if (!gotAddress)
                {
                    gotAddress = true;
                }
            }
            if (!string.IsNullOrWhiteSpace(address.Address))
            {
                address1 = address.Address;
                if (!gotAddress)
                {
                    gotAddress = true;
                }
            }
            if (!string.IsNullOrWhiteSpace(address.Zip))
            {
                zip = address.Zip;
                if (!gotAddress)
                {
                    gotAddress = true;
                }
            }
        }
    }
}
