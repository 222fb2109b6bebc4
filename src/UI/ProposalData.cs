/*
 * Holds one proposal as read from or sent to the server. GetJson builds a JSONObject from the
 * display fields only, writing date with DateTime.ToString() in the current culture; type,
 * roofType, lat and lng are left out of it.
 */
using System;
using SimpleJSON;
using UnityEngine;

namespace UI
{
    public class ProposalData
    {
        public string uuid;
        public string image;
        public DateTime date;
        public string subtitle;
        public string subtitle2;
        public string title;
        public string status;
        public string subaction;
        public string email;
        public string uuid2;
        public string custom1;
        public string custom2;
        public string custom3;
        public string custom4;
        public string custom5;
        public string custom6;
        public string click;

        /// <summary>
        /// Set when a proposal is created through AddNewProposal; roofType is the zero-based index
        /// from the popup's roof dropdown.
        /// </summary>
        public string type;
        public int roofType;
        public float lat;
        public float lng;

        public JSONNode GetJson()
        {
            return new JSONObject
            {
                ["uuid"] = uuid,
                ["image"] = image,
                ["date"] = date.ToString(),
                ["subtitle"] = subtitle,
                ["subtitle2"] = subtitle2,
                ["title"] = title,
                ["status"] = status,
                ["subaction"] = subaction,
                ["email"] = email,
                ["uuid2"] = uuid2,
                ["custom1"] = custom1,
                ["custom2"] = custom2,
                ["custom3"] = custom3,
                ["custom4"] = custom4,
                ["custom5"] = custom5,
                ["custom6"] = custom6,
                ["click"] = click
            };
        }
    }
}
