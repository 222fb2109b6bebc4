using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using API;
using Markers;
using TMPro;
using UnityEngine;
using Xunit;
using static Program.Tests.MapTests;

namespace Program.Tests
{
    /// <summary>Areas and the map's overlays.</summary>
    public class AreaTests
    {
        /// <summary>Signs in as the manager (an area manager) and shows downtown Austin.</summary>
        static AreaSpawner OpenAsManager()
        {
            // This is the manager account. OnlyAnAreaManagerMayAddAreas shows that only this
            // account, not the demo rep, gets the add-area button.
            App.SignIn("manager@example.com", "manager123");
            Assert.True(App.Run(() => App.Scene == "MapScene" && SysalinAPI.IsReady, 60), "the map scene did not get ready");
            // The arguments are longitude, latitude, then zoom, so the view is centred on downtown
            // at zoom 17, where the seeded area a-1 falls in view.
            OnlineMaps.instance.SetPositionAndZoom(-97.7445, 30.268, 17);
            var spawner = App.Get<AreaSpawner>();
            // Only a-1 is waited for. The spawner is returned so callers can look up saved areas
            // in its Areas dictionary.
            Assert.True(App.Run(() => spawner.Areas.ContainsKey("a-1"), 15), "the areas did not load");
            return spawner;
        }

        /// <summary>
        /// Invariant formatting keeps a dot as the decimal separator in every culture, e.g.
        /// "doubletap -97.744 30.264" rather than "-97,744".
        /// </summary>
        static void DoubleTap(double lng, double lat) => MapTests.Touch(FormattableString.Invariant($"doubletap {lng} {lat}"));

        static AreaInteraction Interaction => App.Get<AreaInteraction>();

        /// <summary>In area mode, a finger held on an area selects it.</summary>
        static void SelectAreaAt(double lng, double lat)
        {
            // SwitchMode toggles the mode, so it is called only when area mode is off; calling it
            // again would leave area mode.
            if (!AreaInteraction.IsAreaMode) Player.Commands.Call("AreaInteraction.SwitchMode");
            App.Run(() => false, 0.5f);
            // The long press goes to the given point; the one second of frames after it lets the
            // selection take effect before the caller acts.
            MapTests.Touch(FormattableString.Invariant($"longpress {lng} {lat}"));
            App.Run(() => false, 1);
        }

        /// <summary>
        /// Reads the private instance field _addBtn by reflection and reports whether that add
        /// button is showing. If the field is renamed, GetField returns null and the test throws
        /// instead of asserting.
        /// </summary>
        static bool Shows(Component c) => ((UI.Effects.UiShowUpEffectBase)c.GetType().GetField("_addBtn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c)).IsShowed;

        [Fact]
        public void AreasInTheViewShowWithTheirNamesAndHideWhenTheMapLeaves()
        {
            using var app = new App();
            OpenMap();
            var spawner = App.Get<AreaSpawner>();
            Assert.True(App.Run(() => spawner.Areas.ContainsKey("a-1") && spawner.Areas.ContainsKey("a-2"), 15), "the areas did not load");
            Assert.Contains("label: Downtown North", Shown("AreaSpawner"));
            // The point (-97.744, 30.269) lies inside a-1, while -97.735, about 0.009 degrees
            // further east, lies outside it.
            Assert.True(spawner.Areas["a-1"].IsPointInside(-97.744, 30.269));
            Assert.False(spawner.Areas["a-1"].IsPointInside(-97.735, 30.269));
            OnlineMaps.instance.SetPosition(-97.70, 30.30); // far east
            // The area stays in the Areas dictionary; leaving the view only makes its game object
            // inactive.
            Assert.True(App.Run(() => !spawner.Areas["a-1"].gameObject.activeSelf, 10));
        }

        [Theory]
        [InlineData("demo@example.com", "demo123", false)]
        [InlineData("manager@example.com", "manager123", true)]
        public void OnlyAnAreaManagerMayAddAreas(string email, string password, bool manager)
        {
            using var app = new App();
            App.SignIn(email, password);
            Assert.True(App.Run(() => App.Scene == "MapScene" && SysalinAPI.IsReady, 60));
            App.Run(() => false, 2);
            Player.Commands.Call("AreaInteraction.SwitchMode");
            App.Run(() => false, 1);
            // With the demo rep the add button stays hidden (false); with the manager it shows
            // (true).
            Assert.Equal(manager, Shows(Interaction));
        }

        [Fact]
        public void DrawingANewAreaSavesItsCornersNameAndDescription()
        {
            using var app = new App();
            var spawner = OpenAsManager();
            Player.Commands.Call("AreaInteraction.SwitchMode");
            App.Run(() => false, 1);
            Player.Commands.Call("AreaInteraction.AddAdrea");
            App.Run(() => false, 1);   // the map settles on the new area
            // The four taps go round a rectangle 0.002 degrees wide and 0.0015 degrees tall, one
            // corner per tap, in order.
            DoubleTap(-97.7440, 30.2640);
            DoubleTap(-97.7420, 30.2640);
            DoubleTap(-97.7420, 30.2625);
            DoubleTap(-97.7440, 30.2625);
            Player.Commands.Set("AreaInteraction.areaLabelName Rainey Street");
            Player.Commands.Set("AreaInteraction.areaDescrEdit Bars and homes");
            Player.Commands.Call("AreaInteraction.ExitEditMode");
            JsonObject stored = null;
            // The match needs both a non-empty description and the typed label, so it only
            // succeeds once the record holds everything entered. Up to 10 seconds of frames are
            // allowed.
            Assert.True(App.Run(() => Safe(() => (stored = app.Backend.Store.Items("areas").FirstOrDefault(a => Field(a, "descript") != "" && Field(a, "label") == "Rainey Street")) != null), 10), "the area was not saved");
            // Rounding to 4 places absorbs floating-point noise on the way through, e.g.
            // -97.74400001 becomes -97.744, so Contains can compare exactly.
            var corners = stored["pins"].AsArray().Select(p => (Math.Round(p["longitude"].GetValue<double>(), 4), Math.Round(p["latitude"].GetValue<double>(), 4))).ToList();
            Assert.Equal(4, corners.Count);
            // These two tuples are the first and third taps, which are opposite corners of the
            // rectangle.
            Assert.Contains((-97.744, 30.264), corners);
            Assert.Contains((-97.742, 30.2625), corners);
            Assert.Equal("Bars and homes", Field(stored, "descript"));
            // The creator is the signed-in manager's uuid, u-mgr.
            Assert.Equal("u-mgr", Field(stored, "createUserUuid"));
            // The point (-97.743, 30.263) lies between longitudes -97.744 and -97.742 and between
            // latitudes 30.2625 and 30.264, so it is inside the new area.
            Assert.True(spawner.Areas[Field(stored, "uuid")].IsPointInside(-97.743, 30.263));
        }

        [Theory]
        [InlineData(2, "Tiny", null, "There must be at least 3 points.")]
        [InlineData(3, "", "New Area", null)]
        public void ANewAreaNeedsThreeCornersAndGetsADefaultName(int corners, string name, string savedAs, string error)
        {
            using var app = new App();
            var spawner = OpenAsManager();
            Player.Commands.Call("AreaInteraction.SwitchMode");
            App.Run(() => false, 1);
            Player.Commands.Call("AreaInteraction.AddAdrea");
            var points = new[] { (-97.7440, 30.2640), (-97.7420, 30.2640), (-97.7420, 30.2625) };
            // With 2 the third point is skipped, which should be refused with the error. With 3
            // and an empty name, the area should be saved as "New Area".
            foreach (var (lng, lat) in points.Take(corners)) DoubleTap(lng, lat);
            Player.Commands.Set("AreaInteraction.areaLabelName " + name);
            Player.Commands.Call("AreaInteraction.ExitEditMode");
            App.Run(() => false, 3);
            // Any area other than the seeded a-1 and a-2 was added by this test.
            var added = app.Backend.Store.Items("areas").Where(a => Field(a, "uuid") is not ("a-1" or "a-2")).ToList();
            if (savedAs == null)
            {
                Assert.Empty(added);
                Assert.EndsWith(error, Shown("Notification/messageTxt"));
                // After the refusal the spawner still holds only the two seeded areas.
                Assert.Equal(2, spawner.Areas.Count);
            }
            else Assert.Equal(savedAs, Field(added.Single(), "label"));
        }

        /// <summary>An area by lasso: the finger held and drawn round a block; a stroke too short for 3 corners is refused.</summary>
        [Theory]
        [InlineData("drag -97.7440 30.2640 -97.7420 30.2640 -97.7420 30.2625 -97.7440 30.2625", true)]
        [InlineData("drag -97.7440 30.2640 -97.74399 30.2640", false)]
        public void ALassoDrawnWithTheFingerSavesItsCornersAndTooShortAStrokeIsRefused(string stroke, bool saved)
        {
            using var app = new App();
            var spawner = OpenAsManager();
            Player.Commands.Call("AreaInteraction.SwitchMode");
            App.Run(() => false, 1);
            Player.Commands.Call("AreaInteraction.AddAdrea");
            App.Run(() => false, 1);
            // The stroke that follows is drawn in lasso mode rather than as taps.
            Player.Commands.Call("AreaBuilder.SwitchLasso");
            MapTests.Touch(stroke);
            Player.Commands.Set("AreaInteraction.areaLabelName Lasso Block");
            Player.Commands.Call("AreaInteraction.ExitEditMode");
            App.Run(() => false, 3);
            // The second stroke moves only 0.00001 degrees, too short to yield three corners, so
            // nothing may be added.
            var added = app.Backend.Store.Items("areas").Where(a => Field(a, "uuid") is not ("a-1" or "a-2")).ToList();
            if (!saved)
            {
                Assert.Empty(added);
                Assert.EndsWith("There must be at least 3 points.", Shown("Notification/messageTxt"));
                return;
            }
            // The check asks only for at least 4 pins, so a stroke sampled into more points than
            // its four listed corners still passes.
            Assert.True(added.Single()["pins"].AsArray().Count >= 4);
            Assert.True(spawner.Areas[Field(added.Single(), "uuid")].IsPointInside(-97.743, 30.263));
        }

        [Fact]
        public void EditingAnAreaRenamesItAndAssignsItToATeam()
        {
            using var app = new App();
            OpenAsManager();
            SelectAreaAt(-97.744, 30.269);
            Player.Commands.Call("AreaInteraction.SetEditMode");
            // Waits until the name field, read after its "[input] " marker, shows the current
            // name, so the edit starts from the loaded record.
            Assert.True(App.Run(() => Shown("AreaInteraction/areaLabelEditAlpha/areaLabelName").Split("[input] ").Last() == "Downtown North", 2));
            Player.Commands.Set("AreaInteraction.areaLabelName Downtown North East");
            Player.Commands.Set("AreaInteraction.areaDescrEdit North of 6th, east of Congress");
            Player.Commands.Set("AreaInteraction.teamToggle true");
            // Per the trailing comment, option 2 is South Team. It is saved as t-south, and the
            // area takes the colour #2E86DE, as the asserts below check.
            Player.Commands.Set("AreaInteraction.teamEdit 2"); // South Team
            Player.Commands.Call("AreaInteraction.ExitEditMode");
            var stored = app.Backend.Store.Find("areas", "a-1");
            Assert.True(App.Run(() => Safe(() => Field(stored, "descript") == "North of 6th, east of Congress"), 10), stored.ToJsonString());
            Assert.Equal("Downtown North East", Field(stored, "label"));
            Assert.Equal("t-south", Field(stored, "assignedTeams"));
            Assert.Equal("#2E86DE", Field(stored, "color"));
            // After a team is assigned, the stored user list is empty, and the area keeps its 4
            // corners.
            Assert.Empty(stored["assignedUsers"].AsArray());
            Assert.Equal(4, stored["pins"].AsArray().Count);
        }

        [Fact]
        public void DeletingAnAreaRemovesItFromTheServerAndTheMap()
        {
            using var app = new App();
            var spawner = OpenAsManager();
            SelectAreaAt(-97.744, 30.269);
            App.Run(() => false, 3); // the areas that the selection's move loads have come (they would bring the deleted one back)
            Player.Commands.Call("AreaInteraction.DeleteWithConfirmation");
            // The confirmation dialog shows first; nothing is deleted until Confirm is called.
            Assert.Contains("Delete current area?", Shown("Confirmation"));
            Player.Commands.Call("Confirmation.Confirm");
            Assert.True(App.Run(() => Safe(() => app.Backend.Store.Find("areas", "a-1") == null), 10), "the area was not deleted");
            Assert.True(App.Run(() => !spawner.Areas.ContainsKey("a-1"), 10), "the area stayed on the map");   // once the answer is read
            // Deleting one area leaves the other seeded area in the store.
            Assert.NotNull(app.Backend.Store.Find("areas", "a-2"));
        }

        [Fact]
        public void TheAreaCardSavesItsNameAndDescriptionAndKeepsItsReps()
        {
            using var app = new App();
            OpenMap();
            var spawner = App.Get<AreaSpawner>();
            Assert.True(App.Run(() => spawner.Areas.ContainsKey("a-1"), 15));
            var row = spawner.Areas["a-1"].data.GetScrollData(); // the list screen's row of the area
            row.area = spawner.Areas["a-1"];
            App.Get<AreaData>().ShowAreaData(row); // as the list screen's row opens it
            Assert.True(App.Run(() => Shown("AreaData/dataObject/areaName").EndsWith("Downtown North"), 10));
            Assert.EndsWith("Blocks north of 6th street", Shown("AreaData/dataObject/areaDescription"));
            Player.Commands.Set("AreaData.areaName Downtown Core");
            Player.Commands.Set("AreaData.areaDescription Lavaca to Congress");
            Player.Commands.Call("AreaData.Save");
            var stored = app.Backend.Store.Find("areas", "a-1");
            Assert.True(App.Run(() => Safe(() => Field(stored, "descript") == "Lavaca to Congress"), 10), stored.ToJsonString());
            Assert.Equal("Downtown Core", Field(stored, "label"));
            // Saving the card keeps the area's assigned rep u-demo.
            Assert.Equal(new[] { "u-demo" }, stored["assignedUsers"].AsArray().Select(u => u.ToString()));
            // The area's local data takes the new name too, not only the server record.
            Assert.Equal("Downtown Core", spawner.Areas["a-1"].data.label);
        }

        [Fact]
        public void MyAreasListsTheUsersAreasAndGoesToOne()
        {
            using var app = new App();
            OpenMap();
            var widget = App.Get<Widgets.MyAreasWidget>();
            Assert.True(App.Run(() => Shown("MyAreasWidget").Contains("Downtown North"), 10), Shown("MyAreasWidget"));
            Assert.DoesNotContain("Clarksville", Shown("MyAreasWidget")); // the south team's
            Assert.EndsWith("areasCount: 1", Shown("MyAreasWidget/areasCount"));
            // Moving the map away first means the return to a-1 after the click can be measured.
            OnlineMaps.instance.SetPositionAndZoom(-97.70, 30.30, 15);
            App.Run(() => false, 1);
            // Single fails unless exactly one item is listed, which matches the count of 1 shown
            // above.
            widget.GetComponentsInChildren<Widgets.MyAreaItem>(false).Single().go.onClick.Invoke();
            // Position x is longitude and y is latitude, so the map must end within 0.001 degrees
            // of (-97.744, 30.269).
            Assert.True(App.Run(() => Math.Abs(OnlineMaps.instance.position.x + 97.744) < 0.001 && Math.Abs(OnlineMaps.instance.position.y - 30.269) < 0.001, 10),
                OnlineMaps.instance.position.ToString());
        }

        [Fact]
        public void HailEventsNearTheMapListAndTheChosenStormShowsOnTheMap()
        {
            using var app = new App();
            OpenMap();
            Player.Commands.Call("HailTraceController.OnHailTraceModeToggle");
            Assert.True(App.Run(() => Shown("HailTraceController/areasCount").EndsWith("1 events found"), 10), Shown("HailTraceController"));
            // The one event is dated 30 days before today, written as full month name, two-digit
            // day and four-digit year.
            Assert.EndsWith(DateTime.Today.AddDays(-30).ToString("MMMM dd, yyyy"), Shown("HailTraceController/mLoopListView/HailTraceListItem/date"));
            // Pressing the list item's select button draws that storm as one WeatherData object.
            Player.Commands.Press("HailTraceListItem.selectButton");
            Assert.True(App.Run(() => Engine.FindObjectsOfType<WeatherData>(false).Length == 1, 10), "the storm was not drawn");
            // the meteorologist's hail sizes switched off hide it
            Player.Commands.Set("HailTraceController.meteorologistToggle false");
            Assert.True(App.Run(() => Engine.FindObjectsOfType<WeatherData>(false).Length == 0, 5));

            // the place, the radius and the smallest hail asked for decide which events come
            OnlineMaps.instance.SetPosition(-97.95, 30.27);                   // some 11 miles west of the storm
            Player.Commands.Call("HailTraceController.SwitchPinMode");        // the search point moves there
            Assert.True(App.Run(() => Shown("HailTraceController/areasCount").EndsWith("0 events found"), 10), Shown("HailTraceController"));
            // The settings carry over between passes. Radius 20 brings the storm back into range
            // from 11 miles, and then minimum hail size 1.5, still at radius 20, filters it out
            // again.
            foreach (var (setting, count) in new[] { ("radius 20", "1"), ("minHailSize 1.5", "0") })
            {
                // Per its comment, this first call shows the settings; the second call after the
                // Set applies them.
                Player.Commands.Call("HailTraceController.ApplyFilters");     // the settings
                Player.Commands.Set("HailTraceController." + setting);
                Player.Commands.Call("HailTraceController.ApplyFilters");
                Assert.True(App.Run(() => Shown("HailTraceController/areasCount").EndsWith(count + " events found"), 10), setting + ": " + Shown("HailTraceController"));
            }
        }

        [Fact]
        public void HomeownersWithoutTheOfflineGeocoderLoadNothingAndLeaveTheMapWorking()
        {
            using var app = new App();
            var spawner = OpenMap();
            // Dropping api.radar.io from the host map makes every request to it fail.
            UnityEngine.Networking.HostMap.Remove("api.radar.io"); // the geocoder is out of reach
            OnlineMaps.instance.SetPosition(-97.7526, 30.2769); // ho-1's house
            Player.Commands.Set("GridHomeOwnerLoader.ownersToggle true"); // zooms in to the owners' level
            Assert.True(App.Run(() => OnlineMaps.instance.floatZoom >= 19.4f, 5));
            // Eight seconds of frames give the owners' load time to finish or fail before the
            // check that no owner objects exist.
            App.Run(() => false, 8);
            Assert.Empty(Engine.FindObjectsOfType<Owners.Owner3d>(false));
            OnlineMaps.instance.SetPosition(-97.7431, 30.2672); // on to p-3
            // The pins must still load after the failed geocoder calls.
            Assert.True(App.Run(() => spawner.EnabledMarkers.ContainsKey("p-3") && spawner.EnabledMarkers["p-3"].gameObject.activeSelf, 15));
        }

        [Fact]
        public void TheUsdaLayerFailsOfflineAndTheMapKeepsWorking()
        {
            using var app = new App();
            var spawner = OpenMap();
            Player.Commands.Find("SettingsUI").gameObject.SetActive(true); // the settings screen's button
            App.Run(() => false, 0.5f);
            Player.Commands.Set("SettingsUI.enableUsdaMapLayer true");
            // The setting switches on at once, before any layer data arrives.
            Assert.True(Core.SettingsController.Instance.ShowUsdaLayer);
            App.Run(() => false, 3);
            // The layer's renderer, looked up on inactive children too, stays disabled because the
            // layer cannot load offline.
            Assert.False(App.Get<UsdaMapLayerLoader>().GetComponentInChildren<Renderer>(true).enabled);
            OnlineMaps.instance.SetPosition(-97.757, 30.277);
            // Moving near p-6 checks that pin loading still works with the failed layer switched
            // on.
            Assert.True(App.Run(() => spawner.EnabledMarkers.ContainsKey("p-6"), 15), "the pins stopped loading");
        }
    }
}
