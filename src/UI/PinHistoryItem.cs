/*
 * Renders one history entry: the pin icon and colour come from the pin type looked up by status,
 * and labelled text shows canvasser, status and timestamp.
 */
using API;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PinHistoryItem : MonoBehaviour
    {
        [SerializeField] private Image pinImage;
        [SerializeField] private Image pinIcon;

        [SerializeField] private TextMeshProUGUI canvasserNameTxt;
        [SerializeField] private TextMeshProUGUI statusTxt;
        [SerializeField] private TextMeshProUGUI status2Txt;
        [SerializeField] private TextMeshProUGUI timeTxt;


        public void SetData(PinHistoryData data)
        {
            var pinType = SysalinAPI.TryGetPinType(data.status);
            pinIcon.sprite = pinType.img;
            pinImage.color = pinType.color;

            canvasserNameTxt.text = $"Canvasser : {data.canvasser_name}";
            statusTxt.text = $"Status : {data.status}";
            timeTxt.text = $"Date Modified : {data.create_ts}";

            // A null, empty or whitespace-only status2 clears the label instead of showing the
            // "Status2 : " prefix alone.
            string status2 = !string.IsNullOrEmpty(data.status2) && !string.IsNullOrWhiteSpace(data.status2)
                ? "Status2 : " + data.status2
                : "";
            status2Txt.text = status2;
        }
    }
}
