/*
 * Fills one row of a dynamic scroll list with a map marker's data. MarkerScroll holds the raw
 * fields, and MarkerDynamicScroll writes them into labels and images. It substitutes fallback text
 * for blank values and picks a badge, color and icon from the linked appointment pin. InitData
 * binds the CRM button to the row, and SetData rewrites every label on each call.
 */
using System;
using System.Text;
using API;
using Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using static API.SysalinAPI;

/// <summary>
/// Plain data for one row. The view reads it in SetData, and appt drives the badge and the job
/// flag.
/// </summary>
public class MarkerScroll : TScroll
{
    public string firstName;
    public string lastName;
    public string address;
    public string city;
    public string state;
    public string status;
    public DateTime createDate;
    public DateTime apptDate;
    public string canvasser;
    public string canvasserId;
    public string salesId;
    public string sales;
    public string pincode;
    public string click;
    public bool openFlag;
    public Color typeColor;
    public Sprite img;
    public bool block;
    public SysalinMarker marker;
    public SysalinApptPin appt;
}

public class MarkerDynamicScroll : DynamicScrollBase<MarkerScroll>
{
    [SerializeField]
    private Color[] colors;
    [SerializeField]
    private TextMeshProUGUI firstName, lastName, jobStatus, address, status, createDate, apptDate, canvasser, sales;
    [SerializeField]
    private Button crm;
    [SerializeField]
    private Image statusImage, pinImage, bgImage;
    [SerializeField]
    private Sprite apptIcon, jobIcon, defaultImg, myDayIcon;

    public bool IsJob { get; private set; }

    public override void Awake()
    {
        base.Awake();
        deleteButton.gameObject.SetActive(SysalinAPI.CanDelete);
    }

    public override void InitData(MarkerScroll item)
    {
        base.InitData(item);

        // Earlier listeners are removed first, so running InitData again on the same row leaves a
        // single CRM handler bound to the newest item.
        crm.onClick.RemoveAllListeners();
        crm.onClick.AddListener(() => item.list.OpenCRM(this));
    }

    private string GetAddress(MarkerScroll item)
    {
        StringBuilder builder = new StringBuilder();
        bool validAddress = !string.IsNullOrWhiteSpace(item.address),
             validState = !string.IsNullOrWhiteSpace(item.state),
             validCity = !string.IsNullOrWhiteSpace(item.city);

        if (validAddress)
        {
            builder.Append("Addr: ");
            builder.Append(item.address);
        }
        // Example: address "5 Main", state "TX" and a blank city give "Addr: 5 Main", a line
        // break, then "State:TX". A city alone gives " City:" plus the city, with a leading space.
        if (validState || validCity)
        {
            if (validAddress) builder.Append("\n");
            if (validState)
            {
                builder.Append("State:");
                builder.Append(item.state);
            }
            if (validCity)
            {
                builder.Append(" City:");
                builder.Append(item.city);
            }
        }
        if (!validAddress && !validCity && !validState)
        {
            builder.Append("No address");
        }

        return builder.ToString();
    }

    public override void SetData(MarkerScroll item)
    {
        // Reset before the base call and set again below from the appt pin, so it never keeps a
        // value from earlier data.
        IsJob = false;

        base.SetData(item);
        block = item.block;

        firstName.text = "First Name: " + (string.IsNullOrWhiteSpace(item.firstName) ? "None" : item.firstName);
        lastName.text = "Last Name: " + (string.IsNullOrWhiteSpace(item.lastName) ? "None" : item.lastName);
        address.text = GetAddress(item);
        status.text = GetStatusText(item);
        // Years before 2000 are shown as unset, which covers a default DateTime with year 1.
        createDate.text = (item.createDate.Year < 2000) ? "---" : Helper.FormatDateShort(item.createDate, false);
        apptDate.text = "Appt: " + ((item.apptDate.Year < 2000) ? "Not set" : Helper.FormatDateWithTime(item.apptDate));
        canvasser.text = "Setter: " + (string.IsNullOrWhiteSpace(item.canvasser) ? "None" : item.canvasser);
        if (!string.IsNullOrWhiteSpace(item.sales))
        {
            sales.text = "Sales Rep: " + item.sales;
        }
        else
        {
            sales.text = "Sales Rep: Not set";
        }

        statusImage.color = item.typeColor;

        // Falls back to the default icon when none is given; a view pin below may still replace
        // it.
        pinImage.sprite = (item.img == null) ? defaultImg : item.img;

        IsJob = item.appt != null && item.appt.IsJob;

        // colors is indexed 0 for appointments, 1 for jobs and 2 for My Day, so it needs at least
        // three entries. My Day takes precedence over job, and job over appointment.
        if (item.appt != null && item.appt.IsViewPin)
        {
            jobStatus.gameObject.SetActive(true);
            bgImage.gameObject.SetActive(true);
            string text = string.Empty;
            if (item.appt.IsMyDay)
            {
                bgImage.color = colors[2];
                text += "Today: " + item.appt.myday_status;

                pinImage.sprite = myDayIcon;
            }
            else if (item.appt.IsJob)
            {
                bgImage.color = colors[1];
                text += "Service: " + (string.IsNullOrWhiteSpace(item.appt.service_status) ? "Not set" : item.appt.service_status);

                pinImage.sprite = jobIcon;
            }
            else if (item.appt.IsAppt)
            {
                bgImage.color = colors[0];
                text += "Status: " + (string.IsNullOrWhiteSpace(item.appt.appt_status) ? "Not set" : item.appt.appt_status);

                pinImage.sprite = apptIcon;
            }
            // If the pin matches none of the three kinds, the badge shows empty text and keeps its
            // previous color.
            jobStatus.text = text;
        }
        else
        {
            bgImage.gameObject.SetActive(false);
            jobStatus.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Takes the first non-blank of: the item's own status, the pin's status, a label for the pin's
    /// kind, then the label of the pin type looked up from pincode. Otherwise it returns "Not set".
    /// </summary>
    private string GetStatusText(MarkerScroll item)
    {
        if (!string.IsNullOrWhiteSpace(item.status))
        {
            return item.status;
        }
        else if (item.appt != null)
        {
            if (!string.IsNullOrWhiteSpace(item.appt.status))
            {
                return item.appt.status;
            }
            else if (item.appt.IsMyDay)
            {
                return "My Day";
            }
            else if (item.appt.IsJob)
            {
                return "Job";
            }
            else if (item.appt.IsAppt)
            {
                return "Appt";
            }
        }

        if (string.IsNullOrWhiteSpace(item.pincode))
        {
            return "Not set";
        }

        SysalinPinType type = SysalinAPI.TryGetPinTypeOrUnknown(item.pincode);
        if (type == null)
            return "Not set";
        return type.label;
    }
}
