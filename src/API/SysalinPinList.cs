/*
 * Holds one pin row read from display text and turns it into a MarkerScroll for a scroll list. The
 * Set methods split display strings into fields: SetType resolves the pin type through SysalinAPI,
 * SetAddress drops a parenthesised suffix, SetDates picks dates that follow keywords and SetUsers
 * splits names. GetScrollData then parses the stored date strings and looks the users up by name.
 */
using System;
using Core;
using UnityEngine;

namespace API
{
    public class SysalinPinList : IScrollData, IScrollBase
    {
        public string uuid;

        public string pinType;

        public string address;

        public string createdDate;

        public string apptDate;

        public string firstname;

        public string lastname;

        public string canvasser;

        public string click;

        public string sales;

        public double longitude;

        public double latitude;

        /// <summary>
        /// Set by SetType; while it is null GetScrollData shows "None", white and the raw type
        /// text.
        /// </summary>
        private SysalinPinType _pinType;

        public string Uuid => uuid;

        public string city;

        public string state;

        public Core.TScroll GetScrollData()
        {
            SysalinAPI.TryGetUserByName(canvasser, out var canvasserUuid);
            SysalinAPI.TryGetUserByName(sales, out var salesUuid);
            // NoCurrentDateDefault gives a time-only string the date 0001-01-01 instead of today;
            // a failed or null parse gives DateTime.MinValue.
            DateTime.TryParse(createdDate, Utils.Helper.UsCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out var createDate);
            DateTime.TryParse(apptDate, Utils.Helper.UsCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out var apptDateTime);
            return new MarkerScroll
            {
                uuid = uuid,
                firstName = firstname,
                lastName = lastname,
                address = address,
                city = city,
                state = state,
                canvasser = canvasser,
                createDate = createDate,
                apptDate = apptDateTime,
                status = _pinType == null ? "None" : pinType,
                typeColor = (_pinType != null) ? _pinType.color : Color.white,
                coords = new Vector2((float)longitude, (float)latitude),
                zoom = 19f,
                img = (_pinType?.img),
                pincode = _pinType?.code ?? pinType,
                openFlag = _pinType?.openFlag ?? false,
                canvasserId = canvasserUuid,
                sales = sales,
                salesId = salesUuid,
                click = click
            };
        }

        /// <summary>
        /// The display text becomes the type's label only when the resolved type has a nonblank
        /// code; otherwise the raw value is kept.
        /// </summary>
        public void SetType(string value)
        {
            this._pinType = SysalinAPI.TryGetPinTypeOrUnknown(value);
            if (this._pinType != null && !string.IsNullOrWhiteSpace(this._pinType.code))
            {
                this.pinType = this._pinType.label;
            }
            else
            {
                this.pinType = value;
            }
        }

        /// <summary>
        /// Keeps the text before the first '(' untrimmed: "1 Main St (Home)" becomes "1 Main St "
        /// with its trailing space.
        /// </summary>
        public void SetAddress(string value)
        {
            this.address = value.Split('(')[0];
        }

        /// <summary>
        /// Splits on single spaces; the token after any word containing "created" or "appt", in any
        /// case, becomes that date. Example: "Created: X Appt: Y" sets createdDate to X and
        /// apptDate to Y. A keyword as the last token sets nothing, and only the first word of a
        /// date containing a space is taken.
        /// </summary>
        public void SetDates(string value)
        {
            var arr = value.Split(' ');
            for (var i = 0; i < arr.Length; i++)
            {
                if (arr[i].ToLower().Contains("created"))
                {
                    if (i + 1 != arr.Length)
                    {
                        this.createdDate = arr[i + 1];
                    }
                }
                else if (arr[i].ToLower().Contains("appt"))
                {
                    if (i + 1 != arr.Length)
                    {
                        this.apptDate = arr[i + 1];
                    }
                }
            }
        }

        /// <summary>
        /// Text with a comma is read as "First,Last", each "null" in any case becoming empty, and
        /// sets no canvasser; other text is read as names followed by an optional canvasser in
        /// parentheses.
        /// </summary>
        public void SetUsers(string value)
        {
            Debug.Log("Value: " + value);
            if (value.Contains(","))
            {
                var arr = value.Split(',');
                this.firstname = arr[0];
                if (this.firstname.Equals("null", StringComparison.OrdinalIgnoreCase))
                {
                    this.firstname = string.Empty;
                }
                if (arr.Length > 1)
                {
                    this.lastname = arr[1];
                    if (this.lastname.Equals("null", StringComparison.OrdinalIgnoreCase))
                    {
                        this.lastname = string.Empty;
                    }
                }
            }
            else
            {
                var arr = value.Split('(');
                var splitFML = arr[0].Split(' ');
                // The first nonblank word is the first name and the trimmed rest before '(' is the
                // last name. Example: "A B C (D)" gives firstname A, lastname "B C" and canvasser
                // D.
                for (var i = 0; i < splitFML.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(splitFML[i]))
                    {
                        this.firstname = splitFML[i];
                        var index = arr[0].IndexOf(this.firstname);
                        this.lastname = arr[0].Substring(index + this.firstname.Length, arr[0].Length - index - this.firstname.Length).Trim();
                        break;
                    }
                }
                if (arr.Length < 2)
                {
                    return;
                }
                this.canvasser = arr[1].Replace(")", "");
            }
        }
    }
}
