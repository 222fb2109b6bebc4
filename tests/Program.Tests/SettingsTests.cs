/*
 * These xUnit tests drive the map app's settings screen through Player.Commands, which sets a
 * control from a string of the form object.control value, and then check what the change did to
 * the map pins, the SettingsController fields, PlayerPrefs and the map's current type. Each test
 * signs in, opens the settings screen and only then sets controls. Two of the tests also restart
 * the app with Restart, which comes from LoginTests, and check that the saved values are shown
 * again. MapType is read back to confirm the map switched, not only the stored preference.
 */
using System.Linq;
using Core;
using Markers;
using Orientation;
using Sysalin.AppNavigation;
using TMPro;
using UnityEngine;
using Xunit;
using static Program.Tests.LoginTests;

namespace Program.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The false argument leaves out inactive objects, so only pins that are currently shown
        /// are counted.
        /// </summary>
        static Marker3d[] Pins() => Engine.FindObjectsOfType<Marker3d>(false);
        static string MapType() => OnlineMaps.instance.mapType;

        /// <summary>Signs in and shows the seed's pins at street level (labels show above zoom 19).</summary>
        static void SignInToPins()
        {
            App.SignInToMap();
            // Zoom 20 is above the threshold of 19 that the summary gives, so pin labels should be
            // visible.
            Engine.Post(() => OnlineMaps.instance.SetPositionAndZoom(-97.7447, 30.2668, 20));
            // Polls for up to 60 for any pin that has an active label, which confirms that pins
            // have loaded and that labels start switched on.
            Assert.True(App.Run(() => Pins().Any(p => p.GetComponentsInChildren<TextMeshProUGUI>(false).Any()), 60));
            // A condition that never holds just lets the app run for the full period, so the pins
            // settle before the settings screen opens.
            App.Run(() => false, 1);
            OpenSettings();
        }

        /// <summary>The settings screen, as its button opens it (the player's "open SettingsUI").</summary>
        static void OpenSettings()
        {
            // Activates the settings object directly, and the half-second run lets it come up
            // before controls are set.
            Player.Commands.Find("SettingsUI").gameObject.SetActive(true);
            App.Run(() => false, 0.5f);
        }

        [Fact]
        public void ChangedSettingsApplyToThePinsAndComeBackAfterARestart()
        {
            // Not wrapped in using: the instance is handed to Restart below.
            var first = new App();
            SignInToPins();
            // Baseline scale for the size check: a scale of 1.0 here must read 1.5 after pinSize
            // is set to 1.5.
            var size = Pins()[0].transform.localScale.x;
            Player.Commands.Set("SettingsUI.enablePinLabels false");
            Player.Commands.Set("SettingsUI.pinSize 1.5");
            Player.Commands.Set("SettingsUI.pinOutline false");
            Player.Commands.Set("SettingsUI.dropPinOnTap false");
            // Index 2 is the third rotation entry, which is Landscape.
            Player.Commands.Set("SettingsUI.rotationLock 2");
            Player.Commands.Set("SettingsUI._themeDropdown 1");
            Assert.All(Pins(), p => Assert.Empty(p.GetComponentsInChildren<TextMeshProUGUI>(false)));
            Assert.Equal(size * 1.5f, Pins()[0].transform.localScale.x, 3);
            // With the outline toggle off, every pin's background image is clear, and the
            // controller reports IsTransparentBg as true.
            Assert.All(Pins(), p => Assert.Equal(Color.clear, p.transform.Find("bgImage").GetComponent<UnityEngine.UI.Image>().color));
            Assert.Equal("150%", Shown("SettingsUI/pinSizeText"));
            Assert.Equal("Tap the map to drop a pin", Shown("SettingsUI/dropPinText"));
            var settings = SettingsController.Instance;
            Assert.True(settings.IsTransparentBg && settings.DropPinOnTap && !settings.DisplayPinLabels);
            Assert.Equal(RotationLock.Landscape, settings.RotationLock);
            Assert.Equal(1, PlayerPrefs.GetInt("Theme_Index"));
            // The provider is set before the map type because the list of types depends on the
            // provider: provider 1 followed by type 1 gives arcgis.worldstreetmap.
            Player.Commands.Set("SettingsUI._mapProviderDropdown 1");
            Player.Commands.Set("SettingsUI._mapTypeDropdown 1");
            Assert.Equal("arcgis.worldstreetmap", MapType());
            using (Restart(first))
            {
                // The restarted app has to reach MapScene with the API ready, and is then given
                // two more seconds before the settings screen is opened.
                Assert.True(App.Run(() => App.Scene == "MapScene" && API.SysalinAPI.IsReady, 60));
                App.Run(() => false, 2);
                OpenSettings();
                // Toggles are shown as "[toggle] value", and dropdowns list their entries with a
                // star on the selected one.
                Assert.Equal("[toggle] False", Shown("SettingsUI/enablePinLabels"));
                Assert.Equal("[toggle] False", Shown("SettingsUI/pinOutline"));
                Assert.Equal("[toggle] False", Shown("SettingsUI/dropPinOnTap"));
                Assert.Equal("150%", Shown("SettingsUI/pinSizeText"));
                Assert.Equal("Tap the map to drop a pin", Shown("SettingsUI/dropPinText"));
                Assert.Equal("[dropdown] Auto | Portrait | *Landscape", Shown("SettingsUI/rotationLock"));
                Assert.Equal("[dropdown] Light | *Dark", Shown("SettingsUI/_themeDropdown"));
                Assert.Equal(1.5f, SettingsController.Instance.PinSize);
                Assert.Equal("arcgis.worldstreetmap", MapType());
            }
        }

        [Fact]
        public void TheQuickSearchSettingShowsTheBottomBarsSearchButton()
        {
            using var app = new App();
            App.SignInToMap();
            OpenSettings();
            // Uses the third navigation section's button, which starts hidden and only follows the
            // quick-search toggle.
            var search = App.Get<NavigationBar>().sections[2].connectedButton.gameObject;
            Assert.False(search.activeSelf);
            Player.Commands.Set("SettingsUI._quickSearchToggle true");
            Assert.True(search.activeSelf);
            Player.Commands.Press("NavigationBar/connectedButton#2"); // the button opens the quick search
            Assert.True(App.Run(() => Engine.FindObjectsOfType<Sysalin.NavigationMenu.SearchRecord>(false).Any(), 30));
            Player.Commands.Set("SettingsUI._quickSearchToggle false");
            Assert.False(search.activeSelf);
        }

        /// <summary>Providers that the company's map config turns off are not offered; the rest are found by their shown name.</summary>
        [Fact]
        public void AMapProviderIsPickedByItsShownNameAndOffersItsMapTypes()
        {
            using var app = new App();
            try
            {
                // This switch is static, so the finally block resets the map config and later
                // tests see the defaults again.
                MapConfig.IsAppleMapsEnabled = false;
                App.SignInToMap();
                OpenSettings();
                // Waits up to 60 for the provider list to fill, with four shown names and the
                // first one selected.
                Assert.True(App.Run(() => Shown("SettingsUI/_mapProviderDropdown") == "[dropdown] *Google | ArcGIS | OpenStreetMap | Nearmap", 60));
                App.Run(() => false, 1);
                Player.Commands.Set("SettingsUI._mapProviderDropdown 3");
                // Dropdown index 3 is saved as provider 4, while index 1 below is saved as 1, so
                // the stored id is not the position in the list.
                Assert.Equal(4, PlayerPrefs.GetInt("Map_Provider"));
                Assert.Equal(4, SettingsController.Instance.lastSelectedNearmapType);
                Player.Commands.Set("SettingsUI._mapProviderDropdown 1");
                Assert.Equal(1, PlayerPrefs.GetInt("Map_Provider"));
                Assert.Equal("[dropdown] *Worldimagery | Worldstreetmap", Shown("SettingsUI/_mapTypeDropdown"));
                Player.Commands.Set("SettingsUI._mapTypeDropdown 1");
                Assert.Equal("arcgis.worldstreetmap", PlayerPrefs.GetString("Map_Type"));
                Player.Commands.Set("SettingsUI._mapProviderDropdown 2");
                // Provider index 2 offers no map types, so the map-type section is hidden.
                Assert.False(App.Get<UI.SettingsUI>().transform.Find("_mapTypeObject").gameObject.activeSelf);
            }
            finally { MapConfig.Reset(); }
        }

        /// <summary>After a restart, picking another map type of the saved provider keeps that provider.</summary>
        [Fact]
        public void PickingAMapTypeAfterARestartKeepsTheSavedProvider()
        {
            var first = new App();
            App.SignInToMap();
            OpenSettings();
            App.Run(() => false, 1);
            Player.Commands.Set("SettingsUI._mapProviderDropdown 1");
            Player.Commands.Set("SettingsUI._mapTypeDropdown 1");
            using (Restart(first))
            {
                Assert.True(App.Run(() => App.Scene == "MapScene" && API.SysalinAPI.IsReady, 60));
                App.Run(() => false, 2);
                OpenSettings();
                // After the restart, the saved type is shown selected under the saved provider.
                Assert.True(App.Run(() => Shown("SettingsUI/_mapTypeDropdown") == "[dropdown] Worldimagery | *Worldstreetmap", 60));
                Player.Commands.Set("SettingsUI._mapTypeDropdown 0");
                // Choosing another type keeps provider 1 and switches the map to
                // arcgis.worldimagery.
                Assert.Equal(1, PlayerPrefs.GetInt("Map_Provider"));
                Assert.Equal("arcgis.worldimagery", MapType());
            }
        }
    }
}
