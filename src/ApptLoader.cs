/*
 * Fetches appointment pins for the current screen area and hands them to the spawner in batches.
 * LoadData stops any running load and starts a coroutine that requests pins within the screen
 * bounds using the quick filter's lists. The coroutine copies the API's cached appts into a local
 * list, spawns them 50 per frame, then asks the spawner to refresh visibility.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Core;
using Map;
using UnityEngine;
using Widgets;

public class ApptLoader : MonoBehaviour
{
    [SerializeField]
    private ApptSpawner apptSpawner;
    [SerializeField]
    private ListScreen.ApptFilter apptFilter;
    [SerializeField]
    private QuickFilter quickFilter;

    private OnlineMapsTileSetControl _control;

    private List<SysalinApptPin> _apptPins = new List<SysalinApptPin>();
    
    void Start()
    {
        _control = OnlineMapsTileSetControl.instance;
    }
    
    public void LoadData()
    {
        if (apptFilter.SkipLoad())
            return;

        LoadData(quickFilter._apptFilter, quickFilter._jobFilter, quickFilter._myDayFilter, quickFilter.setterIds, quickFilter.salesIds);
    }
    
    public void LoadData(List<string> apptStatus, List<string> jobStatus, List<string> myDay, List<string> setterIds, List<string> salesIds)
    {
        // Earlier coroutines are stopped, so only the latest request's results get spawned.
        StopAllCoroutines();
        StartCoroutine(UpdateAppts(apptStatus, jobStatus, myDay, setterIds, salesIds));
    }

    IEnumerator UpdateAppts(List<string> apptStatus, List<string> jobStatus, List<string> myDay, List<string> setterIds, List<string> salesIds)
    {
        var screenBounds = SettingsController.Instance.ScreenBounds();
        // The coroutine waits for the API call. Results are then read from SysalinListAPI.appts,
        // not from a return value.
        yield return SysalinListAPI.LoadAppt(screenBounds.SouthWest, screenBounds.NorthEast, apptStatus, jobStatus, myDay, setterIds, salesIds,
            new List<string>(), 1, 333, -1L, -1L, -1L, -1L, "create_ts", false, "", "");
        yield return null;
        int index = 0;
        int indexMax = 50;

        _apptPins.Clear();
        foreach (var appt in SysalinListAPI.appts.Values) 
            _apptPins.Add(appt);
        
        foreach (var appt in _apptPins)
        {
            apptSpawner.SpawnAppt(appt);
            index++;
            // Yielding after every 50 spawns spreads instantiation over frames. For example, 120
            // pins yield after the 50th and 100th, so spawning takes three frames.
            if (index % indexMax == 0)
            {
                index = 0;
                yield return null;
            }
        }

        apptSpawner.UpdateAppt();
    }
}
