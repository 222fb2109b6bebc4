/*
 * Manages map pins: all marker data sits in markers keyed by uuid, spawned Marker3d instances in
 * displayedMarkers, and UpdateMarkerVisibility decides which show. That pass runs the area filter
 * over every marker, drops pending deletions and quick-filtered ones, hands survivors to
 * clusterSystem, then applies visibility and refreshes labels and counts. Each created marker
 * subscribes to the label and outline delegates and unsubscribes when destroyed. Setting an active
 * area hides the plain pin view and limits visibility to markers inside its polygon, which are
 * also copied into the area's markers dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Core;
using DG.Tweening;
using Markers;
using Sysalin.Maps;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Utils;
using Widgets;

public class MarkerSpawner : MarkerSpawnerBase<Marker3d, SysalinMarker>
{
    /// <summary>
    /// Only the first Awake assigns this; later instances leave it unchanged.
    /// </summary>
    public static MarkerSpawner Instance;
    [SerializeField] private QuickFilter quickFilter;
    [SerializeField] private Map.MapWindowManager mapWindowManager;
    [SerializeField] private MarkerData markerData;
    [SerializeField] private ClusterSystem clusterSystem;
    [SerializeField] private ApptSpawner apptSpawner;
    [SerializeField] private RectTransform container;
    /// <summary>
    /// Labels show only when the map zoom is strictly above this; at the default 19, zoom 19 hides
    /// labels and 19.5 shows them.
    /// </summary>
    [SerializeField] private float maxLabelZoom = 19f;


    protected System.Action<bool> onLabelSwitchUpdated;
    protected System.Action onOutlineSwitchUpdated;
    protected List<SysalinMapObject> _enabledMarkers;
    /// <summary>
    /// Uuid of a marker to play its selection animation once, after the next visibility pass that
    /// enables markers; cleared after use.
    /// </summary>
    string _animateId;

    public IReadOnlyDictionary<string, SysalinMarker> AllMarkers => markers;
    public IReadOnlyDictionary<string, Marker3d> EnabledMarkers => displayedMarkers;
    public Area3d ActiveArea { get; private set; }

    protected override void Awake()
    {
        if (!Instance) Instance = this;
        base.Awake();
        _enabledMarkers = new List<SysalinMapObject>();
        DOTween.SetTweensCapacity(500, 50);
    }

    protected override Marker3d OnCreate()
    {
        Marker3d marker = base.OnCreate();

        // Same label rule as SwitchLabels, so a new marker matches the current label state.
        var showName = SettingsController.Instance.DisplayPinLabels && OnlineMaps.instance.floatZoom > maxLabelZoom;
        marker.SwitchLabel(showName);
        onLabelSwitchUpdated += marker.SwitchLabel;
        onOutlineSwitchUpdated += marker.UpdateBgOutline;

        // Clearing first leaves exactly one edit-menu handler even if the button already had
        // listeners.
        marker.button.onClick.RemoveAllListeners();
        marker.button.onClick.AddListener(() => mapWindowManager.ShowEditMenu(marker));
        return marker;
    }

    protected override void OnDestroyMarker(Marker3d marker)
    {
        onOutlineSwitchUpdated -= marker.UpdateBgOutline;
        onLabelSwitchUpdated -= marker.SwitchLabel;
        base.OnDestroyMarker(marker);
    }

    IEnumerator Start()
    {
        base.Start();
        OnlineMaps.instance.control.OnMapLongPress += TryEnableDrag;
        // Pin-created and marker-save events are subscribed only after a short delay and once the
        // API is initialized, so earlier events trigger no refresh here.
        yield return new WaitForSeconds(0.1f);
        yield return new WaitUntil(() => SysalinAPI.IsInitialized);
        MarkerPlacer.OnPinCreated += UpdateMarkerVisibility;
        MarkerData.OnMarkerSave += UpdateMarkerData;
    }

    /// <summary>
    /// Replaces stored data only for a known uuid; unknown markers are not added. A spawned marker
    /// also gets the new data and a selection animation.
    /// </summary>
    private void UpdateMarkerData(SysalinMarker marker)
    {
        if (markers.ContainsKey(marker.uuid))
        {
            markers[marker.uuid] = marker;
        }

        if (displayedMarkers.ContainsKey(marker.uuid))
        {
            displayedMarkers[marker.uuid].SetData(marker);
            displayedMarkers[marker.uuid].AnimateSelection();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MarkerPlacer.OnPinCreated -= UpdateMarkerVisibility;
        if (OnlineMaps.instance)
            OnlineMaps.instance.control.OnMapLongPress -= TryEnableDrag;
        if (markerData)
            MarkerData.OnMarkerSave -= UpdateMarkerData;
    }


    /// <summary>
    /// Adapter letting the pin-created event, whose marker argument is ignored, trigger a full
    /// visibility pass.
    /// </summary>
    private void UpdateMarkerVisibility(SysalinMarker obj)
    {
        UpdateMarkerVisibility();
    }

    /// <summary>
    /// A long press starts a pin drag only when the pointer is over a marker, the map is not being
    /// dragged and at most one touch is down; map dragging is then turned off so the gesture moves
    /// the pin.
    /// </summary>
    private void TryEnableDrag()
    {
        if (!Marker3d.IsPointerOverMarker) return;
        if (MapGesturesController.Instance.IsDragged) return;
        if (Input.touchCount > 1) return;
        Marker3d.PointerOverMarker.BeginDrag();
        MapGesturesController.Instance.CanDragMap = false;
    }

    public override void UpdateMarkerVisibility()
    {
        _enabledMarkers.Clear();
        
        // With clustering on and markers not hidden, clusters are rebuilt and an empty array is
        // applied with the skip flag set; none of the filters below run.
        if (!IsMarkersHidden && clusterSystem.UseClustering)
        {
            NativeArray<bool> alwaysShow = new NativeArray<bool>(0, Allocator.TempJob); // appt / assignment pins
            clusterSystem.UpdateClusters();
            ApplyVisibility(ref alwaysShow, true);
            alwaysShow.Dispose();
            return;
        }
        
        if (IsMarkersHidden)
        {
            // Hidden with no usable polygon (no area or under three points): the empty array is
            // applied and no marker is filtered.
            if (!ActiveArea || ActiveArea.markerPositions == null || ActiveArea.markerPositions.Count < 3)
            {
                NativeArray<bool> alwaysShow = new NativeArray<bool>(0, Allocator.TempJob); // appt / assignment pins
                ApplyVisibility(ref alwaysShow, true);
                alwaysShow.Dispose();
                return;
            }
        }
        
        // visibility and counts
        NativeArray<bool> visibilityArray = new NativeArray<bool>(markers.Count, Allocator.TempJob);
        // Always a fresh TempJob allocation, even when empty, so it must be disposed below.
        var jobPoints = GetActiveAreaPoints();
        // A polygon needs at least three points to enclose anything.
        var hasAreaPoints = ActiveArea && jobPoints.Length > 2;
        ApplyAreaFilter(ref visibilityArray, jobPoints, ActiveArea && jobPoints.Length > 2);
        if (hasAreaPoints)
        {
            int i = 0;
            // i tracks the position in markers.Values, relying on the same order ApplyAreaFilter
            // used; markers inside the area are added or refreshed in ActiveArea.markers, and
            // markers outside are not removed here.
            foreach (var marker in markers.Values)
            {
                if (visibilityArray[i])
                {
                    i++;
                    string id = marker.uuid;
                    if (ActiveArea.markers.ContainsKey(id))
                    {
                        if (!ActiveArea.markers[id].Equals(marker))
                        {
                            ActiveArea.markers[id] = marker;
                        }
                    }
                    else
                    {
                        ActiveArea.markers[id] = marker;
                    }
                }
                else
                {
                    i++;
                }
            }
        }
    jobPoints.Dispose();
        // Second pass walks markers.Values in the same order, so j stays aligned with
        // visibilityArray.
        int index = 0;
        
        foreach (SysalinMarker marker in markers.Values)
        {
            int j = index++;
            if (!visibilityArray[j])
                continue; // already filtered out
            // A marker pending deletion in ApiBuffer is hidden and dropped from the active area.
            if (ApiBuffer.HasDeleteOldKey(marker.uuid))
            {
                visibilityArray[j] = false;
                if (ActiveArea && ActiveArea.markers.ContainsKey(marker.uuid)) ActiveArea.markers.Remove(marker.uuid);
                continue;
            }

            
            // List mode applies the text, sales, creation date, appointment date and appointment
            // filters; otherwise only the creation date filter, and only when a date filter is
            // set.
            if (quickFilter.IsList)
            {
                
                if (quickFilter.FilteredByString(marker) || quickFilter.FilteredSales(marker.assignedUuid) ||
                    quickFilter.FilteredByCreateDate(marker.createTime) || quickFilter.FilteredByApptDate(marker.apptTime)
                    || quickFilter.FilteredApptForMarker(marker.uuid))
                {
                    visibilityArray[j] = false;
                    continue;
                }
            }
            else
            {
                if (quickFilter.HasDateFilter)
                {
                    if (quickFilter.FilteredByCreateDate(marker.createTime))
                    {
                        visibilityArray[j] = false;
                        continue;
                    }
                }
            }

            // Hides only when both creator and assignee are filtered; a filtered creator with an
            // unfiltered assignee stays visible unless its pin type is filtered.
            if (quickFilter.FilteredSetter(marker.createUserUuid) && quickFilter.FilteredSetter(marker.assignedUuid))
            {
                visibilityArray[j] = false;
            }
            else if (quickFilter.FilteredMarkerType(marker.pinType.code))
            {
                visibilityArray[j] = false;
            }
            else
            {
                visibilityArray[j] = true;
                _enabledMarkers.Add(marker);
            }
        }
        
        
        // When clustering reports true, enabling is skipped in ApplyVisibility along with the
        // position updates and selection animation below.
        var skipEnable = clusterSystem.ClusterMarkers(_enabledMarkers);
        
        ApplyVisibility(ref visibilityArray, skipEnable);

        if (!skipEnable)
        {
            foreach (var marker in displayedMarkers.Values)
            {
                clusterSystem.UpdatePosition<SysalinMarker>(marker);
            }
            if (_animateId != null && displayedMarkers.TryGetValue(_animateId, out Marker3d id))
            {
                id.AnimateSelection();
                _animateId = null;
            }
        }
        
        visibilityArray.Dispose();

        SwitchLabels(SettingsController.Instance.DisplayPinLabels && OnlineMaps.instance.floatZoom > maxLabelZoom);
        // Counts come from displayedMarkers after visibility has been applied.
        quickFilter.UpdateCounts(displayedMarkers);
    }

    /// <summary>
    /// Spawns right away without a visibility pass; does nothing when AddMarker rejects the data.
    /// </summary>
    public void AddMarkerInstant(SysalinMarker markerData)
    {
        if (!AddMarker(markerData))
            return;

        var marker = SpawnMarker(markerData);
        displayedMarkers[markerData.uuid] = marker;
    }

    /// <summary>
    /// A blank uuid is rejected. A known uuid is overwritten with no further checks, while a new
    /// one is rejected if it is pending deletion or has no pinType.
    /// </summary>
    public override bool AddMarker(SysalinMarker markerData)
    {
        if (string.IsNullOrWhiteSpace(markerData.uuid))
            return false; // invalid markers when no UUID

        if (markers.ContainsKey(markerData.uuid))
        {
            markers[markerData.uuid] = markerData;
            return true;
        }

        if (ApiBuffer.HasDeleteOldKey(markerData.uuid)) return false;
        if (markerData.pinType == null)
        {
            return false;
        }

        markers.Add(markerData.uuid, markerData);
        return true;
    }

    protected override Marker3d SpawnMarker(SysalinMarker markerData)
    {
        // A blank label or code falls back to the pin type's value, so pinType must be set here.
        if (string.IsNullOrWhiteSpace(markerData.label))
        {
            markerData.label = markerData.pinType.label;
        }

        if (string.IsNullOrWhiteSpace(markerData.code))
        {
            markerData.code = markerData.pinType.code;
        }

        var marker = base.SpawnMarker(markerData);
        marker.button.onClick.RemoveAllListeners();
        marker.button.onClick.AddListener(() => mapWindowManager.ShowEditMenu(marker));
        // ShowOnSpawn is a one-shot flag: cleared here, and the marker stays active unless list
        // mode's appointment filter hides it.
        if (markerData.ShowOnSpawn)
        {
            markerData.ShowOnSpawn = false;
            marker.SetActive(false == quickFilter.IsList || !quickFilter.FilteredApptForMarker(markerData.uuid));
            marker.TryEnable();
        }

        return marker;
    }

    /// <summary>
    /// Removes the spawned marker, its stored data and any active-area entry, so later visibility
    /// passes cannot bring it back.
    /// </summary>
    public void DeleteMarker(Marker3d toDelete)
    {
        base.DeleteMarker(toDelete.data.uuid);
        markers.Remove(toDelete.data.uuid);
        if (ActiveArea && ActiveArea.markers.ContainsKey(toDelete.data.uuid)) ActiveArea.markers.Remove(toDelete.data.uuid);
    }

    public void MoveMarker(Marker3dBase marker3d, Vector2 eventDataPosition)
    {
        clusterSystem.MoveMarker(marker3d, eventDataPosition);
    }

    public void UpdateMarkerCoords(Marker3d marker3d)
    {
        if (!marker3d || marker3d.data == null) return;
        clusterSystem.UpdateMarkerCoords(marker3d);
        // The server move runs as a coroutine on this component, so it stops if this component's
        // GameObject is disabled or destroyed.
        StartCoroutine(SysalinAPI.MovePin(marker3d.data));
    }


    /// <summary>
    /// The flag is set before the recompute so UpdateMarkerVisibility takes its hidden branch;
    /// cluster and appointment markers are hidden afterwards.
    /// </summary>
    public void HideMarkers()
    {
        IsMarkersHidden = true;
        UpdateMarkerVisibility();
        clusterSystem.HideMarkers();
        apptSpawner.HideMarkers();
    }

    public void ShowMarkers()
    {
        IsMarkersHidden = false;
        UpdateMarkerVisibility();
    }

    public bool IsMarkersHidden { get; private set; }

    /// <summary>
    /// A null area clears the filter and shows markers again; a set area hides the plain pin view
    /// before the area filter applies.
    /// </summary>
    public void SetActiveArea(Area3d selected)
    {
        ActiveArea = selected;
        if (selected)
        {
            HideMarkers();
        }
        else
        {
            ShowMarkers();
        }

        clusterSystem.HasActiveArea = ActiveArea;
    }

    public void SwitchLabels(bool enable)
    {
        // The zoom rule is applied here as well, so callers pass only the settings preference.
        onLabelSwitchUpdated?.Invoke(enable && OnlineMaps.instance.floatZoom > maxLabelZoom);
    }

    public void UpdatePinSize(float multiplier)
    {
        onSizeUpdated?.Invoke(multiplier);
        clusterSystem.UpdatePinSize(multiplier);
    }

    public void UpdateOutlines()
    {
        onOutlineSwitchUpdated?.Invoke();
    }
    
    /// <summary>
    /// Returns a new TempJob array the caller must dispose; it is empty when there is no area or no
    /// positions.
    /// </summary>
    public NativeArray<float2> GetActiveAreaPoints()
    {
        if (!ActiveArea ||ActiveArea.markerPositions == null)
        {
            return new NativeArray<float2>(0, Allocator.TempJob);
        }

        NativeArray<float2> points = new NativeArray<float2>(ActiveArea.markerPositions.Count, Allocator.TempJob);
        for (int i = 0; i < ActiveArea.markerPositions.Count; i++)
        {
            points[i] = ActiveArea.markerPositions[i];
        }

        return points;
    }

    /// <summary>
    /// Hides a spawned marker at once without animation; an unknown uuid is ignored.
    /// </summary>
    public void TryHide(string apptDataUuid)
    {
        if (displayedMarkers.ContainsKey(apptDataUuid))
        {
            displayedMarkers[apptDataUuid].SetActiveNoAnim(false);
        }
    }

    public void SetAnimate(string id)
    {
        _animateId = id;
    }

    /// <summary>
    /// Same cleanup as DeleteMarker, keyed by uuid for callers without a Marker3d.
    /// </summary>
    public void DeleteMarkerComplete(string uuid)
    {
        base.DeleteMarker(uuid);
        markers.Remove(uuid);
        if (ActiveArea && ActiveArea.markers.ContainsKey(uuid)) ActiveArea.markers.Remove(uuid);
    }
}
