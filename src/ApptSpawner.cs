/*
 * Keeps every spawned appointment pin, keyed by uuid, and decides which are visible. SpawnAppt
 * creates new pins or updates existing ones. UpdateAppt runs on map position and zoom changes and
 * after each load. It hides pins that fail the quick filter's tests, or that lie outside the
 * active area while other markers are hidden. The remaining enabled pins are sorted by kind into
 * three lists, and then either the cluster systems refresh themselves or those lists are clustered
 * in their kind's colour.
 */
using System.Collections.Generic;
using API;
using Core;
using Map;
using System;
using Markers;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Widgets;

public class ApptSpawner : MonoBehaviour
{
    [SerializeField]
    private Color apptColor;
    [SerializeField]
    private Color jobsColor;
    [SerializeField]
    private Color myDayColor;
    [SerializeField]
    private MarkerSpawner markerSpawner;
    [SerializeField]
    private MapWindowManager mapWindowManager;
    [SerializeField]
    private Appt3d apptPrefab;
    [SerializeField]
    private QuickFilter quickFilter;
    /// <summary>
    /// Keyed by pin uuid; Awake replaces it with a new empty dictionary.
    /// </summary>
    [SerializeField]
    private Dictionary<string, Appt3d> _appts;
    [SerializeField] 
    private ClusterSystem clusterSystem;
    [SerializeField] 
    private ClusterSystem clusterSystemJob;
    [SerializeField] 
    private ClusterSystem clusterSystemMyDay;
    [SerializeField] 
    private RectTransform container;
    
    /// <summary>
    /// Rebuilt on each UpdateAppt with the pins that passed every filter and were already enabled.
    /// </summary>
    private List<Appt3d> _enabledPins = new List<Appt3d>();
    private List<SysalinMapObject> _apptData = new List<SysalinMapObject>();
    private List<SysalinMapObject> _jobData = new List<SysalinMapObject>();
    private List<SysalinMapObject> _myDayData = new List<SysalinMapObject>();
    
    public IReadOnlyList<Appt3d> EnabledAppts => _enabledPins;
    public IReadOnlyDictionary<string, Appt3d> AllAppts => _appts;

    void Awake()
    {
        _appts = new Dictionary<string, Appt3d>();
    }

    void Start()
    {
        OnlineMaps.instance.OnChangePosition += UpdateAppt;
        OnlineMaps.instance.OnChangeZoom += UpdateAppt;
    }

    public void UpdateAppt()
    {
        _apptData.Clear();
        _jobData.Clear();
        _myDayData.Clear();
        _enabledPins.Clear();
        
        foreach (var marker3d in _appts.Values)
        {
            // If the quick filter is not in list mode, or has any pin-type filter, every pin is
            // hidden and skips the checks below.
            if (!quickFilter.IsList || quickFilter.HasAnyPinTypeFilter)
                marker3d.SetActive(false);
            else
            {
                // While other markers are hidden, a pin stays only if an active area exists and
                // contains its longitude and latitude.
                if (markerSpawner.IsMarkersHidden && (!markerSpawner.ActiveArea ||
                                                      !markerSpawner.ActiveArea.IsPointInside(
                                                          marker3d.data.longitude, marker3d.data.latitude)))
                {
                    marker3d.SetActive(false);
                    continue;
                }

                // If the cluster system returns false, the pin is skipped without changing its
                // active state.
                if (!clusterSystem.UpdateMarker(marker3d))
                    continue;

                if (quickFilter.FilteredByString(marker3d.data) 
                    || quickFilter.FilteredSales(marker3d.data.sales_rep)
                    || quickFilter.FilteredByCreateDate(marker3d.data.create_ts)
                    || quickFilter.FilteredByApptDate(marker3d.data.appt_time))
                {
                    marker3d.SetActive(false);
                    continue;
                }

                // The pin is hidden here only if both setter checks hit.
                bool isSetterAndSales = quickFilter.FilteredSetter(marker3d.data.canvasserId) && quickFilter.FilteredSetter(marker3d.data.sales_rep);
                
                if (isSetterAndSales || quickFilter.FilteredAppt(marker3d.data.appt_status))
                {
                    marker3d.SetActive(false);
                    continue;
                }

                if (quickFilter.FilteredJob(marker3d.data.service_status))
                {
                    marker3d.SetActive(false);
                    continue;
                }

                if (quickFilter.HasMyDayFilter && !marker3d.data.IsMyDay)
                {
                    marker3d.SetActive(false);
                    continue;
                }

                // Spaces are removed from the my-day status before filtering, so "Follow Up" is
                // tested as "FollowUp".
                if (quickFilter.FilteredMyDay(marker3d.data.myday_status.Replace(" ", "").Trim()))
                {
                    marker3d.SetActive(false);
                    continue;
                }

                // Only pins that are already enabled are grouped. My-day takes priority over job,
                // and job over plain appointment.
                if (marker3d.IsEnabled)
                {
                    if (marker3d.data.IsMyDay)
                        _myDayData.Add(marker3d.data);
                    else if (marker3d.data.IsJob)
                        _jobData.Add(marker3d.data);
                    else
                        _apptData.Add(marker3d.data);
                    _enabledPins.Add(marker3d);
                }
            }
        }

        // This stays true only when markers are hidden, or when none of the three ClusterMarkers
        // calls returns true. If either checked cluster system has UseClustering on, it becomes
        // false and only that system updates.
        bool allClusterCanceled = true;
        if (!markerSpawner.IsMarkersHidden)
        {
            if (clusterSystem.UseClustering)
            {
                allClusterCanceled = false;
                clusterSystem.UpdateClusters();
            }
            else if (clusterSystemJob.UseClustering)
            {
                allClusterCanceled = false;
                clusterSystemJob.UpdateClusters();
            }
            else
            {
                allClusterCanceled = !clusterSystem.ClusterMarkers(_apptData, apptColor);
                allClusterCanceled &= !clusterSystemJob.ClusterMarkers(_jobData, jobsColor);
                allClusterCanceled &= !clusterSystemMyDay.ClusterMarkers(_myDayData, myDayColor);
            }
        }

        // When clustering is in effect, each pin is first deactivated. Every pin then gets a
        // TryEnable call.
        foreach (var pin in _appts.Values)
        {
            if (!allClusterCanceled)
                pin.SetActive(false);
            pin.TryEnable();
        }
    }

    public void UpdatePinSize(float multiplier)
    {
        foreach (var appt3d in AllAppts.Values)
        {
            appt3d.UpdatePinSize(multiplier);
        }
    }
    
    public void SpawnAppt(SysalinApptPin apptData)
    {
        // Pins without a uuid are ignored. A known uuid only refreshes the existing pin's data,
        // whether or not it is still a view pin.
        if (string.IsNullOrWhiteSpace(apptData.uuid))
            return;
        
        if (_appts.ContainsKey(apptData.uuid))
        {
            _appts[apptData.uuid].SetData(apptData);
            return;
        }

        // New pins are created only for view pins. Each one is sized from settings, set to open
        // the appointment menu on click, registered and handed to the cluster system. The marker
        // spawner is then asked to hide any marker with the same uuid.
        if (!apptData.IsViewPin)
        {
            return;
        }
        Appt3d appt = Instantiate(apptPrefab, container);
        appt.UpdatePinSize(SettingsController.Instance.PinSize);
        appt.SetData(apptData);
        appt.button.onClick.AddListener(() => mapWindowManager.ShowApptMenu(appt));
        _appts.Add(apptData.uuid, appt);
        clusterSystem.UpdateMarker(appt);

        markerSpawner.TryHide(apptData.uuid);
    }

    public void HideMarkers()
    {
        clusterSystem.HideMarkers();
        clusterSystemJob.HideMarkers();
        clusterSystemMyDay.HideMarkers();
    }
}
