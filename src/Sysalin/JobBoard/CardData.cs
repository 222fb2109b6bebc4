/*
 * Maps one job card's JSON object onto the CardData struct that the board's card views display.
 * Text fields are copied as strings, and the three timestamp fields are parsed with fixed US
 * formats. The "color" string becomes a Unity Color when it parses, and "quote" is read as a
 * float. The day counters stay strings so they can be shown exactly as sent.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace Sysalin.JobBoard
{
    public struct CardData
    {
        public string Uuid;
        public string Title;
        public string Descript;
        public string TicketNumber;
        public string JobName;
        public string FirstName;
        public string LastName;
        public string Zip;
        public string State;
        public string Territory;
        public string City;
        public string Phone;
        public string Address1;
        public string Phone1;
        public string Email;
        /// <summary>
        /// Filled by exact-format parsing, and the TryParseExact result is not checked. A missing
        /// or differently formatted value therefore leaves DateTime.MinValue, which TryParseExact
        /// writes on failure.
        /// </summary>
        public DateTime CreateTime;
        public DateTime Date;
        public string ApptDate;
        public string ApptStatus;
        public DateTime LastContact;
        public string Status;
        public string CardStatus;
        /// <summary>
        /// Stays default(Color), fully transparent black, when the "color" string does not parse.
        /// </summary>
        public Color Color;
        public string BgColor;
        public string SystemType;
        public string SalesRepUserId;
        public string InstallerName;
        public string Pm;
        public float Quote;
        public string Days;
        /// <summary>
        /// Kept as raw text: JobCard shows each of the four day counters only when its string is
        /// non-empty.
        /// </summary>
        public string DaysSinceLastUpdate;
        public string DaysInStatus;
        public string DaysInColumn;
        public string DaysSinceSold;
        public List<string> ImgURL;
        public string ClickURL;

        public static CardData Parse(JSONNode node)
        {
            var data = new CardData();
            data.Uuid = node["uuid"].Value;
            data.Title = node["title"].Value;
            data.Descript = node["descript"].Value;
            data.TicketNumber = node["ticketNumber"].Value;
            data.JobName = node["jobName"].Value;
            data.FirstName = node["firstName"].Value;
            data.LastName = node["lastName"].Value;
            data.Zip = node["zip"].Value;
            data.State = node["state"].Value;
            data.Territory = node["territory"].Value;
            data.City = node["city"].Value;
            data.Phone = node["phone"].Value;
            data.Address1 = node["address1"].Value;
            data.Phone1 = node["phone1"].Value;
            data.Email = node["email"].Value;

            // A fixed en-US culture makes the AM/PM designator and the month-first patterns parse
            // the same way whatever the device's regional settings are.
            var cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

            // create_time carries a twelve-hour clock with an AM/PM marker, so "hh" plus "tt" is
            // needed. date and lastContact below are date-only and get midnight as their time.
            DateTime.TryParseExact(node["create_time"].Value, "MM/dd/yyyy hh:mm tt",cultureInfo, System.Globalization.DateTimeStyles.None, out data.CreateTime);
            DateTime.TryParseExact(node["date"].Value, "MM/dd/yyyy",cultureInfo, System.Globalization.DateTimeStyles.None, out data.Date);
            DateTime.TryParseExact(node["lastContact"].Value, "MM/dd/yyyy",cultureInfo, System.Globalization.DateTimeStyles.None, out data.LastContact);

            data.Status = node["status"].Value;
            data.CardStatus = node["cardStatus"].Value;

            if (ColorUtility.TryParseHtmlString(node["color"].Value, out Color color))
            {
                data.Color = color;
            }

            data.BgColor = node["bgColor"].Value;
            data.SystemType = node["systemType"].Value;
            data.SalesRepUserId = node["salesRepUserId"].Value;
            data.InstallerName = node["installerName"].Value;
            data.Pm = node["pm"].Value;
            data.Quote = node["quote"].AsFloat;
            data.Days = node["days"].Value;
            data.DaysSinceLastUpdate = node["days_since_last_update"].Value;
            data.DaysInStatus = node["days_in_status"].Value;
            data.DaysInColumn = node["days_in_column"].Value;
            data.DaysSinceSold = node["days_since_sold"].Value;
            data.ApptDate = node["apptDate"].Value;
            data.ApptStatus = node["apptStatus"].Value;
            return data;
        }
    }
}
