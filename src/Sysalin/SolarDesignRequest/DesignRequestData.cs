/*
 * Holds one solar design request and converts it both ways: AddData reads a SimpleJSON node from
 * the server, and ToQuery and ToUpdateQuery write the fields back as a URL query fragment for the
 * API. Several JSON keys differ from the field names, such as 'company' for designCompany and
 * '#'-prefixed keys for the yes/no flags. The query uses the same keys with '#' encoded as %23, so
 * the data round-trips. The twelve bulk_u values travel as one comma-separated 'usage' string in
 * JSON but as separate parameters in the query. IsEqual lets the popup skip a save when nothing
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

namespace Sysalin.SolarDesignRequest
{
    public class DesignRequestData
    {
        /// <summary>
        /// Starts empty rather than null, so a new request compares and serialises with an empty
        /// uuid.
        /// </summary>
        public string uuid = "";
        public string createUserId;
        public string parentUuid;
        /// <summary>
        /// Sent as isMobile=1 unless set to false.
        /// </summary>
        public Boolean isMobile = true;

        public DateTime createTime;
        public DateTime updateTime;
        public DateTime dueTime;
        public DateTime dateCompleted;

        public string companyName;
        public string loan;
        public string designCompany;
        public int expedidatedLevel;
        public string status;
        public string panel;
        public string inverter;
        public int mounting;

        public string ahj;
        public bool trench;
        public float ppw;
        public string notes;

        /// <summary>
        /// Twelve usage values, filled in order from the comma-separated 'usage' string.
        /// </summary>
        public float bulk_u1;
        public float bulk_u2;
        public float bulk_u3;
        public float bulk_u4;
        public float bulk_u5;
        public float bulk_u6;
        public float bulk_u7;
        public float bulk_u8;
        public float bulk_u9;
        public float bulk_u10;
        public float bulk_u11;
        public float bulk_u12;

        public bool utilC;
        public string deal;
        public float offsetAmt;
        
        public bool bill;
        public bool usage;
        public string projectName;
        public int jobNumber;
        public string designerName;
        public string designStatus;
        public string revisionNotes;

        public string reviewerName;
        public string reviewNotes;

        /// <summary>
        /// Attached image URLs. IsEqual compares only the count of entries, and neither AddData nor
        /// the query builders read or write it.
        /// </summary>
        public Dictionary<string, string> DictOfAttachedImagesURL = new Dictionary<string, string>();

        public DesignRequestData()
        {
             
        }

        /// <summary>
        /// Builds a request from a server JSON node; keys missing from the node leave the field
        /// defaults.
        /// </summary>
        public DesignRequestData(JSONNode node)
        {
            AddData(node);
        }

        /// <summary>
        /// Only keys present in the node are copied, so calling it again on an existing object
        /// overwrites just those fields. Text fields take the node's Value, and numbers use
        /// SimpleJSON's AsInt and AsFloat.
        /// </summary>
        public void AddData(JSONNode node)
        {
            if (node.HasKey("uuid")) uuid = node["uuid"].Value;
            if (node.HasKey("createUserId")) createUserId = node["createUserId"].Value;
            if (node.HasKey("parentUuid")) parentUuid = node["parentUuid"].Value;

            // Dates are parsed with US culture, so numeric dates are read month first; an
            // unparseable value throws FormatException.
            CultureInfo culture = new CultureInfo("en-US");
            if (node.HasKey("createTime")) createTime = DateTime.Parse(node["createTime"].Value, culture);
            if (node.HasKey("updateTime")) updateTime = DateTime.Parse(node["updateTime"].Value, culture);
            if (node.HasKey("dueTime")) dueTime = DateTime.Parse(node["dueTime"].Value, culture);
            if (node.HasKey("dateCompleted")) dateCompleted = DateTime.Parse(node["dateCompleted"].Value, culture);

            if (node.HasKey("companyName")) companyName = node["companyName"].Value;
            if (node.HasKey("loan")) loan = node["loan"].Value;
            // The JSON key is 'company', not 'designCompany'.
            if (node.HasKey("company")) designCompany = node["company"].Value;
            if (node.HasKey("expedidatedLevel")) expedidatedLevel = node["expedidatedLevel"].AsInt;
            if (node.HasKey("status")) status = node["status"].Value;
            if (node.HasKey("panel")) panel = node["panel"].Value;
            if (node.HasKey("inverter")) inverter = node["inverter"].Value;
            if (node.HasKey("mounting")) mounting = node["mounting"].AsInt;

            if (node.HasKey("ahj")) ahj = node["ahj"].Value;
            // Any value other than 'no', in any letter case, becomes true, including an empty
            // string.
            if (node.HasKey("#trench")) trench = node["#trench"].Value.ToLower() == "no" ? false : true;
            if (node.HasKey("#ppw")) ppw = node["#ppw"].AsFloat;
            if (node.HasKey("notes")) notes = node["notes"].Value;

            if (node.HasKey("usage"))
            {
                // The usage string must hold at least 12 comma-separated numbers; fewer throw
                // IndexOutOfRange. float.Parse here uses the invariant culture, so '.' is the decimal separator.
                var arr = node["usage"].Value.Split(',');
                bulk_u1 = float.Parse(arr[0], CultureInfo.InvariantCulture);
                bulk_u2 = float.Parse(arr[1], CultureInfo.InvariantCulture);
                bulk_u3 = float.Parse(arr[2], CultureInfo.InvariantCulture);
                bulk_u4 = float.Parse(arr[3], CultureInfo.InvariantCulture);
                bulk_u5 = float.Parse(arr[4], CultureInfo.InvariantCulture);
                bulk_u6 = float.Parse(arr[5], CultureInfo.InvariantCulture);
                bulk_u7 = float.Parse(arr[6], CultureInfo.InvariantCulture);
                bulk_u8 = float.Parse(arr[7], CultureInfo.InvariantCulture);
                bulk_u9 = float.Parse(arr[8], CultureInfo.InvariantCulture);
                bulk_u10 = float.Parse(arr[9], CultureInfo.InvariantCulture);
                bulk_u11 = float.Parse(arr[10], CultureInfo.InvariantCulture);
                bulk_u12 = float.Parse(arr[11], CultureInfo.InvariantCulture);
            }

            if (node.HasKey("#utilC")) utilC = node["#utilC"].Value.ToLower() == "no" ? false : true;
            if (node.HasKey("#deal")) deal = node["#deal"].Value;
            if (node.HasKey("offsetAmt")) offsetAmt = node["offsetAmt"].AsFloat;

            // #bill and #usage are also trimmed before the 'no' check.
            if (node.HasKey("#bill")) bill = node["#bill"].Value.ToLower().Trim() == "no" ? false : true;
            if (node.HasKey("#usage")) usage = node["#usage"].Value.ToLower().Trim() == "no" ? false : true;
            if (node.HasKey("projectName")) projectName = node["projectName"].Value;
            if (node.HasKey("jobNumber")) jobNumber = node["jobNumber"].AsInt;
            if (node.HasKey("designerName")) designerName = node["designerName"].Value;
            if (node.HasKey("designStatus")) designStatus = node["designStatus"].Value;
            if (node.HasKey("revisionNotes")) revisionNotes = node["revisionNotes"].Value;

            if (node.HasKey("reviewerName")) reviewerName = node["reviewerName"].Value;
            if (node.HasKey("reviewNotes")) reviewNotes = node["reviewNotes"].Value;
        }
        
        /// <summary>
        /// Compares field by field and returns on the first difference. Strings compare by value
        /// and floats compare exactly, so a usage value of 1.5 against 1.5001 counts as a change.
        /// createUserId and isMobile are not compared, and the image dictionaries match whenever
        /// their counts match.
        /// </summary>
        public bool IsEqual(DesignRequestData data)
        {
            if (uuid != data.uuid) return false;
            if (parentUuid != data.parentUuid) return false;
            
            if (createTime != data.createTime) return false;
            if (updateTime != data.updateTime) return false;
            if (dueTime != data.dueTime) return false;
            if (dateCompleted != data.dateCompleted) return false;
            
            if (companyName != data.companyName) return false;
            if (loan != data.loan) return false;
            if (designCompany != data.designCompany) return false;
            if (expedidatedLevel != data.expedidatedLevel) return false;
            if (status != data.status) return false;
            if (panel != data.panel) return false;
            if (inverter != data.inverter) return false;
            if (mounting != data.mounting) return false;
            
            if (ahj != data.ahj) return false;
            if (trench != data.trench) return false;
            if (ppw != data.ppw) return false;
            if (notes != data.notes) return false;
            
            if (bulk_u1 != data.bulk_u1) return false;
            if (bulk_u2 != data.bulk_u2) return false;
            if (bulk_u3 != data.bulk_u3) return false;
            if (bulk_u4 != data.bulk_u4) return false;
            if (bulk_u5 != data.bulk_u5) return false;
            if (bulk_u6 != data.bulk_u6) return false;
            if (bulk_u7 != data.bulk_u7) return false;
            if (bulk_u8 != data.bulk_u8) return false;
            if (bulk_u9 != data.bulk_u9) return false;
            if (bulk_u10 != data.bulk_u10) return false;
            if (bulk_u11 != data.bulk_u11) return false;
            if (bulk_u12 != data.bulk_u12) return false;
            
            if (utilC != data.utilC) return false;
            if (deal != data.deal) return false;
            if (offsetAmt != data.offsetAmt) return false;
            
            if (bill != data.bill) return false;
            if (usage != data.usage) return false;
            if (projectName != data.projectName) return false;
            if (jobNumber != data.jobNumber) return false;
            if (designerName != data.designerName) return false;
            if (designStatus != data.designStatus) return false;
            if (revisionNotes != data.revisionNotes) return false;
            
            if (reviewerName != data.reviewerName) return false;
            if (reviewNotes != data.reviewNotes) return false;
            
            if (DictOfAttachedImagesURL.Count != data.DictOfAttachedImagesURL.Count) return false;
            return true;
        }

        /// <summary>
        /// Builds the parameter string for the API, with each part beginning with '&amp;'. Optional
        /// parameters are dropped when their lookup dictionary on the API class is empty, and notes
        /// and revisionNotes are dropped when blank. Panel, inverter, ahj, deal, status and
        /// designStatus are inserted as they are, while designCompany, notes, revisionNotes,
        /// projectName and designerName go through EscapeValue.
        /// </summary>
        public string ToQuery()
        {
            // designCompany is escaped, like notes and projectName.
            string design = API.SysalinSolarDesignRequestAPI.IsToShowDesignCompanyField
                ? $"&designCompany={EscapeValue(designCompany)}"
                : "";
            string notesText = string.IsNullOrWhiteSpace(notes) ? "" : $"&notes={EscapeValue(notes)}";
            string revisionNoteText = string.IsNullOrWhiteSpace(revisionNotes) ? "" : $"&revisionNotes={EscapeValue(revisionNotes)}";
            // status is inserted as it is; the popup URL-escapes it before building the request.
            string _status =
                API.SysalinSolarDesignRequestAPI.DictOfStatusData.Count == 0 ? "" : "&status=" + status;
            string _designStatus =
                API.SysalinSolarDesignRequestAPI.DictOfStatusData.Count == 0 ? "" : "&designStatus=" + designStatus;

            string _panel = API.SysalinSolarDesignRequestAPI.DictOfPanelsData.Count == 0 ? "" : $"&panel=" + panel;
            string _inverter = API.SysalinSolarDesignRequestAPI.DictOfInvertorData.Count == 0 ? "" : $"&inverter=" + inverter;
            string _ahj = API.SysalinSolarDesignRequestAPI.DictOfAhjData.Count == 0 ? "" : $"&ahj=" + ahj;
            string _deal = API.SysalinSolarDesignRequestAPI.DictOfDealTypeData.Count == 0 ? "" : $"&%23deal=" + deal;

            string _mounting = $"";

            // %23 is the encoded '#', which gives keys such as #trench that AddData reads back.
            // Flags are written as yes or no, so trench true and utilC false give
            // '&%23trench=yes&%23utilC=no'.
            string _trench = $"&%23trench=" + (trench ? "yes" : "no");
            string _utilC = $"&%23utilC=" + (utilC ? "yes" : "no");
            string _usage = $"&%23usage=" + (usage ? "yes" : "no");
            string _bill = $"&%23bill=" + (bill ? "yes" : "no");

            string _ppw = $"&%23ppw={ppw}";

            // The fixed part always carries parentUuid, expedidatedLevel, mounting, the four
            // flags, ppw, the twelve bulk_u values, offsetAmt, projectName, designerName and
            // isMobile, so the result always begins with '&'.
            return design + notesText + revisionNoteText + _panel + _inverter + _ahj + $"&parentUuid={parentUuid}&expedidatedLevel={expedidatedLevel}&mounting={mounting}" +
                 _trench + _utilC + _usage +
                 _mounting +
                 _ppw + _status +
                 $"&bulk_u1={bulk_u1}&bulk_u2={bulk_u2}&bulk_u3={bulk_u3}&bulk_u4={bulk_u4}" +
                 $"&bulk_u5={bulk_u5}&bulk_u6={bulk_u6}&bulk_u7={bulk_u7}&bulk_u8={bulk_u8}" +
                 $"&bulk_u9={bulk_u9}&bulk_u10={bulk_u10}&bulk_u11={bulk_u11}&bulk_u12={bulk_u12}" +
                 $"&offsetAmt={offsetAmt}" + _bill + _deal +
                 $"&projectName={EscapeValue(projectName)}&designerName={EscapeValue(designerName)}" + _designStatus +
                 $"&isMobile={(isMobile ? 1 : 0)}";
        }

        /// <summary>
        /// Puts the record's uuid and a ppw value under the '#sppw' key ahead of ToQuery's output,
        /// which also carries '#ppw'. ToQuery's leading '&amp;' keeps the joined string well
        /// formed.
        /// </summary>
        public string ToUpdateQuery()
        {
            string _ppw = $"&%23sppw={ppw}";
            return $"&uuid={this.uuid}" + _ppw + ToQuery();
        }

        /// <summary>
        /// Null or empty input gives an empty string instead of throwing; otherwise the value is
        /// percent-encoded, so 'A &amp; B' becomes 'A%20%26%20B'.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return string.IsNullOrEmpty(value) ? "" : Uri.EscapeDataString(value);
        }
    }
}
