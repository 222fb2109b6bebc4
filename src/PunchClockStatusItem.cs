/*
 * Holds the text and image references of one punch clock status row for other code to fill in. It
 * has no behavior of its own.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PunchClockStatusItem : MonoBehaviour
{
    public TextMeshProUGUI statusHeader;
    public TextMeshProUGUI date;
    public TextMeshProUGUI startTime;
    public TextMeshProUGUI endTime;
    public TextMeshProUGUI totalTime;
    public TextMeshProUGUI currentStatus;
    public Image currentStatusBG;
}
