/*
 * Displays one hail-trace record as a row in a UI list. SetData fills the five text fields from
 * the record and keeps the record so GetDate can return its date later. OnSelected and OnRemove
 * bind caller callbacks to the select and remove buttons. SetSelected shows or hides the blocker
 * overlay and the remove button together.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HailTraceListItem : MonoBehaviour
{
    [SerializeField] private TMP_Text date;
    [SerializeField] private TMP_Text maxAlgorithmHailSize;
    [SerializeField] private TMP_Text maxMeteorologistHailSize;
    [SerializeField] private TMP_Text maxMeteorologistWindSpeedMph;
    [SerializeField] private TMP_Text maxMeteorologistTornadoEfRank;
    [SerializeField] private Image bgImage;
    [SerializeField] private GameObject blocker;
    [SerializeField] private Button selectButton;
    [SerializeField] private Button removeButton;
    private SysalinHailTraceItem hailTraceData;
    private bool _selected = false;

    public void SetData(SysalinHailTraceItem hailTraceData, int index)
    {
        this.hailTraceData = hailTraceData;
        // Formats with the full month name and a zero-padded day, using the current culture.
        date.text = hailTraceData.date.ToString("MMMM dd, yyyy");
        // A value whose ToString is empty or whitespace shows "---"; any other value gets an inch
        // mark, so 1.75 becomes 1.75". The three lines below follow the same rule with their own
        // suffixes.
        maxAlgorithmHailSize.text = string.IsNullOrWhiteSpace(hailTraceData.max_algorithm_hail_size.ToString()) ? "---" : hailTraceData.max_algorithm_hail_size.ToString() + "\"";
        maxMeteorologistHailSize.text = string.IsNullOrWhiteSpace(hailTraceData.max_meteorologist_hail_size.ToString()) ? "---" : hailTraceData.max_meteorologist_hail_size.ToString() + "\"";
        maxMeteorologistWindSpeedMph.text = string.IsNullOrWhiteSpace(hailTraceData.max_meteorologist_wind_speed_mph.ToString()) ? "---" : hailTraceData.max_meteorologist_wind_speed_mph.ToString() + " MPH";
        maxMeteorologistTornadoEfRank.text = string.IsNullOrWhiteSpace(hailTraceData.max_meteorologist_tornado_ef_rank.ToString()) ? "---" : hailTraceData.max_meteorologist_tornado_ef_rank.ToString() + " EF";
    }

    public void OnSelected(Action action)
    {
        // Clearing the listeners first means a repeated call replaces the callback instead of
        // adding a second one, so one click runs only the latest action.
        selectButton.onClick.RemoveAllListeners();
        selectButton.onClick.AddListener(() =>
        {
            action.Invoke();
        });
    }

    public void OnRemove(Action action)
    {
        removeButton.onClick.RemoveAllListeners();
        removeButton.onClick.AddListener(() =>
        {
            action.Invoke();
        });
    }

    /// <summary>
    /// The remove button can only be reached while the row is selected, because it is shown and
    /// hidden together with the blocker.
    /// </summary>
    public void SetSelected(bool selected)
    {
        _selected = selected;
        blocker.SetActive(_selected);
        removeButton.gameObject.SetActive(_selected);
    }

    public DateTime GetDate()
    {
        return hailTraceData.date;
    }
}
