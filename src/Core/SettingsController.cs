/*
 * Keeps the device's map and pin settings in PlayerPrefs and loads them into properties in Awake.
 * Each setter updates the property, stores the value and then pushes the change to whichever
 * spawner or layer is assigned in the inspector. Start applies the stored map provider and type to
 * OnlineMaps. The provider choice and the quick search flag are read from PlayerPrefs on each
 * access rather than cached.
 */
using System;
using System.Collections.Generic;
using Map;
using Orientation;
using Owners;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Map, pin and app settings of the device, kept in PlayerPrefs and applied at once to the
    /// spawners set in the scene. Instance is the last one that ran Awake.
    /// </summary>
    public class SettingsController : MonoBehaviour
    {
        /// <summary>
        /// Null until an Awake has run, so code in other Awake methods may find it unset, depending
        /// on script order.
        /// </summary>
        public static SettingsController Instance;

        /// <summary>
        /// PlayerPrefs keys. Renaming one orphans the value already stored on devices, and Awake
        /// then falls back to its default.
        /// </summary>
        private const string MapProviderKey = "Map_Provider";
        private const string MapTypeKey = "Map_Type";
        private const string MapResolutionKey = "Map_Resolution";
        private const string RotationLockKey = "Rotation_Lock";
        private const string PinSizeKey = "Pin_Size";
        private const string HomeOwnerSizeKey = "HomeOwner_Size";
        private const string DropPinOnTapKey = "Drop_Pin_On_Tap";
        private const string UseEditWindowKey = "Use_Edit_Window";
        private const string PinLabelsKey = "Pin_Labels";
        private const string HomeOwnerLabelsKey = "HomeOwner_Labels";
        private const string TransparentBgKey = "Transparent_Pin_Bg";
        private const string UsdaLayerKey = "Usda_Layer";
        // Read by NavigationBar to show the quick search button.
        private const string QuickSearchKey = "QuickSearchActive";

        /// <summary>
        /// The stored provider setting is an index into this list, so reordering it in the
        /// inspector changes which provider an existing install gets.
        /// </summary>
        [SerializeField] private List<MapType> allMaps = new List<MapType>();

        [SerializeField] private MarkerSpawner markerSpawner;
        [SerializeField] private ApptSpawner apptSpawner;
        [SerializeField] private OwnersSpawner ownersSpawner;
        [SerializeField] private UsdaMapLayerLoader usdaLayer;

        /// <summary>Seconds a press must be held to drop a pin.</summary>
        public float LongPress = 0.5f;

        /// <summary>Ratings offered for a "Not Interested" pin that has no sub types.</summary>
        public List<string> notInterestedOptions = new List<string>();

        /// <summary>Pin codes whose new pins always open the details form.</summary>
        public List<string> allData = new List<string>();

        /// <summary>
        /// Starts at -1 on every run, because NonSerialized keeps Unity from saving or restoring
        /// it.
        /// </summary>
        [NonSerialized] public int lastSelectedNearmapType = -1;

        /// <summary>
        /// Raised only by SetMapResolution.
        /// </summary>
        public event Action OnMapResolutionChanged;

        public List<MapType> AllMaps => allMaps;
        public int MapResolutionOption { get; private set; }
        public RotationLock RotationLock { get; private set; }
        public float PinSize { get; private set; }
        public float HomeOwnerSize { get; private set; }
        public bool DropPinOnTap { get; private set; }
        public bool UseEditWindow { get; private set; }
        public bool DisplayPinLabels { get; private set; }
        public bool DisplayHomeOwnerNames { get; private set; }
        public bool IsTransparentBg { get; private set; }
        public bool ShowUsdaLayer { get; private set; }

        public bool ShowQuickSearchInNavigation
        {
            // A missing key gives 0, so quick search is off by default, and any stored value other
            // than 1 reads as off.
            get => PlayerPrefs.GetInt(QuickSearchKey, 0) == 1;
            set => PlayerPrefs.SetInt(QuickSearchKey, value ? 1 : 0);
        }

        private void Awake()
        {
            Instance = this;
            // Defaults when nothing is stored are resolution option 0, rotation lock 0 and sizes
            // of 1. Drop on tap is off, the edit window and both label kinds are on, and the
            // transparent background and USDA layer are off.
            MapResolutionOption = PlayerPrefs.GetInt(MapResolutionKey, 0);
            RotationLock = (RotationLock)PlayerPrefs.GetInt(RotationLockKey, 0);
            PinSize = PlayerPrefs.GetFloat(PinSizeKey, 1f);
            HomeOwnerSize = PlayerPrefs.GetFloat(HomeOwnerSizeKey, 1f);
            DropPinOnTap = PlayerPrefs.GetInt(DropPinOnTapKey, 0) == 1;
            UseEditWindow = PlayerPrefs.GetInt(UseEditWindowKey, 1) == 1;
            DisplayPinLabels = PlayerPrefs.GetInt(PinLabelsKey, 1) == 1;
            DisplayHomeOwnerNames = PlayerPrefs.GetInt(HomeOwnerLabelsKey, 1) == 1;
            IsTransparentBg = PlayerPrefs.GetInt(TransparentBgKey, 0) == 1;
            ShowUsdaLayer = PlayerPrefs.GetInt(UsdaLayerKey, 0) == 1;
        }

        /// <summary>
        /// The map's shown area; x is longitude and y latitude.
        /// </summary>
        public MapBounds ScreenBounds()
        {
            // Takes the west longitude with the south latitude (bottomRight.y), then the east
            // longitude with the north latitude. For a north-up view that is the south-west and
            // then the north-east corner. For example, topLeft (-97.8, 30.4) and bottomRight
            // (-97.6, 30.2) give (-97.8, 30.2) and (-97.6, 30.4).
            var topLeft = OnlineMaps.instance.topLeftPosition;
            var bottomRight = OnlineMaps.instance.bottomRightPosition;
            return new MapBounds(new OnlineMapsVector2d(topLeft.x, bottomRight.y),
                new OnlineMapsVector2d(bottomRight.x, topLeft.y));
        }

        /// <summary>
        /// The four corners of the shown area as a closed polygon of (longitude, latitude). The
        /// caller disposes the array.
        /// </summary>
        public NativeArray<float2> GetScreenBoundPoints()
        {
            var topLeft = OnlineMaps.instance.topLeftPosition;
            var bottomRight = OnlineMaps.instance.bottomRightPosition;
            // TempJob memory is meant for short-lived use, so the caller should dispose of it
            // within a few frames.
            var points = new NativeArray<float2>(4, Allocator.TempJob);
            // The points go top-left, top-right, bottom-right, bottom-left. The ring closes from
            // the last point back to the first, and no point is repeated.
            points[0] = new float2(topLeft.x, topLeft.y);
            points[1] = new float2(bottomRight.x, topLeft.y);
            points[2] = new float2(bottomRight.x, bottomRight.y);
            points[3] = new float2(topLeft.x, bottomRight.y);
            return points;
        }

        /// <summary>Index of the chosen provider in AllMaps.</summary>
        public int GetMapProvider()
        {
            // The clamp covers a stored index left over from a longer list. With 3 providers a
            // stored 5 gives 2. With an empty list the upper bound is Max(0, -1) = 0, so the
            // result is 0.
            return Mathf.Clamp(PlayerPrefs.GetInt(MapProviderKey, 0), 0, Mathf.Max(0, allMaps.Count - 1));
        }

        public MapType GetCurrentMapProvider()
        {
            // The empty check is needed because index 0 from GetMapProvider would not exist in an
            // empty list.
            return allMaps.Count == 0 ? null : allMaps[GetMapProvider()];
        }

        /// <summary>-1 when no provider has that name.</summary>
        public int GetMapProviderIndex(string mapName)
        {
            // The name must match mapName exactly, including case.
            return allMaps.FindIndex(m => m.mapName == mapName);
        }

        /// <summary>
        /// Keeps the provider and its map type ("" for the provider's default) and applies them to the map.
        /// </summary>
        public void SetMapProvider(int providerIndex, string mapType)
        {
            // The index is stored as given, and it is clamped only on read in GetMapProvider.
            PlayerPrefs.SetInt(MapProviderKey, providerIndex);
            PlayerPrefs.SetString(MapTypeKey, mapType);
            ApplyMapProvider();
        }

        /// <summary>
        /// Applies the stored choice once at startup, so a provider picked in an earlier session
        /// takes effect without calling SetMapProvider.
        /// </summary>
        private void Start() => ApplyMapProvider();

        /// <summary>Sets the kept provider and type on the map; an entry of MapTypes reads "provider.type".</summary>
        private void ApplyMapProvider()
        {
            var provider = GetCurrentMapProvider();
            var type = PlayerPrefs.GetString(MapTypeKey, "");
            // An empty stored type (the default, or "" passed in) falls back to the provider's
            // first MapTypes entry. A provider with no entries gets the empty string set as is.
            if (type == "" && provider.MapTypes.Count > 0) type = provider.MapTypes[0];
            OnlineMaps.instance.mapType = type;
        }

        public void SetMapResolution(int option)
        {
            MapResolutionOption = option;
            PlayerPrefs.SetInt(MapResolutionKey, option);
            // The property and PlayerPrefs are both updated before the event fires, so a handler
            // reading either sees the new option.
            OnMapResolutionChanged?.Invoke();
        }

        public void SetRotationLock(RotationLock rotationLock)
        {
            RotationLock = rotationLock;
            PlayerPrefs.SetInt(RotationLockKey, (int)rotationLock);
        }

        public void SetPinSize(float multiplier)
        {
            PinSize = multiplier;
            PlayerPrefs.SetFloat(PinSizeKey, multiplier);
            // Unity's bool conversion skips spawners that are unassigned or destroyed. The value
            // is still stored and is read back in the next Awake.
            if (markerSpawner) markerSpawner.UpdatePinSize(multiplier);
            // Pins and appointments share PinSize, while homeowners use HomeOwnerSize.
            if (apptSpawner) apptSpawner.UpdatePinSize(multiplier);
        }

        public void SetHomeOwnerSize(float multiplier)
        {
            HomeOwnerSize = multiplier;
            PlayerPrefs.SetFloat(HomeOwnerSizeKey, multiplier);
            if (ownersSpawner) ownersSpawner.UpdatePinSize(multiplier);
        }

        public void SetDropPin(bool onTap)
        {
            // Only stored: no spawner is notified, so the change shows wherever DropPinOnTap is
            // next read.
            DropPinOnTap = onTap;
            PlayerPrefs.SetInt(DropPinOnTapKey, onTap ? 1 : 0);
        }

        public void SetUseEditWindow(bool useEditWindow)
        {
            UseEditWindow = useEditWindow;
            PlayerPrefs.SetInt(UseEditWindowKey, useEditWindow ? 1 : 0);
        }

        public void SwitchPinOutline(bool transparent)
        {
            // Set before UpdateOutlines, which takes no argument, so code reading IsTransparentBg
            // during that update sees the new value.
            IsTransparentBg = transparent;
            PlayerPrefs.SetInt(TransparentBgKey, transparent ? 1 : 0);
            if (markerSpawner) markerSpawner.UpdateOutlines();
        }

        public void SwitchLabels(bool show)
        {
            DisplayPinLabels = show;
            PlayerPrefs.SetInt(PinLabelsKey, show ? 1 : 0);
            if (markerSpawner) markerSpawner.SwitchLabels(show);
        }

        public void SwitchHomeownerLabels(bool show)
        {
            DisplayHomeOwnerNames = show;
            PlayerPrefs.SetInt(HomeOwnerLabelsKey, show ? 1 : 0);
            if (ownersSpawner) ownersSpawner.SwitchLabels(show);
        }

        public void EnableUsdaLayer(bool show)
        {
            ShowUsdaLayer = show;
            PlayerPrefs.SetInt(UsdaLayerKey, show ? 1 : 0);
            // The layer is toggled only when a loader is assigned, but the choice is still kept
            // for the next Awake.
            if (usdaLayer) usdaLayer.ToggleLayer(show);
        }
    }
}
