using System.Threading.Tasks;
using MvvmCross;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// The core's services, as App registers them, against the replacement server.
    /// </summary>
    public class AuthenticationTests
    {
        [Fact]
        public async Task LoginKeepsTheSessionUntilLogout()
        {
            AppDriver.Launch();
            var auth = Mvx.Resolve<IAuthenticationService>();

            Assert.False(await auth.PerformLogin(AppDriver.User, "wrong"));
            Assert.False(await Mvx.IoCProvider.IoCConstruct<AuthenticationService>().LoadCookie());

            Assert.True(await auth.PerformLogin(AppDriver.User, AppDriver.Password));
            Assert.Equal(AppDriver.User, (string)auth.GetCookieWebmdssAuthMeridian("email"));
            Assert.Equal("garsavik-mdss", auth.GetMDSSGroup());
            var restored = Mvx.IoCProvider.IoCConstruct<AuthenticationService>();
            Assert.True(await restored.LoadCookie());
            Assert.Equal(auth.GetUserId(), restored.GetUserId());

            Assert.True(auth.PerformLogout());
            Assert.False(await Mvx.IoCProvider.IoCConstruct<AuthenticationService>().LoadCookie());
        }

        [Theory]
        [InlineData(AppDriver.User, true)]
        [InlineData(AppDriver.DeniedUser, false)]
        public async Task InitialDownloadsRunForAnAllowedUserOnly(string user, bool allowed)
        {
            AppDriver.Launch();
            var auth = Mvx.Resolve<IAuthenticationService>();
            Assert.True(await auth.PerformLogin(user, AppDriver.Password));
            try
            {
                Assert.Equal(allowed, await Mvx.Resolve<IInitializationService>().DoInitialDownloads(step => { }));
                Assert.NotNull(Mvx.Resolve<ICommonService>().AllSettings);
            }
            finally
            {
                auth.PerformLogout();
            }
        }
    }
}
