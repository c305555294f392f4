using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MDSS_Project.Droid;
using MvvmCross.Commands;
using MvvmCross.Droid.Support.V7.RecyclerView;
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

            Assert.Collection(ActivityStack.Activities,
                initialize => Assert.IsType<InitializeActivity>(initialize),
                login => Assert.IsType<LoginActivity>(login));
        }

        [Fact]
        public async Task LogInChecksTheFormThenOpensHomeWithItsMapAndTabs()
        {
            AppDriver.Launch();
            var login = AppDriver.Top<LoginActivity>().ViewModel;

            login.Password = AppDriver.Password;
            await ((IMvxAsyncCommand)login.SignInCommand).ExecuteAsync();
            Assert.False(login.UsernameIsValid);
            Assert.Null(MvvmCross.Mvx.Resolve<IAuthenticationService>().GetCookieWebmdssAuthMeridian("email"));

            login.UserName = AppDriver.User;
            login.Password = "wrong";
            await ((IMvxAsyncCommand)login.SignInCommand).ExecuteAsync();
            Assert.True(AppDriver.Shown("Please check your username and password"));
            Assert.Same(login, AppDriver.Top<LoginActivity>().ViewModel);

            var home = AppDriver.LogInToHome();
            try
            {
                Assert.IsType<MainActivity>(home.Activity);
                Assert.DoesNotContain(ActivityStack.Activities, activity => activity is LoginActivity);
                var map = home.View.FindViewById<MapView>(Resource.Id.mapView).Map;
                AppDriver.WaitFor(() => map.Style != null && map.Style.Sources.OfType<RasterSource>().Any());

                home.ViewModel.NearbySelectedCommand.Execute();
                var recyclerView = home.View.FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);
                AppDriver.WaitFor(() => home.ViewModel.ListItems.Count > 0 && recyclerView.ItemsSource == home.ViewModel.ListItems);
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
            AppDriver.WaitFor(() => !MvvmCross.Mvx.Resolve<IAuthenticationService>().LoadCookie().Result);
        }

        [Fact]
        public void LogOutFromTheMenuReturnsToLogin()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            var main = AppDriver.Top<MainActivity>();

            main.ViewModel.ShowMenuCommand.Execute();
            AppDriver.Fragment<MenuFragment>().ViewModel.LogoutCommand.Execute();

            AppDriver.Top<LoginActivity>();
            Assert.False(MvvmCross.Mvx.Resolve<IAuthenticationService>().LoadCookie().Result);

            AppDriver.LogIn(AppDriver.DeniedUser);
            AppDriver.WaitFor(() => AppDriver.Shown("your access to this site has been restricted"));
        }
    }
}
