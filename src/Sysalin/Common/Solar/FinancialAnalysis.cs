/*
 * Builds a tree of plain objects from a SimpleJSON node that describes one financial case.
 * FinancialAnalysis.Parse reads the monthly bill and panel configuration index itself and hands
 * each nested object to that type's own Parse method, so one call builds the whole tree. Money
 * amounts are read from the "units" child of each money object, and only the monthly bill keeps
 * its currency code. SolarPanelConfigs is parsed separately from a node of its own.
 */
using SimpleJSON;

namespace Sysalin.Common.Solar
{
    [System.Serializable]
    public class FinancialAnalysis
    {
        /// <summary>
        /// Taken from the "units" child of the monthlyBill object; its currency code is stored
        /// separately in monthlyBillCurrency.
        /// </summary>
        public int monthlyBill;
        public string monthlyBillCurrency;
        /// <summary>
        /// Read as a plain integer from panelConfigIndex, and nothing here checks it against any
        /// list.
        /// </summary>
        public int panelConfigIndex;
        public CashPurchaseSavings cashPurchaseSavings;
        public FinancialDetails financialDetails;
        public LeasingSavings leasingSavings;
        public FinancedPurchaseSavings financedPurchaseSavings;

        /// <summary>
        /// Each nested section is looked up by key and handed to the matching Parse method, so the
        /// caller only needs to pass the single case node.
        /// </summary>
        public static FinancialAnalysis Parse(JSONNode finCase) {
            return new FinancialAnalysis() {
                monthlyBill = finCase["monthlyBill"]["units"].AsInt,
                panelConfigIndex = finCase["panelConfigIndex"].AsInt,
                monthlyBillCurrency = finCase["monthlyBill"]["currencyCode"].Value,
                cashPurchaseSavings = CashPurchaseSavings.Parse(finCase["cashPurchaseSavings"]),
                financialDetails = FinancialDetails.Parse(finCase["financialDetails"]),
                leasingSavings = LeasingSavings.Parse(finCase["leasingSavings"]),
                financedPurchaseSavings = FinancedPurchaseSavings.Parse(finCase["financedPurchaseSavings"]),
            };
        }
    }

    public class FinancialDetails {
        public float initialAcKwhPerYear;
        public float remainingLifetimeUtilityBill;
        public float federalIncentive;
        public float stateIncentive;
        public float utilityIncentive;
        public float lifetimeSrecTotal;
        public float costOfElectricityWithoutSolar;
        public bool netMeteringAllowed;
        public float solarPercentage;
        public float percentageExportedToGrid;
        /// <summary>
        /// The money fields (utility bill, incentives, SREC total and electricity cost) come from
        /// the "units" child of their objects, while the energy figure, the two percentages and the
        /// net metering flag are read straight from this node.
        /// </summary>
        public static FinancialDetails Parse(JSONNode jsonNode) {
            return new FinancialDetails() {
                initialAcKwhPerYear = jsonNode["initialAcKwhPerYear"].AsFloat,
                remainingLifetimeUtilityBill = jsonNode["remainingLifetimeUtilityBill"]["units"].AsFloat,
                federalIncentive = jsonNode["federalIncentive"]["units"].AsFloat,
                stateIncentive = jsonNode["stateIncentive"]["units"].AsFloat,
                utilityIncentive = jsonNode["utilityIncentive"]["units"].AsFloat,
                lifetimeSrecTotal = jsonNode["lifetimeSrecTotal"]["units"].AsFloat,
                costOfElectricityWithoutSolar = jsonNode["costOfElectricityWithoutSolar"]["units"].AsFloat,
                netMeteringAllowed=  jsonNode["netMeteringAllowed"].AsBool,
                solarPercentage = jsonNode["solarPercentage"].AsFloat,
                percentageExportedToGrid = jsonNode["percentageExportedToGrid"].AsFloat,
            };
        }
    }

    [System.Serializable]
    public class SolarPanelConfigs {
        public int panelsCount;
        public float yearlyEnergyDcKwh;
        /// <summary>
        /// Reads only the panel count and the yearly DC energy figure from the given node.
        /// </summary>
        public static SolarPanelConfigs Parse(JSONNode jsonNode) {
            return new SolarPanelConfigs() {
                panelsCount = jsonNode["panelsCount"].AsInt,
                yearlyEnergyDcKwh = jsonNode["yearlyEnergyDcKwh"].AsFloat,
            };
        }
    }
}
