/*
 * Fetches rooftop solar data for a latitude/longitude from the Google Solar API and turns it into
 * cost and savings figures for a monthly electricity bill that the user picks. LoadEstimate parses
 * the response's financial analyses and panel configurations into finOptions and
 * solarPanelConfigs, using the small Parse classes here. It then sets the bill field and slider to
 * the range of bills found. Each bill edit, from the field or the slider, picks the adjacent pair
 * of analyses whose bills bracket the bill, and CalculateEstimates interpolates linearly between
 * that pair to fill the text fields. The tab choice (cash, lease or finance) decides which cost
 * formula runs and which objects are shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AdvancedInputFieldPlugin;
using SimpleJSON;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;

namespace Sysalin.Common.Solar
{
    /// <summary>
    /// Cash-purchase figures for one financial analysis; each money amount is read from the "units"
    /// sub-node, and a missing node reads as 0 through SimpleJSON's AsFloat.
    /// </summary>
    public class CashPurchaseSavings
    {
        public float outOfPocketCost;
        public float upfrontCost;
        public float rebateValue;
        public float paybackYears;
        public Savings savings;

        public static CashPurchaseSavings Parse(JSONNode jsonNode)
        {
            return new CashPurchaseSavings
            {
                outOfPocketCost = jsonNode["outOfPocketCost"]["units"].AsFloat,
                upfrontCost = jsonNode["upfrontCost"]["units"].AsFloat,
                rebateValue = jsonNode["rebateValue"]["units"].AsFloat,
                paybackYears = jsonNode["paybackYears"].AsFloat,
                savings = Savings.Parse(jsonNode["savings"])
            };
        }
    }

    public class LeasingSavings
    {
        public bool leasesAllowed;
        public bool leasesSupported;
        public float annualLeasingCost;
        public Savings savings;

        /// <summary>
        /// An explicit JSON null for leasesAllowed counts as not allowed.
        /// </summary>
        public static LeasingSavings Parse(JSONNode jsonNode)
        {
            return new LeasingSavings
            {
                leasesAllowed = !jsonNode["leasesAllowed"].IsNull && jsonNode["leasesAllowed"].AsBool,
                leasesSupported = jsonNode["leasesSupported"].AsBool,
                annualLeasingCost = jsonNode["annualLeasingCost"]["units"].AsFloat,
                savings = Savings.Parse(jsonNode["savings"])
            };
        }
    }

    public class FinancedPurchaseSavings
    {
        public float annualLoanPayment;
        public float rebateValue;
        public float loanInterestRate;
        public Savings savings;

        public static FinancedPurchaseSavings Parse(JSONNode jsonNode)
        {
            return new FinancedPurchaseSavings
            {
                annualLoanPayment = jsonNode["annualLoanPayment"]["units"].AsFloat,
                rebateValue = jsonNode["rebateValue"]["units"].AsFloat,
                loanInterestRate = jsonNode["loanInterestRate"].AsFloat,
                savings = Savings.Parse(jsonNode["savings"])
            };
        }
    }

    /// <summary>
    /// Savings figures for one payment option; CalculateEstimates reads only savingsYear20, and
    /// only from the cash option.
    /// </summary>
    public class Savings
    {
        public float savingsYear1;
        public float savingsYear20;
        public float presentValueOfSavingsYear20;
        public bool financiallyViable;
        public float savingsLifetime;
        public float presentValueOfSavingsLifetime;

        public static Savings Parse(JSONNode jsonNode)
        {
            return new Savings
            {
                savingsYear1 = jsonNode["savingsYear1"]["units"].AsFloat,
                savingsYear20 = jsonNode["savingsYear20"]["units"].AsFloat,
                presentValueOfSavingsYear20 = jsonNode["presentValueOfSavingsYear20"]["units"].AsFloat,
                financiallyViable = jsonNode["financiallyViable"].AsBool,
                savingsLifetime = jsonNode["savingsLifetime"]["units"].AsFloat,
                presentValueOfSavingsLifetime = jsonNode["presentValueOfSavingsLifetime"]["units"].AsFloat
            };
        }
    }

    public class SunroofEstimator : MonoBehaviour
    {
        /// <summary>
        /// API key appended to the Solar API request URL.
        /// </summary>
        [SerializeField]
        private string googleKey;
        /// <summary>
        /// Parsed financial analyses, cleared on each load; the bracket search and the
        /// interpolation expect them ordered by rising monthlyBill.
        /// </summary>
        [Header("Data")]
        [SerializeField]
        private List<FinancialAnalysis> finOptions = new List<FinancialAnalysis>();
        /// <summary>
        /// Panel configurations, looked up through each analysis's panelConfigIndex.
        /// </summary>
        [SerializeField]
        private List<SolarPanelConfigs> solarPanelConfigs = new List<SolarPanelConfigs>();
        [Header("Input Fields")]
        [SerializeField]
        private AdvancedInputField monthlyBillInputField;
        [SerializeField]
        private Slider monthlyBillSlider;
        [SerializeField]
        private TMP_Text minBillText;
        [SerializeField]
        private TMP_Text maxBillText;
        [SerializeField]
        private TMP_Text outOfRangeWarningText;
        [Header("Page 1")]
        [SerializeField]
        private TMP_Text installationSizeText;
        [SerializeField]
        private TMP_Text installationArea;
        [SerializeField]
        private TMP_Text solarPercentage;
        [SerializeField]
        private TMP_Text co2Produced;
        [SerializeField]
        private TMP_Text passengerCarsTakenOffTheRoad;
        [SerializeField]
        private TMP_Text treesPlanted;
        [Header("Page 3")]
        [SerializeField]
        private TMP_Text upfrontCost;
        [SerializeField]
        private TMP_Text totalPaymentsOver20Years;
        [SerializeField]
        private TMP_Text costWithSolar;
        [SerializeField]
        private TMP_Text costWithoutSolar;
        [SerializeField]
        private TMP_Text savings;
        [SerializeField]
        private TMP_Text federalandStateIncentives;
        [SerializeField]
        private TMP_Text srec;
        [Header("Descriptions")]
        [SerializeField]
        private TMP_Text tabDescription;
        [SerializeField]
        private TMP_Text upfrontCostDescription;
        [SerializeField]
        private TMP_Text totalPaymentsOver20YearsDescription;
        [SerializeField]
        private TMP_Text fedralAndStateIncentivesDescription;
        [Header("Bubbles")]
        [SerializeField]
        private TMP_Text upfrontCostBubble;
        [SerializeField]
        private TMP_Text twentyYearBenefitsBubble;
        [SerializeField]
        private TMP_Text total20YearSavingsBubble;
        [SerializeField]
        private TMP_Text yearsUntilPaybackBubble;
        [SerializeField]
        private TMP_Text avgAnnualSavingsBubble;
        [Header("Parent GameObjects")]
        [SerializeField]
        private GameObject yearsUntilPaybackGameObject;
        [SerializeField]
        private GameObject srecGameObject;
        [SerializeField]
        private GameObject warningGameObject;
        [SerializeField]
        private GameObject detailedEstimateGameObject;
        [SerializeField]
        private List<GameObject> bubblesContainerGameObjects;
        [SerializeField]
        private GameObject leaseNotAllowedGameObject;
        [SerializeField]
        private GameObject outOfRangeWarningGameObject;
        [Header("Components")]
        [SerializeField]
        private GameObject body;
        [SerializeField]
        private GameObject loading;
        [SerializeField]
        private GameObject downArrow;
        [Header("Object Manager")]
        [SerializeField]
        private List<ObjectManager> objectsManager;

        /// <summary>
        /// Indexed by choice: 0 cash, 1 lease, 2 finance, matching the switch in
        /// CalculateEstimates.
        /// </summary>
        private readonly List<string> tabDescriptions = new List<string>
        {
            "<b>Pay up front, largest lifetime savings.</b> You pay the full cost up front and own the solar system without any additional payments over time. As the outright owner, you may claim any local, state, or federal incentives.",
            "<b>Instant savings, zero down.</b> You will make monthly payments to a solar leasing company who owns and maintains your system. You will have small upfront costs and you may have the option to purchase your system outright in the future.",
            "<b>Own your system, pay over time.</b> A loan is a great way to take advantage of the incentives and long-term savings of a solar system without providing all of the cash up front. Every month, you will make payments to re-pay your loan principal and interest."
        };

        /// <summary>
        /// Selected payment tab, set by OnValueChanged; it has to stay within 0..2 for
        /// tabDescriptions, and objectsManager needs an entry at the same position.
        /// </summary>
        private int choice;
        /// <summary>
        /// en-US formatting for every "C0" currency string, which prints whole dollars with no
        /// cents.
        /// </summary>
        private CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
        /// <summary>
        /// Lowest and highest monthlyBill across finOptions, set after each successful load; bill
        /// inputs are clamped to this range.
        /// </summary>
        private float minBillValue;
        private float maxBillValue;

        /// <summary>
        /// Lower index of the finOptions pair that brackets the current bill; the pair is
        /// selectedIndex and selectedIndex + 1.
        /// </summary>
        private int selectedIndex = 0;

        /// <summary>
        /// Per-tab lists of objects to show and hide; ToggleUIElements picks an entry by its
        /// position in objectsManager.
        /// </summary>
        [Serializable]
        public class ObjectManager
        {
            public int selectedTabIndex;
            public List<GameObject> objectsToEnable;
            public List<GameObject> objectsToDisable;
        }

        /// <summary>
        /// Read from the response and multiplied by the yearly energy to get the CO2 figure.
        /// </summary>
        private float carbonOffsetFactorKgPerMwh;

        /// <summary>
        /// Appended to the coverage text when both bracketing analyses use the same panel count, so
        /// a higher bill adds no panels.
        /// </summary>
        private const string MaxSizeWarning = "<br>We think this is the largest size that can fit on your roof.";

        /// <summary>
        /// Negative pattern 1 prints losses as -$1,234 instead of in parentheses.
        /// </summary>
        private void Start()
        {
            culture.NumberFormat.CurrencyNegativePattern = 1;
        }

        /// <summary>
        /// coords.x is used as the longitude and coords.y as the latitude in the request.
        /// </summary>
        public void ShowEstimateForCoords(Vector2 coords)
        {
            StartCoroutine(LoadEstimate(coords));
        }

        /// <summary>
        /// Shows loading and clears the previous data before the request. Every failure path shows
        /// the same not-analyzed message and hides both the body and the loading indicator.
        /// </summary>
        private IEnumerator LoadEstimate(Vector2 coords)
        {
            loading.SetActive(true);
            body.SetActive(false);
            
            finOptions.Clear();
            solarPanelConfigs.Clear();

            // Coordinates are formatted with Helper.UsCulture, not the device culture, so the
            // query string doesn't change with the device locale.
            string url = $"https://solar.googleapis.com/v1/buildingInsights:findClosest?location.latitude={coords.y.ToString(Helper.UsCulture)}&location.longitude={coords.x.ToString(Helper.UsCulture)}&requiredQuality=LOW&key={googleKey}";
            Debug.Log($"https://sunroof.withgoogle.com/building/{coords.y.ToString(Helper.UsCulture)}/{coords.x.ToString(Helper.UsCulture)}/#?f=buy&b=70");
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();
                
                if (webRequest.responseCode != 200)
                {
                    body.SetActive(false);
                    loading.SetActive(false);
                    Notification.Instance.ShowMessage("Sorry, This area is not analyzed yet");
                    Debug.Log(webRequest.error);
                }
                else if (webRequest.downloadHandler != null)
                {
                    var jsonNode = JSON.Parse(webRequest.downloadHandler.text);
                    Debug.Log(jsonNode.ToString());
                    if (!jsonNode.HasKey("solarPotential") || !jsonNode["solarPotential"].HasKey("financialAnalyses"))
                    {
                        Notification.Instance.ShowMessage("Sorry, This area is not analyzed yet");
                        body.SetActive(false);
                        loading.SetActive(false);
                    }
                    else
                    {
                        foreach (var financialAnalysis in jsonNode["solarPotential"]["financialAnalyses"].AsArray.Values)
                        {
                            // Analyses without a panelConfigIndex, or with a negative one, are
                            // dropped because CalculateEstimates uses that index into
                            // solarPanelConfigs.
                            if (!financialAnalysis.HasKey("panelConfigIndex") || (int)financialAnalysis["panelConfigIndex"] < 0) continue;
                            var tmpFinancialAnalysis = FinancialAnalysis.Parse(financialAnalysis);
                            finOptions.Add(tmpFinancialAnalysis);
                        }

                        foreach (var solarPanelConfigs in jsonNode["solarPotential"]["solarPanelConfigs"].AsArray.Values)
                        {
                            var temp = SolarPanelConfigs.Parse(solarPanelConfigs);
                            this.solarPanelConfigs.Add(temp);
                        }

                        carbonOffsetFactorKgPerMwh = jsonNode["solarPotential"]["carbonOffsetFactorKgPerMwh"].AsFloat;

                        // Min and Max need at least one entry, so an empty finOptions is reported
                        // as an unanalyzed area.
                        if (finOptions.Count == 0)
                        {
                            Notification.Instance.ShowMessage("Sorry, This area is not analyzed yet");
                            body.SetActive(false);
                            loading.SetActive(false);
                            yield break;
                        }
                        // Example: bills of 50, 100 and 150 give a $50 - $150 range for the
                        // placeholder, the slider and the labels.
                        minBillValue = finOptions.Min(finCase => finCase.monthlyBill);
                        maxBillValue = finOptions.Max(finCase => finCase.monthlyBill);

                        monthlyBillInputField.PlaceHolderText = $"${minBillValue} - ${maxBillValue}";
                        
                        // The field starts at the lowest bill, and OnMonthlyBillValueChange
                        // computes the first estimate with selectedIndex 0.
                        monthlyBillInputField.Text = minBillValue.ToString(Helper.UsCulture);
                        OnMonthlyBillValueChange(minBillValue.ToString(Helper.UsCulture));

                        monthlyBillSlider.minValue = minBillValue;
                        monthlyBillSlider.maxValue = maxBillValue;

                        minBillText.text = $"${minBillValue}";
                        maxBillText.text = $"${maxBillValue}";

                        outOfRangeWarningText.text = "Please enter a value between: $" + minBillValue + "-$" + maxBillValue;

                        loading.SetActive(false);
                        body.SetActive(true);
                    }
                }
                else
                {
                    Notification.Instance.ShowMessage("Sorry, This area is not analyzed yet");
                    body.SetActive(false);
                    loading.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Tab change: stores the new choice and recomputes with the current bill, clamped, and the
        /// existing selectedIndex. If the text doesn't parse, choice is still updated but the
        /// display is not.
        /// </summary>
        public void OnValueChanged(int value)
        {
            choice = value;
            
            if (!float.TryParse(monthlyBillInputField.Text, NumberStyles.Any, Helper.UsCulture, out var inputValue)) return;
            
            CalculateEstimates(selectedIndex, Mathf.Clamp(inputValue, minBillValue, maxBillValue));
        }

        /// <summary>
        /// Returns while the input field is selected, so slider changes don't rewrite text the user
        /// is editing; otherwise copies the slider value into the field and recomputes.
        /// </summary>
        public void OnSliderValueChanged()
        {
            if (monthlyBillInputField.Selected) return;

            monthlyBillInputField.Text = monthlyBillSlider.value.ToString(Helper.UsCulture);
            OnMonthlyBillValueChange(monthlyBillSlider.value.ToString(Helper.UsCulture));
        }

        /// <summary>
        /// Colours the field yellow when the bill is out of range and white when it is in range,
        /// moves the slider to the clamped bill, picks the bracketing pair and recomputes. Text
        /// that doesn't parse is ignored.
        /// </summary>
        public void OnMonthlyBillValueChange(string value)
        {
            if (!float.TryParse(value, NumberStyles.Any, Helper.UsCulture, out var inputValue)) return;

            outOfRangeWarningGameObject.SetActive(inputValue < minBillValue || inputValue > maxBillValue);

            // Below the range, the first pair is used and the bill is treated as minBillValue.
            if (inputValue < minBillValue)
            {
                selectedIndex = 0;
                monthlyBillSlider.value = minBillValue;
                monthlyBillInputField.TextRenderer.Color = Color.yellow;

                CalculateEstimates(selectedIndex, minBillValue);
                return;
            }
            
            if (inputValue > maxBillValue)
            {
                // Above the range, the last pair (Count - 2 and Count - 1) is used; with 3
                // analyses that is index 1.
                selectedIndex = finOptions.Count - 2;
                monthlyBillSlider.value = maxBillValue;
                monthlyBillInputField.TextRenderer.Color = Color.yellow;
                
                CalculateEstimates(selectedIndex, maxBillValue);
                return;
            }
            
            monthlyBillInputField.TextRenderer.Color = Color.white;
            monthlyBillSlider.value = inputValue;

            // Finds the first pair whose bills bracket the input. Example: bills 100, 150 and 200
            // with an input of 170 give index 1, and an input of exactly 150 matches index 0
            // first. If no pair matches, selectedIndex keeps its previous value.
            for (var index = 0; index < finOptions.Count - 1; index++)
            {
                if (finOptions[index].monthlyBill <= inputValue && finOptions[index + 1].monthlyBill >= inputValue)
                {
                    selectedIndex = index;
                    break;
                }
            }

            CalculateEstimates(selectedIndex, inputValue);
        }

        /// <summary>
        /// Returns every toggled object to its default before a tab's own settings are applied.
        /// </summary>
        private void ResetUIElements()
        {
            warningGameObject.SetActive(false);
            leaseNotAllowedGameObject.SetActive(false);
            yearsUntilPaybackGameObject.SetActive(false);
            foreach (var bubblesContainerGameObject in bubblesContainerGameObjects)
            {
                bubblesContainerGameObject.SetActive(true);
            }

            detailedEstimateGameObject.SetActive(true);
            downArrow.SetActive(true);
        }

        /// <summary>
        /// Shown in place of the estimate when the lower analysis doesn't allow leases.
        /// </summary>
        private void ToggleLeaseNotAllowedUIElements()
        {
            leaseNotAllowedGameObject.SetActive(true);
            foreach (var bubblesContainerGameObject in bubblesContainerGameObjects)
            {
                bubblesContainerGameObject.SetActive(false);
            }

            detailedEstimateGameObject.SetActive(false);
            downArrow.SetActive(false);
        }

        /// <summary>
        /// Order matters: the reset runs first and the tab's enable and disable lists run after it,
        /// so the tab's settings win.
        /// </summary>
        private void ToggleUIElements(int selectedTabIndex = 0)
        {
            ResetUIElements();
            objectsManager[selectedTabIndex].objectsToEnable.ForEach(obj => obj.SetActive(true));
            objectsManager[selectedTabIndex].objectsToDisable.ForEach(obj => obj.SetActive(false));
        }

        /// <summary>
        /// Interpolates every figure between finOptions[index] and finOptions[index + 1] by where
        /// value sits between their bills, then writes the texts. It needs at least two analyses;
        /// with fewer, the range check returns and nothing changes.
        /// </summary>
        private void CalculateEstimates(int index, float value)
        {
            if (index < 0 || index > finOptions.Count - 2) return;

            var finCase = finOptions[index];
            var nextFinCase = finOptions[index + 1];
            // Example: bills of 150 and 200 with a value of 170 give a lerpValue of 0.4, so 20 and
            // 30 panels interpolate to 24.
            var lerpValue = (value - finCase.monthlyBill) / (nextFinCase.monthlyBill - finCase.monthlyBill);
            var panelsCount = math.lerp(solarPanelConfigs[finCase.panelConfigIndex].panelsCount,
                solarPanelConfigs[nextFinCase.panelConfigIndex].panelsCount, lerpValue);
            var yearlyEnergyDcKwh = math.lerp(solarPanelConfigs[finCase.panelConfigIndex].yearlyEnergyDcKwh,
                solarPanelConfigs[nextFinCase.panelConfigIndex].yearlyEnergyDcKwh, lerpValue);
            var solarPercentage = math.lerp(finCase.financialDetails.solarPercentage,
                nextFinCase.financialDetails.solarPercentage, lerpValue);

            // Each panel counts as 0.25 kW and 17.6184 ft², so 24 panels give 6 kW and about 423
            // ft².
            var size = 0.25f * panelsCount;
            var area = 17.6184 * panelsCount;

            // Scales kWh to MWh, multiplies by kg per MWh, then scales kg to tonnes: 8000 kWh at
            // 400 kg/MWh gives 3.2.
            var co2Produced = 0.001 * yearlyEnergyDcKwh * carbonOffsetFactorKgPerMwh * 0.001;

            installationSizeText.text = $"{size} kW";
            installationArea.text = $"{Math.Round(area)} ft²";
            this.solarPercentage.text = $"This size will cover about {Math.Round(solarPercentage)}% of your electricity usage";
            
            if (solarPanelConfigs[finCase.panelConfigIndex].panelsCount == solarPanelConfigs[nextFinCase.panelConfigIndex].panelsCount)
            {
                this.solarPercentage.text += MaxSizeWarning;
            }
            this.co2Produced.text = $"{Math.Round(co2Produced, 1)}";
            // Both figures come from the CO2 value: 3.2 gives 0.7 cars (3.2 / 4.6) and 53.3 trees
            // (3.2 / 0.06).
            passengerCarsTakenOffTheRoad.text = $"{Math.Round(co2Produced / 4.6f, 1)}";
            treesPlanted.text = $"{Math.Round(co2Produced / 0.06, 1)}";

            tabDescription.text = tabDescriptions[choice];

            var cost = 0f;
            var totalInc = 0f;

            // Federal, state and utility incentives are summed for each analysis before
            // interpolating.
            var currentInc = finCase.financialDetails.federalIncentive + finCase.financialDetails.stateIncentive +
                             finCase.financialDetails.utilityIncentive;
            var nextInc = nextFinCase.financialDetails.federalIncentive + nextFinCase.financialDetails.stateIncentive +
                          nextFinCase.financialDetails.utilityIncentive;
            
            var totalIncentives = math.lerp(currentInc, nextInc, lerpValue);
            var costWithoutSolarEnergy = math.lerp(finCase.financialDetails.costOfElectricityWithoutSolar,
                nextFinCase.financialDetails.costOfElectricityWithoutSolar, lerpValue);
            var srecTotal = math.lerp(finCase.financialDetails.lifetimeSrecTotal,
                nextFinCase.financialDetails.lifetimeSrecTotal, lerpValue);
            var remainingBill = math.lerp(finCase.financialDetails.remainingLifetimeUtilityBill,
                nextFinCase.financialDetails.remainingLifetimeUtilityBill, lerpValue);
            
            // The SREC row is shown only when the interpolated lifetime total is positive.
            srecGameObject.SetActive(srecTotal > 0);
            srec.text = srecTotal.ToString("C0", culture);
            
            // Runs before the switch so the lease branch can still hide the bubbles and the
            // detailed estimate afterwards.
            ToggleUIElements(choice);
            switch (choice)
            {
                //Cash
                case 0:
                    var paybackYears = math.lerp(finCase.cashPurchaseSavings.paybackYears, nextFinCase.cashPurchaseSavings.paybackYears, lerpValue);
                    yearsUntilPaybackGameObject.SetActive(paybackYears > 0);
                    
                    var outOfPocketCost = math.lerp(finCase.cashPurchaseSavings.outOfPocketCost, nextFinCase.cashPurchaseSavings.outOfPocketCost, lerpValue);
                    upfrontCost.text = outOfPocketCost.ToString("C0", culture);
                    upfrontCostDescription.text = $"Based on a {size} kW installation.";
                    // The bubble shows the out-of-pocket cost after incentives, rounded down:
                    // $18,500 - $5,550 gives $12,950.
                    upfrontCostBubble.text = Math.Floor(outOfPocketCost - totalIncentives).ToString("C0", culture);
                    
                    // Cash cost is the interpolated upfront cost plus the remaining utility bills,
                    // minus SREC income.
                    cost = math.lerp(finCase.cashPurchaseSavings.upfrontCost, nextFinCase.cashPurchaseSavings.upfrontCost, lerpValue) + remainingBill - srecTotal;
                    totalPaymentsOver20YearsDescription.text = $"{totalInc.ToString("C0", culture)} : Modern solar arrays use micro-inverters and should require no maintenance during their first 20 years. \n{remainingBill.ToString("C0", culture)} : Remaining utility bills assuming 2.2% annual price increases.";
                    // The warning appears whenever the cost with solar exceeds the cost of
                    // electricity without solar; the other tabs apply the same rule.
                    warningGameObject.SetActive(costWithoutSolarEnergy - cost < 0);
                    totalPaymentsOver20Years.text = remainingBill.ToString("C0", culture);
                    
                    yearsUntilPaybackBubble.text = $"{Math.Floor(paybackYears)}";
                    var savingsYear20 = math.lerp(finCase.cashPurchaseSavings.savings.savingsYear20,
                        nextFinCase.cashPurchaseSavings.savings.savingsYear20, lerpValue);
                    
                    twentyYearBenefitsBubble.text = Math.Ceiling(savingsYear20).ToString("C0", culture);
                
                    break;
                //Lease
                case 1:
                    // The lower analysis's flag decides whether leases are offered; when they
                    // aren't, the lease-not-allowed view replaces the estimate.
                    if (!finCase.leasingSavings.leasesAllowed)
                    {
                        ToggleLeaseNotAllowedUIElements();
                        break;
                    }
                    
                    upfrontCost.text = $"$0";
                    upfrontCostBubble.text = $"$0";
                    upfrontCostDescription.text = $"";
                    var annualLeasingCost = math.lerp(finCase.leasingSavings.annualLeasingCost, nextFinCase.leasingSavings.annualLeasingCost, lerpValue);
                    
                    // Lease cost is twenty years of annual payments plus the remaining bills:
                    // $1,200 a year gives $24,000 plus the bills, described as 240 monthly
                    // payments of $100.
                    cost = 20 * annualLeasingCost + remainingBill;
                    warningGameObject.SetActive(costWithoutSolarEnergy - cost < 0);

                    avgAnnualSavingsBubble.text = Math.Ceiling(annualLeasingCost).ToString("C0", culture);

                    totalPaymentsOver20YearsDescription.text = $"{(cost - remainingBill).ToString("C0", culture)} : 240 monthly lease payments of {((cost - remainingBill) / 240).ToString("C0", culture)}.\n${remainingBill.ToString("C0", culture)} : Remaining utility bills assuming 2.2% annual price increases.";
                    totalPaymentsOver20Years.text = cost.ToString("C0", culture);
                    break;
                
                //Finance
                case 2:
                    upfrontCost.text = $"$0";
                    upfrontCostBubble.text = $"$0";
                    upfrontCostDescription.text = $"Your loan will cover the cost of your {size} kW installation.";
                    var annualLoanPayment = math.lerp(finCase.financedPurchaseSavings.annualLoanPayment, nextFinCase.financedPurchaseSavings.annualLoanPayment, lerpValue);
                    
                    // Finance cost is twenty years of loan payments plus the remaining bills,
                    // minus SREC income.
                    cost = 20 * annualLoanPayment + remainingBill - srecTotal;
                    warningGameObject.SetActive(costWithoutSolarEnergy - cost < 0);

                    totalPaymentsOver20Years.text = cost.ToString("C0", culture);
                    totalPaymentsOver20YearsDescription.text = $"{(cost - remainingBill).ToString("C0", culture)} : 240 monthly loan payments of {((cost - remainingBill) / 240).ToString("C0", culture)}. Assumes 6.6% interest. \n{remainingBill.ToString("C0", culture)} : Remaining utility bills assuming 2.2% annual price increases.";
                    break;
            }

            // Shared by every tab: diff is the saving over the period, so a diff of $15,000 shows
            // $750 a year after dividing by 20 and rounding down.
            var diff = costWithoutSolarEnergy - cost;
            avgAnnualSavingsBubble.text = Math.Floor(diff / 20).ToString("C0", culture);
            total20YearSavingsBubble.text = Math.Ceiling(diff).ToString("C0", culture);

            costWithoutSolar.text = costWithoutSolarEnergy.ToString("C0", culture);
            costWithSolar.text = cost.ToString("C0", culture);
            // Incentives are shown negated, as a deduction from cost.
            federalandStateIncentives.text = (-totalIncentives).ToString("C0", culture);
            fedralAndStateIncentivesDescription.text = $"{totalIncentives.ToString("C0", culture)} : Federal Investment Tax Credit (ITC). \n$0 : State tax credit.";
            savings.text = Math.Round(diff).ToString("C0", culture);
        }
    }
}
