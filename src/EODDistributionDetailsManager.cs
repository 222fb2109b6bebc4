/*
 * Displays one EODDistributionDetailsObject: writes its heading to a text field and hands each of
 * six metrics' current and maximum values to its own HolderGameplanManager.
 */
using TMPro;
using UnityEngine;

public class EODDistributionDetailsManager : MonoBehaviour
{
    public TextMeshProUGUI headingText;
    public HolderGameplanManager timeInFieldManager;
    public HolderGameplanManager doorsKnockedManager;
    public HolderGameplanManager decisionMakersManager;
    public HolderGameplanManager appointmentsManager;
    public HolderGameplanManager sitsManager;
    public HolderGameplanManager salesManager;

    /// <summary>
    /// headingText and all six holder references must be assigned; looping, dq and compensation
    /// have no holder here and are not shown.
    /// </summary>
    public void SetDetails(EODDistributionDetailsObject eodDistributionDetailsObject)
    {
        headingText.text = eodDistributionDetailsObject.heading;

        timeInFieldManager.SetDetails(eodDistributionDetailsObject.timeInFieldCurrent, eodDistributionDetailsObject.timeInFieldMaximum);
        doorsKnockedManager.SetDetails(eodDistributionDetailsObject.doorsKnockedCurrent, eodDistributionDetailsObject.doorsKnockedMaximum);
        decisionMakersManager.SetDetails(eodDistributionDetailsObject.decisionMakersCurrent, eodDistributionDetailsObject.decisionMakersMaximum);
        appointmentsManager.SetDetails(eodDistributionDetailsObject.appointmentsCurrent, eodDistributionDetailsObject.appointmentsMaximum);
        sitsManager.SetDetails(eodDistributionDetailsObject.sitsCurrent, eodDistributionDetailsObject.sitsMaximum);
        salesManager.SetDetails(eodDistributionDetailsObject.salesCurrent, eodDistributionDetailsObject.salesMaximum);
    }
}
