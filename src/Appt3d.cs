/*
 * Sets the colour and icon of one appointment pin marker from its SysalinApptPin data. SetData
 * lets the generic base take the data, tints every element image with one colour, then picks one
 * icon sprite.
 */
using API;
using Core;
using Markers;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class Appt3d : Marker3dBaseGeneric<SysalinApptPin>
{
    [SerializeField]
    private Image[] elements;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Sprite apptIcon;
    [SerializeField]
    private Sprite jobIcon;
    [SerializeField]
    private Sprite myDayIconNeedUpd;
    [SerializeField]
    private Sprite myDayIconTask;
    [SerializeField]
    private Sprite myDayIconAppt;
    [SerializeField]
    private Sprite myDayIconFollowUp;
    [SerializeField]
    private Color appt;
    [SerializeField]
    private Color job;
    [SerializeField]
    private Color myDay;
    public Button button;

    /// <summary>
    /// My-day wins over job, and job wins over appointment, for both colour and icon. A pin with
    /// none of the three flags still gets the appt colour, but its icon sprite is left as it was.
    /// </summary>
    public override void SetData(SysalinApptPin apptData)
    {
        base.SetData(apptData);
        Color color = apptData.IsMyDay ? myDay : (apptData.IsJob ? job : appt);
        foreach (var el in elements)
            el.color = color;
        if (apptData.IsMyDay)
        {
            // Statuses must match exactly, including case and spaces. Any other status, including
            // null, shows the plain appointment icon.
            if (apptData.myday_status == "Appointment")
                icon.sprite = myDayIconAppt;
            else if (apptData.myday_status == "Follow Up")
                icon.sprite = myDayIconFollowUp;
            else if (apptData.myday_status == "Needs Status")
                icon.sprite = myDayIconNeedUpd;
            else if (apptData.myday_status == "Task")
                icon.sprite = myDayIconTask;
            else
                icon.sprite = apptIcon;
        }
        else if (apptData.IsJob)
        {
            icon.sprite = jobIcon;
        }
        else if (apptData.IsAppt)
        {
            icon.sprite = apptIcon;
        }
    }
}
