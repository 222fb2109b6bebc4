using System.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>Issue 11: the map side's screens that the app opens start closed.</summary>
    public class ScenesAtStartTests_s20
    {
        [Fact]
        public void MapSideScreensStartClosedAndTheWeatherModeOpensItsPanel()
        {
            using var app = new App();
            App.SignInToMap();
            App.Run(() => false, 3);
            var shown = Player.Commands.Show().Split('\n');
            foreach (var screen in new[] { "SunroofEstimator/", "SearchPanel/", "AttachmentPopup/", "ChannelInfo/", "HailTraceController/objectsToToggle0/",
                "AreaInteraction/areaLabelEditAlpha/", "AreaInteraction/areaDescrEditAlpha/", "AreaInteraction/teamToggleAlpha/" })
                Assert.DoesNotContain(shown, l => l.StartsWith(screen));

            Player.Commands.Call("HailTraceController.OnHailTraceModeToggle");
            Assert.True(App.Run(() => Player.Commands.Show().Contains("HailTraceController/objectsToToggle0/meteorologistToggle: [toggle] True"), 5));
        }
    }
}
