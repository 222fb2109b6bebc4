/*
 * Drives a check-in and check-out clock. It asks the API whether a shift is open, swaps the two
 * buttons, and shows elapsed time while checked in. The stored check-in date is the shared state:
 * UpdateUI sets it from the dashboard reply, CheckOut clears it, and FixedUpdate redraws the timer
 * from it on each physics step.
 */
using System;
using System.Collections;
using API;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class PunchClock : MonoBehaviour
{
    [SerializeField]
    private Button checkInButton;
    [SerializeField]
    private Button checkOutButton;
    [SerializeField]
    private TextMeshProUGUI timerText;
    [SerializeField]
    private Core.LocationController location;

    private DateTime? _checkinDate;
    private double _lat;
    private double _lon;

    void Awake()
    {
        checkInButton.onClick.AddListener(CheckIn);
        checkOutButton.onClick.AddListener(CheckOut);
    }

    IEnumerator Start()
    {
        // Check-in is the default state until the dashboard reply says a shift is open.
        ShowCheckInButton();

        yield return new WaitUntil(() => SysalinAPI.IsReady);
        // A random delay of up to 1 s after the API is ready, then the open shift (if any) is shown.
        yield return new WaitForSeconds(UnityEngine.Random.value);

        yield return UpdateUI();
    }

    private IEnumerator UpdateUI()
    {
        // The callback receives the open shift's check-in time, or null when none is open.
        yield return SysalinPunchClockAPI.SendDashboardRequest((checkInDate) =>
    {
            _checkinDate = checkInDate;
            Debug.Log(_checkinDate);
            if (_checkinDate != null)
            {
                ShowCheckOutButton();
                CalculateTimeDifference();
            }
            else
            {
                ShowCheckInButton();
            }
        });
    }

    private void FixedUpdate()
    {
        CalculateTimeDifference();
    }

    public void CheckIn()
    {
        timerText.text = string.Empty;
        // LastPosition holds longitude in x and latitude in y.
        _lat = location.LastPosition.y;
        _lon = location.LastPosition.x;
        StartCoroutine(SysalinPunchClockAPI.SendCheckInRequest(_lat, _lon, (successValue) =>
        {
            // This text is set whatever the result; on success, UpdateUI then refreshes the
            // buttons and timer.
            timerText.text = "Checking In...";
            if(successValue)
            {
                StartCoroutine(UpdateUI());
            }
        }));
    }

    public void CheckOut()
    {
        timerText.text = "Checking Out";
        _lat = location.LastPosition.y;
        _lon = location.LastPosition.x;
        StartCoroutine(SysalinPunchClockAPI.SendCheckOutRequest(_lat, _lon, (checkOutValue) =>
        {
            if (checkOutValue)
            {
                ShowCheckInButton();
                timerText.transform.parent.gameObject.SetActive(false);

                // Clearing the date stops FixedUpdate from redrawing the timer.
                _checkinDate = null;
            }
            else
            {
                timerText.text = "CheckOut Failed";
            }
        }));
    }

    private void CalculateTimeDifference()
    {
        if (_checkinDate == null)
            return;

        // Measured against the local clock, DateTime.Now.
        var timeElapsed = DateTime.Now - (DateTime)_checkinDate;
        SetDateText(timeElapsed);
    }

    /// <summary>
    /// Shows the timer panel if it is hidden, then prints hours:minutes:seconds using absolute
    /// values. A check-in time ahead of the local clock by 2 min 10 s therefore prints 00:02:10
    /// rather than minus signs.
    /// </summary>
    private void SetDateText(TimeSpan difference)
    {
        if (!timerText.transform.parent.gameObject.activeSelf)
        {
            timerText.transform.parent.gameObject.SetActive(true);
        }

        // Hours count whole days too, so 26 hours elapsed displays as 26:00:00.
        timerText.text = string.Format("{0:00}:{1:00}:{2:00}", Math.Abs((int)difference.TotalHours), Math.Abs(difference.Minutes), Math.Abs(difference.Seconds));

    }

    private void ShowCheckInButton()
    {
        checkInButton.gameObject.SetActive(true);
        checkOutButton.gameObject.SetActive(false);
        // Hiding the timer's parent hides the whole timer panel, not just the text.
        timerText.transform.parent.gameObject.SetActive(false);
    }

    private void ShowCheckOutButton()
    {
        checkOutButton.gameObject.SetActive(true);
        checkInButton.gameObject.SetActive(false);
        timerText.transform.parent.gameObject.SetActive(true);

    }
}
