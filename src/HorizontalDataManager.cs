/*
 * Fills a row of date-range labels once GraphValuesDerivationManager reports its graph data ready,
 * and blanks them on disable. Each dataList entry is two dates joined by " - "; both ends are
 * parsed with the current culture and re-rendered in the culture's short date pattern without the
 * year, using slashes. Labels beyond the data count show 0, and an empty dataList leaves the
 * labels untouched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HorizontalDataManager : MonoBehaviour
{
    public List<string> dataList = new List<string>();
    public List<TextMeshProUGUI> fourWeekstextsList;
    public List<TextMeshProUGUI> fiveWeekstextsList;

    public GraphManager GraphManager;

    void OnEnable()
    {
        StartCoroutine(FillData());
    }

    void OnDisable()
    {
        ResetData();
    }

    public IEnumerator FillData()
    {
        // Checks the flag each frame until it is set; OnEnable restarts this wait every time the
        // object is shown.
        yield return new WaitUntil(() => GraphValuesDerivationManager.Instance.graphDataCalculated);

        int counter = 0;
        if (dataList.Count > 0)
        {
            foreach (var item in fiveWeekstextsList)
            {
                if (counter < dataList.Count)
                {
                    var allDates = dataList[counter].Split(new string[] { " - " }, StringSplitOptions.None);

                    var startDate = allDates[0];
                    // An entry lacking " - " splits into one part, so this index throws.
                    var endDate = allDates[1];

                    var formattedStartDate = ReturnFormattedDate(startDate).Replace("-", "/");

                    Debug.Log("formattedStartDate in code: " + formattedStartDate);

                    var formattedEndDate = ReturnFormattedDate(endDate).Replace("-", "/");

                    var finalGoodDateFormat = formattedStartDate + " - " + formattedEndDate;

                    item.text = finalGoodDateFormat;
                }
                else
                {
                    item.text = 0.ToString();
                }
                counter++;
            }
        }
    }

    public void ResetData()
    {
        int counter = 0;
        foreach (var item in fiveWeekstextsList)
        {
            item.text = "";
            counter++;
        }
    }

    public string ReturnDateFormatByTimeZone()
    {
        // For "M/d/yyyy" this yields "M/d"; for "dd-MM-yyyy" it becomes "dd/MM/", and the trailing
        // slash is then trimmed to "dd/MM".
        string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace("yyyy", "").Trim();
        shortDatePattern = shortDatePattern.Replace("-", "/");

        if (shortDatePattern.EndsWith("/"))
        {
            shortDatePattern = shortDatePattern.TrimEnd('/');
        }

        Debug.Log("modifiedShortDatePattern: " + shortDatePattern);

        return shortDatePattern;
    }

    public string ReturnFormattedDate(string date)
    {
        string formattedDate = "";
        // Unparseable input returns an empty string, so that side of the range shows blank.
        if (DateTime.TryParse(date, out DateTime parsedDate))
        {
            formattedDate = parsedDate.ToString(ReturnDateFormatByTimeZone());
            Debug.Log("Formatted date in code: " + formattedDate);
        }
        else
        {
            Debug.Log("Trying to parse date failed: " + date);
        }
        return formattedDate;
    }
}
