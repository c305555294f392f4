/*
 * Starts the app the way Android does and walks through the screens with AppDriver. The tests
 * cover a launch with no session, logging in through the form, a user who is denied access, and
 * logging out from the menu. ActivityStack holds the open activities in order. Tests that reach
 * home log out at the end, so the next Launch again opens on the login screen.
 */
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Widget;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MDSS_Project.Droid;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// The app started as Android starts it: the first screens and the session.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartWithNoSessionShowsInitializeThenLogin()
        {
            AppDriver.Launch();

            // With no session, exactly two activities are open, InitializeActivity below
            // LoginActivity.
            Assert.Collection(ActivityStack.Activities,
                initialize => Assert.IsType<InitializeActivity>(initialize),
                login => Assert.IsType<LoginActivity>(login));
            Assert.Null(((LoginActivity)ActivityStack.Top).ViewModel.ViewTitle);
        }

        [Fact]
        public void LogInChecksTheFormThenOpensHomeWithItsMapAndTabs()
        {
            AppDriver.Launch();
            var login = AppDriver.Top<LoginActivity>();

            // With only the password filled in, sign-in must mark the username invalid and store
            // no auth cookie.
            login.FindViewById<EditText>(Resource.Id.password).Text = AppDriver.Password;
            login.FindViewById<Button>(Resource.Id.signIn).PerformClick();
            Assert.False(login.ViewModel.UsernameIsValid);
            Assert.Null(MvvmCross.Mvx.Resolve<IAuthenticationService>().GetCookieWebmdssAuthMeridian("email"));

            login.FindViewById<EditText>(Resource.Id.userName).Text = AppDriver.User;
            login.FindViewById<EditText>(Resource.Id.password).Text = "wrong";
            // Clears the dialog record first, so the wait below matches only the message from this
            // attempt.
            UserDialogs.Shown.Clear();
            login.FindViewById<Button>(Resource.Id.signIn).PerformClick();
            AppDriver.WaitFor(() => AppDriver.Shown("Please check your username and password"));
            // A failed login keeps the same LoginActivity on top and opens no new one.
            Assert.Same(login, AppDriver.Top<LoginActivity>());

            var home = AppDriver.LogInToHome();
            try
            {
                Assert.IsType<MainActivity>(home.Activity);
                // After a successful login, no LoginActivity is left on the stack.
                Assert.DoesNotContain(ActivityStack.Activities, activity => activity is LoginActivity);
                var map = home.View.FindViewById<MapView>(Resource.Id.mapView).Map;
                // The map style loads asynchronously, so the test waits until it holds at least
                // one raster source.
                AppDriver.WaitFor(() => map.Style != null && map.Style.Sources.OfType<RasterSource>().Any());

                AppDriver.Click(home.View, Resource.Id.nearbyTab);
                // The Nearby tab fills its rows only after its data arrives, hence the wait.
                AppDriver.WaitFor(() => AppDriver.Rows(home.View).Count > 0);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void DeniedUserIsToldAccessIsRestrictedAndLoggedOut()
        {
            AppDriver.Launch();

            AppDriver.LogIn(AppDriver.DeniedUser);

            AppDriver.WaitFor(() => AppDriver.Shown("your access to this site has been restricted"));
            // The logout follows the message, so the test waits until LoadCookie reports no stored
            // session.
            AppDriver.WaitFor(() => !MvvmCross.Mvx.Resolve<IAuthenticationService>().LoadCookie().Result);
        }

        [Fact]
        public void LogOutFromTheMenuReturnsToLogin()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();

            // Opens the menu first, since the logout button lives in MenuFragment.
            AppDriver.Top<MainActivity>().FindViewById<Button>(Resource.Id.showMenu).PerformClick();
            AppDriver.Click(AppDriver.Fragment<MenuFragment>().View, Resource.Id.logout);

            // Expects the login screen on top after logout.
            AppDriver.Top<LoginActivity>();
            Assert.False(MvvmCross.Mvx.Resolve<IAuthenticationService>().LoadCookie().Result);

            // Logging in again from the same form after a logout must still reach the access
            // check.
            AppDriver.LogIn(AppDriver.DeniedUser);
            AppDriver.WaitFor(() => AppDriver.Shown("your access to this site has been restricted"));
        }
    }
}
