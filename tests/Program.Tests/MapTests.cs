/*
 * Drives the app's map screen end to end under xUnit. Each test builds its own App and signs in.
 * It then steers the map through the touch player, named commands and direct button clicks.
 * App.Run waits on frame-driven conditions before each check of what the screen shows, what the
 * backend store holds and what the ApiBuffer queues still carry. OpenMap fixes a known view over
 * the seeded pins, so counts such as four in view and ten stored have meaning. Touch, LongPress
 * and Tap block until the finger lifts. Stored and Safe poll backend records that a request thread
 * may be writing, and an empty ApiBuffer queue is taken as the sign that a request got its answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using API;
using Core;
using DigitalRubyShared;
using Markers;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>Map and pins: pins in view, clusters, my position, drop, edit, status wheel, delete, history, labels.</summary>
    public class MapTests
    {

        /// <summary>Signs in and shows downtown Austin at street zoom: the seed's pins p-1..p-4 are in view, p-5..p-10 are not.</summary>
        internal static MarkerSpawner OpenMap()
        {
            App.SignInToMap();
            // Longitude comes first, then latitude, then zoom 17. Tests that later set zoom 13, 15
            // or 19.5 are measured from this level.
            OnlineMaps.instance.SetPositionAndZoom(-97.7445, 30.268, 17);
            var spawner = App.Get<MarkerSpawner>();
            // Polls for up to 15 seconds. The check only asks for at least four spawned pins, so a
            // test that needs the exact set compares the keys itself.
            Assert.True(App.Run(() => spawner.EnabledMarkers.Count >= 4, 15), "the pins in view did not show");
            return spawner;
        }

        /// <summary>A finger on the map, as the player's line (tap, longpress, doubletap lng lat; pan, drag lng lat lng lat).</summary>
        internal static void Touch(string line)
        {
            // Splits only at the first space, so "pan -97.7445 30.268 -97.7400 30.268" gives the
            // gesture "pan" and the whole coordinate string as its argument. The line must
            // therefore hold a space after the gesture name.
            var words = line.Split(' ', 2);
            Player.Finger.Touch(words[0], words[1]);
            // Waits up to 10 seconds for the simulated finger to lift, so the next step sees the
            // whole gesture. The line itself serves as the failure message.
            Assert.True(App.Run(() => !Player.Finger.Touching, 10), line);
        }

        /// <summary>A finger held on the map at these coordinates (the long press that drops a pin).</summary>
        internal static void LongPress(double lng, double lat) => Touch(FormattableString.Invariant($"longpress {lng} {lat}"));

        /// <summary>A tap on a pin.</summary>
        static void Tap(Marker3d marker)
        {
            // Invariant formatting keeps the decimal separator a dot, so a culture with comma
            // decimals cannot turn -97.7445 into -97,7445 inside the space-separated line.
            Touch(FormattableString.Invariant($"tap {marker.data.longitude} {marker.data.latitude}"));
            // The condition never turns true, so Run simply waits out half a second of frames and
            // lets the pin's popup open.
            App.Run(() => false, 0.5f);
        }

        /// <summary>The shown button of a menu whose label reads text.</summary>
        internal static Button Piece(Component menu, string text) =>
            menu.GetComponentsInChildren<Button>(false).FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>(true)?.text == text)
            ?? throw new Exception("no shown button " + text + " in " + menu.name);

        /// <summary>Waits until the backend holds n pins and the app has its answer (its create queue is empty).</summary>
        static bool Stored(App app, int n, float seconds = 30) =>
            App.Run(() => Safe(() => app.Backend.Store.Items("pins").Count() == n) && ApiBuffer.MarkersToCreate.Count == 0, seconds);

        /// <summary>A look at the backend's records, which its request thread may be changing just then.</summary>
        internal static bool Safe(Func<bool> look)
        {
            // A look that throws InvalidOperationException, as a collection changed during
            // enumeration does, counts as "not yet". The polling loop then retries on a later
            // frame instead of failing the test.
            try { return look(); }
            catch (InvalidOperationException) { return false; }
        }

        /// <summary>
        /// A missing object or key gives an empty string, so a comparison with expected text fails
        /// as a mismatch instead of throwing.
        /// </summary>
        internal static string Field(JsonObject o, string key) => o?[key]?.ToString() ?? "";

        /// <summary>The lines of the screen that a component's object shows.</summary>
        internal static string Shown(string prefix) => string.Join("\n", Player.Commands.Show().Split('\n').Where(l => l.StartsWith(prefix)));

        /// <summary>
        /// Only the notification text lines, which tests match with EndsWith against the message
        /// they expect.
        /// </summary>
        static string Toast => Shown("Notification/messageTxt");

        /// <summary>A rep's GPS trail of a day is drawn (the seed's is today's); a day without points draws nothing, and the day drawn again shows its start and end markers again.</summary>
        [Fact]
        public void ARepsTrailOfADayIsDrawnAndAnEmptyDayDrawsNothing()
        {
            using var app = new App();
            App.SignInToMap();
            var path = App.Get<PathManager.PathManager>();
            // Formats a day relative to today as month/day/year in invariant culture: 0 gives
            // today and -1 gives yesterday. InitPath takes that day after the user id.
            string Day(int days) => DateTime.Today.AddDays(days).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Today's trail is the seeded one, so it draws.
            Player.Commands.Call("PathManager.InitPath u-demo " + Day(0));
            Assert.True(App.Run(() => path.IsPathDrawn, 10));
            // The seed's trail for today becomes an eight-point polyline.
            Assert.Equal(8, path.GetComponent<Shapes.Polyline>().points.Count);
            Player.Commands.Call("PathManager.TakePathScreenshot");
            // The screenshot must produce exactly one file matching KnockBase_*.png in the app's
            // data folder, polled for up to 5 seconds.
            Assert.True(App.Run(() => System.IO.Directory.GetFiles(app.Data, "KnockBase_*.png").Length == 1, 5));
            var drawn = DashboardTests.F<List<Shapes.PolylinePoint>>(path, "_renderPoints").Select(p => p.point).ToList();   // focused, the trail spans a quarter of the screen
            // The larger of the x and z extents of the rendered points must lie between a fifth
            // and a third of the screen width. For a 1920-pixel screen that is 384 to 640.
            Assert.InRange(Math.Max(drawn.Max(p => p.x) - drawn.Min(p => p.x), drawn.Max(p => p.z) - drawn.Min(p => p.z)), UnityEngine.Screen.width / 5f, UnityEngine.Screen.width / 3f);
            Player.Commands.Call("PathManager.InitPath u-demo " + Day(-1));
            // Yesterday has no points, so the drawn flag drops and the polyline's points are
            // cleared.
            Assert.True(App.Run(() => !path.IsPathDrawn, 10));
            Assert.Empty(path.GetComponent<Shapes.Polyline>().points);
            // Drawing today again after the empty day checks that the start and end markers are
            // back among the 3D marker manager's items.
            Player.Commands.Call("PathManager.InitPath u-demo " + Day(0));
            Assert.True(App.Run(() => path.IsPathDrawn, 10));
            Assert.Contains(DashboardTests.F<OnlineMapsMarker3D>(path, "_startMarker"), OnlineMapsMarker3DManager.items);
            Assert.Contains(DashboardTests.F<OnlineMapsMarker3D>(path, "_endMarker"), OnlineMapsMarker3DManager.items);
        }

        /// <summary>
        /// Four seed pins in view with their labels, team mates in view and counts per pin type;
        /// then a pan swaps the loaded set.
        /// </summary>
        [Fact]
        public void PinsInTheViewAndTeamMatesShowOnTheMapAndFollowIt()
        {
            using var app = new App();
            var spawner = OpenMap();
            // The keys are sorted before comparing, because only the set of loaded pins matters,
            // not the dictionary's order.
            Assert.Equal(new[] { "p-1", "p-2", "p-3", "p-4" }, spawner.EnabledMarkers.Keys.OrderBy(k => k));
            // The first pin's texts, inactive ones included, carry its sub-status label "Hot".
            Assert.Contains("Hot", spawner.EnabledMarkers["p-1"].GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));
            // team mates in view come with the pins
            Assert.True(App.Run(() => Shown("PathTracer").Contains("Sam Ortiz"), 5));
            Assert.Contains("Morgan Hale", Shown("PathTracer"));
            // the counts per pin type
            Assert.Contains("Lead (2)", Shown("QuickFilter"));

            // panning west brings other pins in and takes these out
            OnlineMaps.instance.SetPosition(-97.757, 30.277);
            // The centre moves 0.0125 degrees west and 0.009 north, enough to bring p-6 in. The
            // test waits up to 15 seconds for it, then checks that p-3 has left.
            Assert.True(App.Run(() => spawner.EnabledMarkers.ContainsKey("p-6"), 15), "p-6 did not load");
            Assert.False(spawner.EnabledMarkers.ContainsKey("p-3"));
        }

        [Fact]
        public void ZoomedOutPinsGroupIntoACountBubbleThatZoomsIn()
        {
            using var app = new App();
            var spawner = OpenMap();
            // Zooming from 17 out to 13 is far enough that individual pins give way to a cluster.
            OnlineMaps.instance.floatZoom = 13;
            // Ten is the seed's full pin count, so one bubble labelled 10 must hold them all while
            // no single marker stays enabled.
            Assert.True(App.Run(() => spawner.EnabledMarkers.Count == 0 && Shown("ClusterSystem").EndsWith("label: 10"), 15), Shown("ClusterSystem"));
            // Single() also asserts that exactly one bubble is active.
            var bubble = App.Get<ClusterSystem>().GetComponentsInChildren<Cluster3d>(false).Single();
            // The pointer is put at the screen centre before the bubble's click is invoked
            // directly.
            Input.SetMousePosition(new Vector2(Screen.width / 2f, Screen.height / 2f));
            bubble.button.onClick.Invoke();
            // Compares against 16.99 rather than testing equality with 17, leaving room for a
            // float zoom that lands just short.
            Assert.True(App.Run(() => OnlineMaps.instance.floatZoom > 16.99f, 5), "no zoom in");
            Assert.True(App.Run(() => spawner.EnabledMarkers.ContainsKey("p-1"), 15), "the pins did not come back");
            // Once the pins are back, the bubble itself has been deactivated.
            Assert.False(bubble.gameObject.activeSelf);
        }

        [Fact]
        public void GoToMyPositionCentresTheMapOnTheDevicesLocation()
        {
            using var app = new App();
            OpenMap();
            // A separate Commands instance with a null writer runs the player line and discards
            // its output.
            new Player.Commands(System.IO.TextWriter.Null).Run("gps -97.7600 30.2800"); // the device's fix
            // Half a second lets the fix arrive before the move is requested.
            App.Run(() => false, 0.5f);
            Player.Commands.Call("LocationController.MoveToMyPosition");
            // Moving to the device's position also sets zoom to exactly 18, which is waited for.
            Assert.True(App.Run(() => OnlineMaps.instance.floatZoom == 18, 5));
            // Three decimal places, so -97.76 matches within about 0.0005 degrees.
            Assert.Equal(-97.76, OnlineMaps.instance.position.x, 3);
            Assert.Equal(30.28, OnlineMaps.instance.position.y, 3);
        }

        [Fact]
        public void GpsFixesInARowMakeTheWalkedDistanceAndSteps()
        {
            using var app = new App();
            OpenMap();
            var player = new Player.Commands(System.IO.TextWriter.Null);
            // The first fix is at the map's centre.
            player.Run("gps -97.7445 30.2680");
            // Six seconds of frames pass, so the two fixes are apart in time as well as in space.
            App.Run(() => false, 6);
            player.Run("gps -97.7445 30.2825");               // 1.6 km north
            // The 0.0145-degree step north must make the distance counter's line end in ": 1". The
            // whole card section is the failure message.
            Assert.True(App.Run(() => Shown("TodayCardController/distanceCounter").EndsWith(": 1"), 10), Shown("TodayCardController"));
            // Steps only have to be non-zero; no exact count is expected.
            Assert.NotEqual("TodayCardController/stepsCounter: 0", Shown("TodayCardController/stepsCounter"));
        }

        [Fact]
        public void PanningAndZoomingMoveTheMap()
        {
            using var app = new App();
            OpenMap();
            // Drags the map, not a pin: no pin sits under the starting point.
            Touch("pan -97.7445 30.268 -97.7400 30.268");     // the point under the finger follows it east
            // Dragging the point at -97.7445 east by 0.0045 moves the centre west by the same
            // amount: -97.7445 - 0.0045 = -97.749.
            Assert.Equal(-97.749, OnlineMaps.instance.position.x, 3);
            // A zoom step of -2 from 17 lands on exactly 15.
            Touch("zoom -2");
            Assert.Equal(15, OnlineMaps.instance.floatZoom);
        }

        [Fact]
        public void DroppingAPinStoresItAndShowsIt()
        {
            using var app = new App();
            var spawner = OpenMap();
            // A long press on an empty spot north-east of the centre opens the placer's status
            // wheel.
            LongPress(-97.7430, 30.2700);
            var placer = App.Get<MarkerPlacer>();
            // Invokes the wheel's visible "Not Home" button directly rather than through a touch.
            Piece(placer, "Not Home").onClick.Invoke();
            // The ten seed pins plus the new one make 11, and the create queue must have drained.
            Assert.True(Stored(app, 11), "the pin was not stored");
            // The new pin is taken to be the last stored item.
            var pin = app.Backend.Store.Items("pins").Last();
            // "Not Home" is stored as status code NH, with the signed-in user as creator.
            Assert.Equal("NH", Field(pin, "status"));
            Assert.Equal("u-demo", Field(pin, "createUserUuid"));
            // Four decimal places of tolerance around the press coordinates.
            Assert.Equal(30.27, pin["latitude"].GetValue<double>(), 4);
            Assert.Equal(-97.743, pin["longitude"].GetValue<double>(), 4);
            // The map shows the pin under the uuid stored for it.
            Assert.True(spawner.EnabledMarkers.ContainsKey(Field(pin, "uuid")));
            Assert.Empty(ApiBuffer.MarkersToCreate);
        }

        [Fact]
        public void CancellingADroppedPinInItsCountdownKeepsNothing()
        {
            using var app = new App();
            var spawner = OpenMap();
            LongPress(-97.7430, 30.2700);
            Piece(App.Get<MarkerPlacer>(), "Not Home").onClick.Invoke();
            // Two seconds in, the pin is still in its countdown yet already on the map: four plus
            // one.
            App.Run(() => false, 2);
            Assert.Equal(5, spawner.EnabledMarkers.Count);
            Player.Commands.Call("MarkerPlacer.CancelPin");
            // Waits fifteen seconds so that any late send would have reached the store by now.
            App.Run(() => false, 15);
            // Still only the ten seed pins, the marker is gone again and the queue is empty.
            Assert.Equal(10, app.Backend.Store.Items("pins").Count());
            Assert.Equal(4, spawner.EnabledMarkers.Count);
            Assert.Empty(ApiBuffer.MarkersToCreate);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ALeadOpensItsDetailsFormAndIsKeptOnlyWhenCreated(bool create)
        {
            using var app = new App();
            var spawner = OpenMap();
            LongPress(-97.7430, 30.2700);
            var placer = App.Get<MarkerPlacer>();
            Piece(placer, "Lead").onClick.Invoke(); // opens the lead's sub-wheel
            App.Run(() => false, 0.5f);
            // "Warm" is one of the lead's sub-statuses on the sub-wheel.
            Piece(placer, "Warm").onClick.Invoke();
            // A lead sub-status opens the details form instead of storing the pin at once.
            Assert.True(App.Run(() => App.Get<MarkerData>().IsActive, 5), "the details form did not open");
            Player.Commands.Set("MarkerData.firstName Robin");
            // Create stores the pin with the typed first name; Back abandons it.
            Player.Commands.Call(create ? "MarkerData.Create" : "MarkerData.Back");
            // The result is ignored: after Back the count never reaches 11, so this only waits up
            // to 15 seconds either way.
            Stored(app, 11, 15);
            if (create)
            {
                var pin = app.Backend.Store.Items("pins").Last();
                Assert.Equal("Robin", Field(pin, "firstname"));
                // Status and sub-status are stored as LEAD and LEAD-WARM, and the creator is also
                // the assignee.
                Assert.Equal("LEAD", Field(pin, "status"));
                Assert.Equal("LEAD-WARM", Field(pin, "status2"));
                Assert.Equal("u-demo", Field(pin, "assignedUuid"));
                Assert.Equal(5, spawner.EnabledMarkers.Count);
            }
            else
            {
                // After Back nothing is stored and no extra marker remains.
                Assert.Equal(10, app.Backend.Store.Items("pins").Count());
                Assert.Equal(4, spawner.EnabledMarkers.Count);
            }
        }

        [Fact]
        public void APinDroppedOfflineWaitsInTheBufferAndIsSentLater()
        {
            using var app = new App();
            var spawner = OpenMap();
            // With the network off, the create request cannot reach the backend.
            new Player.Commands(System.IO.TextWriter.Null).Run("network off");
            LongPress(-97.7430, 30.2700);
            Piece(App.Get<MarkerPlacer>(), "Call Back").onClick.Invoke();
            // After twenty seconds offline, nothing is stored and one pin waits in the create
            // queue. The map still shows it locally, four plus one.
            App.Run(() => false, 20);
            Assert.Equal(10, app.Backend.Store.Items("pins").Count());
            Assert.Single(ApiBuffer.MarkersToCreate);
            Assert.Equal(5, spawner.EnabledMarkers.Count);

            new Player.Commands(System.IO.TextWriter.Null).Run("network on");
            // Upload is started explicitly once the network is back.
            Player.Commands.Call("BufferUploader.Upload");
            Assert.True(Stored(app, 11, 15), "the buffered pin was not sent");
            // "Call Back" is stored as status code CB, and the buffer has emptied.
            Assert.Equal("CB", Field(app.Backend.Store.Items("pins").Last(), "status"));
            Assert.Empty(ApiBuffer.MarkersToCreate);
        }

        [Fact]
        public void EditingAPinShowsItsDetailsAndSavesThem()
        {
            using var app = new App();
            var spawner = OpenMap();
            // Tapping opens p-1's popup, whose texts are the MarkerEdit lines of the screen.
            Tap(spawner.EnabledMarkers["p-1"]);
            var popup = Shown("MarkerEdit");
            Assert.Contains("First Name:Alex", popup);
            Assert.Contains("Address:101 Lavaca St Austin 78701", popup);
            Assert.Contains("Sales Rep: Dana Reyes", popup);

            // Edit opens the details form; its last name filling in shows that the pin's fetch has
            // arrived.
            Player.Commands.Call("MarkerEdit.EditMarkerData");
            Assert.True(App.Run(() => Shown("MarkerData/dataObject/lastName").EndsWith("Morgan"), 5));
            Player.Commands.Set("MarkerData.firstName Alexis");
            Player.Commands.Set("MarkerData.notes Has a dog");
            Player.Commands.Call("MarkerData.Save");
            // stored is the live record object, read again on every poll, which is why the reads
            // go through Safe.
            var stored = app.Backend.Store.Find("pins", "p-1");
            // Waits until the first name has changed and the update queue has drained.
            Assert.True(App.Run(() => Safe(() => Field(stored, "firstname") == "Alexis") && ApiBuffer.MarkersToUpdate.Count == 0, 10), "the edit was not saved");
            Assert.Equal("Has a dog", Field(stored, "notes"));
            // Fields not edited keep their values, here the sub-status and the assignee.
            Assert.Equal("LEAD-HOT", Field(stored, "status2"));
            Assert.Equal("u-demo", Field(stored, "assignedUuid"));
            // The map marker's own data follows the edit too.
            Assert.Equal("Alexis", spawner.EnabledMarkers["p-1"].data.firstname);
        }

        /// <summary>Another pin's details fetched while a pin's form is open leave that form as it is.</summary>
        [Fact]
        public void AnotherPinsFetchLeavesTheOpenFormAsItIs()
        {
            using var app = new App();
            var spawner = OpenMap();
            Tap(spawner.EnabledMarkers["p-1"]);
            Player.Commands.Call("MarkerEdit.EditMarkerData");
            Assert.True(App.Run(() => Shown("MarkerData/dataObject/lastName").EndsWith("Morgan"), 5));
            // Loading p-2's card fetches its details while p-1's form is still open.
            Player.Commands.Call("ActionScreenLoader.LoadCardPin p-2");
            // Three seconds let that fetch land before the form is checked.
            App.Run(() => false, 3);
            Assert.EndsWith("Morgan", Shown("MarkerData/dataObject/lastName"));
        }

        [Fact]
        public void TappingAnotherPinWhileAPopupIsOpenShowsThatPin()
        {
            using var app = new App();
            var spawner = OpenMap();
            Tap(spawner.EnabledMarkers["p-1"]);
            Assert.Contains("First Name:Alex", Shown("MarkerEdit"));
            // Tapping p-2 while p-1's popup is open replaces the popup's content with p-2's.
            Tap(spawner.EnabledMarkers["p-2"]);
            Assert.True(App.Run(() => Shown("MarkerEdit").Contains("First Name:Jamie"), 5), "the second pin's popup did not open");
        }

        [Fact]
        public void AnEditOfAPinGoneFromTheServerIsRefusedAndKeptToSendAgain()
        {
            using var app = new App();
            var spawner = OpenMap();
            Tap(spawner.EnabledMarkers["p-1"]);
            app.Backend.Store.Remove("pins", "p-1");   // deleted meanwhile by someone else
            Player.Commands.Call("MarkerEdit.EditMarkerData");
            Assert.True(App.Run(() => Shown("MarkerData/dataObject/lastName") != "", 5)); // the window opens (the pin's fetch finds nothing)
            Player.Commands.Set("MarkerData.firstName Alexis");
            Player.Commands.Call("MarkerData.Save");
            App.Run(() => false, 3);
            // The record stays gone; the update does not recreate it.
            Assert.Null(app.Backend.Store.Find("pins", "p-1"));
            // The refused update stays queued as one entry, to be sent again.
            Assert.Single(ApiBuffer.MarkersToUpdate);
        }

        [Fact]
        public void TheWheelChangesAPinsStatus()
        {
            using var app = new App();
            var spawner = OpenMap();
            OnlineMaps.instance.SetPosition(-97.7476, 30.2766); // p-4 at the screen's centre
            // One second lets the move and the pins settle before the tap.
            App.Run(() => false, 1);
            Tap(spawner.EnabledMarkers["p-4"]);
            Player.Commands.Call("MarkerEdit.ShowWheel");
            App.Run(() => false, 0.5f);
            var edit = App.Get<MarkerEdit>();
            Piece(edit, "Not Interested").onClick.Invoke(); // its reasons
            App.Run(() => false, 0.5f);
            // The "Renter" reason gives status NI and sub-status NI-RENT.
            Piece(edit, "Renter").onClick.Invoke();
            var stored = app.Backend.Store.Find("pins", "p-4");
            Assert.True(App.Run(() => Safe(() => Field(stored, "status") == "NI") && ApiBuffer.MarkersToUpdate.Count == 0, 10), "the status was not saved");
            Assert.Equal("NI-RENT", Field(stored, "status2"));
            // The marker's label now shows the reason text.
            Assert.Contains("Renter", spawner.EnabledMarkers["p-4"].GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));
        }

        [Fact]
        public void APinHeldAndDraggedMovesThere()
        {
            using var app = new App();
            var spawner = OpenMap();
            var pin = spawner.EnabledMarkers["p-3"];
            // The drag starts on p-3's position, so the pin moves rather than the map.
            Touch("drag -97.7431 30.2672 -97.7420 30.2660");
            var stored = app.Backend.Store.Find("pins", "p-3");
            // Polls until both stored coordinates lie within 0.00005 degrees of the target. The
            // longitude check adds 97.742 because the stored value is negative, and the record's
            // JSON is the failure message.
            Assert.True(App.Run(() => Safe(() => Math.Abs(stored["latitude"].GetValue<double>() - 30.2660) < 0.00005 && Math.Abs(stored["longitude"].GetValue<double>() + 97.7420) < 0.00005), 10), stored.ToJsonString());
            Assert.Equal(-97.7420, stored["longitude"].GetValue<double>(), 4);
            // The marker's local data carries the new latitude too.
            Assert.Equal(30.2660, pin.data.latitude, 4);
        }

        [Fact]
        public void DeletingAPinRemovesItFromTheServerAndTheMap()
        {
            using var app = new App();
            var spawner = OpenMap();
            Tap(spawner.EnabledMarkers["p-2"]);
            // Deleting first asks for confirmation.
            Player.Commands.Call("MarkerEdit.DeleteMarker");
            Assert.Contains("Delete selected pin?", Shown("Confirmation"));
            Player.Commands.Call("Confirmation.Confirm");
            Assert.True(App.Run(() => !spawner.EnabledMarkers.ContainsKey("p-2"), 10), "the pin stayed on the map");
            Assert.Null(app.Backend.Store.Find("pins", "p-2"));
            // An empty delete queue shows the request got its answer.
            Assert.Empty(ApiBuffer.MarkersToDelete);
            Assert.DoesNotContain("Jamie", Shown("MarkerEdit"));   // the popup closed with its texts
        }

        [Fact]
        public void APinAlreadyGoneFromTheServerComesBackWithTheServersError()
        {
            using var app = new App();
            var spawner = OpenMap();
            app.Backend.Store.Remove("pins", "p-2"); // deleted meanwhile by someone else
            Tap(spawner.EnabledMarkers["p-2"]);
            Player.Commands.Call("MarkerEdit.DeleteMarker");
            Player.Commands.Call("Confirmation.Confirm");
            // The toast ends with the server's error text.
            Assert.True(App.Run(() => Toast.EndsWith("pin not found"), 10), Toast);
            // After one more second, the pin must still be active on the map.
            App.Run(() => false, 1);
            Assert.True(spawner.EnabledMarkers["p-2"].gameObject.activeSelf);
        }

        [Fact]
        public void PinHistoryListsEachStatusSaved()
        {
            using var app = new App();
            var spawner = OpenMap();
            OnlineMaps.instance.SetPosition(-97.7476, 30.2766); // p-4 at the screen's centre
            App.Run(() => false, 1);
            Tap(spawner.EnabledMarkers["p-4"]);
            Player.Commands.Call("MarkerEdit.ShowWheel");
            App.Run(() => false, 0.5f);
            Piece(App.Get<MarkerEdit>(), "Call Back").onClick.Invoke();
            // The result is not asserted; this waits for the CB status to be stored before the
            // history is opened.
            App.Run(() => Safe(() => Field(app.Backend.Store.Find("pins", "p-4"), "status") == "CB") && ApiBuffer.MarkersToUpdate.Count == 0, 10);

            Player.Commands.Call("PinHistoryController.Open p-4");
            // p-4's history lists the CB status just saved, with the canvasser's name.
            Assert.True(App.Run(() => Shown("PinHistoryController").Contains("Status : CB"), 5));
            Assert.Contains("Canvasser : Dana Reyes", Shown("PinHistoryController"));
            Player.Commands.Call("PinHistoryController.Close");
            Player.Commands.Call("PinHistoryController.Open p-3");
            // Nothing was saved for p-3 here, so its history has no status line, or the panel
            // shows nothing.
            Assert.True(App.Run(() => Shown("PinHistoryController").Length == 0 || !Shown("PinHistoryController").Contains("Status :"), 5));
        }

        [Fact]
        public void SearchingAnAddressWithAKeyTheGeocoderRefusesLeavesTheMapWhereItIs()
        {
            using var app = new App();
            OpenMap();
            var before = OnlineMaps.instance.position;
            // A key the geocoder refuses.
            SysalinAPI.RadarApiKey = "prj_test_pk_wrong";
            Player.Commands.Call("SearchPanel.SwitchView"); // the search button opens the search box
            Player.Commands.Set("SearchPanel.inputField 101 Lavaca St, Austin");
            Player.Commands.Call("SearchPanel.Search"); // Radar refuses the key, and the fallback (Google) is out of reach
            App.Run(() => false, 5);
            // After five seconds the position and the zoom are unchanged, and the typed address
            // stays in the box.
            Assert.Equal(before, OnlineMaps.instance.position);
            Assert.Equal(17, OnlineMaps.instance.floatZoom);
            Assert.EndsWith("101 Lavaca St, Austin", Shown("SearchPanel/searchPanel/inputField"));
        }

        [Theory]
        [InlineData(17, false)]
        [InlineData(19.5f, true)]
        public void PinLabelsShowOnlyWhenZoomedInClose(float zoom, bool shown)
        {
            using var app = new App();
            var spawner = OpenMap();
            // Centres just off p-1 at the given zoom: 17 keeps the labels hidden, 19.5 shows them.
            OnlineMaps.instance.SetPositionAndZoom(-97.7447, 30.2668, zoom);
            // Eight seconds let the zoom-dependent label switch happen.
            App.Run(() => false, 8);
            // Searched among inactive texts too, since whether the label is active is exactly what
            // is checked.
            var label = spawner.EnabledMarkers["p-1"].GetComponentsInChildren<TMP_Text>(true).First(t => t.text == "Hot");
            Assert.Equal(shown, label.gameObject.activeSelf);
        }
    }
}
