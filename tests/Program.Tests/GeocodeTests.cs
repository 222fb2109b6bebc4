/*
 * Tests the map features that depend on the geocoder: homeowner markers and their popups, filters
 * and card lookup, address search, the places of customer and job cards, and the address given to
 * a newly dropped pin. Each test builds its own App and either signs in to the map or opens it
 * through MapTests' OpenMap. It then moves the map, taps or issues Player.Commands, and polls with
 * App.Run until the asynchronous lookups have reached the map, a popup or the stored records.
 * Coordinates are given as longitude, then latitude, matching the map's x and y.
 */
using System.Linq;
using Owners;
using UnityEngine;
using Xunit;
using static Program.Tests.MapTests;

namespace Program.Tests
{
    /// <summary>The jobs that need the geocoder (Radar's stand-in): homeowners, address search,
    /// customers' and jobs' places, a new pin's address.</summary>
    public class GeocodeTests
    {
        /// <summary>
        /// Delegates to CardTests' reader of a named field, so both test classes inspect components
        /// the same way.
        /// </summary>
        static T Field<T>(object target, string name) => CardTests.Field<T>(target, name);

        /// <summary>Signs in, shows ho-1's house (907 W 12th St) and turns the owners layer on.</summary>
        static Owner3d OwnersOn()
        {
            // The map is centred on ho-1's house at zoom 17 before the owners layer is switched
            // on. The wait passes only once ho-1 has loaded, and its marker is returned.
            App.SignInToMap();
            OnlineMaps.instance.SetPositionAndZoom(-97.7526, 30.2769, 17);
            Player.Commands.Set("GridHomeOwnerLoader.ownersToggle true"); // zooms in to the owners' level
            // Passing false excludes inactive objects, so only markers actually shown count.
            Assert.True(App.Run(() => Engine.FindObjectsOfType<Owner3d>(false).Any(o => o.data?.uuid == "ho-1"), 20), "the owners did not load");
            return Engine.FindObjectsOfType<Owner3d>(false).First(o => o.data.uuid == "ho-1");
        }

        [Fact]
        public void HomeownersInViewLoadOnceTheStateIsKnown()
        {
            using var app = new App();
            var owner = OwnersOn();
            // The state is derived from the map view, and owners load only once it is known.
            Assert.Equal("TX", GridHomeOwnerLoader.GetCurrentState());
            Assert.Equal("HOMEOWNER 1 SAMPLE", Field<TMPro.TMP_Text>(owner, "label").text);
            Assert.DoesNotContain(Engine.FindObjectsOfType<Owner3d>(false), o => o.data.uuid == "ho-3"); // 1705 S 1st St is out of view
        }

        [Fact]
        public void ClickingAnOwnerOpensItsPopupAndItsPermits()
        {
            using var app = new App();
            OwnersOn();
            Touch("tap -97.7526 30.2769"); // on ho-1's house
            // HasActiveMenu becoming true shows that the tap reached the owner's marker.
            Assert.True(App.Run(() => App.Get<OwnerPopup>().HasActiveMenu, 5));
            Assert.Contains("nameText: HOMEOWNER 1 SAMPLE", Shown("OwnerPopup"));
            Player.Commands.Press("OwnerPopup.permitDataButton");
            // The second argument prints the displayed text if the permit never appears.
            Assert.True(App.Run(() => Shown("PermitDataDisplayController").Contains("EP-2023-1108"), 5), Shown("PermitDataDisplayController"));
            Assert.Contains("Capital Solar", Shown("PermitDataDisplayController"));
        }

        [Fact]
        public void AHomeownerFilterRecoloursTheOwnersItFits()
        {
            using var app = new App();
            var owner = OwnersOn();
            // Without a filter the marker's image keeps its default white tint.
            Assert.Equal(Color.white, Field<SpriteRenderer>(owner, "image").color);
            Player.Commands.Call("OwnerFilterController.OnFilterMenuButtonClick");
            // Two filter prefabs show the filter list has loaded.
            Assert.True(App.Run(() => App.Get<OwnerFilterController>().GetComponentsInChildren<OwnerFilterPrefab>().Length == 2, 10));
            var pool = App.Get<OwnerFilterController>().GetComponentsInChildren<OwnerFilterPrefab>().Single(f => f.GetFilterName() == "Pool");
            // Turns on the "Y" option of the Pool filter before saving.
            pool.GetComponentsInChildren<UI.LabelSetter>().Single(l => l.Id == "Y").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            Player.Commands.Call("OwnerFilterController.Save");
            // Saving reloads the markers, so the reference is fetched again before reading the
            // colour.
            Assert.True(App.Run(() => Engine.FindObjectsOfType<Owner3d>(false).Any(o => o.data.uuid == "ho-1"), 5));
            owner = Engine.FindObjectsOfType<Owner3d>(false).First(o => o.data.uuid == "ho-1");
            // The tint must be the colour mapped to the POOL key.
            Assert.Equal(OwnerFilterController.FilterColorDictionary["POOL"], Field<SpriteRenderer>(owner, "image").color);
        }

        [Fact]
        public void ACardsHomeownerButtonShowsTheOwnerOfItsAddress()
        {
            using var app = new App();
            app.Backend.Store.Items("homeowners").First(o => o["UUID"]?.ToString() == "ho-1").Remove("HOMEOWNRNT"); // not known to own or rent
            OwnersOn();
            Player.Commands.Call("ActionScreenLoader.LoadCardPin p-6"); // 907 W 12th St
            // The title and CardLoaded are polled together so that the homeowner button acts on a
            // fully loaded card.
            Assert.True(App.Run(() => CardTests.Shows("ActionScreen/_uiModalAnimationController/title") == "Riley Kim" && CardTests.CardLoaded(), 10));
            Player.Commands.Call("ActionScreen.ShowHomeowerDetails");
            // A hidden noDataWarning means an owner was found for the card's address.
            Assert.False(Field<GameObject>(App.Get<OwnerInfoDisplayController>(), "noDataWarning").activeSelf);
            Assert.Equal("907 W 12TH ST, AUSTIN, TX 78703", CardTests.Shows("OwnerInfoDisplayController/uIModalTweenerController/address"));
            Assert.StartsWith("<b>HOMEOWNER 1 SAMPLE</b>, aged <b>35</b>", CardTests.Shows("OwnerInfoDisplayController/uIModalTweenerController/summary"));
            // The summary still reads "Homeowner" although HOMEOWNRNT was removed above.
            Assert.Contains("<b>Homeowner</b>", CardTests.Shows("OwnerInfoDisplayController/uIModalTweenerController/summary"));
        }

        [Fact]
        public void SearchingAnAddressMovesTheMapThereAndTooShortAQueryIsRefused()
        {
            using var app = new App();
            OpenMap();
            var before = OnlineMaps.instance.position;
            Player.Commands.Press("SearchPanel.searchUIButton"); // the search button opens the search box
            // "408" alone is too short a query, so after three seconds of frames the map has not
            // moved.
            Player.Commands.Set("SearchPanel.inputField 408");
            Player.Commands.Call("SearchPanel.Search");
            App.Run(() => false, 3);
            Assert.Equal(before, OnlineMaps.instance.position);

            Player.Commands.Set("SearchPanel.inputField 408 Congress");
            // Suggestions appear as the text is typed, before Search is called.
            Assert.True(App.Run(() => Shown("SearchPanel").Contains("label: 408 Congress Ave, Austin, TX 78701 US"), 5), Shown("SearchPanel")); // the suggestions
            Player.Commands.Call("SearchPanel.Search");
            // A found address zooms to 19; the position is checked to 4 decimals.
            Assert.True(App.Run(() => OnlineMaps.instance.zoom == 19, 5));
            Assert.Equal(-97.7431, OnlineMaps.instance.position.x, 4);
            Assert.Equal(30.2672, OnlineMaps.instance.position.y, 4);
        }

        [Theory]
        [InlineData("LoadCustomer c-3")]
        [InlineData("LoadJob j-3")]
        public void ACustomersAndAJobsCardFindTheirPlaceForDirectionsAndTheMap(string open)
        {
            using var app = new App();
            App.SignInToMap();
            // Both theory rows open a card whose place is looked up by address. A non-zero
            // _coords.x marks the lookup as done.
            Player.Commands.Call("ActionScreenLoader." + open); // 408 Congress Ave
            Assert.True(App.Run(() => App.Get<UI.ActionsScreen.ActionScreen>()._coords.x != 0 && CardTests.CardLoaded(), 10));
            Player.Commands.Call("ActionScreen.SetDirectionCoords");
            // The directions link puts latitude before longitude, the reverse of the map's x and
            // y.
            Assert.Equal("http://maps.google.com/maps?q=30.2672,-97.7431", Application.LastOpenedURL);
            Player.Commands.Call("ActionScreen.GoToPin");
            // GoToPin zooms to 20 at the looked-up place.
            Assert.True(App.Run(() => OnlineMaps.instance.zoom == 20, 5));
            Assert.Equal(-97.7431, OnlineMaps.instance.position.x, 4);
            Assert.Equal(30.2672, OnlineMaps.instance.position.y, 4);
        }

        [Fact]
        public void ACardClosedBeforeItsPlaceIsFoundLeavesTheNextCardsPlace()
        {
            using var app = new App();
            OpenMap();
            // The tap opens p-1's popup, which MarkerEdit.ShowActionScreen later uses.
            Touch("tap -97.7447 30.2668"); // p-1's popup
            Player.Commands.Call("ActionScreenLoader.LoadCustomer c-3"); // 408 Congress Ave, looked up when shown
            Assert.True(App.Run(() => CardTests.Shows("ActionScreen/_uiModalAnimationController/title") == "Taylor Brooks", 10));
            Player.Commands.Call("ActionScreen.Close");
            Player.Commands.Call("MarkerEdit.ShowActionScreen"); // p-1's card, before c-3's place comes back
            // InFlight reaching 0 means c-3's late lookup reply has arrived. The check after it
            // then shows that the reply did not overwrite p-1's place.
            Assert.True(App.Run(() => UnityEngine.Networking.UnityWebRequest.InFlight == 0 && CardTests.CardLoaded(), 10));
            Player.Commands.Call("ActionScreen.GoToPin");
            Assert.True(App.Run(() => OnlineMaps.instance.zoom == 20, 5));
            // The map must land on p-1's coordinates, not on c-3's.
            Assert.Equal(-97.7447, OnlineMaps.instance.position.x, 4);
            Assert.Equal(30.2668, OnlineMaps.instance.position.y, 4);
        }

        [Fact]
        public void ANewPinGetsTheStreetAddressWhereItWasDropped()
        {
            using var app = new App();
            OpenMap();
            LongPress(-97.7430, 30.2700); // on Congress Ave, between 6th and 7th
            // Picks the "Not Home" piece of the radial menu that the long press opens, which
            // creates the pin.
            Player.Commands.Press("exitToCollect3/radialMenu/piecesParent/piecePrefab(Clone): Not Home");
            // The store must reach 11 pins and ApiBuffer's queue of markers to create must be
            // empty, so the new pin has been sent.
            Assert.True(App.Run(() => Safe(() => app.Backend.Store.Items("pins").Count() == 11) && API.ApiBuffer.MarkersToCreate.Count == 0, 30));
            var pin = app.Backend.Store.Items("pins").Last();
            // The street, city, state and zip come from the reverse lookup of the drop point.
            Assert.Equal(("686 Congress Ave", "Austin", "TX", "78701"), (MapTests.Field(pin, "address1"), MapTests.Field(pin, "city"), MapTests.Field(pin, "state"), MapTests.Field(pin, "zip")));
        }
    }
}
