/*
 * Builds the owner filter panel from the filter definitions cached in SysalinHomeOwnerFiltersAPI,
 * creating one element per definition according to its format, and publishes the saved choices
 * through static dictionaries. Start waits for Initialize, restores the two toggle flags from
 * PlayerPrefs, wires the toggles and calls OnOpen. OnOpen starts InitFilters only when nothing has
 * been built yet. Save commits every element and rebuilds SelectedOptions before asking the
 * OwnersSpawner to refresh, while OnCancel rolls each element back to its last committed state.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using Orientation;
using Owners;
using Sysalin.UI.Animations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OwnerFilterController : MonoBehaviour
{
    /// <summary>
    /// These keys are compared with each definition's format in InitFilters, and any other format
    /// gets no element.
    /// </summary>
    public const string MULTISELECTKEY = "MULT";

    public const string SEARCHKEY = "STR_SEARCH";
    public const string DATE_RANGE_KEY = "DATE_RANGE";

    [SerializeField] private UIModalTweenerController _uiModalTweenerController;
    [SerializeField] private OwnerFilterSearchPrefab ownerFilterSearchPrefab;
    [SerializeField] private OwnerFilterPrefab ownerMultiSelectFilterPrefab;
    [SerializeField] private OwnerFilterDateRangePrefab ownerDateRangeFilterPrefab;
    [SerializeField] private Transform content;
    [SerializeField] private OwnersSpawner ownersSpawner;
    [SerializeField] private ScrollRect scroll;
    /// <summary>
    /// Colours are handed out as index % Count, so the list needs at least one entry or InitFilters
    /// throws on the modulo.
    /// </summary>
    [SerializeField] private List<Color> filterColors;
    [SerializeField] private GameObject filterPanel;
    [SerializeField] private Toggle highlightRentersToggle;
    [SerializeField] private Toggle highlightNewMoversToggle;
    [SerializeField] private Toggle ownerModeToggle;
    [SerializeField] private GameObject filterTab;

    [Space(10)]
    [SerializeField] private Color renterColor;
    [SerializeField] private Color newMoverColor;

    /// <summary>
    /// This list is static, so it is shared by every controller; ResetFilters destroys its elements
    /// and Initialize only empties it.
    /// </summary>
    private static List<IOwnerFilterPrefab> filterGameObjectList = new();
    /// <summary>
    /// Keyed by filter id, with the committed values as the list; Save rebuilds it from scratch
    /// each time.
    /// </summary>
    public static Dictionary<string, List<string>> SelectedOptions = new();
    /// <summary>
    /// Filled with Add, so InitFilters depends on ResetFilters clearing it first, or a repeated
    /// build throws on a duplicate key.
    /// </summary>
    public static Dictionary<string, Color> FilterColorDictionary = new();

    public static bool highlightRenters = false;
    public static bool isOwnerMode = false;

    /// <summary>
    /// Blocks a second InitFilters coroutine while one is still waiting or building.
    /// </summary>
    private bool isLoadingFilters = false;
    /// <summary>
    /// This is an instance flag, so every new controller repeats Initialize even though the data it
    /// waits for is static.
    /// </summary>
    private bool _isInit = false;

    private static Dictionary<string, API.SysalinHomeOwnerFilter> homeOwnerFilters = new Dictionary<string, SysalinHomeOwnerFilter>();

    /// <summary>
    /// Initialize must finish before the toggles are wired. Because InitToggles adds its listeners
    /// before assigning isOn, a restored value that differs from the toggle's current state fires
    /// HighlightRenters or SetOwnerMode, which refresh the owners.
    /// </summary>
    private IEnumerator Start()
    {
        yield return Initialize();

        if (PlayerPrefs.HasKey("HighlightRenters"))
        {
            highlightRenters = PlayerPrefs.GetInt("HighlightRenters") == 1;
        }

        if (PlayerPrefs.HasKey("OwnerMode"))
        {
            isOwnerMode = PlayerPrefs.GetInt("OwnerMode") == 1;
        }

        InitToggles();
        OnOpen();
    }

    /// <summary>
    /// Tab 0 shows the "homeowner" filters, tab 1 the "permit" filters, and any other index shows
    /// all of them.
    /// </summary>
    public void OnTabChange(int index)
    {
        if (filterGameObjectList.Count == 0)
            return;

        // A normalized position of 1 is the top of the ScrollRect.
        scroll.verticalNormalizedPosition = 1;

        foreach (IOwnerFilterPrefab filter in filterGameObjectList)
        {
            string type = filter?.FilterType;

            switch (index)
            {
                case 0:
                    filter.gameObject.SetActive(type == "homeowner");
                    break;
                case 1:
                    filter.gameObject.SetActive(type == "permit");
                    break;
                default:
                    filter.gameObject.SetActive(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Waits a frame at a time until the API reports ready, then fetches definitions only when the
    /// shared cache is empty.
    /// </summary>
    private IEnumerator Initialize()
    {
        if (_isInit)
        {
            yield break;
        }

        filterGameObjectList.Clear();

        yield return new WaitUntil(() => SysalinAPI.IsReady);

        // The tab bar is shown only when permit data is enabled.
        filterTab.SetActive(SysalinAPI.ShowPermitData);

        if (SysalinHomeOwnerFiltersAPI.homeOwnerFilters.Count == 0)
        {
            yield return SysalinHomeOwnerFiltersAPI.GetHomeOwnerFilters();
        }

        _isInit = true;
    }

    private void InitToggles()
    {
        highlightRentersToggle.onValueChanged.AddListener(HighlightRenters);
        ownerModeToggle.onValueChanged.AddListener(SetOwnerMode);

        highlightRentersToggle.isOn = highlightRenters;
        ownerModeToggle.isOn = isOwnerMode;
    }

    /// <summary>
    /// ResetFilters runs before the wait so old elements and colours are gone before the new ones
    /// are built.
    /// </summary>
    private IEnumerator InitFilters()
    {
        if (isLoadingFilters)
        {
            yield break;
        }

        isLoadingFilters = true;
        ResetFilters();


        // OnFilterMenuButtonClick can reach this before Start's Initialize has finished, so
        // building holds until it has.
        yield return new WaitUntil(() => _isInit);

        // This keeps a reference to the API's dictionary, so OnOpen's Count check sees the same
        // data.
        homeOwnerFilters = SysalinHomeOwnerFiltersAPI.homeOwnerFilters;

        // index advances for every definition, including ones with an unknown format. With 3
        // colours and 5 definitions, they get colours 0, 1, 2, 0, 1.
        int index = 0;
        foreach (var filter in homeOwnerFilters)
        {
            IOwnerFilterPrefab prefab = null;

            switch (filter.Value.format)
            {
                case MULTISELECTKEY:
                    prefab = Instantiate(ownerMultiSelectFilterPrefab, content);
                    break;
                case SEARCHKEY:
                    prefab = Instantiate(ownerFilterSearchPrefab, content);
                    break;
                case DATE_RANGE_KEY:
                    prefab = Instantiate(ownerDateRangeFilterPrefab, content);
                    break;
            }

            if (prefab != null)
            {
                prefab.SetFilterId(filter.Key);
                prefab.SetFilterType(filter.Value.type);
                prefab.SetFilterName(filter.Value.english_name);
                prefab.SetFilterDescription(filter.Value.desc);
                prefab.SetFilterColor(filterColors[index % filterColors.Count]);

                // Only multi-select definitions take options; each data entry becomes one toggle,
                // with the key as its id and the value as its label.
                if (filter.Value.format == MULTISELECTKEY)
                {
                    foreach (var item in filter.Value.data)
                    {
                        (prefab as OwnerFilterPrefab).AddOption(item.Key, item.Value);
                    }
                }

                FilterColorDictionary.Add(filter.Key, filterColors[index % filterColors.Count]);
                filterGameObjectList.Add(prefab);
            }

            index++;
        }

        // These fixed keys are added after the definitions, so no filter id may be "renter" or
        // "newmover".
        FilterColorDictionary.Add("renter", renterColor);
        FilterColorDictionary.Add("newmover", newMoverColor);
        // After each build, only the homeowner tab's filters are visible.
        OnTabChange(0);
        isLoadingFilters = false;
    }


    /// <summary>
    /// The panel is activated before OnOpen, which builds the filters lazily on the first open or
    /// after the cache was empty.
    /// </summary>
    public void OnFilterMenuButtonClick()
    {
        _uiModalTweenerController.Open();
        filterPanel.SetActive(true);
        OnOpen();
    }

    private void OnOpen()
    {
        if (isLoadingFilters)
        {
            return;
        }

        // A rebuild is triggered if either the cached definitions or the built elements are
        // missing.
        if (homeOwnerFilters.Count == 0 || filterGameObjectList.Count == 0)
        {
            StartCoroutine(InitFilters());
        }
    }

    private void ResetFilters()
    {
        if (FilterColorDictionary.Count > 0)
        {
            FilterColorDictionary.Clear();
        }

        if (filterGameObjectList.Count > 0)
        {
            foreach (IOwnerFilterPrefab filter in filterGameObjectList)
            {
                // Destroy is deferred to the end of the frame, while the list is cleared straight
                // away.
                Destroy(filter.gameObject);
            }
        }

        filterGameObjectList.Clear();
    }

    /// <summary>
    /// Shows every filter whatever tab is selected.
    /// </summary>
    public void ResetSearch()
    {
        foreach (IOwnerFilterPrefab filter in filterGameObjectList)
        {
            filter.gameObject.SetActive(true);
        }
    }

    public void SearchFilters(string value)
    {
        ResetScroll();

        foreach (IOwnerFilterPrefab filter in filterGameObjectList)
        {

            // The match is a case-insensitive substring check, so an empty search shows all
            // filters.
            filter.gameObject.SetActive(filter.GetFilterName().ToLower().Contains(value.ToLower()));
        }
    }

    public void HighlightRenters(bool isOn)
    {
        // The static flag is read elsewhere, and it is stored as 1/0 so Start can restore it on
        // the next run.
        highlightRenters = isOn;
        PlayerPrefs.SetInt("HighlightRenters", isOn ? 1 : 0);
        ownersSpawner.RefreshOwners();
        ownersSpawner.UpdateMarkerVisibility();
    }

    public void SetOwnerMode(bool isOn)
    {
        isOwnerMode = isOn;
        PlayerPrefs.SetInt("OwnerMode", isOn ? 1 : 0);
        ownersSpawner.RefreshOwners();
        ownersSpawner.UpdateMarkerVisibility();
    }

    /// <summary>
    /// Clears both the UI and the committed values of each element, but SelectedOptions is only
    /// rebuilt on the next Save.
    /// </summary>
    public void ClearFilters()
    {
        foreach (IOwnerFilterPrefab filter in filterGameObjectList)
        {
            filter.ClearOptions();
        }

    }

    public void ResetScroll()
    {
        scroll.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// OnSave must run before GetSelectedOptions, which reads only committed values. Multi-select
    /// elements with nothing chosen return null and are skipped. An incomplete date range still
    /// adds its id with an empty list.
    /// </summary>
    public void Save()
    {
        SelectedOptions.Clear();

        foreach (IOwnerFilterPrefab filter in filterGameObjectList)
        {
            filter.OnSave();

            var selectedOptions = filter.GetSelectedOptions();
            if (selectedOptions == null)
                continue;

            // When two elements share an id, their values are merged under one key.
            if (!SelectedOptions.ContainsKey(filter.FilterId))
            {
                SelectedOptions.Add(filter.FilterId, selectedOptions[filter.FilterId]);
            }
            else
            {
                SelectedOptions[filter.FilterId].AddRange(selectedOptions[filter.FilterId]);
            }
        }

        ownersSpawner.RefreshOwners();
        ownersSpawner.UpdateMarkerVisibility();
        _uiModalTweenerController.Close();
    }

    /// <summary>
    /// Each element restores its controls from its last committed values, so unsaved edits are
    /// dropped.
    /// </summary>
    public void OnCancel()
    {
        foreach (IOwnerFilterPrefab filter in filterGameObjectList)
        {
            filter.OnCancel();
        }

        _uiModalTweenerController.Close();
    }
}
