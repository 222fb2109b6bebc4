using System.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>The screens that the app opens start closed, and open when the app opens them.</summary>
    public class ScenesAtStartTests
    {
        [Fact]
        public void ScreensThatTheAppOpensStartClosedAndOpenWhenAsked()
        {
            using var app = new App();
            App.SignInToMap();
            Assert.True(App.Run(() => Player.Commands.Show().Contains("StatRatio/"), 30)); // the home screen's widgets have loaded
            var shown = Player.Commands.Show().Split('\n');
            foreach (var screen in new[] { "ProfileManager", "GameplanParentEnableManager", "MayDayDashboard", "SunroofEstimator/", "SearchPanel/", "AttachmentPopup/",
                "ChannelInfo/", "HailTraceController/objectsToToggle0/", "AreaInteraction/areaLabelEditAlpha/", "AreaInteraction/areaDescrEditAlpha/", "AreaInteraction/teamToggleAlpha/",
                "AreaInteraction/areaSalesEditAlpha/", "AreaInteraction/teamEditAlpha/", "MarkerData/" })
                Assert.DoesNotContain(shown, l => l.StartsWith(screen));
            Assert.True(App.Get<UI.Profile.ProfileManager>().isActiveAndEnabled); // it loads the profile at start all the same

            Player.Commands.Call("HailTraceController.OnHailTraceModeToggle");
            Assert.True(App.Run(() => Player.Commands.Show().Contains("HailTraceController/objectsToToggle0/meteorologistToggle: [toggle] True"), 5));
            Player.Commands.Call("NavigationMenu.OpenPage 2"); // My Day
            Assert.True(App.Run(() => Player.Commands.Show().Contains("MayDayDashboard/MyDaySchedule/otherTasksParent/j-1/title: Alex Morgan"), 30));
        }
    }
}
