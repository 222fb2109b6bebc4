/*
 * Turns a PERMIT_DATA array from a SimpleJSON response into a list of permit records, reading
 * known keys with defaults for missing or unparsable values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

[Serializable]
public class SysalinPermitData
{
    public string PermitNumber = string.Empty;
    public string Description = string.Empty;
    public float JobValue;
    public float Fees;
    public string BusinessName = string.Empty;
    public string HomeOwner = string.Empty;
    public string BuildingPermitStatus = string.Empty;
    public DateTime StatusEffectiveDate = DateTime.MinValue;
    public List<string> PermitTypes = new();
    public int AgeOfRoof = -1;

    /// <summary>
    /// A null node keeps the field initializers: empty strings, zero money, DateTime.MinValue, no
    /// types and a roof age of -1.
    /// </summary>
    public SysalinPermitData(JSONNode node)
    {
        if (node == null)
        {
            return;
        }
        
        PermitNumber = node["PermitNumber"]?.Value ?? string.Empty;
        // In these three text fields a literal "null" string becomes a real null, while
        // PermitNumber and the status keep whatever text was sent.
        Description = node["Description"]?.Value == "null" ? null : node["Description"]?.Value;
        JobValue = node["JobValue"]?.AsFloat ?? 0.0f;
        Fees = node["Fees"]?.AsFloat ?? 0.0f;
        BusinessName = node["BusinessName"]?.Value == "null" ? null : node["BusinessName"]?.Value;
        HomeOwner = node["HomeOwner"]?.Value == "null" ? null : node["HomeOwner"]?.Value;
        // The status comes from the LatestPermitStatus key.
        BuildingPermitStatus = node["LatestPermitStatus"]?.Value ?? string.Empty;
        
        var isDateParsed = DateTime.TryParse(node["StatusEffectiveDate"]?.Value, out var result);
        StatusEffectiveDate = isDateParsed ? result : DateTime.MinValue;
        
        AgeOfRoof = node["AgeOfRoofYears"] == null ? -1 : node["AgeOfRoofYears"].AsInt;

        // A pipe-separated value such as "Roof | Siding" becomes ["Roof", "Siding"]; a blank or
        // missing value gives an empty list.
        PermitTypes = node["PermitTypes"] != null && !string.IsNullOrWhiteSpace(node["PermitTypes"].Value)
            ? node["PermitTypes"].Value.Split('|').Select(pt => pt.Trim()).ToList()
            : new List<string>();
    }

    /// <summary>
    /// Returns null, not an empty list, when the node or its PERMIT_DATA key is missing.
    /// </summary>
    public static List<SysalinPermitData> Init(JSONNode node)
    {
        if (node == null || node["PERMIT_DATA"] == null)
        {
            return null;
        }

        return node["PERMIT_DATA"].AsArray
            .Children
            .Select(permitData => new SysalinPermitData(permitData))
            .ToList();
    }
}
