using System;
using System.Collections.Generic;
using System.Linq;

namespace Data
{
    /// <summary>
    /// US states (and DC) by postal abbreviation. Lookups ignore case and surrounding spaces.
    /// </summary>
    public static class States
    {
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"AL", "Alabama"}, {"AK", "Alaska"}, {"AZ", "Arizona"}, {"AR", "Arkansas"}, {"CA", "California"},
            {"CO", "Colorado"}, {"CT", "Connecticut"}, {"DE", "Delaware"}, {"DC", "District of Columbia"},
            {"FL", "Florida"}, {"GA", "Georgia"}, {"HI", "Hawaii"}, {"ID", "Idaho"}, {"IL", "Illinois"},
            {"IN", "Indiana"}, {"IA", "Iowa"}, {"KS", "Kansas"}, {"KY", "Kentucky"}, {"LA", "Louisiana"},
            {"ME", "Maine"}, {"MD", "Maryland"}, {"MA", "Massachusetts"}, {"MI", "Michigan"}, {"MN", "Minnesota"},
            {"MS", "Mississippi"}, {"MO", "Missouri"}, {"MT", "Montana"}, {"NE", "Nebraska"}, {"NV", "Nevada"},
            {"NH", "New Hampshire"}, {"NJ", "New Jersey"}, {"NM", "New Mexico"}, {"NY", "New York"},
            {"NC", "North Carolina"}, {"ND", "North Dakota"}, {"OH", "Ohio"}, {"OK", "Oklahoma"}, {"OR", "Oregon"},
            {"PA", "Pennsylvania"}, {"RI", "Rhode Island"}, {"SC", "South Carolina"}, {"SD", "South Dakota"},
            {"TN", "Tennessee"}, {"TX", "Texas"}, {"UT", "Utah"}, {"VT", "Vermont"}, {"VA", "Virginia"},
            {"WA", "Washington"}, {"WV", "West Virginia"}, {"WI", "Wisconsin"}, {"WY", "Wyoming"}
        };

        /// <summary>The postal abbreviations.</summary>
        public static IEnumerable<string> Codes => Names.Keys;

        /// <summary>"tx" gives "Texas"; an unknown abbreviation gives an empty string.</summary>
        public static string GetName(string abbreviation)
        {
            return abbreviation != null && Names.TryGetValue(abbreviation.Trim(), out var name) ? name : string.Empty;
        }

        /// <summary>"texas" gives "TX"; a name that is no US state comes back unchanged, so what was
        /// typed is kept.</summary>
        public static string GetAbbreviation(string name)
        {
            var trimmed = name?.Trim();
            var pair = Names.FirstOrDefault(p => string.Equals(p.Value, trimmed, StringComparison.OrdinalIgnoreCase));
            return pair.Key ?? name;
        }
    }
}
