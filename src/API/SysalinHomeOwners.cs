/*
 * Turns one JSON record from a homeowner data service into an object with personal, financial and
 * property fields, plus coordinates inherited from a small map-object base. The constructor reads
 * every field from named JSON keys and builds the nested filter properties and permit list from
 * the same node. The getters then turn short letter codes into display ranges or rough integer
 * values through static tables or switches. The ethnic group and home market value getters instead
 * read a shared static filter table, so they return text only after that table has been filled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace API
{
    /// <summary>
    /// Base for anything placed on the map by a uuid and a latitude/longitude pair.
    /// </summary>
    public class SysalinMapObject
    {
        public string uuid;
        public double latitude;
        public double longitude;

        /// <summary>
        /// Puts longitude in x and latitude in y, narrowing each double to float for Unity.
        /// </summary>
        public Vector2 GetCoords()
        {
            return new Vector2((float)longitude, (float)latitude);
        }
    }

    [System.Serializable]
    public class SysalinHomeOwners : SysalinMapObject
    {
        public int age;
        public string first = string.Empty;
        public string last = string.Empty;
        public string fullName = string.Empty;
        public string creditRating = string.Empty;
        public string gender = string.Empty;
        public string street = string.Empty;
        public string networth = string.Empty;
        public string phone = string.Empty;
        public string email = string.Empty;
        public string income = string.Empty;
        public DateTime? birthdate;
        public string state = string.Empty;
        public string city = string.Empty;
        public string zip = string.Empty;
        public string homeownrnt = string.Empty;
        public DateTime soldDateR = DateTime.MinValue;
        public OwnerFilterProp filter_prop = new OwnerFilterProp(null);
        public bool hasConsumerData;
        public bool hasPropertyData;
        public bool hasPermitData;
        public bool isABuisness;
        public bool isTheOwner;
        public List<SysalinPermitData> permitData = new ();

        public string coordinatesKey = string.Empty;

        /// <summary>
        /// Static, read-only tables shared by every instance; each maps a one-letter code to its
        /// display range.
        /// </summary>
        private static readonly Dictionary<string, string> CreditRatingMap = new Dictionary<string, string>
        {
            { "A", "800+" },
            { "B", "750 - 799" },
            { "C", "700 - 749" },
            { "D", "650 - 699" },
            { "E", "600 - 649" },
            { "F", "550 - 599" },
            { "G", "500 - 549" },
            { "H", "under 499" }
        };

        private static readonly Dictionary<string, string> NetworthMap = new Dictionary<string, string>
        {
            { "A", "Less than $1" },
            { "B", "$1 - $4,999" },
            { "C", "$5,000 - $9,999" },
            { "D", "$10,000 - $24,999" },
            { "E", "$25,000 - $49,999" },
            { "F", "$50,000 - $99,999" },
            { "G", "$100,000 - $249,999" },
            { "H", "$250,000 - $499,999" },
            { "I", "Greater than $499,999" }
        };

        private static readonly Dictionary<string, string> IncomeMap = new Dictionary<string, string>
        {
            { "A", "Under $10,000" },
            { "B", "$10,000 - $14,999" },
            { "C", "$15,000 - $19,999" },
            { "D", "$20,000 - $24,999" },
            { "E", "$25,000 - $29,999" },
            { "F", "$30,000 - $34,999" },
            { "G", "$35,000 - $39,999" },
            { "H", "$40,000 - $44,999" },
            { "I", "$45,000 - $49,999" },
            { "J", "$50,000 - $54,999" },
            { "K", "$55,000 - $59,999" },
            { "L", "$60,000 - $64,999" },
            { "M", "$65,000 - $74,999" },
            { "N", "$75,000 - $99,999" },
            { "O", "$100,000 - $149,999" },
            { "P", "$150,000 - $174,999" },
            { "Q", "$175,000 - $199,999" },
            { "R", "$200,000 - $249,999" },
            { "S", "$250,000 +" }
        };

        /// <summary>
        /// With no node the object keeps its defaults: empty strings, no birthdate, MinValue sale
        /// date and an empty permit list.
        /// </summary>
        public SysalinHomeOwners(SimpleJSON.JSONNode node = null)
        {
            if (node == null)
            {
                return;
            }

            first = node["FIRST_MID_NAME"];
            last = node["LAST_NAME"];
            // Some keys turn the literal text "null" into a real null, so their fields can end up
            // null rather than empty.
            fullName = node["FULL_NAME"]?.Value == "null" ? null : node["FULL_NAME"]?.Value;
            creditRating = node["CREDRATE"];
            gender = node["SEX"]?.Value == "null" ? null : node["SEX"]?.Value;
            street = node["ADDRESS"]?.Value == "null" ? null : node["ADDRESS"]?.Value;
            city = node["CITY"];
            state = node["STATE"];
            zip = node["ZIP"];
            networth = node["NETWORTH"];
            phone = node["PHONE"]?.Value == "null" ? null : node["PHONE"]?.Value;
            email = node["EMAIL"]?.Value == "null" ? null : node["EMAIL"]?.Value;
            age = node["AGE"].AsInt;
            // Expects eight digits, for example "19800215" becomes 15 Feb 1980; anything else
            // leaves birthdate null.
            birthdate = DateTime.TryParseExact(node["BIRTHDATE"], "yyyyMMdd", null, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime birthDate) ? birthDate : (DateTime?)null;
            income = node["INCOMESTHH"];
            homeownrnt = node["HOMEOWNRNT"];
            // A missing or malformed sale date falls back to DateTime.MinValue, which
            // GetDaysSinceSale treats as no sale.
            soldDateR = DateTime.TryParseExact(node["SOLD_DATE_R"], "yyyy-MM-ddTHH:mm:ss", null, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime soldDate) ? soldDate : DateTime.MinValue;
            uuid = node["UUID"];
            hasConsumerData = node["HAS_CONSUMER_DATA"].AsBool;
            hasPropertyData = node["HAS_PROPERTY_DATA"].AsBool;
            hasPermitData = node["HAS_PERMIT_DATA"].AsBool;
            isABuisness = node["IS_A_BUISNESS"].AsBool;
            isTheOwner = node["IS_THE_OWNER"].AsBool;
            // Filter properties and permit data are built from the same node, so they stay tied to
            // this record.
            filter_prop = new OwnerFilterProp(node);
            permitData = SysalinPermitData.Init(node);
        }

        /// <summary>
        /// Two records are equal only when their uuid and both coordinates match exactly; the other
        /// fields are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            SysalinHomeOwners other = (SysalinHomeOwners)obj;
            return uuid == other.uuid && latitude == other.latitude && longitude == other.longitude;
        }

        /// <summary>
        /// Hashes the same three values Equals compares, so equal records hash alike in sets and
        /// dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(uuid, latitude, longitude);
        }

        /// <summary>
        /// Returns empty for a null or unknown code, for example "Z", instead of throwing.
        /// </summary>
        public string GetCreditRating()
        {
            if (creditRating != null && CreditRatingMap.ContainsKey(creditRating))
            {
                return CreditRatingMap[creditRating];
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives the lower bound of each band, so "C" (700 - 749) yields 700; "H" yields 499 and
        /// any other code yields 0.
        /// </summary>
        public int GetCreditRatingInt()
        {
            switch (creditRating)
            {
                case "A":
                    return 800;
                case "B":
                    return 750;
                case "C":
                    return 700;
                case "D":
                    return 650;
                case "E":
                    return 600;
                case "F":
                    return 550;
                case "G":
                    return 500;
                case "H":
                    return 499;
                default:
                    return 0;
            }
        }

        public string GetNetworth()
        {
            if (networth != null && NetworthMap.ContainsKey(networth))
            {
                return NetworthMap[networth];
            }
            return string.Empty;
        }

        /// <summary>
        /// Most letters yield one more than the top of their band, for example "B" ($1 - $4,999)
        /// gives 5000. "H" and "I" both give 500000, and unknown codes give 0.
        /// </summary>
        public int GetNetworthInt()
        {
            switch (networth)
            {
                case "A":
                    return 1;
                case "B":
                    return 5000;
                case "C":
                    return 10000;
                case "D":
                    return 25000;
                case "E":
                    return 50000;
                case "F":
                    return 100000;
                case "G":
                    return 250000;
                case "H":
                case "I":
                    return 500000;
                default: 
                    return 0;
            }
        }

        /// <summary>
        /// Looks up the record's ETHNICGRP code in the shared filter table and returns empty if the
        /// table lacks that key or code.
        /// </summary>
        public string GetEthnicGroup()
        {
            if (SysalinHomeOwnerFiltersAPI.homeOwnerFilters.ContainsKey("ETHNICGRP") &&
                SysalinHomeOwnerFiltersAPI.homeOwnerFilters["ETHNICGRP"].data.ContainsKey(filter_prop.ETHNICGRP))
            {
                return SysalinHomeOwnerFiltersAPI.homeOwnerFilters["ETHNICGRP"].data[filter_prop.ETHNICGRP];
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup pattern as the credit and net worth getters, using the income table.
        /// </summary>
        public string GetIncome()
        {
            if (income != null && IncomeMap.ContainsKey(income))
            {
                return IncomeMap[income];
            }
            return string.Empty;
        }

        public bool IsRenter()
        {
            // homeownrnt is null when the node has no HOMEOWNRNT value, which reads as no renter.
            return homeownrnt == "R";
        }

        /// <summary>
        /// Only an exact "Y" flag counts as a new mover.
        /// </summary>
        public bool IsNewMover()
        {
            return filter_prop.NEWMOVER_FLAG.Equals("Y");
        }

        /// <summary>
        /// Counts whole days from the sale to the local current time, cut toward zero, so 10.7 days
        /// gives 10; a future sale date gives a negative count.
        /// </summary>
        public int GetDaysSinceSale()
        {
            if (soldDateR != DateTime.MinValue)
            {
                TimeSpan timeSinceSale = DateTime.Now - soldDateR;
                return (int)timeSinceSale.TotalDays;
            }
            else
            {
                return 0;
            }
        }

        public bool IsVehicleEcoFriendly()
        {
            // Any of the codes "E", "H" or "Y" marks the vehicle as eco-friendly.
            return filter_prop.AUTO_ECO.Equals("E") || filter_prop.AUTO_ECO.Equals("H") || filter_prop.AUTO_ECO.Equals("Y");
        }

        public bool HasAPool()
        {
            return filter_prop.POOL.Equals("Y");
        }

        /// <summary>
        /// Resolves the HOMEMKTVAL code through the shared filter table the same way as
        /// GetEthnicGroup, returning empty when it is not found.
        /// </summary>
        public string GetHomeMarketValue()
        {
            if (SysalinHomeOwnerFiltersAPI.homeOwnerFilters.ContainsKey("HOMEMKTVAL") &&
                SysalinHomeOwnerFiltersAPI.homeOwnerFilters["HOMEMKTVAL"].data.ContainsKey(filter_prop.HOMEMKTVAL))
            {
                return SysalinHomeOwnerFiltersAPI.homeOwnerFilters["HOMEMKTVAL"].data[filter_prop.HOMEMKTVAL];
            }
            return string.Empty;
        }
    }
}
