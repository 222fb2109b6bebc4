/*
 * Holds the filter-relevant attributes of one property read from a SimpleJSON node. These are
 * plain string codes, a new-mover category derived from the sale date, and per-permit dictionaries
 * keyed by permit number. SetAppliedFilters walks the public instance fields by reflection and
 * compares each one, by its type, against a selection map whose keys must equal the field names.
 * It returns appliedFilters, which maps each matching field name to display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SimpleJSON;

[Serializable]
public class OwnerFilterProp
{
    /// <summary>
    /// The field list is built once per type, and every instance reuses it.
    /// </summary>
    [JsonIgnore]
    private static readonly FieldInfo[] FilterFields = typeof(OwnerFilterProp).GetFields(BindingFlags.Instance |
        BindingFlags.Public);

    public string ETHNICGRP = string.Empty;
    public string POOL = string.Empty;
    public string NETWORTH = string.Empty;
    public string VERIFIED = string.Empty;
    public string HOMEMKTVAL = string.Empty;
    public string AUTO_ECO = string.Empty;
    public string ADDR_TYPE = string.Empty;
    public string AGEADULTCODE = string.Empty;
    public string NEWMOVER_FLAG = string.Empty;
    public string NEW_MOVERS_CAT = string.Empty;
    public Dictionary<string, string> BUSINESS_NAME_SEARCH = new();
    public Dictionary<string, string> PERMIT_STATUS = new();
    public Dictionary<string, List<string>> PERMIT_CLASSIFIERS = new();
    public Dictionary<string, DateTime> DATE_RANGE_SEARCH = new();
    public Dictionary<string, string> AGE_OF_ROOF_CATEGORY = new();

    [JsonIgnore]
    public Dictionary<string, string> appliedFilters = new();

    /// <summary>
    /// A null node leaves every field at its empty default.
    /// </summary>
    public OwnerFilterProp(JSONNode node = null)
    {
        if (node is null) return;

        ADDR_TYPE = node["ADDR_TYPE"]?.Value;
        AUTO_ECO = node["AUTO_ECO"]?.Value;
        ETHNICGRP = node["ETHNICGRP"]?.Value;
        HOMEMKTVAL = node["HOMEMKTVAL"]?.Value;
        NETWORTH = node["NETWORTH"]?.Value;
        POOL = node["POOL"]?.Value;
        VERIFIED = node["VERIFIED"]?.Value;
        AGEADULTCODE = node["AGEADULTCODE"]?.Value;
        NEWMOVER_FLAG = node["NEWMOVER_FLAG"]?.Value;
        NEW_MOVERS_CAT = GetNewMoversCategory(node["SOLD_DATE_R"]?.Value);

        // Values iterates the children whether PERMIT_DATA is an array or an object.
        JSONNode permitData = node["PERMIT_DATA"];
        if (permitData != null)
        {
            foreach (JSONNode permitNode in permitData.Values)
            {
                string permitNumber = permitNode["PermitNumber"]?.Value;
                // Entries without a permit number are dropped.
                if (string.IsNullOrEmpty(permitNumber)) continue;

                // Types are split on '|' and trimmed, so "Roof | Solar" gives "Roof" and "Solar".
                // Repeated entries for one permit number add more classifiers to the same list.
                var permitTypes = permitNode["PermitTypes"]?.Value.Split('|') ?? Array.Empty<string>();
                if (!PERMIT_CLASSIFIERS.TryGetValue(permitNumber, out var classifiers))
                {
                    classifiers = new List<string>();
                    PERMIT_CLASSIFIERS[permitNumber] = classifiers;
                }
                classifiers.AddRange(permitTypes.Select(c => c.Trim()));

                // For a repeated permit number, TryAdd keeps the first entry's status, business
                // name and roof category.
                PERMIT_STATUS.TryAdd(permitNumber, permitNode["LatestPermitStatus"]?.Value ?? string.Empty);
                BUSINESS_NAME_SEARCH.TryAdd(permitNumber, permitNode["BusinessName"]?.Value ?? string.Empty);

                // A date is stored only if it parses, and the first parsed date per permit wins.
                if (!DATE_RANGE_SEARCH.ContainsKey(permitNumber) &&
                    DateTime.TryParse(permitNode["StatusEffectiveDate"]?.Value, out DateTime dateValue))
                {
                    DATE_RANGE_SEARCH[permitNumber] = dateValue;
                }

                AGE_OF_ROOF_CATEGORY.TryAdd(permitNumber, permitNode["AgeOfRoofCategory"]?.Value ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// Clears and returns the same dictionary instance each call, so a null or empty selection
    /// yields an empty result.
    /// </summary>
    public Dictionary<string, string> SetAppliedFilters(Dictionary<string, List<string>> filter)
    {
        appliedFilters.Clear();
        if (filter == null || filter.Count == 0) return appliedFilters;

        foreach (var field in FilterFields)
        {
            object value = field.GetValue(this);
            // Null values are skipped before the type switch.
            if (value == null) continue;

            string propertyName = field.Name;

            // Dispatch is on the runtime type; the Dictionary<string, string> case covers the
            // business name, permit status and roof category fields.
            switch (value)
            {
                case string stringValue:
                    if (propertyName == "NEW_MOVERS_CAT")
                    {
                        ProcessNewMoversCategory(propertyName, stringValue, filter);
                    }
                    else
                    {
                        ProcessStringProperty(propertyName, stringValue, filter);
                    }
                    break;

                case Dictionary<string, List<string>> permits:
                    ProcessPermitClassifiers(propertyName, permits, filter);
                    break;

                case Dictionary<string, string> permits:
                    ProcessPermitStatus(propertyName, permits, filter);
                    break;

                case Dictionary<string, DateTime> dates:
                    ProcessDateRange(propertyName, dates, filter);
                    break;
            }
        }
        return appliedFilters;
    }

    private void ProcessStringProperty(string propertyName, string value, Dictionary<string, List<string>> filter)
    {
        if (string.IsNullOrEmpty(value) || !filter.ContainsKey(propertyName)) return;

        // A plain field matches only when its exact code is one of the chosen values.
        if (filter[propertyName].Contains(value))
        {
            appliedFilters[propertyName] = value;
        }
    }

    private void ProcessNewMoversCategory(string propertyName, string value, Dictionary<string, List<string>> filter)
    {
        if (string.IsNullOrEmpty(value) || !filter.ContainsKey(propertyName)) return;

        if (filter[propertyName].Any(selectedCategory => ShouldIncludeCategory(value, selectedCategory)))
        {
            appliedFilters[propertyName] = value;
        }
    }

    /// <summary>
    /// Selected "C" (3) includes properties in "A", "B" or "C" but not "D". Any letter outside A–F
    /// on either side returns false.
    /// </summary>
    private bool ShouldIncludeCategory(string propertyCategory, string selectedCategory)
    {
        var priorityOrder = new Dictionary<string, int>
    {
        { "A", 1 },
        { "B", 2 },
        { "C", 3 },
        { "D", 4 },
        { "E", 5 },
        { "F", 6 }
    };

        if (!priorityOrder.TryGetValue(selectedCategory, out int selectedPriority) ||
            !priorityOrder.TryGetValue(propertyCategory, out int propertyPriority))
        {
            return false;
        }

        // Include if the property category is higher or equal priority than selected
        // Numerical values are inverted: A(1) is higher priority than F(6)
        return propertyPriority <= selectedPriority;
    }

    private void ProcessPermitClassifiers(string propertyName, Dictionary<string, List<string>> permits,
        Dictionary<string, List<string>> filter)
    {
        if (!filter.ContainsKey(propertyName)) return;

        foreach (var (permitKey, permitValues) in permits)
        {
            // Every matching classifier adds its own line, so one permit with two matching types
            // appears twice.
            foreach (var value in permitValues.Where(value => filter[propertyName].Contains(value)))
            {
                AddPermitFilter(propertyName, permitKey, value);
            }
        }
    }

    private void ProcessPermitStatus(string propertyName, Dictionary<string, string> permits,
        Dictionary<string, List<string>> filter)
    {
        if (!filter.ContainsKey(propertyName)) return;

        foreach (var (permitKey, permitValue) in permits)
        {
            // A chosen value matches if it is equal, or if it is longer than 2 characters and
            // appears case-insensitively inside the permit value. For example, "roof" matches
            // "Roofing Co", while a 2-character value must match exactly.
            if (filter[propertyName].Contains(permitValue) ||
                filter[propertyName].Any(f => f.Length > 2 && permitValue.Contains(f, StringComparison.OrdinalIgnoreCase)))
            {
                AddPermitFilter(propertyName, permitKey, permitValue);
            }
        }
    }

    private void ProcessDateRange(string propertyName, Dictionary<string, DateTime> dates,
        Dictionary<string, List<string>> filter)
    {
        // The range is used only with exactly two parseable bounds whose years fall between 1990
        // and 2100; anything else adds nothing.
        if (!filter.ContainsKey(propertyName) || filter[propertyName].Count != 2 ||
            !DateTime.TryParse(filter[propertyName][0], out DateTime rangeStart) ||
            !DateTime.TryParse(filter[propertyName][1], out DateTime rangeEnd) ||
            rangeStart.Year < 1990 || rangeStart.Year > 2100 ||
            rangeEnd.Year < 1990 || rangeEnd.Year > 2100)
        {
            return;
        }

        foreach (var (permitKey, value) in dates)
        {
            // Both bounds are inclusive. A yyyy-MM-dd end parses to midnight, so a permit time
            // later on the end day falls outside.
            if (value >= rangeStart && value <= rangeEnd)
            {
                // ToShortDateString formats in the current culture.
                AddPermitFilter(propertyName, permitKey, value.ToShortDateString());
            }
        }
    }

    private void AddPermitFilter(string propertyName, string permitKey, string value)
    {
        // Check if the property exists and get corresponding data
        string displayValue = SysalinHomeOwnerFiltersAPI.homeOwnerFilters.ContainsKey(propertyName)
            && SysalinHomeOwnerFiltersAPI.homeOwnerFilters[propertyName].data.ContainsKey(value)
                ? SysalinHomeOwnerFiltersAPI.homeOwnerFilters[propertyName].data[value]
                : value;

        // The first entry starts with a newline and later ones are appended, giving text such as "
        // ►P1: Roof" and " ►P2: Solar" on separate lines.
        if (!appliedFilters.ContainsKey(propertyName))
        {
            appliedFilters[propertyName] = $"\n ►{permitKey}: {displayValue}\n";
        }
        else
        {
            appliedFilters[propertyName] += $" ►{permitKey}: {displayValue}\n";
        }
    }

    private string GetNewMoversCategory(string soldDate)
    {
        // Only this exact format parses; anything else, including null, gives an empty category.
        if (DateTime.TryParseExact(soldDate, "yyyy-MM-ddTHH:mm:ss", null,
            System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime dateOfSale))
        {
            // Days truncates, so 1 day 23 hours counts as 1 ("A"), 10 days gives "C", and a sale
            // date in the future gives a negative count, which also yields "A".
            var daysSinceSale = (DateTime.Now - dateOfSale).Days;

            return daysSinceSale switch
            {
                int n when n <= 1 => "A",      // Up to a day
                int n when n <= 7 => "B",      // More than a day, less than or equal to a week
                int n when n <= 14 => "C",     // More than a week, less than or equal to 2 weeks
                int n when n <= 30 => "D",     // More than 2 weeks, up to 30 days
                int n when n <= 45 => "E",     // Between 30 and 45 days
                int n when n <= 60 => "F",     // Between 45 and 60 days
                _ => string.Empty              // More than 60 days
            };
        }

        return string.Empty;
    }
}
