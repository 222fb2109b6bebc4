using System.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>Issue 11: the profile page, the gameplan page and My Day's schedule start closed; the app opens them.</summary>
    public class ScenesAtStartTests_s21
    {
        [Fact]
        public void TheProfileGameplanAndDayScheduleStartClosedAndMyDayOpensTheSchedule()
        {
            using var app = new App();
            App.SignInToMap();
            Assert.True(App.Run(() => Player.Commands.Show().Contains("StatRatio/"), 30)); // the home screen's widgets have loaded
            var shown = Player.Commands.Show().Split('\n');
            Assert.DoesNotContain(shown, l => l.StartsWith("ProfileManager") || l.StartsWith("GameplanParentEnableManager") || l.StartsWith("MayDayDashboard"));
            Assert.True(App.Get<UI.Profile.ProfileManager>().isActiveAndEnabled); // it loads the profile at start all the same

            Player.Commands.Call("NavigationMenu.OpenPage 2"); // My Day
            Assert.True(App.Run(() => Player.Commands.Show().Contains("MayDayDashboard/MyDaySchedule/otherTasksParent/j-1/title: Alex Morgan"), 30));
        }
    }
}
