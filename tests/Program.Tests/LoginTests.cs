using API;
using UI;
using Xunit;

namespace Program.Tests
{
    public class LoginTests
    {
        [Fact]
        public void SigningInReachesTheMapAndHidesTheLoadingScreen()
        {
            using var app = new App();
            App.SignInToMap();
            Assert.Equal("u-demo", SysalinAPI.DefaultUser.uuid);
            Assert.True(App.Run(() => !LoadingScreenManager.Instance.IsScreenEnabled, 30));
        }
    }
}
