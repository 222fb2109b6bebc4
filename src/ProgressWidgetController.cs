/*
 * Dashboard widget that shows progress metrics for a chosen period as icon items and as a weekly
 * bar chart. The dropdown is filled from the serialized period list. The selected period's value
 * is sent with the default user's uuid to two API calls, which store their JSON responses in
 * static strings. One response is read with JsonUtility into progress items. The other is read
 * with SimpleJSON into weeks of entries, and only each week's doors_knocked entry becomes a bar,
 * sized against the largest expected value. Both loads run on start, on each period change and on
 * re-enable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dashboard_Widgets.Prefabs;
using Sysalin.Common.Dashboard_Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.UI.Extensions.ColorPicker;
using SimpleJSON;
using System.Collections;
using API;
using System.Text.RegularExpressions;
using Widgets;

public class ProgressWidgetController : MonoBehaviour
{
    [SerializeField] private Transform progressContentWindow;
    [SerializeField] Transform progressBarContentWindow;
    [SerializeField] GameObject noDataForChart;
    [SerializeField] Transform entireWindow;
    [SerializeField] private ProgressItem progressItemPrefab;
    [SerializeField] ProgressBarItem progressBarItemPrefab;
    [SerializeField] private List<Sprite> progressItemIcons;
    [SerializeField] private TMP_Dropdown periodDropdown;
    [SerializeField] private List<DropDownOption> period;
    [SerializeField] GameObject loading;
    [SerializeField] GameObject noData;

    private readonly List<string> _colorList = new List<string>() { "#0096F6", "#FF7B46", "#9D45FB", "#C6FF27" };

    /// <summary>
    /// Set once the first loads finish; OnEnable checks it so that the first enable, which comes
    /// before Start, does not load twice.
    /// </summary>
    private bool _started;

    /// <summary>
    /// The first loads run one after the other. SetValueWithoutNotify selects the first period
    /// without firing UpdateVals, which would start duplicate loads.
    /// </summary>
    private IEnumerator Start()
    {
        periodDropdown.ClearOptions();

        var periodLabels = new List<string>();

        foreach (var period in period)
            periodLabels.Add(period.label);

        periodDropdown.AddOptions(periodLabels);

        periodDropdown.onValueChanged.AddListener(UpdateVals);

        periodDropdown.SetValueWithoutNotify(0);

        yield return UpdateDataForProgressItem();

        yield return UpdateDataForBarChart();

        _started = true;
    }

    /// <summary>
    /// A period change starts both loads side by side; each one reads the period from the
    /// dropdown's current value.
    /// </summary>
    private void UpdateVals(int arg0)
    {
        StartCoroutine(UpdateDataForProgressItem());
        StartCoroutine(UpdateDataForBarChart());
    }

    private void OnEnable()
    {
        if (_started)
        {
            StartCoroutine(UpdateDataForProgressItem());
            StartCoroutine(UpdateDataForBarChart());
        }
    }

    /// <summary>
    /// A null progressData is treated as no data; otherwise the old items are cleared and rebuilt
    /// from the parsed response.
    /// </summary>
    private IEnumerator UpdateDataForProgressItem()
    {
        noData.SetActive(false);

        progressContentWindow.gameObject.SetActive(false);

        loading.SetActive(true);

        yield return SysalinAPI.GetProgressData(period[periodDropdown.value].value, SysalinAPI.DefaultUser.uuid);

        if (SysalinAPI.progressData == null)
        {
            loading.SetActive(false);
            noData.SetActive(true);
            yield break;
        }

        var data = JsonUtility.FromJson<WidgetResponse>(SysalinAPI.progressData);
        if (data != null)
        {
            Debug.Log("Success");
            progressContentWindow.gameObject.SetActive(true);
            ClearDataInTransform(progressContentWindow.transform);
            SetupProgressChart(data);
        }
        else
        {
            noData.SetActive(true);
            Debug.Log("Error");
        }

        loading.SetActive(false);
    }

    /// <summary>
    /// The response's data object is keyed by week label, and each week holds an array of entries
    /// with a title, an actual value and an expected value.
    /// </summary>
    private IEnumerator UpdateDataForBarChart()
    {
        noData.SetActive(false);

        progressBarContentWindow.gameObject.SetActive(false);
        entireWindow.gameObject.SetActive(false);

        loading.SetActive(true);

        yield return SysalinAPI.GetProgressBarData(period[periodDropdown.value].value, SysalinAPI.DefaultUser.uuid);

        if (SysalinAPI.progressBarData == null)
        {
            loading.SetActive(false);
            noData.SetActive(true);
            yield break;

        }

        Debug.Log(SysalinAPI.progressBarData);


        var data = JSON.Parse(SysalinAPI.progressBarData);
        if (data != null)
        {
            Debug.Log("Success");
            progressBarContentWindow.gameObject.SetActive(true);
            entireWindow.gameObject.SetActive(true);

            ClearDataInTransform(progressBarContentWindow.transform);

            // The first pass finds the largest expected value among each week's first
            // doors_knocked entry; e.g. weekly expected values 10, 25 and 15 give max 25. The
            // break ends the scan of a week at that entry whether or not it raised max.
            var max = 0.0f;

            foreach (var weeks in data["data"].AsObject.Keys)
            {
                foreach (var datas in data["data"][weeks].AsArray.Values)
                    if (datas["title"].Value.Equals("doors_knocked"))
                    {
                        var expected = Convert.ToSingle(datas["expected"].Value, CultureInfo.InvariantCulture);

                        if (!(max < expected))
                            break;

                        max = expected;
                        break;
                    }
            }

            // The second pass creates one bar per week that has a doors_knocked entry, labelled
            // with the week key; every bar receives the same max.
            foreach (var weeks in data["data"].AsObject.Keys)
            {
                foreach (var datas in data["data"][weeks].AsArray.Values)
                    if (datas["title"].Value.Equals("doors_knocked"))
                    {
                        var progressBarItemPrefabItem = Instantiate(progressBarItemPrefab);
                        SetTransformAndResetScale(progressBarItemPrefabItem.transform, progressBarContentWindow);
                        progressBarItemPrefabItem.SetData(weeks,
                                                          Convert.ToSingle(datas["actual"].Value, CultureInfo.InvariantCulture),
                                                          Convert.ToSingle(datas["expected"].Value, CultureInfo.InvariantCulture),
                                                          max);
                        break;
                    }
            }

        }
        else
        {
            noData.SetActive(true);

            Debug.Log("Error");
        }

        // The no-data placeholder for the chart shows when the bar container has no children.
        noDataForChart.gameObject.SetActive(progressBarContentWindow.childCount == 0);

        loading.SetActive(false);
    }


    /// <summary>
    /// Destroy is deferred to the end of the frame, so destroying children while enumerating the
    /// transform does not disturb the loop.
    /// </summary>
    private static void ClearDataInTransform(Transform transform)
    {
        foreach (Transform child in transform)
            Destroy(child.gameObject);
    }

    /// <summary>
    /// SetParent keeps the world position by default, so the scale is reset to 1 and the world z
    /// set to 0.
    /// </summary>
    private static void SetTransformAndResetScale(Transform child, Transform parent)
    {
        child.SetParent(parent);
        child.localScale = new(1, 1, 1);
        var childPosition = child.position;
        childPosition = new(childPosition.x, childPosition.y, 0);
        child.position = childPosition;
    }

    private void SetupProgressChart(WidgetResponse response)
    {
        for (var i = 0; i < response.data.Length; i++)
        {
            var points = ParseTitles(response.data[i].title);
            // Here i % Length always equals i, so progressItemIcons needs at least as many sprites
            // as there are items.
            var sprites = progressItemIcons[i % response.data.Length];


            var progressItem = Instantiate(progressItemPrefab);
            SetTransformAndResetScale(progressItem.transform, progressContentWindow);


            var color = SetColorFromTitle(response.data[i].title);

            progressItem.SetData(points,
                                 sprites,
                                 color,
                                 response.data[i].actual,
                                 response.data[i].expected,
                                 response.data[i].perc,
                                 response.data[i].direction);
        }
    }

    /// <summary>
    /// Known keys get fixed labels. Any other title only has a leading lowercase a-z letter
    /// capitalised; e.g. sale becomes Sale and new_leads becomes New_leads.
    /// </summary>
    private static string ParseTitles(string title)
    {

        return title switch
        {
            "doors_knocked" => "Doors Knocked",
            "doors_knocked_per_hour" => "Doors per hour",
            _ => Regex.Replace(title, "^[a-z]", match => match.Value.ToUpper()),
        };

    }

    /// <summary>
    /// An unknown title falls back to the same blue as sit; the hex string is converted through
    /// HexColorField.
    /// </summary>
    private static Color32 SetColorFromTitle(string title)
    {
        var color = new Color32();
        string hexColor = title switch
        {
            "doors_knocked" => "#FF7B46",
            "doors_knocked_per_hour" => "#F4B400",
            "sale" => "#C6FF27",
            "sit" => "#0096F6",
            "appt" => "#0F9D58",
            "income" => "#4BCC8D",
            _ => "#0096F6",
        };
        HexColorField.HexToColor(hexColor, out color);
        return color;
    }
}
