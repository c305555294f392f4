/*
 * Logs in through the registered authentication service against the replacement server and checks
 * the stored email and group. It then builds a second service from the container, which must load
 * the saved cookie and report the same user id.
 */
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
        public async Task LoginKeepsTheSessionForTheNextStart()
        {
            AppDriver.Launch();
            var auth = Mvx.Resolve<IAuthenticationService>();

            Assert.True(await auth.PerformLogin(AppDriver.User, AppDriver.Password));
            Assert.Equal(AppDriver.User, (string)auth.GetCookieWebmdssAuthMeridian("email"));
            Assert.Equal("garsavik-mdss", auth.GetMDSSGroup());
            var restored = Mvx.IoCProvider.IoCConstruct<AuthenticationService>();
            Assert.True(await restored.LoadCookie());
            Assert.Equal(auth.GetUserId(), restored.GetUserId());
            auth.PerformLogout();
        }
    }
}
