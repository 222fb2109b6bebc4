/*
 * Holds one note's fields and converts them into a SimpleJSON object whose keys match the field
 * names, with the date as text and the users as an array.
 */
using API;
using Image = UnityEngine.UI.Image;

using System;
using System.Collections.Generic;
using System.Globalization;
using AdvancedInputFieldPlugin;
using Core;
using Markers;
using SimpleJSON;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class NoteData
    {
        public string parentUuid;
        public string uuid;

        public string image;

        public DateTime date;

        public string subtitle;

        public string subtitle2;

        public string title;

        public string status;

        public string subaction;

        public string uuid2;

        public string custom1;

        public string custom2;

        public string custom3;

        public string custom4;

        public string click;

        /// <summary>
        /// GetJson loops over this list without a null check, so it must be assigned before the
        /// note is serialized.
        /// </summary>
        public List<string> users;

        /// <summary>
        /// Builds a new object on every call from the field values at that moment.
        /// </summary>
        public JSONNode GetJson()
        {
            JSONObject jsonObject = new JSONObject();

            jsonObject["parentUuid"] = parentUuid;
            jsonObject["uuid"] = uuid;

            jsonObject["image"] = image;
            // Date is written with the invariant culture, so its format does not depend on the device.
            jsonObject["date"] = date.ToString(CultureInfo.InvariantCulture);
            jsonObject["subtitle"] = subtitle;
            jsonObject["subtitle2"] = subtitle2;
            jsonObject["title"] = title;
            jsonObject["status"] = status;
            jsonObject["subaction"] = subaction;
            jsonObject["uuid2"] = uuid2;
            jsonObject["custom1"] = custom1;
            jsonObject["custom2"] = custom2;
            jsonObject["custom3"] = custom3;
            jsonObject["custom4"] = custom4;
            jsonObject["click"] = click;

            // Indexing the missing users key and calling Add creates the array when the first user
            // is added, so an empty list writes no users key at all.
            foreach (string user in users)
            {
                jsonObject["users"].Add(user);
            }
            return jsonObject;
        }
    }
}
